/*
 * Runs the statements of one ブロック句 in a scope whose variables come from that block, and returns
 * whatever return value the run left behind. Name lookup goes through the parent scope given to
 * the base constructor, while error info and Higher/Lowest state changes go to the separately
 * passed outer scope.
 */
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using App.Invocation;
using Parsing;

namespace Bindings
{
    internal class BlockScope : BlockScopeBase
    {
        #region Fields

        ブロック句 block;
        
        protected ScopeBase OuterScope;

        #endregion


        #region Constructor


        internal BlockScope(ScriptEngine EngineController, ScopeBase parentScope, ScopeBase colSubject, ブロック句 隔離)
            : base(EngineController, parentScope, 隔離.Variables)
        {
            this.OuterScope = colSubject;
            this.block = 隔離;
            // Errors raised in the block are reported with the outer scope's error info, not the
            // parent's.
            errorInfo = colSubject.errorInfo;
        }

        #endregion

        #region Methods

        internal IProduireValue RunBlock(ScriptRunner exec)
        {
            // The statements run in this scope, not in OuterScope.
            exec.Start(this, block.Statements);
            return ReturnValue;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// As in ProcedureScope, only Higher, or the Lowest that clears it, reaches the outer
        /// scope.
        /// </summary>
        internal override void SetExecutionState(TokenPriority value)
        {
            base.SetExecutionState(value);
            if (this.OuterScope != null)
            {
                if (value == TokenPriority.Higher || this.OuterScope.ExecutionState() == TokenPriority.Higher &&
                    value == TokenPriority.Lowest)
                {
                    this.OuterScope.SetExecutionState(value);
                }
            }
        }
        #endregion
    }
}
