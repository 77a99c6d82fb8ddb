/*
 * Writes each error message to standard error and always returns false, unlike
 * ConsoleMessageNotifier, which returns true after the same write.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 既定のエラー通知。ほかに通知先が登録されていないとき、エラーメッセージを標準エラー出力へ書き出します。
    /// </summary>
    internal class DefaultMessageNotifier : IMessageNotifier
    {
        public DefaultMessageNotifier(IreHost host)
        {
        }

        /// <summary>
        /// 書き出したあとは実行を続けないので、常に false を返します。
        /// </summary>
        public bool ShowError(string メッセージ)
        {
            Console.Error.WriteLine(メッセージ);
            return false;
        }
    }
}
