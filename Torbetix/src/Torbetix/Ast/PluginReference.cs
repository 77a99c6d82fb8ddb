/*
 * Keeps referenced plugins by file name. Lookups compare names ignoring case under the current
 * culture, and since the collection is a plain List, adding the same name twice is not prevented.
 */
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;

namespace Torbetix.Ast
{
    /// <summary>
    /// プラグイン参照のインスタンスを保持します。
    /// </summary>
    public class PluginReference
    {
        /// <summary>
        /// プラグインのファイルパスを表します。
        /// </summary>
        public readonly string FileName;

        /// <summary>
        /// PluginReferenceを初期化します。
        /// </summary>
        /// <param name="filename">プラグインのファイル名</param>
        public PluginReference(string filename)
        {
            this.FileName = filename;
        }
    }

    /// <summary>
    /// プラグイン参照のインスタンスを保持します。
    /// </summary>
    public class ReferedPluginCollection : List<PluginReference>
    {
        #region メソッド　取得:ReferedPluginCollection:存在(引数:ファイル名)
        /// <summary>
        /// プラグインがコレクションに含まれているかを取得します。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>含まれている場合にはTRUE</returns>
        public bool Contains(string filename)
        {
            // A null filename throws at ToLower; stored names are compared ignoring case under the
            // current culture.
            filename = filename.ToLower();
            foreach (PluginReference pluginReference in this)
            {
                if (pluginReference.FileName.Equals(filename, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region メソッド　取得:ReferedPluginCollection:取得(引数:ファイル名)

        /// <summary>
        /// プラグインを取り出します。
        /// </summary>
        /// <param name="filename">ファイル名</param>
        /// <returns>PluginReference</returns>
        public PluginReference GetPlugin(string filename)
        {
            // Returns the first match in list order, or null. Unlike Contains, this method does
            // not lower the argument first.
            foreach (PluginReference pluginReference in this)
            {
                if (pluginReference.FileName.Equals(filename, StringComparison.CurrentCultureIgnoreCase))
                {
                    return pluginReference;
                }
            }
            return null;
        }
        #endregion
    }
}
