namespace Torbetix
{
    /// <summary>
    /// デバッガーのインスペクタで表示するデータを表します。
    /// </summary>
    public interface IInspectData
    {
    }
}
