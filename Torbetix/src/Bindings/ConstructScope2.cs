/*
 * Holds the field storage of one construct object and resolves names, properties and procedures
 * against it. Lookups that miss fall back to the scope of the inherited object, or of the engine's
 * root construct. Fields declared by the construct get slots in an array that is filled on write
 * and marked in a parallel flag array. Static fields read or written from a non-static instance go
 * to the construct's root object. Procedure scopes take it as their parent, and it also keeps the
 * construct's event handlers and its last result value.
 */
using Torbetix;
using Torbetix.Ast;
using System;
using System.Collections.Generic;
using Torbetix.TypeModel;
using App.Invocation;
using Parsing;

namespace Bindings
{
    /// <summary>
    /// 構築から実行するスコープを取得します。
    /// </summary>
    internal class ConstructScope2 : ScopeBase
    {
        private readonly Construct construct;
        private readonly PObjectConstruct instance;
        /// <summary>
        /// One slot per field, followed by one per static variable when the constructor was asked
        /// to include them.
        /// </summary>
        private readonly IProduireValue[] fieldValues;
        /// <summary>
        /// Parallel to fieldValues; it tells a slot that was never written apart from one that
        /// holds null.
        /// </summary>
        private readonly bool[] fieldAssigned;
        /// <summary>
        /// Created on the first registration; null means no handlers.
        /// </summary>
        Dictionary<ConstructEvent, Delegate> eventHandlers;
        private IProduireValue currentValue;
        internal ConstructScope2(ScriptEngine EngineController, PObjectConstruct pobj, bool initStaticField)
            : base(EngineController)
        {
            // The parent scope is set first, so lookups that miss this construct continue in the
            // inherited object's scope.
            SetInheritedScope(EngineController, pobj.Inheritance);
            this.instance = pobj;
            this.construct = (pobj.ProduireType as Construct);

            var i = 0;

            // Example: a count of 3 plus 2 static variables, with initStaticField set, gives
            // arrays of 5 and indices 0 to 2, then 3 and 4.
            var l = construct.FieldVariables.Count;
            if (initStaticField)
                l += construct.StaticVariables.Count;

            // With nothing to store, the arrays stay null and no allocationIndex is written.
            if (l > 0)
            {
                fieldValues = new IProduireValue[l];
                fieldAssigned = new bool[l];
                foreach (フィールド変数定義 item in construct.Fields)
                {
                    item.allocationIndex = i; i++;
                }
                if (initStaticField)
                    foreach (フィールド変数定義 item in construct.StaticVariables)
                    {
                        item.allocationIndex = i; i++;
                    }
            }
        }

        /// <summary>
        /// The executor of an inherited PObjectConstruct wins; otherwise the root construct's
        /// executor is used, or null when the engine has none.
        /// </summary>
        internal void SetInheritedScope(ScriptEngine EngineController, IPObject inheritance)
        {
            if (inheritance is PObjectConstruct)
            {
                this.parentScope = (inheritance as PObjectConstruct).GetExecutor();
            }
            else
            {
                if (EngineController.rootConstruct != null)
                    this.parentScope = EngineController.rootConstruct.GetExecutor();
                else
                    this.parentScope = null;
            }
            return;
        }

        /// <param name="name">大文字・小文字は区別されます。</param>
        public override bool TryGetFieldValue(フィールド変数定義 name, out IProduireValue value)
        {
            if (name.DeclaringType == construct)
            {
                // A static field read from a non-static instance comes from the construct's root
                // object; if that root is this very instance, the read falls through to this
                // scope's own slots.
                if (name.IsStatic && !instance.IsStatic)
                {
                    var o = GetRootObject(construct);
                    // No root object means the static field has no value to give.
                    if (o == null)
                    {
                        value = null;
                        return false;
                    }
                    if (!ReferenceEquals(o, instance))
                    {
                        value = o.ProduireType.GetFieldValue(o, name);
                        return true;
                    }
                }
                if (name.allocationIndex == -1)
                {
                    return localVariables.TryGetValue(name, out value);
                }
                // An unwritten slot reports failure rather than a null value.
                if (fieldAssigned[name.allocationIndex])
                {
                    value = fieldValues[name.allocationIndex];
                    return true;
                }
                else
                {
                    value = null;
                    return false;
                }
            }

            // Fields of other constructs are looked up by the base scope.
            return base.TryGetFieldValue(name, out value);
        }

