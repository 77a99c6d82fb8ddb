/*
 * Makes the debugger interface work with the plain console. Output goes to standard output and
 * errors go to standard error. There are no breakpoints, and status, finish and scope calls do
 * nothing.
 */
using System;

namespace Torbetix;

/// <summary>
/// デバッグ時のコンソールの振る舞いを決定します
/// </summary>
public class ConsoleDebugger : IProduireDebuggerEx
{
	public void Write(string message)
	{
		Console.Write(message);
	}

	public void WriteLine(string message)
	{
		Console.WriteLine(message);
	}

	public bool Break(BreakRange codeRange)
	{
		// Returns true at once, with no pause or prompt.
		return true;
	}

	public void UpdateStatus()
	{
	}

	public void Finish()
	{
	}

	public BreakResult Error(string message, int errorNumber)
	{
		return Error(new ErrorDebuggerInfo(message, errorNumber));
	}

	public BreakResult Error(ErrorDebuggerInfo info)
	{
		// The separator fills one console buffer width.
		Console.Error.Write(new string('-', Console.BufferWidth));
		// Error numbers of zero or below are shown without a number.
		if (info.Number > 0)
		{
			Console.Error.WriteLine("エラー(" + info.Number + "):" + info.Message);
		}
		else
		{
			Console.Error.WriteLine("エラー:" + info.Message);
		}

		if (!string.IsNullOrEmpty(info.HintUrl))
			Console.Error.WriteLine("説明: " + info.GetFullHintUrl());

		// Every error is reported as Continue, so execution is never stopped here.
		return BreakResult.Continue;
	}

	public void SetScope(InspectorScope scope)
	{

	}
}
