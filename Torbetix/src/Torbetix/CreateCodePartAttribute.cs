/*
 * Marker attribute for methods that carries no data, so only its presence on a method is
 * meaningful.
 */
using System;

namespace Torbetix
{
    /// <summary>
    /// 型が部品生成手順を持つことを表します。
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method)]
    public sealed class 部品生成Attribute : Attribute
    {
        public 部品生成Attribute()
        {
        }
    }
}
