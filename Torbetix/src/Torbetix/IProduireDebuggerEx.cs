/*
 * Adds an Error overload taking one ErrorDebuggerInfo object.
 */
namespace Torbetix
{
    /// <summary>
    /// デバッガー拡張
    /// </summary>
    public interface IProduireDebuggerEx : IProduireDebugger
    {
        BreakResult Error(ErrorDebuggerInfo info);
    }
}
