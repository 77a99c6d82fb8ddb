/*
 * Represents a conversion written with an arrow, as in 値→種類. The constructor builds the token list
 * itself and leaves out the target when none is written. The phrase's type is the target's type,
 * so a cast with no target has no type.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「値→種類」のように、値を指定した種類に変換する句です。
    /// </summary>
    public class キャスト句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// 変換する値の句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Expression;

        /// <summary>
        /// 変換先の種類の句です。書かれていないときはnullです。
        /// </summary>
        private Torbetix.Ast.IPhrase _Target;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal キャスト句(Torbetix.Ast.IPhrase source, Torbetix.Ast.IPhrase arrow, Torbetix.Ast.IPhrase target)
        {
            this._Expression = source;
            this._Target = target;
            // With no target the token list has two entries, source and arrow; otherwise it has
            // three. Phrases therefore never contains a null entry.
            this._文句 = target == null
                ? new Torbetix.Ast.IPhrase[] { source, arrow }
                : new Torbetix.Ast.IPhrase[] { source, arrow, target };
        }

        /// <summary>
        /// 変換する値の句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase Expression
        {
            get { return this._Expression; }
        }

        /// <summary>
        /// 変換先の種類を取得します。変換先が書かれていないときはnullです。
        /// </summary>
        public PType CastPType
        {
            // This is evaluated on each access through the target phrase, so a target swapped in
            // by Replace is picked up.
            get { return this._Target?.GetPType(); }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.キャスト句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            // Both references are checked separately. The arrow lives only in the token list.
            if (this._Expression == oldPhrase) this._Expression = newPhrase;
            if (this._Target == oldPhrase) this._Target = newPhrase;
        }

        public override PType GetPType()
        {
            // The cast has the type it converts to.
            return this.CastPType;
        }
    }
}
