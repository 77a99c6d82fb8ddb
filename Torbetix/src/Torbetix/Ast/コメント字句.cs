/*
 * Tokens for comments: the base class holds a block comment's full text, and the subclass holds a
 * line comment's body apart from its mark.
 */
namespace Torbetix.Ast;

public class コメント字句 : Token
{
    public override string Text => text;

    internal コメント字句(string c) 
        : base()
	{
	    text = c;
    }
    public string RemarkText => text.Substring(2, text.Length - 4);

    public override PhraseTypes PhraseType => PhraseTypes.コメント字句;

    protected string text;
}

public class 一行コメント字句 : コメント字句
{
    private readonly string prefix;

    public string Prefix => prefix;

    public string InnerText => text;

    public override string Text => prefix + text;

    public override PhraseTypes PhraseType => PhraseTypes.一行コメント字句;

    internal 一行コメント字句(string c, string d)
        : base(d)
    {
        // A null prefix falls back to a default mark, so Text still starts with one.
        if (c == null)
        {
            prefix = "ーー";
        }
        else
        {
            prefix = c;
        }
    }
}
