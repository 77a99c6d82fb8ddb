/*
 * Exercises the engine's interactive and debugging paths: an interactive session that keeps
 * variables across lines even after errors, a stepped run driven by polling EngineStatus and
 * calling Resume, a breakpoint followed by a script-raised error, and a RemoteDebugger pair
 * talking over a named pipe. RecordingDebugger is the shared observer. Each callback appends a
 * tagged string to a concurrent queue, so assertions check the order of events, and its delegates
 * let a test choose what Break returns or act on output. Scripts go to uniquely named temp files
 * and are parsed first, and any parse error fails the test before the engine starts.
 */
using System.Collections.Concurrent;
using Torbetix;
using Xunit;

namespace Torbetix.Tests;

/// <summary>
/// Interactive evaluation, stepping with Pause/Resume, the debugger host, and the remote debugger pipe.
/// </summary>
[Collection("Console")]
public class InteractiveAndDebugTests
{
	/// <summary>Records what the engine tells a debugger.</summary>
	private sealed class RecordingDebugger : IProduireDebugger
	{
		/// <summary>
		/// The engine runs inside Task.Run, so entries are written from a different thread than the
		/// one polling Count and Last.
		/// </summary>
		public readonly ConcurrentQueue<string> Log = new();
		/// <summary>
		/// Each test can replace this. The default answers false to every break.
		/// </summary>
		public Func<BreakRange, bool> OnBreak = _ => false;
		public Action OnWriteLine = () => { };
		/// <summary>
		/// Filled by SetScope and read inside OnBreak to evaluate variables at the statement where
		/// the engine stopped.
		/// </summary>
		public InspectorScope LastScope;
		public void Write(string message) => Log.Enqueue("Write:" + message);
		public void WriteLine(string message) { Log.Enqueue("WriteLine:" + message); OnWriteLine(); }
		/// <summary>
		/// The entry keeps only the line number, for example "Break:3", which is what the
		/// assertions match.
		/// </summary>
		public bool Break(BreakRange codeRange) { Log.Enqueue("Break:" + codeRange.LineNo); return OnBreak(codeRange); }
		public void SetScope(InspectorScope scope) { LastScope = scope; Log.Enqueue("Scope"); }
		public void Finish() => Log.Enqueue("Finish");
		public void UpdateStatus() => Log.Enqueue("Update");
		/// <summary>
		/// Always answers Stop. The pipe test checks that this answer travels back to the client.
		/// </summary>
		public BreakResult Error(string message, int errorNumber) { Log.Enqueue("Error:" + errorNumber); return BreakResult.Stop; }
	}

	/// <summary>
	/// Parse reasons are collected and asserted empty, so a mistake in a test script fails here
	/// rather than at run time.
	/// </summary>
	private static ProduireFile Parse(string source)
	{
		string path = Path.Combine(Path.GetTempPath(), "torbetix-" + Guid.NewGuid().ToString("N") + ".rdr");
		File.WriteAllText(path, source);
		var parser = new ScriptParser();
		var errors = new List<string>();
		parser.ScriptError += (file, reason, range) => { errors.Add(reason); return true; };
		ProduireFile file = parser.ParseFrom(path);
		Assert.Empty(errors);
		return file;
	}

	[Fact]
	public void InteractiveLinesKeepTheirVariables()
	{
		var engine = new ScriptEngine();
		var errors = new List<string>();
		engine.RuntimeError += (message, breakPoint, scope) => { errors.Add(message); return true; };   // true: go on
		PInteractive interactive = engine.StartInteractive();
		interactive.Execute("A=10");
		interactive.Execute("X={4,5,6}");
		interactive.Execute("もしAが");
		// The incomplete "もしAが" is the only error so far, and the values of A and X set before it
		// stay usable.
		Assert.Single(errors);
		// The error let pass lasts for its own line: the next line's error is reported too.
		interactive.Execute("C=A/0");
		Assert.Equal(2, errors.Count);
		// B is 10+5=15, then C is 15*2=30. The failed C=A/0 does not block this later assignment.
		interactive.Execute("B=A+5");
		interactive.Execute("C=B*2");
		Assert.Equal("15", interactive.Evaluate("B"));
		Assert.Equal("30", interactive.Evaluate("C"));
		Assert.Equal("3", interactive.Evaluate("Xの個数"));
	}

