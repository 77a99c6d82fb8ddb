using Torbetix.TypeModel;
using System;
using System.Diagnostics;

namespace Torbetix.Ast
{
    /// <summary>
    /// 左辺と右辺を持つ、日本語で表現された条件句を表します。
    /// </summary>
    public class 日本語条件句 : Torbetix.Ast.PhraseContainer, IConditionPhrase, IProduireClass
    {
        /// <summary>
        /// 数式を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPhrase[] 数式;

        /// <summary>
        /// 左辺句への参照を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPhrase 左辺当初;

        /// <summary>
        /// 右辺句への参照を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPhrase 右辺当初;

        /// <summary>
        /// 数式と左辺、右辺から初期化します。
        /// </summary>
		internal 日本語条件句(IPhrase[] phrases, IPhrase leftPhrase, IPhrase rightPhrase)
        {
            // The whole formula and the two sides are kept separately; the sides are expected to
            // be members of the formula but this is not checked.
            this.数式 = phrases;
            this.左辺当初 = leftPhrase;
            this.右辺当初 = rightPhrase;
        }

        /// <summary>
        /// All phrases which are comprising this phrase.
        /// </summary>
        ///<returns>All phrases which are comprising this phrase.</returns>
		public override IPhrase[] Phrases
        {
            get { return this.数式; }
        }

        /// <summary>
        /// 左辺の句を参照します。
        /// </summary>
        ///<returns>左辺の句</returns>
        [設定項目()]
		public IPhrase 左辺
        {
            get { return this.左辺当初; }
        }

        /// <summary>
        /// 右辺の句を参照します。
        /// </summary>
        ///<returns>右辺の句</returns>
        [設定項目()]
		public IPhrase 右辺
        {
            get { return this.右辺当初; }
        }

        /// <summary>
        /// 文を作る文字列の配列を取得します。
        /// </summary>
        public IPhrase[] Formula
        {
            // Returns the same array as Phrases.
            get { return this.数式; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.日本語条件句; }
        }

        public override PType GetPType()
        {
            // Always Boolean, whatever the operand types.
            return Torbetix.TypeModel.PluginManager.ConvertType(WKTypes.Boolean);
        }

        public override String ToString()
        {
            return String.Format("{0}({1})", this.Text, this.GetType().Name);
        }
    }
}
