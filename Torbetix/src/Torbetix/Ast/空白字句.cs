/*
 * Token holding a run of whitespace exactly as read.
 */
namespace Torbetix.Ast;

public sealed class 空白字句 : Token
{
    private readonly string text;

    public override string Text => text;

    public override PhraseTypes PhraseType => PhraseTypes.空白字句;

    internal 空白字句(string c)
    {
        text = c;
    }
}
