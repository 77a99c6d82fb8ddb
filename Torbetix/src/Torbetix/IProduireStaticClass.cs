namespace Torbetix
{
    /// <summary>
    /// インスタンスを作らずに使う（静的な）クラスであることを示します。
    /// </summary>
    public interface IProduireStaticClass : IProduireClass
    {
    }
}
