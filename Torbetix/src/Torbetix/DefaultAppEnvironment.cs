/*
 * Supplies a host environment without a user interface. Every UI question answers false, and UI
 * invocations run the delegate at once on the calling thread. DisposeObject calls Dispose
 * directly, and the naming, event-pump and run hooks do nothing.
 */
using System;


namespace Torbetix
{
    public class DefaultAppEnvironment : IAppEnvironment, IIreHostService, IUIThreadInvoker
    {
        public void DisposeObject(IDisposable obj)
        {
            obj.Dispose();
        }

        public bool IsDisposed(IProduireClass control)
        {
            return false;
        }

        public bool IsControl(Type managedType)
        {
            return false;
        }

        public bool IsControl(object control)
        {
            return false;
        }

        public object InvokeUI(object control, InvokeControlHandler action)
        {
            return action();
        }

        public bool IsUIThread(Type type)
        {
            return false;
        }

        public void SetName(object control, PVariableName 名前)
        {

        }

        public void DoEvents()
        {

        }

        public void Exit()
        {
            // Ends the whole process with exit code 0, not just the running script.
            Environment.Exit(0);
        }

        public bool InvokeRequired => false;

        public object InvokeUIThread(InvokeControlHandler action)
        {
            return action();
        }

        public void Run()
        {
        }

        public void Run(ScriptEngine engine)
        {
        }
    }
}