        protected override bool StoreVariableValue(PVariable n, IProduireValue p)
        {
            if (n.Kind == VariableKind.Field)
            {
                フィールド変数定義 v = n as フィールド変数定義;

                // Only fields declared by this construct are stored here; every other variable
                // goes to the parent, and with no parent the store fails.
                if (v.DeclaringType == construct)
                {
                    // Static writes from a non-static instance go through the root object's type;
                    // with no root object the write is refused.
                    if (v.IsStatic && !instance.IsStatic)
                    {
                        var o = GetRootObject(construct);
                        if (o != null)
                        {
                            o.ProduireType.SetFieldValue(o, v, p);
                            return true;
                        }
                        return false;
                    }
                    if (v.allocationIndex == -1)
                    {
                        this.localVariables.SetValue(v, p);
                    }
                    else
                    {
                        fieldValues[v.allocationIndex] = p;
                        // Marks the slot as written so that TryGetFieldValue reports it.
                        fieldAssigned[v.allocationIndex] = true;
                    }
                    return true;
                }
            }

            return parentScope == null ? false : parentScope.AssignTypedVariable(n, p);
        }

        internal override PVariable DeclareVariable(string name, IProduireValue Value, bool Throw)
        {
            PVariable v;
            // Order: an existing variable here, then one visible in the parent, then a new untyped
            // field owned by this construct, unless Throw asks for error 122 instead.
            if (TryGetVariable2(name, out v))
                StoreVariableValue(v, Value);
            else if (parentScope != null && parentScope.TryGetVariable2(name, out v))
                parentScope.AssignTypedVariable(v, Value);
            else if (!Throw)
            {
                v = new フィールド変数定義(name, null, AccessModifiers.None, FieldAccessTypes.ReadAndWrite, construct);
                this.localVariables.AddVariable(v, Value);
            }
            else
                ReportErrorNumber(122, new object[] { name });

            return v;
        }

        /// <summary>
        /// このスコープでは変数はクラスに定義されたものから、
        /// 継承元にあるものを含めて取得できます。
        /// </summary>
        internal override bool TryEvaluateAs(IPhrase phrase, out IProduireValue value)
        {
            IPPropertyInfo pi;

            // The property is read on this instance; a ProduireException is reported and the
            // phrase counts as not evaluated, without trying the base lookup.
            if (construct.TryGetPropertyInfo(phrase.Text, out pi))
                try
                {
                    value = construct.GetPropertyValueOn(instance, pi, this);
                    return true;
                }
                catch (ProduireException ex)
                {
                    value = null;
                    this.ReportError(ex);
                    return false;
                }

            return base.TryEvaluateAs(phrase, out value);
        }

        /// <summary>
        /// Construct scopes hold no local variables, so the request goes to the parent scope.
        /// </summary>
        public override bool TryGetLocalValue(PLocalVariable name, out IProduireValue value)
        {
            if (parentScope != null)
                return parentScope.TryGetVariableValue(name, out value);

            value = null;
            return false;
        }

        /// <summary>
        /// 指定した名前の変数が存在するかどうかを調べます。
        /// </summary>
        /// <param name="name">変数名を指定します。</param>
        public override bool TryGetVariable2(string name, out PVariable variable)
        {
            // Lookup order: declared fields, then variables added at run time, then static
            // variables.
            if (!construct.FieldVariables.TryGetVariable(name, out variable) && !localVariables.TryGetVariable(name, out variable))
                if (!construct.StaticVariables.TryGetVariable(name, out variable))
                    return false;

            return true;

        }

        /// <summary>
        /// フィールドの場合はType型のみが適用されます。
        /// </summary>
        /// <param name="name">大文字・小文字は区別されます。</param>
        public override PVariable AddVariable(string name, PType Type, bool Throw)
        {
            // A name already added at run time gives null rather than a second variable.
            if (localVariables.ContainsName(name))
            {
                return null;
            }

            var v = new フィールド変数定義(
                name, Type, AccessModifiers.None, FieldAccessTypes.ReadAndWrite, this.Construct());

            this.localVariables.AddVariable(v, null);

            return v;
        }

