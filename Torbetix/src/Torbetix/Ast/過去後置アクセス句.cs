/*
 * A two-part phrase made of a receiver and a member. Text, Range and hit testing come from those
 * two phrases in that order.
 */
using System.Xml.Serialization;
using System.Diagnostics;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    public class 過去後置アクセス句 : PhraseContainer
    {
        /// <summary>
        /// This array is hidden from the debugger view. The two properties expose its entries.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPhrase[] phrases;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="receiver"></param>
        /// <param name="member"></param>
        internal 過去後置アクセス句(IPhrase receiver, IPhrase member)
        {
            // The array and the properties are set from the same arguments. A Replace that writes
            // into the array does not change the properties.
            this.phrases = new IPhrase[] { receiver, member };
            this.ReceiverPhrase = receiver;
            this.MemberPhrase = member;
        }

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases => this.phrases;

        /// <summary>
        /// レシーバー句。
        /// </summary>
        public IPhrase ReceiverPhrase { get; }

        /// <summary>
        /// メンバー句。
        /// </summary>
        public IPhrase MemberPhrase { get; }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.過去後置アクセス句;

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            // Unlike the base ToString, this leaves out the range.
            return $"{this.Text}({this.GetType().Name})";
        }
    }
}
