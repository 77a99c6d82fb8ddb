/*
 * Adds only a read-only Name to the IProduireClass contract.
 */
namespace Torbetix
{
    /// <summary>
    /// 上位オブジェクトから子オブジェクトにアクセスさせる
    /// </summary>
    [非表示]
    public interface IContainerItem : IProduireClass
    {
        string Name { get; }
    }
}
