/*
 * Keeps host services in registration order and finds them by type. Lookup is a linear scan that
 * returns the first service assignable to the requested type, so a service that implements several
 * interfaces answers for each of them. When nothing matches, the default value is returned, which
 * is null for reference types.
 */
using System.Collections.Generic;

namespace Torbetix
{
    /// <summary>
    /// スクリプトを実行するホスト（ScriptEngine、QualetroCallSite）の基本クラスです。
    /// 登録されたサービスを型で取り出せます。
    /// </summary>
    public abstract class IreHost
    {
        /// <summary>
        /// 登録されたサービス（登録順）
        /// </summary>
        protected readonly List<IIreHostService> services = new List<IIreHostService>();

        /// <summary>
        /// サービスを登録します。先に登録したサービスが優先されます。
        /// </summary>
        public void AddService(IIreHostService service)
        {
            services.Add(service);
        }

        /// <summary>
        /// 指定した型のサービスのうち、最初に登録されたものを返します。見つからない場合は既定値を返します。
        /// </summary>
        public T GetSerivce<T>() where T : IIreHostService
        {
            foreach (IIreHostService service in services)
            {
                if (service is T found)
                {
                    return found;
                }
            }
            return default(T);
        }
    }
}
