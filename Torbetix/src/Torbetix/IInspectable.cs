/*
 * Contract with a single method that returns an IInspectData object.
 */
namespace Torbetix
{
    /// <summary>
    /// デバッガーで扱うデータを返す
    /// </summary>
    public interface IInspectable
    {
        IInspectData GetInspectData();
    }
}
