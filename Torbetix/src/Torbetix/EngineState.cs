/*
 * Four engine states with implicit values; Running is 0 and so the default.
 */
namespace Torbetix
{
    public enum EngineState
    {
        Running,
        Stop,
        Pause,
        ErrorOneSkip
    }
}
