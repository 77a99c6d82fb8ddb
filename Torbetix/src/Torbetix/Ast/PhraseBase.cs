using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 抽象句。
    /// </summary>
    public abstract class PhraseBase : IPhrase
    {
        /// <summary>
        /// 表示中のテキスト。
        /// </summary>
        public abstract string Text { get; }

        /// <summary>
        /// 字句の範囲。
        /// </summary>
        public abstract CodeRange Range { get; }

        /// <summary>
        /// 文節種類。
        /// </summary>
        public abstract PhraseTypes PhraseType { get; }

        #region 自動実装

        /// <summary>
        /// データ型。
        /// </summary>
        public virtual PType GetPType() => null;

        /// <summary>
        /// 実際のテキスト。
        /// </summary>
        public virtual string ActualText => Text;

        /// <summary>
        /// 表示するテキスト。
        /// </summary>
        public virtual string DisplayText => Text;

        /// <summary>
        /// テキストの文字数。
        /// </summary>
        public int TextLength => Range.Length;

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString() => $"{Text}({GetType().Name})@{Range}";

        #endregion
    }
}
