/*
 * A phrase enclosed in double quotes. It keeps the start and end marks and the inner phrases
 * through the 囲い句 base. Its ActualText uses the compacted inner phrase's Text rather than its
 * ActualText, and it is empty when there is no inner content.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 二重引用符で囲まれた句。
    /// </summary>
    [非表示]
    public class DoubleQuotedPhrase : 囲い句
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public DoubleQuotedPhrase(IPhrase start, IPhrase[] innerPhrases, IPhrase end)
            : base(start, innerPhrases, end)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public DoubleQuotedPhrase(IPhrase start, IPhrase innerPhrase, IPhrase end)
            : base(start, new IPhrase[] { innerPhrase }, end)
        {
        }

        /// <summary>
        /// 実際のテキスト。
        /// </summary>
        public override string ActualText => this.ActualPhrase != null ? this.ActualPhrase.Text : "";

        /// <summary>
        /// 入れ替え操作。
        /// </summary>
        internal new void IsEnclosure(IPhrase phrase)
        {
            // Each occurrence of the current ActualPhrase inside innerPhrases, including
            // occurrences nested in containers, is swapped for the given phrase through
            // PPhrase.Replace.
            PPhrase.Replace(this.innerPhrases, this.ActualPhrase, phrase);
        }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.DoubleQuoted;
    }
}
