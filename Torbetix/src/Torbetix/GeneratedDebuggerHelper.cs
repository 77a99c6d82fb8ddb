/*
 * Adapts one IProduireDebuggerEx to several host-facing interfaces. Output, breaks and closing are
 * forwarded, and every method reports success except Break, which returns the debugger's answer.
 */
using Torbetix;

namespace Torbetix;

public class GeneratedDebuggerHelper : IMessageNotifier, IIreHostService, IMessagePrinter, IQualetroHostWatcherService
{
	private IProduireDebuggerEx debugger;
	public GeneratedDebuggerHelper(IProduireDebuggerEx debugger)
	{
		this.debugger = debugger;
	}

	public bool Write(string message)
	{
		debugger.Write(message);
		return true;
	}

	public bool WriteLine(string message)
	{
		debugger.WriteLine(message);
		return true;
	}

	/// <summary>
	/// Errors are raised with the fixed number 900.
	/// </summary>
	public bool ShowError(string メッセージ)
	{
		((IProduireDebugger)debugger).Error(メッセージ, 900);
		return true;
	}

	public void Clear() { }

	/// <summary>
	/// Closing the host is reported to the debugger as Finish.
	/// </summary>
	public void Close()
	{
		debugger.Finish();
	}

	public bool Break(BreakRange breakRange)
	{
		return debugger.Break(breakRange);
	}
}
