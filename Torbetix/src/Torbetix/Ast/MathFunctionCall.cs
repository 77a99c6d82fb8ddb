using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「A(1)」の形で書かれた名詞手順を、括弧の中を引数として呼び出す原型です。
    /// </summary>
    public class MathFunctionCall : PrototypeBasePhrase
    {
        internal MathFunctionCall(MathFunctionStylePhrase phrase)
            // The function name is a base noun phrase; its verb is called with the bracket's
            // elements as the arguments.
            : this(phrase, (phrase.FunctionName as BaseNounPhrase).動詞字句)
        {
        }

        private MathFunctionCall(MathFunctionStylePhrase phrase, 動詞字句 verb)
            : base(verb, new ComplementContainer(phrase.GetElements(), verb.PVerb), phrase.Phrases, null)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.MathFunctionStyle; }
        }
    }
}
