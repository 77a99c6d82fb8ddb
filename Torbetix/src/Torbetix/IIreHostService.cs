namespace Torbetix
{
    /// <summary>
    /// ホスト（IreHost）に登録され、型を指定して取り出されるサービスを表します。
    /// </summary>
    public interface IIreHostService
    {
    }
}
