/*
 * Comparable, string-convertible class contract that also reports its PPrimitiveType.
 */
namespace Torbetix
{
    using Torbetix.TypeModel;

    [種類("値型")]
    [非表示]
    public interface IPValueType : IProduireClass, IPComparable, IPStringConvertable, IPConvertable
    {
        PPrimitiveType PrimitiveType { get; }
    }
}
