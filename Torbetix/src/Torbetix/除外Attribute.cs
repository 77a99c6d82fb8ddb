using System;

namespace Torbetix
{
    /// <summary>
    /// プラグインの読み込み時に、このメンバーを型に含めないことを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class 除外Attribute : Attribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 除外Attribute()
        {
        }
    }
}
