/*
 * Represents a condition that compares a 複文句 on the left with a right-hand phrase, using a given
 * comparison kind. All parts are set at construction, and the condition always has Boolean type.
 */
using Torbetix.TypeModel;
using Torbetix.CoreLibrary;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 複文句と右辺の句を比較する条件句です。
    /// </summary>
    public class 複文条件句 : Torbetix.Ast.PhraseContainer
    {
        /// <summary>
        /// 左辺句への参照を格納します。
        /// </summary>
        public readonly Torbetix.Ast.複文句 Former;

        /// <summary>
        /// 右辺句への参照を格納します。
        /// </summary>
		public readonly IPhrase RightPhrase;

        /// <summary>
        /// フレーズのコレクションです。
        /// </summary>
        ///<returns>フレーズのコレクション</returns>
        private readonly IPhrase[] _Phrases;
        /// <summary>
        /// The comparison kind is passed in by the creator, not read from a token.
        /// </summary>
        public readonly OperatorTypes CompareType;

        /// <summary>
        /// フレーズのコレクションです。
        /// </summary>
        ///<returns>フレーズのコレクション</returns>
		public override IPhrase[] Phrases
        {
            get { return this._Phrases; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.複文条件句; }
        }

        internal 複文条件句(Torbetix.Ast.複文句 phrase, IPhrase rightPhrase, OperatorTypes type, IPhrase[] phrases)
        {
            this.Former = phrase;
            this.RightPhrase = rightPhrase;
            this.CompareType = type;
            this._Phrases = phrases;
        }

        public override PType GetPType()
        {
            // Boolean, converted through PluginManager, whatever the compared types are.
            return Torbetix.TypeModel.PluginManager.ConvertType(WKTypes.Boolean);
        }
    }
}
