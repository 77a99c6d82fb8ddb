using System.Diagnostics;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 起動したプログラムのプロセスを表します。
    /// </summary>
    [説明("起動したプログラムのプロセスを表すオブジェクトです。")]
    public class プロセス : IProduireClass
    {
        private readonly Process process;

        private プロセス(Process process)
        {
            this.process = process;
        }

        /// <summary>
        /// 起動したプロセスからプロセスオブジェクトを作成します。
        /// </summary>
        /// <param name="process">起動したプロセス</param>
        /// <returns>プロセスオブジェクト。プロセスが起動されなかった場合はnull</returns>
        internal static プロセス Create(Process process)
        {
            // Process.Start gives null when no new process was started (for example when an
            // existing one handled the file), so there is nothing to wrap.
            if (process == null)
            {
                return null;
            }
            return new プロセス(process);
        }
    }
}
