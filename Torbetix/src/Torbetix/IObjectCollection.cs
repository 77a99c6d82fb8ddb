/*
 * Collection contract offering keyed lookup of IProduireClass values plus the 子部品一覧 array.
 */
namespace Torbetix
{
    [非表示]
    public interface IObjectCollection : IProduireClass
    {
        [除外]
        bool TryGeyValue(string key, out IProduireClass value);

        object[] 子部品一覧 { get; }
    }
}
