/*
 * A string built from several parts. The first and last parts are treated as delimiters and left
 * out of ActualText. The parts in between contribute their values, except enclosures, which
 * contribute their raw text.
 */
using System.Text;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 文字列定数を表現。
    /// </summary>
    [種類(ClassLoadMode.Explicit)]
    public class 連結文字列句 : PhraseContainer, IConstantPhrase, IProduireClass
    {
        /// <summary>
        /// A copy taken at construction time, so later changes to the source collection do not
        /// affect this phrase.
        /// </summary>
        internal readonly IPhrase[] parts;
        internal 連結文字列句(PhraseCollection phrases)
        {
            this.parts = phrases.ToArray();
        }

        /// <summary>
        /// 句要素。
        /// </summary>
        public override IPhrase[] Phrases => this.parts;

        /// <summary>
        /// 実際のテキスト。
        /// </summary>
        public override string ActualText
        {
            get
            {
                var sb = new System.Text.StringBuilder();
                // Indexes 1 through Length−2 are used, so fewer than three parts give "".
                for (int i = 1; i < this.parts.Length - 1; i++)
                {
                    // An enclosure keeps its brackets. For example, parts [q, a, (b), q] give a's
                    // ActualText followed by "(b)".
                    if (囲い句.IsEnclosure(this.parts[i]))
                    {
                        sb.Append(this.parts[i].Text);
                    }
                    else
                    {
                        sb.Append(this.parts[i].ActualText);
                    }
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.連結文字列句;

        /// <summary>
        /// データ型。
        /// </summary>
        public override PType GetPType() => PluginManager.ConvertType(WKTypes.String);

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            // This returns the full text, delimiters included, without type or range.
            return this.Text;
        }
    }
}
