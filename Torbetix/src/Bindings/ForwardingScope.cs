/*
 * Base for block scopes that share the call of the scope around them. The call depth is copied,
 * not increased, and the current value, stored results, fixed and changed flags and callee
 * collection all go to the parent scope. PropagateResult hands this scope's return value to
 * another scope and marks that scope High.
 */
using System.Collections.Generic;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using App.Invocation;
using Parsing;

namespace Bindings
{
    internal abstract class ForwardingScope : BlockScopeBase
    {
        #region constructor

        internal ForwardingScope(ScriptEngine EngineController, ScopeBase baseScope, VariableList variableList)
            : base(EngineController, baseScope, variableList)
        {
            // Copying the depth keeps nested blocks at the depth of the code that contains them.
            this.callDepth = baseScope.CallDepth();
        }

        #endregion

        #region Method

        internal void PropagateResult(ScopeBase scope)
        {
            scope.RejectReturn(ReturnValue);
            scope.SetExecutionState(TokenPriority.High);
        }

        #endregion

        #region Overrides

        internal override void CollectCallees(List<InspectorCalleeInfo> sender)
        {
            this.parentScope.CollectCallees(sender);
        }
        internal override IProduireValue CurrentValue()
        {
            return this.parentScope.CurrentValue();
        }

        internal override void StoreResult(IProduireValue produireValue)
        {
            this.parentScope.StoreResult(produireValue);
        }

        public override bool IsFixed()
        {
            return this.parentScope.IsFixed();
        }

        public override void SetChanged(bool value)
        {
            this.parentScope.SetChanged(value);
        }

        #endregion
    }
}
