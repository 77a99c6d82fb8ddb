/*
 * Constant token for the fixed word 無, printed as its text followed by its class name.
 */
namespace Torbetix.Ast;

public class 無字句 : Token,IConstantPhrase
{
    public override string Text => "無";

    public 無字句()
    {
    }

    public override PhraseTypes PhraseType => PhraseTypes.無字句;

    public override string ToString()
    {
        return string.Format("{0}({1})", Text, GetType().Name);
    }
}
