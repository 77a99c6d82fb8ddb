/*
 * Acts as the top-level construct scope of a script file: a ConstructScope2 whose static variables
 * always get slots. It widens member access to global classes in referenced namespaces, resolves
 * procedures straight from overloads, and never rejects a store. Fields of other files' global
 * constructs are read through the engine's root scope. It also collects disposable objects, which
 * GetCurrentValue disposes and forgets, and it holds a call frame tokenizer.
 */
using System;
using System.Collections.Generic;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using Microsoft.Win32;
using App.Invocation;
using Parsing;
namespace Bindings
{
    internal sealed class GlobalScope2 : ConstructScope2
    {
        internal List<IDisposable> Disposables;
        private Tokenizer callFrame;

        /// <summary>
        /// Passing true makes static variables get slots next to the fields.
        /// </summary>
        internal GlobalScope2(ScriptEngine EngineController, PObjectConstruct pobj)
            : base(EngineController, pobj, true)
        {
        }

        /// <summary>
        /// ファイル内で定義された型でなくても、その型の参照権を持つ名前空間に属する型とC#クラスは、
        /// 構築型と一致する場合において構築メンバにアクセスが出来ます。プロパティ操作対象内の場合は、
        /// プレフィックスは検証されずにプロパティ値を取得できます。
        /// </summary>
        public override bool ContainsMember(IPMemberInfo memberInfo)
        {
            // A member is accessible when the primary file's Global inherits its declaring type,
            // or when that type is a global class in a namespace the current file references.
            if (Engine.PrimaryProduireFile.Global.IsInherit(memberInfo.DeclaringType))
                return true;

            bool t = false;
            foreach (var namespaceItem in this.CurrentFile().References.Namespaces.Values)
            {
                foreach (PType type in namespaceItem.Types.GetList())
                {
                    if (type.IsGlobalClass)
                    {
                        if (type == memberInfo.DeclaringType)
                        {
                            t = true;
                            break;
                        }
                    }
                }
                if (t) break;
            }
            if (t)
                return true;

            return base.ContainsMember(memberInfo);
        }

        public override MatchState MatchProcedure(IProcedurePrototype proto, out 手順定義 r)
        {

            MatchResult2 Result;
            // Unlike the construct scope, there is no own-construct or parent lookup; a dynamic
            // call resolves against its own overloads, and any other call against its verb's.
            if (proto is IDynamicCall)
            {
                var mth = proto as IDynamicCall;
                Result = mth.Overloads.Resolve(proto, out r);
            }
            else
            {
                Result = proto.PVerb.Overloads.Resolve(proto, out r);
            }
            
            return Result.State;
        }

        protected override bool StoreVariableValue(PVariable n, IProduireValue p)
        {
            // A store that the construct scope refuses is kept in this scope's localVariables, so
            // this always returns true.
            if (base.StoreVariableValue(n, p))
                return true;
            else
            {
                this.localVariables.SetValue(n, p);
                return true;
            }
        }

        public override bool TryGetFieldValue(フィールド変数定義 name, out IProduireValue value)
        {
            var gc = name.Owner as GlobalConstruct;
            // Fields of a global construct from another file are read through the engine's root
            // scope.
            if (gc != null && !object.ReferenceEquals(gc.ProduireFile, this.CurrentFile()))
            {
                return Engine.RootScope.TryGetField(name, out value, this);
            }
            else
                return base.TryGetFieldValue(name, out value);
        }

        internal override void RegisterDisposable(System.IDisposable Object)
        {
            if (Disposables == null)
            {
                Disposables = new List<IDisposable>();
            }
            // Each object is registered once, and the list is created on first use.
            if (!Disposables.Contains(Object))
            {
                Disposables.Add(Object);
            }
        }

        internal void GetCurrentValue()
        {
            if (Disposables != null)
            {
                // Disposes in registration order, then drops the list; a later RegisterDisposable
                // starts a new one.
                for (int i = 0; i < Disposables.Count; i++)
                {
                    ScriptEngine.EngineEnvironment.DisposeObject(Disposables[i]);
                }
                Disposables.Clear();
                Disposables = null;
            }
        }

        internal override Tokenizer GetCallFrame()
        {
            return callFrame;
        }

        internal override void SetCallFrame(Tokenizer Target)
        {
            callFrame = Target;
        }
    }
}
