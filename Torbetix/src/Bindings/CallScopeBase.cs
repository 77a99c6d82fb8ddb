/*
 * Base for scopes that run a call: it keeps the value returned so far and a slot array for
 * preallocated local variables.
 */
using Torbetix;
using Torbetix.Ast;
using App.Invocation;
using Parsing;

namespace Bindings
{
    internal abstract class CallScopeBase : ScopeBase
    {
        protected IProduireValue ReturnValue;
        protected IProduireValue[] LocalValues;
        protected CallScopeBase(ScriptEngine EngineController, ScopeBase baseScope)
            : base(EngineController)
        {
            this.parentScope = baseScope;
        }

        protected void AssignLocal(PVariable n, IProduireValue p, PLocalVariable local)
        {
            // An allocationIndex of -1 marks a variable without a slot; such variables live in the
            // localVariables table instead of LocalValues.
            if (local.allocationIndex == -1)
            {
                this.localVariables.SetValue(n, p);
            }
            else
            {
                LocalValues[local.allocationIndex] = p;
            }
        }
        internal override void RejectReturn(IProduireValue value)
        {
            this.ReturnValue = value;
            // The value is always stored; the state moves to High only while the engine is
            // Running.
            if (Engine.EngineStatus == EngineState.Running)
                executionState = TokenPriority.High;
        }
    }
}
