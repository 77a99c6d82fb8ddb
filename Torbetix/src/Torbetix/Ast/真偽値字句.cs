/*
 * Boolean literal tokens that take the Boolean plug-in type and look up their text in
 * Lexicon.BooleanWords by index; Create picks the true or false subclass.
 */
using System;
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.Ast;

public abstract class 真偽値字句 : StringsToken,IConstantPhrase
{
    public override PType GetPType()
    {
        return PluginManager.ConvertType(WKTypes.Boolean);
    }

    public override string this[int index] => Lexicon.BooleanWords[index];

    protected 真偽値字句(int index) : base(index)
    {
    }

    internal static 真偽値字句 Create(bool c, string d)
    {
        // The subclass comes from c alone and the index from d, so d must be one of the words; a
        // word not in the list gives -1.
        int index = Array.IndexOf(Lexicon.BooleanWords, d);
        if (c)
        {
            return new 真値字句(index);
        }
        return new 偽値字句(index);
    }
}

[TokenKind(PhraseTypes.真値字句)]
public class 真値字句 : 真偽値字句
{
    public override PhraseTypes PhraseType => PhraseTypes.真値字句;

    internal 真値字句(int c) : base(c)
    {
    }
}

[TokenKind(PhraseTypes.偽値字句)]
public class 偽値字句 : 真偽値字句
{
    public override PhraseTypes PhraseType => PhraseTypes.偽値字句;

    internal 偽値字句(int c) : base(c)
    {
    }
}
