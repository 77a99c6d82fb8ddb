/*
 * Two ExecutorBase subclasses run a body of statements in a fresh call scope: a procedure in a
 * ProcedureScope, and a block in a BlockScope built on the surrounding scope. Both skip the
 * statements when the engine state is already non-default, and turn a High execution state left
 * after the statements into Lowest. They differ only in binding special variables: a procedure
 * binds only names it declares, while a block creates any missing variable first.
 */
using Torbetix.Ast;
using App.Invocation;
using Torbetix;
using Bindings;

namespace Parsing
{
    internal class ProcedureExecutor : ExecutorBase
    {
        private readonly Procedure procedure;
        private readonly ConstructScope2 scope;
        public ProcedureExecutor(ConstructScope2 scope, Procedure procedure) : base(scope.Engine)
        {
            this.scope = scope;
            this.procedure = procedure;
        }
        protected override CallScopeBase CreateContext()
        {
            return new ProcedureScope(this.procedure, this.scope);
        }
        protected override void ExecuteProcedure(CallScopeBase c)
        {
            // A non-default engine state means nothing in this body runs.
            if (c.GetEngineState() != default)
            {
                return;
            }
            c.ExecuteStatements(this.procedure.Statements);
            // Resetting High to Lowest keeps that state from remaining on the context once the
            // body has finished.
            if (c.ExecutionState() == TokenPriority.High)
            {
                c.SetExecutionState(TokenPriority.Lowest);
            }
        }
        protected override void BindSpecialVariable(CallScopeBase g, string name, IProduireValue value)
        {
            // A name the procedure does not declare yields null, and the value is then silently
            // dropped.
            var v = this.procedure.GetSpecialVariable(name, false);
            if (v != null)
            {
                g.AssignTypedVariable(v, value);
            }
        }
    }
    internal class BlockExecutor : ExecutorBase
    {
        private readonly ブロック句 block;
        private readonly ScopeBase scope;
        internal BlockExecutor(ブロック句 block, ScopeBase scope) : base(scope.Engine)
        {
            this.block = block;
            this.scope = scope;
        }

        protected override CallScopeBase CreateContext()
        {
            return new BlockScope(this.Engine, this.scope, this.scope, this.block);
        }
        protected override void ExecuteProcedure(CallScopeBase c)
        {
            if (c.GetEngineState() != default)
            {
                return;
            }
            c.ExecuteStatements(this.block.Statements);
            if (c.ExecutionState() == TokenPriority.High)
            {
                c.SetExecutionState(TokenPriority.Lowest);
            }
        }
        protected override void BindSpecialVariable(CallScopeBase g, string name, IProduireValue value)
        {
            if (!g.TryGetVariable2(name, out var v))
            {
                v = g.AddVariable(name, null, true);
            }
            g.AssignTypedVariable(v, value);
        }
    }
}
