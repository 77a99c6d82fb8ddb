/*
 * Declares three attributes for classes and structs, and each one stores the Type given to its
 * constructor in a public readonly ManagedType field. 対応型 can appear only once on a type. 変換型 and
 * 変換器 allow multiple instances, so one type can list several related types.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 型名の情報が、対応する型において生成されるコードと関連していることを表します。
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct)]
    public sealed class 対応型Attribute : Attribute
    {
        /// <summary>
        /// Holds the constructor argument exactly as given; the constructor does not check it, so
        /// it can be null.
        /// </summary>
        public readonly Type ManagedType;

        public 対応型Attribute(Type managedType)
        {
            this.ManagedType = managedType;
        }
    }

    /// <summary>
    /// 型が指定した型から変換されることを表します。
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class 変換型Attribute : Attribute
    {
        public readonly Type ManagedType;

        public 変換型Attribute(Type managedType)
        {
            this.ManagedType = managedType;
        }
    }

    /// <summary>
    /// 型が変換操作にて使用されることを表します。
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Class | System.AttributeTargets.Struct, AllowMultiple = true)]
    public sealed class 変換器Attribute : Attribute
    {
        public readonly Type ManagedType;

        public 変換器Attribute(Type managedType)
        {
            this.ManagedType = managedType;
        }
    }
}
