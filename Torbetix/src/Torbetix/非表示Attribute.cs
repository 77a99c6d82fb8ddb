/*
 * An attribute usable once on any kind of element, whose only constructor marks every target as
 * hidden.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// フォームデザイナやコード補完に表示しないことを示します。
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class 非表示Attribute : Attribute
    {
        /// <summary>
        /// 表示しない対象
        /// </summary>
        public readonly VisibilityTarget HiddenTarget;

        /// <summary>
        /// コンストラクタ（すべての対象に非表示）
        /// </summary>
        public 非表示Attribute()
        {
            // HiddenTarget is readonly and set only here, so every instance carries All.
            HiddenTarget = VisibilityTarget.All;
        }
    }
}
