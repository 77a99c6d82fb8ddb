/*
 * Holds the message and optional title for a prompt. The implicit conversion lets a plain string
 * be passed wherever a PromptInfo is expected, and leaves Title null.
 */
namespace Torbetix
{
    /// <summary>
    /// プロンプトの情報を表します。
    /// </summary>
    public class PromptInfo
    {
        /// <summary>
        /// 問い合わせメッセージを表します。
        /// </summary>
        public string Message;

        /// <summary>
        /// プロンプトウィンドウの表題を表します。
        /// </summary>
        public string Title;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PromptInfo(string message)
        {
            this.Message = message;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PromptInfo(string message, string title)
        {
            this.Message = message;
            this.Title = title;
        }

        public static implicit operator PromptInfo(string message)
        {
            return new PromptInfo(message);
        }
    }
}
