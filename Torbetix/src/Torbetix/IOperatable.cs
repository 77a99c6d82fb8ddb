/*
 * Arithmetic contract for values usable as numbers; addition and subtraction each return an
 * IOperatable, and both methods are marked 除外.
 */
#pragma warning disable CA1822

using Torbetix.CoreLibrary;

#nullable enable
namespace Torbetix
{
    /// <summary>
    /// 種類「数」に代入可能な値の性質を定義します。
    /// </summary>
    public interface IOperatable : IProduireClass
    {
        [除外]
        IOperatable Add(IOperatable away);
        [除外]
        IOperatable Subtract(IOperatable away);
    }
}
