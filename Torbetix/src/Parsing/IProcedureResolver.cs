/*
 * Lookup contract resolving names to verbs and procedures, matching prototypes against procedure
 * definitions, and exposing the current Construct.
 */
namespace Parsing
{
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;

	internal interface IProcedureResolver
	{
		bool TryResolveVerb(string name, out 動詞語 verb);

		MatchState MatchProcedure(IProcedurePrototype prototype, out 手順定義 procedure);

		bool TryResolveProcedure(string name, out Procedure procedure);

		Construct Construct();
	}
}
