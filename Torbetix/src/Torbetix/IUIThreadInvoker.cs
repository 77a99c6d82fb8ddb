/*
 * Reports InvokeRequired and runs an InvokeControlHandler on the UI thread, returning its object
 * result.
 */
namespace Torbetix
{
    public interface IUIThreadInvoker : IIreHostService
    {
        bool InvokeRequired { get; }

        object InvokeUIThread(InvokeControlHandler action);
    }
}
