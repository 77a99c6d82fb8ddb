/*
 * Represents one condition of a switch-like branch: a value to compare plus a condition tail token
 * that decides the comparison. The comparison kind is not stored; it is read from the tail token
 * on each access. The full phrase list is exposed unchanged through Phrases.
 */
using System;
using System.Diagnostics;

namespace Torbetix.Ast
{
    /// <summary>
    /// 比較対象の値と条件末尾字句からなる条件句です。
    /// </summary>
    public class SwitchConditionPhrase : Torbetix.Ast.PhraseContainer
    {
        /// <summary>
        /// 数式を格納します。
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Torbetix.Ast.IPhrase[] 数式;

        /// <summary>
        /// 左辺句への参照を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase _左辺;

        /// <summary>
        /// 末尾を格納します。
        /// </summary>
        private readonly Torbetix.Ast.条件末尾字句 末尾;

        /// <summary>
        /// 「Torbetix.Ast.SwitchConditionPhrase」クラスを初期化して、内部を利用可能にします。 
        /// </summary>
		internal SwitchConditionPhrase(Torbetix.Ast.IPhrase[] phrases, Torbetix.Ast.IPhrase ValuePhrase, Torbetix.Ast.条件末尾字句 tailToken)
        {

            // All three are stored as given and never changed, so every property reads the values
            // fixed here.
            this.数式 = phrases;
            this._左辺 = ValuePhrase;
            this.末尾 = tailToken;
        }

        /// <summary>
        /// この句を構成することばを取得します。
        /// </summary>
        ///<returns>この句を構成することば</returns>
		public override IPhrase[] Phrases
        {
            get { return this.数式; }
        }

        /// <summary>
        /// 「ある値」部分の、句を参照します。
        /// </summary>
        ///<returns>比較対象の値</returns>
		public IPhrase ValuePhrase
        {
            get { return this._左辺; }
        }

        /// <summary>
        /// 条件末尾字句を取得します。
        /// </summary>
        public 条件末尾字句 SuffixToken
        {
            get { return this.末尾; }
        }

        /// <summary>
        /// 演算子の種類を取得します。
        /// </summary>
        public OperatorTypes CompareType
        {
            // Delegated to the tail token, so a phrase built with a null tail token throws here.
            get { return 末尾.CompareType; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.SwitchConditionPhrase; }
        }

        public override string ToString()
        {
            // Formats as text(TypeName).
            return String.Format("{0}({1})", this.Text, this.GetType().Name);
        }
    }
}
