/*
 * Progress callback receiving current and total counts with a description.
 */
namespace Torbetix
{
    public interface IProgressHost
    {
        void Process(int current, int total, string description);
    }
}