	[Fact]
	public void RunnerStepsStatementByStatementToTheEnd()
	{
		var engine = new ScriptEngine();
		var debugger = new RecordingDebugger { OnBreak = _ => true };   // true: the engine pauses at each statement
		// In Step mode the host breaks before each statement, so three lines give Break:1, Break:2
		// and Break:3.
		var host = new DebuggerHostService(engine, debugger) { DebugMode = DebugModes.Step };
		engine.SetDebugHost(host);
		ProduireFile file = Parse("A=10\nB=A+5\nC=B*2\n");
		string valueOfB = null;
		debugger.OnBreak = range => { if (range.LineNo == 3) valueOfB = debugger.LastScope.Eval("B"); return true; };

		var run = Task.Run(() => engine.Start(file));
		var deadline = DateTime.UtcNow.AddSeconds(20);
		int resumed = 0;
		while (!run.IsCompleted && DateTime.UtcNow < deadline)
		{
			// Resume only once the engine has paused at a new break.
			if (engine.EngineStatus == EngineState.Pause && debugger.Log.Count(l => l.StartsWith("Break:")) > resumed)
			{
				// Counting resumes against logged breaks stops a second Resume for the same pause.
				// After Break:1 the count 1 > 0 resumes and resumed becomes 1, and the next Resume
				// waits for Break:2.
				resumed++;
				engine.Resume();
			}
			Thread.Sleep(5);
		}
		// The loop gives up after 20 seconds, and this Wait then fails with a message if the run
		// is still going.
		Assert.True(run.Wait(TimeSpan.FromSeconds(1)), "the stepped program did not reach its end");
		Assert.Equal(new[] { "Break:1", "Break:2", "Break:3" }, debugger.Log.Where(l => l.StartsWith("Break:")));
		Assert.Equal(3, resumed);
		Assert.Equal("15", valueOfB);
		Assert.Equal("Finish", debugger.Log.Last());
		Assert.True(engine.IsStoped);

		// A pause requested by the last statement itself: the program still reaches its end.
		engine = new ScriptEngine();
		debugger = new RecordingDebugger();
		engine.SetDebugHost(debugger);
		// Pause is called on the engine's thread inside the WriteLine callback of 「終」を報告する, and no
		// statement follows it.
		debugger.OnWriteLine = engine.Pause;
		file = Parse("A=1\n「終」を報告する\n");
		run = Task.Run(() => engine.Start(file));
		deadline = DateTime.UtcNow.AddSeconds(20);
		while (!run.IsCompleted && DateTime.UtcNow < deadline)
		{
			if (engine.EngineStatus == EngineState.Pause) engine.Resume();
			Thread.Sleep(5);
		}
		Assert.True(run.Wait(TimeSpan.FromSeconds(1)), "the paused program did not reach its end");
		Assert.Contains("WriteLine:終", debugger.Log);
		Assert.Equal("Finish", debugger.Log.Last());
	}

	[Fact]
	public void DebuggerIsToldOfABreakAndOfAnError()
	{
		var engine = new ScriptEngine();
		var debugger = new RecordingDebugger();
		engine.SetDebugHost(debugger);
		ProduireFile file = Parse("A=1\n「壊れた」というエラーを発生する\nA=2\n");
		// a breakpoint on the first line of the main code
		engine.GetSerivce<DebuggerHostService>().BreakPoints = new BreakPointCollection { new BreakPoint(file.Global.EntryCode, 1, 0) };

		var run = Task.Run(() => engine.Start(file));
		Assert.True(run.Wait(TimeSpan.FromSeconds(20)));
		string[] log = debugger.Log.ToArray();
		Assert.Contains("Break:1", log);
		Assert.Contains(log, l => l.StartsWith("Error:"));
		Assert.True(Array.IndexOf(log, "Break:1") < Array.FindIndex(log, l => l.StartsWith("Error:")));
		Assert.True(engine.IsStoped);
	}

	[Fact]
	public void RemoteDebuggerCarriesOneCommandEachWayOverAPipe()
	{
		// A fresh pipe name keeps repeated runs from colliding.
		string pipeName = "torbetix-test-" + Guid.NewGuid().ToString("N");
		var observer = new RecordingDebugger();
		var server = new RemoteDebugger();
		server.StartServer(pipeName, observer);

		// Connecting runs on a task with a timeout, so a failed connection fails the test instead
		// of hanging it.
		var connect = Task.Run(() => RemoteDebugger.GetRemoteDebugger(pipeName));
		Assert.True(connect.Wait(TimeSpan.FromSeconds(10)), "the client did not connect");
		RemoteDebugger client = connect.Result;

		// client to server: a line of output
		client.WriteLine("こんにちは");
		// server to client: the answer to an error
		var answer = Task.Run(() => client.Error("壊れた", 5));
		Assert.True(answer.Wait(TimeSpan.FromSeconds(10)), "no answer came back");
		Assert.Equal(BreakResult.Stop, answer.Result);
		Assert.Equal(new[] { "WriteLine:こんにちは", "Error:5" }, observer.Log.ToArray());

		client.Finish();
		var deadline = DateTime.UtcNow.AddSeconds(10);
		// Finish returns no answer, so the test polls the observer's log for up to 10 seconds.
		while (!observer.Log.Contains("Finish") && DateTime.UtcNow < deadline)
			Thread.Sleep(10);
		Assert.Contains("Finish", observer.Log);
		server.Close();
	}
}
