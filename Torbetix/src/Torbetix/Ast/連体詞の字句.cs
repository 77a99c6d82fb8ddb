/*
 * Token for the fixed particle の, printed as its text followed by its class name.
 */
namespace Torbetix.Ast;

public class 連体詞の字句 : Token
{
    public override string Text => "の";

    public override PhraseTypes PhraseType => PhraseTypes.連体詞の字句;

    public 連体詞の字句()
    {
    }
    public override string ToString()
    {
        return string.Format("{0}({1})", Text, GetType().Name);
    }
}
