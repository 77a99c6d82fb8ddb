/*
 * Enumeration tied to ProcessWindowStyle, with its members in Normal, Hidden, Minimized, Maximized
 * order.
 */
using System.Diagnostics;

namespace Torbetix.CoreLibrary
{
    [列挙体(typeof(ProcessWindowStyle))]
    public enum 起動enum {
        標準,
        裏,
        最小化,
        最大化,
    }
}
