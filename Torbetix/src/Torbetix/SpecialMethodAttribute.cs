/*
 * Method attribute that records in its Type field which SpecialMethods purpose a plugin method
 * serves; the value can be set only through the constructor.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 拡張機能に含まれる特殊な手順であることを示します。
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class 特殊手順Attribute : Attribute
    {
        /// <summary>
        /// 手順の用途を表します。
        /// </summary>
        public readonly SpecialMethods Type;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 特殊手順Attribute(SpecialMethods type)
        {
            this.Type = type;
        }
    }
}
