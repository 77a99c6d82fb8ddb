/*
 * Value-type contract adding an integer comparison with another primitive and conversion to 数値.
 */
namespace Torbetix
{
    using Torbetix.CoreLibrary;
    using Torbetix.TypeModel;

    /// <summary>
    /// プリミティブとは、値型であることを表します。
    /// </summary>
    [非表示]
    [除外]
    public interface IPPrimitive : IPValueType, IProduireClass, IPComparable, IPStringConvertable, IPConvertable, IProduireValue
    {
        int Compare(IPPrimitive value);

        数値 ToNumber();
    }
}
