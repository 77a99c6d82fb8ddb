/*
 * Writes each error message to standard error and always returns true, whereas
 * DefaultMessageNotifier returns false after the same write.
 */
namespace Torbetix
{
    /// <summary>
    /// コンソールにエラーを表示する通知サービス。コンパイルしたプログラムが名前から作るので、引数なしで作れます。
    /// </summary>
    public class ConsoleMessageNotifier : IMessageNotifier
    {
        /// <summary>
        /// エラーを標準エラー出力に書き出します。
        /// </summary>
        public bool ShowError(string メッセージ)
        {
            System.Console.Error.WriteLine(メッセージ);
            return true;
        }
    }
}
