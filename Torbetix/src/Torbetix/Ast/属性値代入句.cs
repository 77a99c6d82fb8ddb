/*
 * Pairs a member-name token with a value phrase and keeps both in a two-element child array, name
 * first. Replace updates the child array through PPhrase.Replace and then the value field, so both
 * views follow a replaced value phrase.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「幅:100」のように、初期属性値の並びの中で属性に値を代入する句です。
    /// </summary>
    public class 属性値代入句 : Torbetix.Ast.PhraseContainer
    {
        /// <summary>
        /// 代入先の属性名の字句です。
        /// </summary>
        private readonly Torbetix.Ast.Token _MemberName;

        /// <summary>
        /// 代入する値の句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _AssignValue;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal 属性値代入句(Torbetix.Ast.Token memberName, Torbetix.Ast.IPhrase assignValue)
        {
            this._MemberName = memberName;
            this._AssignValue = assignValue;
            // No separator phrase is stored, so Phrases always has exactly two entries: index 0 is
            // the name token, index 1 the value.
            this._文句 = new Torbetix.Ast.IPhrase[] { memberName, assignValue };
        }

        /// <summary>
        /// 代入先の属性名の字句を参照します。
        /// </summary>
        public Torbetix.Ast.Token MemberName
        {
            get { return this._MemberName; }
        }

        /// <summary>
        /// 代入する値の句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase AssignValue
        {
            get { return this._AssignValue; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.属性値代入句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            // Only the value field is re-pointed here; _MemberName is readonly and keeps the token
            // it was built with.
            if (this._AssignValue == oldPhrase) this._AssignValue = newPhrase;
        }
    }
}
