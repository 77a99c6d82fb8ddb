/*
 * Represents an ordinal followed by a verb, as in 3番目を〜する. The ordinal becomes the only complement
 * of the verb's prototype, and it is also kept for direct access.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「3番目を〜する」のように、序数詞に動詞を続けた句です。
    /// </summary>
    public class OrdinalVerbPhrase : PrototypeBasePhrase
    {
        /// <summary>
        /// 序数詞の句です。
        /// </summary>
        private readonly IPhrase _Ordinal;

        internal OrdinalVerbPhrase(IPhrase ordinal, 動詞字句 verb, IPhrase[] phrases, PType scope)
            : base(verb, new ComplementContainer(new IPhrase[] { ordinal }, verb.PVerb), phrases, scope)
        {
            // The ordinal is stored separately because the base exposes complements only through
            // the prototype interface and a protected property.
            this._Ordinal = ordinal;
        }

        /// <summary>
        /// 序数詞の句を取得します。
        /// </summary>
        public IPhrase OrdinalPhrase
        {
            get { return this._Ordinal; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.OrdinalVerb; }
        }
    }
}
