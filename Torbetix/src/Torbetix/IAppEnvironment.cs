/*
 * Host service contract for running and exiting the app, pumping events, disposing objects,
 * invoking on the UI and recognising controls and the UI thread.
 */
namespace Torbetix
{
	using System;

	public interface IAppEnvironment : IIreHostService
	{
		void DoEvents();

		void Exit();

		void Run();

		void Run(ScriptEngine engine);

		void DisposeObject(IDisposable obj);

		object InvokeUI(object control, InvokeControlHandler action);

		bool IsControl(Type managedType);

		bool IsControl(object control);

		bool IsDisposed(IProduireClass control);

		void SetName(object control, PVariableName 名前);

		bool IsUIThread(Type type);
	}
}
