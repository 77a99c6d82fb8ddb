/*
 * Convertible value that also exposes its text through 内容.
 */
namespace Torbetix
{
    public interface IPStringConvertable : IPConvertable
    {
        string 内容 { get; }
    }
}
