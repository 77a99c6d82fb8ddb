/*
 * Runs a parsed code block as a delegate. Each call builds a fresh block scope from the scope the
 * block was defined in and the caller's scope, passes the arguments in, runs the block with a new
 * ScriptRunner and converts the outcome to T. Positional arguments arrive as one array stored as
 * the scope's result, and named arguments become variables.
 */
using Parsing;
using App.Invocation;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	public class CodeBlockDelegate : IProduireDelegate
	{
		private Torbetix.Ast.ブロック句 ブロック句;

		private ScopeBase context;

		internal CodeBlockDelegate(Torbetix.Ast.ブロック句 句, ScopeBase context)
		{
			this.ブロック句 = 句;
			this.context = context;
		}

		public string ProgramString => ブロック句.ProgramString;

		[除外]
		public T Invoke<T>(IScope scope, params object[] parameters)
		{
			var engine = this.context.Engine;

			var context = scope as ScopeBase;
			var function = new Bindings.BlockScope(engine, this.context, context, ブロック句);

			// When the call-depth check fails, the call returns default(T) without running the
			// block.
			if (function.CheckCallDepth() == false)
			{
				return default(T);
			}


			var argv = new 配列();
			argv.SetFromTypedArray<object>(parameters);

			function.StoreResult(argv);

			ScriptRunner scriptRunner = new ScriptRunner(engine);
			var result = function.RunBlock(scriptRunner);

			// A block that returns nothing yields its last current value instead, if there is one.
			if (result == null && function.CurrentValue() != null)
			{
				result = function.CurrentValue();
			}

			return PConverter.ConvertTo<T>(result);

		}

		[除外]
		public T Invoke<T>(IScope scope, System.Collections.Generic.Dictionary<string, object> parameters)
		{
			var engine = this.context.Engine;

			var context = scope as ScopeBase;
			var function = new Bindings.BlockScope(engine, this.context, context, ブロック句);

			if (function.CheckCallDepth() == false)
			{
				return default(T);
			}

			foreach (var item in parameters)
			{
				// A value that is not an IProduireValue is declared as null by the as cast.
				function.DeclareVariable(item.Key, item.Value as IProduireValue, false);
			}

			ScriptRunner scriptRunner = new ScriptRunner(engine);
			var result = function.RunBlock(scriptRunner);

			if (result == null && function.CurrentValue() != null)
			{
				result = function.CurrentValue();
			}

			return PConverter.ConvertTo<T>(result);
		}
	}
}
