namespace Torbetix
{
    /// <summary>
    /// 手順や設定項目を、型名を付けずに全体から使えるクラスであることを示します。
    /// </summary>
    public interface IProduireGlobalClass : IProduireStaticClass
    {
    }
}
