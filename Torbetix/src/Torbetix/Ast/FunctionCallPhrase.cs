using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「名前(引数)」のように、関数の形で書かれた手順呼出しの原型を表す句です。
    /// </summary>
    public class FunctionCallPhrase : PrototypeBasePhrase
    {
        internal FunctionCallPhrase(動詞字句 verb, IPhrase parameter, IPhrase[] phrases, PType scope)
            // A parameter that is not already a complement container is taken as the one default
            // argument.
            : base(verb, parameter as ComplementContainer
                ?? new ComplementContainer(parameter == null ? new IPhrase[0] : new IPhrase[] { parameter }, verb.PVerb), phrases, scope)
        {
        }

        /// <summary>
        /// 引数の補語を取得します。
        /// </summary>
        public ComplementContainer ParameterPhrase
        {
            get { return this.Arguments; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.MathFunctionStyle; }
        }
    }
}
