using System;
using System.Xml.Serialization;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 符号付きの句を表現。
    /// </summary>
    public class 符号付き句 : IPhrase
    {
        /// <summary>
        /// 符号。
        /// </summary>
        public readonly IPhrase Prefix;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="op"></param>
        /// <param name="r"></param>
        /// <param name="phrases"></param>
        internal 符号付き句(IPhrase op, IPhrase r, IPhrase[] phrases)
        {
            // Phrases is kept as given, while Text and Range are computed from Prefix and Expr
            // only, so the two can differ.
            this.Prefix = op;
            this.Expr = r;
            this.Phrases = phrases;
        }

        /// <summary>
        /// 符号が付く式。
        /// </summary>
        public readonly IPhrase Expr;

        /// <summary>
        /// 句の配列。
        /// </summary>
        public readonly IPhrase[] Phrases;

        /// <summary>
        /// デバッグテキスト。
        /// </summary>
        public override string ToString()
        {
            // Unlike the other phrases, this debug text leaves out the range.
            return $"{this.Text}({this.GetType().Name})";
        }

        #region 自動実装

        /// <summary>
        /// 実際のテキスト。
        /// </summary>
        public virtual string ActualText => Text;

        /// <summary>
        /// 表示するテキスト。
        /// </summary>
        public string DisplayText => Text;

        /// <summary>
        /// 表示中のテキスト。
        /// </summary>
        public string Text => PPhrase.JoinText(Prefix, Expr);

        /// <summary>
        /// テキストの文字数。
        /// </summary>
        public int TextLength => Range.Length;

        /// <summary>
        /// 字句の範囲。
        /// </summary>
        public CodeRange Range => PPhrase.GetRange(Prefix, Expr);

        /// <summary>
        /// 文節種類。
        /// </summary>
        public PhraseTypes PhraseType => PhraseTypes.符号付き句;

        /// <summary>
        /// データ型。
        /// </summary>
        public PType GetPType() => Expr.GetPType();

        #endregion
    }
}
