/*
 * Host service returning a resource store for a given scope or for the whole app.
 */
namespace Torbetix
{
    public interface IQualetroResourceService : IIreHostService
    {
        IQualetroResource GetResourceFor(IScope scope);

        IQualetroResource GetAppResource();
    }
}
