/*
 * Represents access to a property of an object, for reading or as an assignment target. It records
 * the resolved property info, the receiver phrase and the name token, plus the full child array
 * built by the caller. Its type is taken from the property's value type, so typing the expression
 * needs no evaluation. Replace keeps the child array and the receiver field in step; the property
 * info and the name token stay fixed.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aの幅」のように、オブジェクトの設定項目にアクセスする句です。
    /// </summary>
    public class 設定項目アクセス句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase, Torbetix.Ast.IAssignablePhrase
    {
        /// <summary>
        /// アクセスする設定項目です。
        /// </summary>
        private readonly Torbetix.TypeModel.IPPropertyInfo _PropertyInfo;

        /// <summary>
        /// 設定項目をもつオブジェクトの句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Receiver;

        /// <summary>
        /// 設定項目名の字句です。
        /// </summary>
        private readonly Torbetix.Ast.設定項目名字句 _NameToken;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal 設定項目アクセス句(Torbetix.TypeModel.IPPropertyInfo propertyInfo, Torbetix.Ast.IPhrase receiver, Torbetix.Ast.設定項目名字句 nameToken, Torbetix.Ast.IPhrase[] phrases)
        {
            this._PropertyInfo = propertyInfo;
            this._Receiver = receiver;
            this._NameToken = nameToken;
            // The child array is supplied separately and is not checked against receiver and
            // nameToken, so Replace only finds the receiver in the array if the caller put it
            // there.
            this._文句 = phrases;
        }

        /// <summary>
        /// アクセスする設定項目を参照します。
        /// </summary>
        public Torbetix.TypeModel.IPPropertyInfo PropertyInfo
        {
            get { return this._PropertyInfo; }
        }

        /// <summary>
        /// 設定項目をもつオブジェクトの句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase ReceiverPhrase
        {
            get { return this._Receiver; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.設定項目アクセス句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            if (this._Receiver == oldPhrase) this._Receiver = newPhrase;
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // Read straight from the property info, so a phrase built with a null property info
            // throws here.
            return this._PropertyInfo.ValueType;
        }
    }
}
