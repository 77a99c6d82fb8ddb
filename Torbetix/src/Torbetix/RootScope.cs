/*
 * Acts as the outermost scope of a script engine. It keeps the list of object constructs, a
 * per-type instance cache and a separate map of global-class instances. It resolves fields and
 * variable names that inner scopes could not find by searching the engine's root construct and the
 * registered constructs. Values set from outside become type instances when they are static
 * classes or static constructs; anything else is declared as a variable in the root construct's
 * executor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using App.Invocation;

namespace Torbetix
{
    public class RootScope : IScope, IIreServiceContainer
    {
        private ScriptEngine engine;
        /// <summary>
        /// Holds only instances whose managed type implements IProduireGlobalClass.
        /// GetOrCreateInstance stores each one in TypeInstances as well, and GlobalInstances hands
        /// out this dictionary itself rather than a snapshot.
        /// </summary>
        private readonly Dictionary<Torbetix.TypeModel.PType, IProduireValue> globalMembers = [];

        internal readonly Dictionary<Torbetix.TypeModel.PType, IProduireValue> TypeInstances = [];
        internal readonly List<PObjectConstruct> Constructs = [];

        public RootScope(ScriptEngine engine)
        {
            this.engine = engine;
        }

        internal bool TryGetField(Ast.フィールド変数定義 field, out IProduireValue value, ScopeBase scope)
        {
            value = null;
            // The field's owner, taken as a GlobalConstruct, is compared by reference with each
            // registered construct's BaseConstruct, and the first match answers. The engine's root
            // construct is tried only after all registered constructs.
            var owner = field.Owner as Ast.GlobalConstruct;
            foreach (var item in this.Constructs)
            {
                if (item.BaseConstruct == owner)
                {
                    return (item.GetExecutor() as ScopeBase).TryGetVariableValue(field, out value);
                }
            }
            if (this.engine.rootConstruct.BaseConstruct == owner)
            {
                return (this.engine.rootConstruct.GetExecutor() as ScopeBase).TryGetVariableValue(field, out value);
            }
            return false;
        }

        internal bool TryFindVariable(string name, out Torbetix.Ast.PVariable variable, ScopeBase scope)
        {
            // A null scope fails at once, without searching the root construct or the registered
            // constructs.
            if (scope is null)
            {
                variable = null;
                return false;
            }
            // The lookup tries the given scope first. It then tries the root construct, but only
            // when the scope's file is not the engine's primary file, and finally each registered
            // construct in order, stopping at the first hit.
            bool found = scope.TryGetVariable3(name, out variable);
            if (!found)
            {
                if (scope.CurrentFile() != this.engine.PrimaryProduireFile)
                {
                    found = (this.engine.rootConstruct.GetExecutor() as ScopeBase).TryGetVariable3(name, out variable);
                }
                if (!found)
                {
                    foreach (PObjectConstruct item in this.Constructs)
                    {
                        found = (item.GetExecutor() as ScopeBase).TryGetVariable3(name, out variable);
                        if (found)
                        {
                            break;
                        }
                    }
                }
            }

            return found;
        }

        public Ast.PVariable SetVariableValue(string name, object value)
        {
            var v = PConverter.CreateValue(value);
            // Static classes and static constructs replace any cached instance for their type, and
            // the method returns null instead of a declared variable.
            if (value is IProduireStaticClass || (value is PObjectConstruct && (value as PObjectConstruct).IsStatic))
            {
                this.TypeInstances[v.ProduireType] = v;
                return null;
            }
            return this.engine.rootConstruct.GetExecutor().DeclareVariable(name, v, false);
        }

        internal Dictionary<Torbetix.TypeModel.PType, IProduireValue> GlobalInstances()
        {
            return this.globalMembers;
        }

        public IreHost Host => this.engine;

        internal IProduireValue GetOrCreateInstance(Torbetix.TypeModel.PType type)
        {
            IProduireValue existing;
            // A cached entry is reused only when it is non-null; a null entry leads to a fresh
            // creation below.
            if (this.TypeInstances.TryGetValue(type, out existing) && existing is not null)
            {
                return existing as IPObject;
            }
            IProduireValue val;
            try
            {
                // Failures are reported through ShowFatalError with the type's full name, and null
                // is returned without caching, so a later call tries again. For
                // TargetInvocationException the inner exception is reported, because it holds the
                // error thrown by the invoked code. A ThreadAbortException returns null without a
                // report.
                val = type.CreateInstance(this.engine, true, null);
            }
            catch (TargetInvocationException ex)
            {
                this.engine.ShowFatalError("広域種類を生成できません。" + type.FullName, ex.InnerException);
                return null;
            }
            catch (ThreadAbortException)
            {
                return null;
            }
            catch (Exception ex)
            {
                this.engine.ShowFatalError("広域種類を生成できません。" + type.FullName, ex);
                return null;
            }
            // Every created instance goes into TypeInstances, and only global classes go into
            // globalMembers as well.
            if (typeof(IProduireGlobalClass).IsAssignableFrom(type.ManagedType))
            {
                this.globalMembers[type] = val;
            }
            this.TypeInstances[type] = val;
            return val;
        }

        public T GetSerivce<T>() where T : IIreHostService
        {
            return this.engine.GetSerivce<T>();
        }
    }
}
