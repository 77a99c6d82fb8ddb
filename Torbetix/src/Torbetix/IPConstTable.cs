/*
 * Contract with a single method that returns an array of names.
 */
namespace Torbetix
{
    public interface IPConstTable
    {
        string[] GetNames();
    }
}
