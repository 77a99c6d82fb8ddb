using System;

namespace Torbetix
{
    /// <summary>
    /// 設定項目として公開することを示します。名前を省略するとメンバー名を使います。
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class 設定項目Attribute : Attribute
    {
        /// <summary>
        /// 名称群（名前を省略した場合はnull）
        /// </summary>
        public readonly IPName PName;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 設定項目Attribute()
        {
            PName = null;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="name">設定項目名</param>
        public 設定項目Attribute(string name)
        {
            PName = new PName(name);
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="names">設定項目名の一覧</param>
        public 設定項目Attribute(params string[] names)
        {
            PName = new PMultiName(names);
        }
    }
}
