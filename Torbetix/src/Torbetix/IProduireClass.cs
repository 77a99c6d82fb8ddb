namespace Torbetix
{
    /// <summary>
    /// プロデルの型として公開されるクラスであることを示します。
    /// </summary>
    public interface IProduireClass
    {
    }
}
