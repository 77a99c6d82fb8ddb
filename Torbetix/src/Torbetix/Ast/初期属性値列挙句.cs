/*
 * A phrase container whose children are exactly the array passed to the constructor; the array is
 * stored as a reference and returned by Phrases, so every holder of it sees the same elements.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「(幅=100, 高さ=50)」のように、作成するオブジェクトの設定項目の初期値を並べた句です。
    /// </summary>
    public class 初期属性値列挙句 : Torbetix.Ast.PhraseContainer
    {
        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal 初期属性値列挙句(Torbetix.Ast.IPhrase[] phrases)
        {
            this._文句 = phrases;
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.設定項目初期値列挙句; }
        }
    }
}
