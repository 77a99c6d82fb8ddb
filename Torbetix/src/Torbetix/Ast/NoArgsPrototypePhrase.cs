/*
 * Represents a call prototype made of a verb alone. It gives the shared prototype base an empty
 * complement set built for that verb and a token list holding only the verb.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「〜する」のように、引数のない手順呼出しの原型を表す句です。
    /// </summary>
    public class NoArgsPrototypePhrase : PrototypeBasePhrase
    {
        public NoArgsPrototypePhrase(動詞字句 verb, PType scope)
            : base(verb, new ComplementContainer(new IPhrase[0], verb.PVerb), new IPhrase[] { verb }, scope)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.NoArgsProcedureCallPhrase; }
        }
    }
}
