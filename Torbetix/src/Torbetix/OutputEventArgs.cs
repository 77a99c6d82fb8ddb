/*
 * Carries one message's text from MessagePrinter's Output and LineOutput events.
 */
using System;

namespace Torbetix;

public class OutputEventArgs : EventArgs
{
    public string Output;

    public OutputEventArgs(string output)
    {
        Output = output;
    }
}
