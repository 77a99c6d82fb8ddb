/*
 * Host services that expose a script revision number and a request to break at a given range.
 */
#nullable enable
namespace Torbetix
{
    public interface IIreVersionService : IIreHostService
    {
        int ScriptRevision { get; }
    }

    public interface IDebugBreakService : IIreHostService
    {
        bool Break(BreakRange breakRange);
    }
}
