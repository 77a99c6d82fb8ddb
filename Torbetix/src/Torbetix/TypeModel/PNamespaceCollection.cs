/*
 * Indexes namespaces by full name and maps managed types to script types. A type lookup first
 * checks this collection's own table of non-plugin driver types, then asks each plugin namespace
 * in turn. RegisterDriverType picks where a mapping is stored from the driver type's namespace, so
 * TryGetType finds it either way. Converter lookup likewise scans the plugin namespaces and
 * returns the first match.
 */
using System.Collections.Generic;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// 完全な名称から名前空間を引ける名前空間の一覧
    /// </summary>
    public class PNamespaceCollection : Dictionary<string, IPNamespace>
    {
        /// <summary>
        /// プラグインでない名前空間の型(対応する種類)を結びつけた対応型の表
        /// </summary>
        private readonly Dictionary<System.Type, PType> driverTypes = new Dictionary<System.Type, PType>();

        /// <summary>
        /// 名前空間を追加します。
        /// </summary>
        public void Add(IPNamespace pNamespace)
        {
            // Keyed by FullName, so adding a second namespace with the same full name makes
            // Dictionary.Add throw.
            Add(pNamespace.FullName, pNamespace);
        }

        /// <summary>
        /// 名前空間の一覧を返します。
        /// </summary>
        public IPNamespace[] GetList()
        {
            // The array is a snapshot, so namespaces added later do not appear in it.
            var list = new IPNamespace[Count];
            Values.CopyTo(list, 0);
            return list;
        }

        /// <summary>
        /// プラグインの名前空間から、マネージ型に対応する型を探します。見つからなければnullを返します。
        /// </summary>
        public PType GetProduireType(System.Type type)
        {
            PType result;
            TryGetType(type, out result);
            return result;
        }

        /// <summary>
        /// 読み込み済みのプラグインの名前空間から、マネージ型に対応する型を探します。
        /// </summary>
        public bool TryGetType(System.Type type, out PType pType)
        {
            // The driver table is checked before any plugin. Among plugins, the first one in
            // dictionary enumeration order that returns non-null wins, so a type mapped by two
            // plugins resolves by that order.
            if (driverTypes.TryGetValue(type, out pType)) return true;
            foreach (var ns in Values)
            {
                var plugin = ns as PNamespacePlugin;
                if (plugin != null)
                {
                    pType = plugin.GetProduireType(type);
                    if (pType != null) return true;
                }
            }
            pType = null;
            return false;
        }

        /// <summary>
        /// 基底型に対応する型を探します。基底型がなければfalseを返します。
        /// </summary>
        internal bool A(System.Type baseType, out PType pType)
        {
            // A type at the top of its hierarchy has a null base type. Passing that on would make
            // the dictionary lookup throw on a null key.
            if (baseType == null)
            {
                pType = null;
                return false;
            }
            return TryGetType(baseType, out pType);
        }

        /// <summary>
        /// 対応型をドライバ型に結びつけ、ドライバ型の名前空間から引けるようにします。
        /// プラグインでない型(対応するスクリプトの種類)は、この一覧の対応表に記録します。
        /// </summary>
        internal void RegisterDriverType(System.Type correspondType, PType driverType)
        {
            var plugin = driverType.Namespace as PNamespacePlugin;
            if (plugin != null)
            {
                plugin.RegisterType(correspondType, driverType);
            }
            else
            {
                // Indexer assignment replaces an earlier mapping for the same type instead of
                // throwing.
                driverTypes[correspondType] = driverType;
            }
        }

        /// <summary>
        /// 出力型への変換器を探します。
        /// </summary>
        public bool TryGetConverter(System.Type outputType, out IPConverter converter)
        {
            foreach (var ns in Values)
            {
                var plugin = ns as PNamespacePlugin;
                if (plugin != null && plugin.TryGetConverter(outputType, out converter))
                {
                    return true;
                }
            }
            converter = null;
            return false;
        }
    }
}
