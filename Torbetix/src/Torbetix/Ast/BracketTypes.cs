/*
 * Lists the bracket kinds a bracket token can take, with None as the zero default value.
 */
using System.Diagnostics.CodeAnalysis;

namespace Torbetix.Ast
{
    /// <summary>
    /// 括弧の種類です。
    /// </summary>
    public enum BracketTypes
    {
        None = 0,
        Wedge = 1,
        DoubleWedge = 2,
        Square = 3,
        Circle = 4,
        Curly = 5,
        BoldCircle = 6,
        DoubleQuote = 7,
        Angle = 8,
        DoubleAngle = 9
    }
}
