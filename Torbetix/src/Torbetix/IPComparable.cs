namespace Torbetix
{
    using Torbetix.CoreLibrary;

    /// <summary>
    /// Compares against an IPValueType using an OperatorTypes comparison kind, returning the
    /// outcome.
    /// </summary>
    public interface IPComparable
    {
        bool Compare(IPValueType value, OperatorTypes compareType);
    }
}
