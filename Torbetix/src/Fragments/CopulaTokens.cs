/*
 * Two keyword particle tokens for the copula forms である and であり. Each reports its keyword through
 * IKeywordToken and prints as its text followed by its class name, e.g. "である(CopulaDeToken)".
 */
using Torbetix;
using Torbetix.Ast;

namespace Fragments;

[非表示]
internal class CopulaDeToken : 助詞字句, IKeywordToken
{
    public CopulaDeToken() : base("である")
    {

    }
    public override PhraseTypes PhraseType => PhraseTypes.である助詞;
    public override string ToString()
    {
        return string.Format("{0}({1})", Text, GetType().Name);
    }

	public Keywords Keyword => Keywords.である;
}
/// <summary>
/// There is no PhraseType override here, so this token keeps the phrase type of 助詞字句.
/// </summary>
[非表示]
internal class CopulaAriToken : 助詞字句 ,IKeywordToken
{
    public CopulaAriToken() : base("であり")
    {
    }
    public override string ToString()
    {
        return string.Format("{0}({1})", Text, GetType().Name);
    }
    public Keywords Keyword => Keywords.であり;
}
