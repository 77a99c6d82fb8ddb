/*
 * Turns a prototype expression into a call resolver for the given scope. It returns null when no
 * resolver can be created, and also when InvokeOverload fails for the requested set or non-set
 * form.
 */
using Torbetix.Ast;
using App.Invocation;

namespace Parsing
{
    internal static class VariableResolver
    {
        internal static ProcedureCallResolver ResolveVariable(IPrototypeExpression expr, ScopeBase ge, bool isSetMethod)
        {
            var exprImpl = ProcedureCallResolver.Create(expr,ge);
            if (exprImpl == null)
                return null;
            if (exprImpl.InvokeOverload(isSetMethod))
                return exprImpl;
            return null;
        }
    }
}
