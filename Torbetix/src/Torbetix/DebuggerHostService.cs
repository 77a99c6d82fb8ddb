/*
 * Connects a ScriptEngine to an IProduireDebugger client. OnStatement gets the scope and the
 * statement about to run, and decides from the debug mode, the breakpoints and the call depth
 * whether to stop. On a stop it gives the client the scope and a BreakPoint. If the client
 * accepts, it pauses the engine and pumps events until the engine leaves the paused state. The
 * mode and the saved depth carry over between calls until Reset clears them.
 */
using Torbetix.Ast;
using App.Invocation;

namespace Torbetix;

/// <summary>
/// ScriptEngine用に組み込むデバッグ用処理ルーチンです。
/// </summary>
public class DebuggerHostService : IIreHostService
{
	BreakPointCollection _breakPoints;
	DebugModes _debugMode = DebugModes.None;
	ScriptEngine _engine;
	IProduireDebugger _client;
	/// <summary>
	/// Call depth saved when a step-over or step-out begins; -1 means no depth is saved.
	/// </summary>
	int _StepOutDepth = -1;
	/// <summary>
	/// コンストラクタ
	/// </summary>
	/// <param name="engine"></param>
	/// <param name="client"></param>
	public DebuggerHostService(ScriptEngine engine, IProduireDebugger client)
	{
		_client = client;
		_engine = engine;

	}

	internal bool OnStatement(ScopeBase scope, IStatement element)
	{

		// An outside pause request becomes single-stepping, so this statement breaks.
		if (_engine.EngineStatus == EngineState.Pause)
		{
			_debugMode = DebugModes.Step;
		}

		bool doBreak;
		BreakPoint bp = null;
		switch (_debugMode)
		{
			case DebugModes.None:
				doBreak = false;
				if (_breakPoints != null)
				{
					var inspectString = scope.CurrentFile().FullPath;
					// Stops at the first breakpoint whose file path and line match the start of
					// the statement.
					for (int i = 0; i < _breakPoints.Count; i++)
					{
						var b = _breakPoints[i];
						if (b.FullPath != inspectString) continue;
						if (!b.IsAtLine(element.Range.Start.LineNo)) continue;
						bp = new BreakPoint((IVariableTable)scope, element.Range);
						doBreak = true;
						break;
					}
				}
				break;
			case DebugModes.StepOver:
				// Stops at the same depth or a shallower one: with 3 saved, statements at depth 4
				// inside a called procedure run on, and the next statement at depth 3 stops.
				doBreak = _StepOutDepth >= scope.CallDepth();
				break;
			case DebugModes.StepOut:
				// Strict comparison: stops only after returning above the saved depth.
				doBreak = _StepOutDepth > scope.CallDepth();
				break;
			case DebugModes.Step:
				doBreak = true;
				break;
			default:
				doBreak = false;
				break;
		}

		if (!doBreak)
		{
			return false;
		}

		if(bp == null)
		{
			bp = new BreakPoint((IVariableTable)scope, element.Range);
		}

		this._client.SetScope(new InspectorScope(scope));

		if (this._client.Break(bp))
        {
			_StepOutDepth = -1;
			_debugMode = DebugModes.Step;
			_engine.Pause();
			var environment = _engine.GetSerivce<IAppEnvironment>();
			// Keeps the application responsive while paused by polling every 10 ms until the
			// engine state changes.
			while (_engine.EngineStatus == EngineState.Pause)
			{
				environment.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
			if (_engine.EngineStatus == EngineState.Pause)
			{
				_engine.Resume();
			}
			// The mode chosen during the pause decides the next stop, and the current depth is
			// saved only if none is saved yet.
			switch (this._debugMode)
			{
				case DebugModes.StepOut:
					if (_StepOutDepth == -1)
					{
						_StepOutDepth = scope.CallDepth();
					}
					break;
				case DebugModes.StepOver:
					if (_StepOutDepth == -1)
					{
						_StepOutDepth = scope.CallDepth();
					}
					break;
			}
        }
		// True only when the engine is in the Stop state after the break handling.
		return _engine.EngineStatus == EngineState.Stop;
	}

	internal void Reset()
    {
		_StepOutDepth = -1;
		_client?.Finish();
		_debugMode = DebugModes.None;
    }

	public IProduireDebugger Client => _client;

	/// <summary>
	/// 実行中のデバッグモードを取得または設定します
	/// </summary>
	public DebugModes DebugMode { get => _debugMode; set => _debugMode = value; }

	/// <summary>
	/// ブレークポインタの一覧を取得または設定します。
	/// </summary>
	public BreakPointCollection BreakPoints { get => _breakPoints; set => _breakPoints = value; }
}
