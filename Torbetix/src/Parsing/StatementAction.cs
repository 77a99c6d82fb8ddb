/*
 * Delegate type run for a statement together with its ScriptRunner and ScopeBase.
 */
namespace Parsing
{
	using Torbetix;
	using Torbetix.Ast;

	internal delegate void StatementAction(IStatement statement, ScriptRunner runner, App.Invocation.ScopeBase scope);
}
