/*
 * Name contract with text, a length, indexed string parts and a containment test.
 */
namespace Torbetix
{
    public interface IPName
    {
        bool Contains(string value);

        int Length { get; }

        string Text { get; }

        string this[int index] { get; }
    }
}
