/*
 * Sixteen operator kinds after None, covering comparison, logic, arithmetic and shifts; None is 0
 * and the default.
 */
namespace Torbetix
{
    public enum OperatorTypes
    {
        None,
        Equal,
        Not,
        NotEqual,
        LargerThan,
        LargerEqual,
        SmallerThan,
        SmallEqual,
        And,
        Or,
        Plus,
        Minus,
        Multiply,
        Divide,
        Remainder,
        LeftShift,
        RightShift
    }
}
