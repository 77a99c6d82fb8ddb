/*
 * Convertible value that reports its PType through ProduireType.
 */
namespace Torbetix
{
    using Torbetix.TypeModel;

    /// <summary>
    /// PValueを管理するインタフェース
    /// </summary>
    public interface IProduireValue : IPConvertable
    {
        PType ProduireType { get; }        
    }
}
