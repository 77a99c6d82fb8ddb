/*
 * Two-value enumeration marked with the 列挙体 attribute; 先頭 is its default zero value.
 */
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    [列挙体]
    public enum 取り出し方向 {
        先頭,
        末尾,
    }
}
