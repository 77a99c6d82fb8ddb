using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using Torbetix.CoreLibrary;
using Bindings;
using App.Invocation;
using Parsing;

namespace Fragments
{
    /// <summary>
    /// Scope for a block with no loop; break, continue and Higher pass to the parent when it
    /// closes.
    /// </summary>
    internal sealed class ChildScope : ForwardingScope, IScopeRunner
    {
        internal ChildScope(ScriptEngine EngineController, ScopeBase parentScope, VariableList VarList)
            : base(EngineController, parentScope, VarList) { }

        public bool Step()
        {
            return true;
        }

        // リソース解放
        public void Close()
        {
            if (this.executionState != TokenPriority.Lowest)
            {
                // A return (High) is passed on as the value plus the state; other states except
                // Lowest and Normal go to the parent as they are.
                if (executionState == TokenPriority.High)
                {
                    PropagateResult(parentScope);
                    return;
                }
                else if (executionState != TokenPriority.Normal)
                    parentScope.SetExecutionState(executionState);
            }
        }
    }
}
