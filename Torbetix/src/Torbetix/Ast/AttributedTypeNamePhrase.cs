using Torbetix.TypeModel;
using System;
using System.Linq;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「幅=100、高さ=50のボタン」のように、設定項目の初期値を添えた種類名の句です。
    /// </summary>
    public class AttributedTypeNamePhrase : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// 種類名の字句です。
        /// </summary>
        private readonly Torbetix.Ast.IPTypeToken _TypeToken;

        /// <summary>
        /// 初期値の並びです。
        /// </summary>
        private readonly Torbetix.Ast.初期属性値列挙句 _Assigns;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal AttributedTypeNamePhrase(Torbetix.Ast.IPTypeToken typeToken, Torbetix.Ast.IPhrase[] phrases)
        {
            this._TypeToken = typeToken;
            this._文句 = phrases;
            // A list already read as initial values is used as it is; otherwise every phrase
            // but the type name makes up the list.
            this._Assigns = phrases.OfType<Torbetix.Ast.初期属性値列挙句>().FirstOrDefault()
                ?? new Torbetix.Ast.初期属性値列挙句(phrases.Where(phrase => phrase != typeToken).ToArray());
        }

        /// <summary>
        /// 種類名の字句を参照します。
        /// </summary>
        public Torbetix.Ast.IPTypeToken TypeToken
        {
            get { return this._TypeToken; }
        }

        /// <summary>
        /// 種類名の句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase TypePhrase
        {
            get { return this._TypeToken; }
        }

        /// <summary>
        /// 設定項目の初期値の並びを参照します。
        /// </summary>
        public Torbetix.Ast.初期属性値列挙句 Assigns
        {
            get { return this._Assigns; }
        }

        /// <summary>
        /// 作成する種類です。
        /// </summary>
        public Torbetix.TypeModel.PType ProduireType
        {
            get { return this._TypeToken.ProduireType; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.AttributedTypeName; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            return this.ProduireType;
        }
    }
}
