/*
 * Holds a comma-separated list, as in 1, 2, 3, with all its tokens. It returns only the items by
 * dropping commas and whitespace or newline phrases.
 */
using Torbetix.TypeModel;
using System;
using System.Linq;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「1, 2, 3」のように、カンマで区切って並べた句です。
    /// </summary>
    public class カンマ列挙句 : Torbetix.Ast.PhraseContainer
    {
        /// <summary>
        /// カンマを含むすべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal カンマ列挙句(Torbetix.Ast.IPhrase[] phrases)
        {
            this._文句 = phrases;
        }

        /// <summary>
        /// カンマと空白を除いた要素の句を返します。
        /// </summary>
        public Torbetix.Ast.IPhrase[] GetElements()
        {
            // For the tokens 1, comma, space, 2 this gives two elements. A list with only
            // separators gives an empty array.
            return this._文句.Where(phrase => !(phrase is カンマ字句) && !PPhrase.IsWhiteSpaceNewLine(phrase)).ToArray();
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.カンマ列挙句; }
        }
    }
}
