/*
 * Host service exposing a single read-only flag, IsStoped, for the engine's stopped state.
 */
namespace Torbetix
{
    public interface IEngineStatusService : IIreHostService
    {
        bool IsStoped { get; }
    }
}
