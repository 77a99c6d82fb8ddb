/*
 * Represents member access on an object, as in AのB, and keeps the receiver, the member and the
 * full token list. Its type is the member's type. Replace keeps the token list and both references
 * in step. インデクサアクセス句 reuses the member slot to hold the key.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「AのB」のように、オブジェクトのメンバにアクセスする句です。
    /// </summary>
    public class ObjectAccessPhrase : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// アクセスされるオブジェクトの句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Receiver;

        /// <summary>
        /// メンバを表す句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Member;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        /// <summary>
        /// The receiver and member are held apart from the token list so callers need not find them
        /// by position. They are mutable only so that Replace can retarget them.
        /// </summary>
        internal ObjectAccessPhrase(Torbetix.Ast.IPhrase receiver, Torbetix.Ast.IPhrase member, Torbetix.Ast.IPhrase[] phrases)
        {
            this._Receiver = receiver;
            this._Member = member;
            this._文句 = phrases;
        }

        /// <summary>
        /// 句の並びから初期化します。最初の句がオブジェクト、最後の句がメンバになります。
        /// </summary>
        internal ObjectAccessPhrase(Torbetix.Ast.IPhrase[] phrases)
            : this(phrases[0], phrases[phrases.Length - 1], phrases)
        {
        }

        /// <summary>
        /// アクセスされるオブジェクトの句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase ReceiverPhrase
        {
            get { return this._Receiver; }
        }

        /// <summary>
        /// メンバを表す句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase MemberPhrase
        {
            get { return this._Member; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ObjectAccess; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            // Each reference is checked separately. When the array constructor is given a single
            // phrase, receiver and member are the same phrase, and both are replaced.
            if (this._Receiver == oldPhrase) this._Receiver = newPhrase;
            if (this._Member == oldPhrase) this._Member = newPhrase;
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // The access has the type of its member; the receiver only decides where it is found.
            return this._Member.GetPType();
        }
    }
}
