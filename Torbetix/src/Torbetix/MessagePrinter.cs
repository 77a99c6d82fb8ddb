/*
 * Forwards printing requests to subscribers as events. Clear raises Clearing, Write raises Output
 * and WriteLine raises LineOutput with the text, and both writes return true even when nothing is
 * subscribed.
 */
using System;

namespace Torbetix;

public class MessagePrinter : IMessagePrinter, IIreHostService
{
    public event EventHandler Clearing;

    public event EventHandler<OutputEventArgs> Output;

    public event EventHandler<OutputEventArgs> LineOutput;

    public void Clear()
    {
        Clearing?.Invoke(this, EventArgs.Empty);
    }

    public bool Write(string メッセージ)
    {
        Output?.Invoke(this, new OutputEventArgs(メッセージ));
        return true;
    }

    public bool WriteLine(string メッセージ)
    {
        LineOutput?.Invoke(this, new OutputEventArgs(メッセージ));
        return true;
    }
}