        public override bool TryResolveProcedure(string name, out Procedure procedure)
        {
            // Own procedures come first, then those of inherited constructs through the parent
            // chain.
            if (construct.Procedures.TryGetProcedure(name, out procedure))
                return true;

            if (parentScope != null)
                return parentScope.TryResolveProcedure(name, out procedure);

            procedure = null;
            return false;
        }

        /// <summary>
        /// 手順を動的に実行したり動的リンクから検索する場合
        /// もこれを使用しないといけない為、スクリプトから
        /// 呼び出されることを前提とした作りにできない。
        /// </summary>
        public override MatchState MatchProcedure(IProcedurePrototype p, out 手順定義 o)
        {
            OverloadCollection Procedures = new OverloadCollection();
            var r = Construct().MatchOverloads(p, Procedures, false);

            // Records whether this construct alone produced exactly one candidate, before any
            // candidate from the parent is added.
            bool c = Procedures.Count == 1;

            // Unless this construct matched perfectly, the parent is asked too. Its success is
            // added unless an equal signature is already present, and its state replaces the own
            // one only when the own state is not a success.
            if (r != MatchState.PerfectMatch)
            {
                MatchState pr;
                if (parentScope != null)
                    pr = parentScope.MatchProcedure(p, out o);
                else
                {
                    pr = MatchState.Mismatch;
                    o = null;
                }
                if (MatchResult.IsSuccessState(pr) && !Procedures.HasEqualSignature(o))
                {
                    Procedures.Add(o);
                }
                if (!MatchResult.IsSuccessState(r))
                    r = pr;
            }

            // Example: one own partial match plus a parent match with another signature gives two
            // candidates, but the own one is returned with the own state. No own candidate plus
            // one from the parent returns the parent's. Two own candidates give Mismatch.
            if (Procedures.Count == 1 | c)
            {
                o = Procedures.FirstItem;
            }
            else
            {
                o = null;
                r = MatchState.Mismatch;
            }

            return r;

        }

        internal void RegisterEventHandler(
            ConstructEvent key, Delegate callback)
        {
            if (eventHandlers == null)
            {
                eventHandlers = new Dictionary<ConstructEvent, Delegate>();
            }
            // Dictionary.Add throws if the key already has a handler.
            eventHandlers.Add(key, callback);
        }

        internal void RaiseEvent(ConstructEvent key, PObjectConstruct eventInvoker)
        {
            if (eventHandlers == null)
                return;
            Delegate method;
            // The handler receives this scope's instance first and the raising object second.
            if (eventHandlers.TryGetValue(key, out method))
                (method as ConstructEventHandler).Invoke(instance, eventInvoker);
        }


        internal bool BindEvent(IPObject pobj, IPEvent pevent, Procedure callback)
        {
            var type = pobj.ProduireType;
            // The callback runs in a ProcedureExecutor with this scope as context and pobj as
            // target, wrapped in a delegate of the event's handler type.
            var xvm = new ProcedureExecutor(this, callback);
            xvm.SetTarget(pobj);
            Delegate cb = xvm.CreateDelegate(pevent.EventHandlerType);
            return type.BindEvent(pobj, pevent, cb);
        }

        public override Construct Construct()
        {
            return construct;
        }

        internal override PObjectConstruct ThisObject()
        {
            return instance;
        }

        internal override Procedure CurrentProcedure()
        {
            // Code run directly in a construct scope counts as the construct's entry procedure.
            return construct.EntryCode;
        }

        internal override IDeclarationCode CurrentCode()
        {
            return this.construct;
        }

        internal override IProduireValue CurrentValue()
        {
            return currentValue;
        }

        internal override void StoreResult(IProduireValue produireValue)
        {
            currentValue = produireValue;
        }

        internal override void CollectCallees(List<PVariable> List)
        {
            // Gathers fields, static variables, variables added at run time, then those of an
            // inherited ConstructScope2; a parent of any other kind is not visited.
            foreach (PVariable item in construct.Fields)
            {
                List.Add(item);
            }
            foreach (PVariable item in construct.StaticVariables)
            {
                List.Add(item);
            }
            foreach (PVariable item in this.LocalScope().GetVariableKeys())
            {
                List.Add(item);
            }
            if (parentScope is ConstructScope2)
                (parentScope as ConstructScope2).CollectCallees(List);
        }
    }
}
