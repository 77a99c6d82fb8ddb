/*
 * Debugger callbacks for output, breakpoints, scope updates, finishing, status refresh and error
 * reports that return a BreakResult.
 */
namespace Torbetix
{
    public interface IProduireDebugger
    {
        void Write(string message);
        
        void WriteLine(string message);

        bool Break(BreakRange codeRange);

        void SetScope(InspectorScope scope);

        void Finish();

        void UpdateStatus();

        BreakResult Error(string message, int errorNumber);
    }
}
