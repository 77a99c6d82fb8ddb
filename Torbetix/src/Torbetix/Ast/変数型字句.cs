/*
 * Terminal token for the fixed word 変数, printed as its text followed by its class name.
 */
namespace Torbetix.Ast;

public class 変数型字句 : TerminalToken
{
    public override string Text => "変数";

    public 変数型字句() : base("変数")
    {
    }

    public override PhraseTypes PhraseType => PhraseTypes.変数型字句;

    public override string ToString()
    {
        return string.Format("{0}({1})", Text, GetType().Name);
    }
}
