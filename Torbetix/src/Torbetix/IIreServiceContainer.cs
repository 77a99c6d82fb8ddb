/*
 * Generic service lookup whose requested type T must implement IIreHostService.
 */
namespace Torbetix
{
    public interface IIreServiceContainer
    {
        T GetSerivce<T>() where T : IIreHostService;
    }
}
