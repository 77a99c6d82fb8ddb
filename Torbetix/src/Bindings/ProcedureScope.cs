/*
 * Runs one user procedure as a call: arguments are converted and bound by position, the body's
 * statements run, and the return value is checked against the procedure's return type. Arguments
 * sit in an array indexed by allocationIndex. Locals sit in a slot array or, for ones added at run
 * time, in localVariables; anything else is read and written through the parent construct scope.
 * The invoking scope, when given, receives error reports, sets the call depth and extends callee
 * collection.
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
    /// 手順を実行するスコープ
    /// </summary>
    internal sealed class ProcedureScope : CallScopeBase
    {
        private readonly Construct construct;
        private readonly PObjectConstruct thisObject;
        private readonly Procedure procedure;
        /// <summary>
        /// Set once RejectReturn accepts a value; it is checked when the procedure requires a
        /// result.
        /// </summary>
        private bool hasReturnValue;

        /// <summary>
        /// Slots for parameters followed by special variables; for example, 2 parameters and 1
        /// special variable give 3 slots.
        /// </summary>
        private readonly IProduireValue[] argumentValues;

        /// <summary>
        /// The scope that made the call; it is null when the scope is built without one.
        /// </summary>
        private ScopeBase invoker;
        private IProduireValue currentValue;
        internal ProcedureScope(Procedure procedure, ConstructScope2 scope, ScopeBase invoker)
            : this(procedure, scope)
        {
            if (invoker != null)
            {
                // Errors are reported with the caller's error info, and the depth is one more than
                // the caller's.
                this.errorInfo = invoker.errorInfo;
                this.invoker = invoker;
                this.callDepth = invoker.CallDepth() + 1;
            }
        }

        internal ProcedureScope(Procedure procedure, ConstructScope2 scope)
            : base(scope.Engine, scope)
        {
            this.procedure = procedure;
            this.construct = procedure.Construct;

            this.thisObject = scope.ThisObject();
            int varLength = 0;
            if (procedure.specialVariables != null)
                varLength += procedure.specialVariables.Count;

            this.argumentValues = new IProduireValue[procedure.Parameters.Length + varLength];

            // Only PLocalVariable entries get slots in LocalValues.
            int localCount = 0;
            foreach (PVariable item in procedure.LocalVariables)
            {
                if (item is PLocalVariable)
                    localCount++;
            }

            this.LocalValues = new IProduireValue[localCount];
        }
        /// <summary>
        /// ユーザー定義手順を実行します。
        /// </summary>
        /// <param name="arguments">手順に渡す引数を指定します。</param>
        internal IProduireValue RunProcedure(ScriptRunner EngineUtils, params IProduireValue[] arguments)
        {
            // With null arguments no binding happens, and the parameter slots stay empty.
            if (arguments != null)
            {
                int i = 0;
                // i counts every parameter, including those that are not IVariableParameter, so
                // argument i lines up with parameter i; parameters (x, non-variable, y) read
                // arguments 0 and 2.
                foreach (var p in this.procedure.Parameters)
                {
                    if (p is IVariableParameter)
                    {
                        // 変数定義の場合
                        var arg = (p as IVariableParameter).Variable;
                        // Too few arguments stop the call with PSE-37, which is reported to the
                        // caller when there is one; the body does not run.
                        if (i >= arguments.Length)
                        {
                            (this.invoker != null ? invoker : this).ReportMessage("PSE-37", "必要な情報が不足しています。");
                            return null;
                        }

                        var val = arguments[i];
                        // A value that cannot be converted to the parameter's type stops the call
                        // with error 114, given the particle text for a 実補語定義 and an empty string
                        // otherwise.
                        if (!arg.TryConvertValue(ref val))
                        {
                            ScopeBase ss = (this.invoker != null) ? invoker : this;
                            if (p is 実補語定義)
                            {
                                ss.ReportErrorNumber(114, new object[] { (p as 実補語定義).Particle.Text, arg.ValueType.Name });
                            }
                            else
                                ss.ReportErrorNumber(114, new object[] { "", arg.ValueType.Name });
                            return null;
                        }

                        // For a by-reference parameter given a PVariableName, the slot first takes
                        // the value that name refers to, before the assignment below.
                        if (arg.IsByRef && val is PVariableName)
                        {
                            argumentValues[arg.allocationIndex] = (val as PVariableName).GetValue<IProduireValue>();
                        }
                        base.AssignTypedVariable(arg, val);
                    }
                    i++;
                }
            }

            // The depth check follows binding; if it fails, no statements run.
            if (!this.CheckCallDepth())
                return null;

            this.ExecuteStatements(procedure.Statements);

            // Low and Medium left over at the end are reported as PSE-38; High, set by
            // RejectReturn, is turned into Lowest.
            switch (executionState)
            {
                case TokenPriority.Low:
                case TokenPriority.Medium:
                    ReportMessage("PSE-38", "繰り返しで囲まれていない部分で『出る』ことや『続ける』ことはできません。");
                    break;
                case TokenPriority.High:
                    this.SetExecutionState(TokenPriority.Lowest);
                    break;
                default:
                    break;
            }
            // The missing-result message is given only for a Required return type and when the
            // state is High here.
            if (!this.hasReturnValue && procedure.GetReturnRequestType() == Procedure.ReturnRequestType.Required)
            {
                if (executionState == TokenPriority.High)
                    ReportMessage("PSE-39", "この手順は必ず結果を返す必要があります。");
            }

            return this.ReturnValue;
        }
        internal override void RejectReturn(IProduireValue r)
        {
            // If conversion to the declared return type fails, a ProduireException is thrown and
            // neither the value nor hasReturnValue is stored.
            if (this.TryConvertValue(ref r, procedure.ReturnValueType))
            {
                base.RejectReturn(r);
                hasReturnValue = true;
            }
            else
                throw new ProduireException("戻り値は、" + procedure.ReturnValueType.Name + "型でなければなりません。");
        }
        internal override void CollectCallees(List<InspectorCalleeInfo> sender)
        {
            // Callee collection goes on into the invoking scope after this one.
            base.CollectCallees(sender);
            if (invoker != null)
            {
                invoker.CollectCallees(sender);
            }
        }
        /// <summary>
        /// Only Higher goes to the caller, along with the Lowest that clears a Higher the
        /// caller already holds; break, continue and return stay inside this call.
        /// </summary>
        internal override void SetExecutionState(TokenPriority cont)
        {
            base.SetExecutionState(cont);
            if (this.invoker != null)
            {
                if (cont == TokenPriority.Higher || this.invoker.ExecutionState() == TokenPriority.Higher &&
                    cont == TokenPriority.Lowest)
                {
                    this.invoker.SetExecutionState(cont);
                }
            }
        }
        public override bool TryGetArgumentValue(PArgVariable name, out IProduireValue value)
        {
            var pv = name;
            // Arguments of another procedure are rejected with ArgumentException.
            if (pv.Declared != procedure)
                throw new System.ArgumentException("不適切な変数操作です。" + name.Name);

            // A by-reference slot that holds a ScriptVariable is read through it; any other slot
            // value is returned as is.
            if (pv.IsByRef)
            {
                var wk = argumentValues[pv.allocationIndex] as ScriptVariable;
                value = (wk != null) ? wk.GetValue<IProduireValue>() : argumentValues[pv.allocationIndex];
            }
            else
                value = argumentValues[pv.allocationIndex];
            return true;
        }

        public override bool TryGetLocalValue(PLocalVariable name, out IProduireValue value)
        {
            var pv = name;
            // A local with no Declared procedure is accepted; one declared by another procedure
            // throws.
            if (pv.Declared != null && pv.Declared != procedure)
                throw new System.ArgumentException("不適切な変数操作です。" + name.Name);

            if (pv.allocationIndex == -1)
            {
                return localVariables.TryGetValue(name, out value);
            }
            else
            {
                value = this.LocalValues[pv.allocationIndex];
                return true;
            }
        }

        protected override bool StoreVariableValue(PVariable n, IProduireValue p)
        {
            // Arguments and locals of this procedure are stored here; fields and every other kind
            // go to the parent construct scope.
            if (n.Kind == VariableKind.Argument)
            {
                var pv = n as PArgVariable;
                if (pv.Declared != procedure)
                    throw new System.ArgumentException("不適切な変数操作です。" + n.Name);

                // A by-reference write of an ordinary value goes into the ScriptVariable held in
                // the slot, if there is one; a PVariableName replaces the slot value itself.
                if (pv.IsByRef && !(p is PVariableName))
                {
                    var arg = argumentValues[pv.allocationIndex] as ScriptVariable;
                    if (arg != null) arg.SetValue(p);
                    else argumentValues[pv.allocationIndex] = p;
                }
                else
                    argumentValues[pv.allocationIndex] = p;
            }

            else if (n is PLocalVariable)
            {
                var lv = n as PLocalVariable;
                if (lv.Declared != null && lv.Declared != procedure)
                    throw new ArgumentException("不適切な変数操作です。" + n.Name);

                AssignLocal(n, p, lv);
            }

            else
                return parentScope.AssignTypedVariable(n, p);

            return true;
        }

        internal override PVariable DeclareVariable(string name, IProduireValue Value, bool Throw)
        {
            PVariable v;
            // When Throw is false, names not found here go to the parent, so they become outer
            // variables or dynamic fields rather than locals; with Throw set, error 122 is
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

        public override bool TryGetVariable2(string name, out PVariable variable)
        {
            if (!procedure.LocalVariables.TryGetVariable(name, out variable) && !this.localVariables.TryGetVariable(name, out variable))
                return false;

            return true;
        }

        internal void StoreVariable(PVariable v, IProduireValue Value)
        {
            this.localVariables.AddVariable(v, Value);
        }

        public override PVariable AddVariable(string name, PType Type, bool InitVariable)
        {
            PVariable v;
            // Variables added while running the construct's entry code, or with InitVariable
            // false, belong to the construct scope. Otherwise a new PLocalVariable is kept in
            // localVariables, or null is returned for a name already there.
            if (!InitVariable || procedure == this.Construct().EntryCode)
                v = this.parentScope.AddVariable(name, Type, InitVariable);

            else if (!this.localVariables.ContainsName(name))
            {
                v = new PLocalVariable(name, Type, procedure);
                this.StoreVariable(v, null);
            }
            else
            {
                v = null;
            }

            return v;
        }

        public override void RemoveVariable(PVariable name)
        {
            // Only the procedure's declared list changes; variables added at run time stay.
            if (procedure.LocalVariables.Contains(name))
                procedure.LocalVariables.Remove(name);
        }

        internal override void CollectCallees(List<PVariable> List)
        {
            // Gathers declared locals, then run-time locals, then the parent chain.
            foreach (var item in procedure.LocalVariables)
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

        internal override Procedure CurrentProcedure()
        {
            return procedure;
        }

        internal override IDeclarationCode CurrentCode()
        {
            return procedure;
        }

        public override Construct Construct()
        {
            return construct;
        }

        internal override PObjectConstruct ThisObject()
        {
            return thisObject;
        }

        internal override IProduireValue CurrentValue()
        {
            return currentValue;
        }

        internal override void StoreResult(IProduireValue produireValue)
        {
            currentValue = produireValue;
        }
    }
}
