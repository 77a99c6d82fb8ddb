/*
 * Attribute for classes, methods and properties that records one RequireActions value, given to
 * the constructor and exposed as the readonly Action field.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 他のクラス、プロパティ、メソッドと依存関係がある要素を表します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method |
                           AttributeTargets.Property)]
    public sealed class 要求動作Attribute : Attribute
    {
        public readonly RequireActions Action;

        /// <summary>
        /// コンストラクタ引数の参照を補完するアクション
        /// </summary>
        public 要求動作Attribute(RequireActions action)
        {
            Action = action;
        }
    }
}
