/*
 * Scope contract joining variable lookup, procedure resolution and it-reference tracking with type
 * declaration, argument lookup, the current procedure and scope closing.
 */
namespace Bindings
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;

	internal interface IDeclarationScope : App.Invocation.IVariableTable, IProcedureResolver, IItReferenceHolder
	{
		void DeclareType(PType pType);

		void EndScope(ScopeEnds pScopeEnds);

		PArgVariable FindArgument(string name);

		Procedure CurrentProcedure();
	}
}
