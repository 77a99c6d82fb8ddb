/*
 * A string constant kept as its opening quote, inner text, closing quote and source range. Text
 * rebuilds the quoted form. ActualText lazily converts newlines in the inner text only, using
 * 文字列字句片.UnescapeNewLines, and caches the result.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 文字列定数を表現。
    /// </summary>
    public class 文字列定数句 : PhraseBase, IConstantPhrase, IProduireClass
    {
        /// <summary>
        /// 文字列。開始。
        /// </summary>
        internal readonly string startQuote;

        /// <summary>
        /// 文字列。中身。
        /// </summary>
        internal readonly string innerText;

        /// <summary>
        /// 文字列。終了。
        /// </summary>
        internal readonly string endQuote;

        /// <summary>
        /// The range is taken from the caller and is not computed from the parts.
        /// </summary>
        private readonly CodeRange _range;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 文字列定数句(string start, IPhrase inner, string end, CodeRange range)
        {
            // Only the text of the inner phrase is kept, so a null inner phrase fails here.
            this.startQuote = start;
            this.innerText = inner.Text;
            this.endQuote = end;
            this._range = range;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 文字列定数句(string start, string inner, string end, CodeRange range)
        {
            this.startQuote = start;
            this.innerText = inner;
            this.endQuote = end;
            this._range = range;
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public 文字列定数句(string start, string end, CodeRange range)
        {
            // No inner text: Text is just the two quotes and ActualText is "".
            this.startQuote = start;
            this.innerText = null;
            this.endQuote = end;
            this._range = range;
        }

        /// <summary>
        /// 実際のテキスト。
        /// </summary>
        public override string ActualText
        {
            get
            {
                // A null innerText converts to "", so the cached value is always a string.
                if (this._actText == null)
                {
                    this._actText = 文字列字句片.UnescapeNewLines(this.innerText);
                }
                return this._actText;
            }
        }
        /// <summary>
        /// This stays null until ActualText is first read.
        /// </summary>
        private string _actText;

        /// <summary>
        /// 表示中のテキスト。
        /// </summary>
        public override string Text
        {
            get
            {
                // Quotes are included. For example, start '"', inner "ab" and end '"' give
                // "\"ab\"".
                if (this.innerText != null)
                {
                    return this.startQuote + this.innerText + this.endQuote;
                }
                else
                {
                    return this.startQuote + this.endQuote;
                }
            }
        }

        /// <summary>
        /// 字句の範囲。
        /// </summary>
        public override CodeRange Range => this._range;

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.文字列定数句;

        /// <summary>
        /// データ型。
        /// </summary>
        public override PType GetPType() => PluginManager.ConvertType(WKTypes.String);

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            // Unlike the base ToString, this leaves out the range.
            return $"{Text}({GetType().Name})";
        }
    }
}
