/*
 * Represents a helper phrase inserted for editing. It is a token whose text is exactly the string
 * given at construction, and that text never changes.
 */
namespace Torbetix.Ast
{
    /// <summary>
    /// 編集を補助するための語句を表現する「Torbetix.Ast.ICodeElement」文です。
    /// </summary>
    public class スニペット文 : Torbetix.Ast.Token
    {
        private string _Text;
        internal スニペット文(string text)
        {
            this._Text = text;
        }

        /// <summary>
        /// 入力された文字列を取得します。
        /// </summary>
        public override string Text
        {
            get { return this._Text; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.スニペット文; }
        }
    }
}
