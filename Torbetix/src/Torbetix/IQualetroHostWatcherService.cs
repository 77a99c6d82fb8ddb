/*
 * Host service with a single Close method.
 */
namespace Torbetix
{
    public interface IQualetroHostWatcherService : IIreHostService
    {
        void Close();
    }
}
