/*
 * Represents a name with two spellings: Text is what the source shows, and ActualText is the name
 * used as the actual value. They can differ only when built from an IdentName; the other
 * constructors set both to the same string. A name can also be built by joining the texts of
 * several phrases, with its range taken from the whole collection.
 */
using System.Text;

namespace Torbetix.Ast
{
    /// <summary>
    /// 手順名や種類名など、名前として書かれた句を表現。
    /// </summary>
    public class 名前句 : PhraseBase
    {
        private readonly string text;
        private readonly string name;
        private readonly CodeRange range;
        private readonly bool isQuoted;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="text">名前の文字列</param>
        /// <param name="range">コード上の範囲</param>
        public 名前句(string text, CodeRange range)
        {
            this.text = text;
            this.name = text;
            this.range = range;
        }

        /// <summary>
        /// 解析した識別名から作成します。囲まれた名前では、囲いを除いた名前を実体とします。
        /// </summary>
        public 名前句(IdentName ident)
        {
            this.text = ident.Text;
            this.name = ident.Name;
            this.range = ident.Range;
            // Quoting is recognised by the runtime type of the IdentName alone; the other two
            // constructors leave isQuoted false.
            this.isQuoted = ident is QuotedIdentName;
        }

        /// <summary>
        /// 複数の字句をつなげた名前から作成します。
        /// </summary>
        public 名前句(PhraseCollection phrases)
        {
            StringBuilder sb = new StringBuilder();
            // Texts are appended with no separator, so phrases A and B give the name AB.
            foreach (IPhrase phrase in phrases)
            {
                sb.Append(phrase.Text);
            }
            this.text = sb.ToString();
            this.name = this.text;
            this.range = phrases.GetRange();
        }

        /// <summary>
        /// 囲まれた名前であるかを取得します。
        /// </summary>
        public bool IsQuoted => isQuoted;

        /// <summary>
        /// 表示中のテキスト。
        /// </summary>
        public override string Text => text;

        /// <summary>
        /// 実体としての名前。
        /// </summary>
        public override string ActualText => name;

        /// <summary>
        /// コード上の範囲。
        /// </summary>
        public override CodeRange Range => range;

        /// <summary>
        /// 文節種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.NamePhrase;
    }
}
