/*
 * Runs a nested block's variable handling on top of an enclosing scope. Inner variables declared
 * for the block live in a fixed slot array indexed by allocationIndex. Variables created while
 * running go into localVariables, and any other lookup, store or declaration moves up parentScope.
 * Procedure, construct, this object, code and call frame all come from the parent, but each block
 * keeps its own last result.
 */
using System;
using System.Collections.Generic;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using App.Invocation;
using Parsing;

namespace Bindings
{
    /// <summary>
    /// Base for nested block scopes; slots hold the block's inner variables and everything else is
    /// passed to the parent.
    /// </summary>
    internal abstract class BlockScopeBase : CallScopeBase
    {
        #region Fields

        /// <summary>
        /// Ownership is tested by reference to this exact list, so an inner variable with the same
        /// name from another block never matches it.
        /// </summary>
        protected readonly VariableList InnerVariables;

        #endregion

        #region constructor

        internal BlockScopeBase(ScriptEngine EngineController, ScopeBase baseScope, VariableList variableList)
            : base(EngineController, baseScope)
        {
            // The parent's errorInfo is reused, so errors raised inside the block are reported
            // where the enclosing code reports its own.
            this.errorInfo = baseScope.errorInfo;
            // Each block adds one level of call depth; ForwardingScope undoes this.
            this.callDepth = baseScope.CallDepth() + 1;
            // One slot per inner variable, so allocationIndex must lie in 0..Count-1. For example,
            // a list of 3 gives slots 0, 1 and 2.
            this.LocalValues = new IProduireValue[variableList.Count];
            this.InnerVariables = variableList;
        }

        #endregion

        #region Overrides

        public override bool TryGetInnerValue(PInnerVariable name, out IProduireValue value)
        {
            // Only variables of this exact block, with a slot, are served here; outer blocks'
            // inner variables are passed up.
            if (name.InnerVariables == InnerVariables
                && name.allocationIndex != -1)
            {
                value = LocalValues[name.allocationIndex];
                return true;
            }
            return base.TryGetInnerValue(name, out value);
        }

        protected override bool StoreVariableValue(PVariable n, IProduireValue p)
        {
            if (n.Kind == VariableKind.Inner)
            {
                var iv = n as PInnerVariable;
                if (iv.InnerVariables == InnerVariables
                    && iv.allocationIndex != -1)
                {
                    AssignLocal(n, p, iv);
                    return true;
                }
            }
            return base.StoreVariableValue(n, p);
        }

        internal override PVariable DeclareVariable(string name, IProduireValue Value, bool Throw)
        {
            PVariable v;
            // A name already known to this block is assigned here. An unknown name is declared in
            // the parent when Throw is false, so it outlives the block. Otherwise error 122 is
            // reported.
            if (this.TryGetVariable2(name, out v))
                this.StoreVariableValue(v, Value);
            else
            if (!Throw)
                v = parentScope.DeclareVariable(name, Value, Throw);
            else
                ReportErrorNumber(122, new object[] { name });
            return v;
        }

        /// <summary>
        /// 指定した名前の変数が存在するかどうかを調べます。
        /// </summary>
        /// <param name="name">変数名を指定します。</param>
        public override bool TryGetVariable2(string name, out PVariable variable)
        {
            // Inner variables are searched before run-time locals, so an inner variable hides a
            // run-time local with the same name.
            if (InnerVariables.TryGetVariable(name, out variable))
                return true;

            return localVariables.TryGetVariable(name, out variable);
        }

        public override bool TryGetLocalValue(PLocalVariable name, out IProduireValue value)
        {
            // Run-time locals of this block come first. After that the parent's general lookup is
            // used, which can walk further outward.
            if (localVariables.TryGetValue(name, out value))
                return true;

            if (parentScope != null)
                return parentScope.TryGetVariableValue(name, out value);

            value = null;
            return false;
        }

        public override bool TryGetArgumentValue(PArgVariable name, out IProduireValue value)
        {
            PVariable v;
            // An argument whose name matches a block variable reads that block variable, so the
            // block variable shadows the argument.
            if (this.TryGetVariable2(name.Name, out v))
                return base.TryGetVariableValue(v, out value);

            return base.TryGetArgumentValue(name, out value);
        }

        /// <summary>
        /// Non-initialising declarations go to the parent; new locals are also added to the lexicon
        /// of the current call frame so later tokens resolve them.
        /// </summary>
        public override PVariable AddVariable(string name, PType Type, bool InitVariable)
        {

            PVariable v;
            // When InitVariable is true and the name is already a run-time local here, the result
            // is null.
            if (!InitVariable)
                v = this.parentScope.AddVariable(name, Type, InitVariable);

            else if (!this.localVariables.ContainsName(name))
            {
                // The new local is tied to the procedure found by walking up the parents.
                v = new PLocalVariable(name, Type, this.CurrentProcedure());

                this.localVariables.AddVariable(v, null);

                // The call frame belongs to the parent chain, so the new phrase lands in the
                // enclosing frame's lexicon, and only if a frame exists.
                if (this.GetCallFrame() != null)
                    this.GetCallFrame().Lexicon().AddPhrase(new VariableFactory(v), v.Name);
            }
            else
                v = null;

            if (v == null)
                return null;

            return v;
        }

        internal override void CollectCallees(List<PVariable> List)
        {
            // The order is inner variables, then run-time locals, then the parent chain, so names
            // nearer the block are listed first.
            foreach (var item in this.InnerVariables)
            {
                List.Add(item);
            }
            foreach (var item in this.localVariables.GetVariableKeys())
            {
                List.Add(item);
            }
            if (parentScope != null)
                parentScope.CollectCallees(List);
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Through these accessors the block reports the same procedure, construct and this object
        /// as the scope around it.
        /// </summary>
        internal override Procedure CurrentProcedure()
        {
            return parentScope.CurrentProcedure();
        }

        public override Construct Construct()
        {
            return parentScope.Construct();
        }

        internal override PObjectConstruct ThisObject()
        {
            return this.parentScope.ThisObject();
        }

        internal override ConstructScope2 GetDerivedScope()
        {
            return this.parentScope.GetDerivedScope();
        }

        /// <summary>
        /// This value is not forwarded to the parent. Each block keeps its own last result, which
        /// starts as null.
        /// </summary>
        IProduireValue currentValue;
        internal override IProduireValue CurrentValue()
        {
            return this.currentValue;
        }

        internal override void StoreResult(IProduireValue produireValue)
        {
            this.currentValue = produireValue;
        }

        #endregion

        internal override IDeclarationCode CurrentCode()
        {
            return this.parentScope.CurrentCode();
        }

        internal override Tokenizer GetCallFrame()
        {
            return parentScope.GetCallFrame();
        }

        internal override void SetCallFrame(Tokenizer Target)
        {
            this.parentScope.SetCallFrame(Target);
        }
    }
}
