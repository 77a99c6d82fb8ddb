/*
 * Token for one line break, keeping the exact break sequence it was created with; instances come
 * only from Create.
 */
namespace Torbetix.Ast;

public sealed class 改行字句 : Token
{
    private readonly string text;
    public override string Text => text;

    public override PhraseTypes PhraseType => PhraseTypes.改行字句;

    private 改行字句(string c)
    {
        text = c;
    }

    public static 改行字句 Create(string text) => new(text);
}
