/*
 * Attribute for enums that binds an optional Type, exposed as EnumType. The parameterless
 * constructor chains with null, so EnumType is null unless a type is given.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 列挙型を表します。
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum, AllowMultiple = false)]
    public class 列挙体Attribute : Attribute
    {
        public readonly Type EnumType;

        public 列挙体Attribute(Type bindEnumType)
        {
            EnumType = bindEnumType;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public 列挙体Attribute()
            : this(null)
        {
        }
    }
}
