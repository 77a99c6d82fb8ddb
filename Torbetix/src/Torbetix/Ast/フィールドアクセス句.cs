/*
 * Represents reading or assigning a field of a user-defined type, as in Aの名前. The field definition
 * is resolved before construction and fixes the phrase's type. The receiver and the name token are
 * kept alongside the full token list.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aの名前」のように、ユーザ定義の種類のフィールドにアクセスする句です。
    /// </summary>
    public class フィールドアクセス句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase, Torbetix.Ast.IAssignablePhrase
    {
        /// <summary>
        /// アクセスするフィールドです。
        /// </summary>
        private readonly Torbetix.Ast.フィールド変数定義 _FieldVariable;

        /// <summary>
        /// フィールドをもつオブジェクトの句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Receiver;

        /// <summary>
        /// フィールド名の字句です。
        /// </summary>
        private readonly Torbetix.Ast.変数字句 _NameToken;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal フィールドアクセス句(Torbetix.Ast.フィールド変数定義 fieldVariable, Torbetix.Ast.IPhrase receiver, Torbetix.Ast.変数字句 nameToken, Torbetix.Ast.IPhrase[] phrases)
        {
            // The field definition alone decides the type. The name token is only stored and is
            // not exposed by any member.
            this._FieldVariable = fieldVariable;
            this._Receiver = receiver;
            this._NameToken = nameToken;
            this._文句 = phrases;
        }

        /// <summary>
        /// アクセスするフィールドを参照します。
        /// </summary>
        public Torbetix.Ast.フィールド変数定義 FieldVariable
        {
            get { return this._FieldVariable; }
        }

        /// <summary>
        /// フィールドをもつオブジェクトの句を参照します。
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
            get { return PhraseTypes.フィールドアクセス句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            // The field and name token are readonly, so only the receiver reference follows the
            // replacement.
            if (this._Receiver == oldPhrase) this._Receiver = newPhrase;
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // The type does not depend on the receiver, so replacing the receiver leaves GetPType
            // unchanged.
            return this._FieldVariable.ValueType;
        }
    }
}
