/*
 * Provides the multi-dimensional array whose elements are IProduireValue, sized by the given
 * lengths.
 */
namespace Torbetix.CoreLibrary
{
    using System.Xml.Serialization;

    /// <summary>
    /// 多次元配列を提供します。
    /// </summary>
    public class 多次元配列 : 多次元配列<IProduireValue>
    {
        public 多次元配列(int[] lengths)
            : base(lengths)
        {
        }
    }
}
