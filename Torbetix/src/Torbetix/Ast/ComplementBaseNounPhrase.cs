/*
 * A call phrase whose arguments come from an already built ComplementContainer, with an optional
 * noun written before the complements. PrototypeBasePhrase receives the verb, the container, the
 * raw phrases and the scope.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 助詞の付いた補語に名詞手順を続けた為格句です。
    /// </summary>
    public class ComplementBaseNounPhrase : PrototypeBasePhrase
    {
        /// <summary>
        /// 補語の前に書かれた名詞の句です。ないときはnullです。
        /// </summary>
        private readonly IPhrase _Noun;

        internal ComplementBaseNounPhrase(ComplementContainer complements, IPhrase noun, 動詞字句 verb, IPhrase[] phrases, PType scope)
            : base(verb, complements, phrases, scope)
        {
            this._Noun = noun;
        }

        /// <summary>
        /// 空白を除いた文句を取得します。
        /// </summary>
        public IPhrase[] ActualPhrases
        {
            // FindAll builds a new array on every read, keeping source order and dropping only
            // whitespace and newline phrases.
            get { return Array.FindAll(this.Phrases, phrase => !PPhrase.IsWhiteSpaceNewLine(phrase)); }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ComplementBaseNoun; }
        }
    }
}
