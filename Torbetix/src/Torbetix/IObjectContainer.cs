/*
 * Object collection that also exposes a read-only Name string.
 */
namespace Torbetix
{   
    // プロジェクトの中にある種類オブジェクトを返す
    [非表示]
    public interface IObjectContainer : IObjectCollection, IProduireClass
    {
        string Name { get; }
    }
}
