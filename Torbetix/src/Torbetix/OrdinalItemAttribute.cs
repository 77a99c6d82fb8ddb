/*
 * Attribute for classes and structs that keeps the strings passed to its constructor, in order.
 */
using System;

namespace Torbetix
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class 順序数詞項目Attribute : Attribute
    {
        public readonly string[] 助数詞一覧;
        public 順序数詞項目Attribute(params string[] 助数詞一覧)
        {
            this.助数詞一覧 = 助数詞一覧;
        }
    }
}
