/*
 * Represents the whitespace at the start of a line as a statement. It wraps a 空白字句 and takes its
 * range, text and length straight from that token, holding no state of its own.
 */
namespace Torbetix.Ast
{
    /// <summary>
    /// 構文木の文を提供する「Torbetix.Ast.ICodeElement」です。行頭に存在する空白文字の文をあらわします。
    /// </summary>
    public sealed class インデント空白 : Torbetix.Ast.IStatement
    {
        /// <summary>
        /// 空白句を格納します。
        /// </summary>
        private readonly 空白字句 _空白;

        /// <summary>
        /// 「Torbetix.Ast.インデント空白」クラスを初期化して、内部を利用可能にします。
        /// </summary>
        ///<param name="空白">空白句</param>
        internal インデント空白(空白字句 空白)
        {
            this._空白 = 空白;
        }

        public PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.インデント空白;
            }
        }

        public CodeRange Range
        {
            get
            {
                return this._空白.Range;
            }
        }

        public string Text
        {
            get
            {
                return this._空白.Text;
            }
        }

        public int TextLength
        {
            get
            {
                return this._空白.TextLength;
            }
        }
    }
}
