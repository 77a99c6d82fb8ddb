/*
 * Wraps a script object in a scope that resolves and calls verbs and wires events for objects
 * created in it. The constructor looks up the script object's type through the call site's
 * References and registers its verbs. AfterCreateObject wraps a new value and binds its events to
 * scope methods, using EventBridge to adapt each handler. Invoke collects argument types,
 * registers verbs from argument and receiver types, finds the verb by short name, lets
 * ProcedurePrototype choose an overload and build arguments, then calls it and writes back by-ref
 * results. GetDynamicObjectAccessValue reads a property or field and otherwise falls back to
 * Invoke.
 */
using Bindings;
using Parsing;
using Torbetix.TypeModel;
using System;
using System.Reflection;

namespace Torbetix
{
    /// <summary>
    /// Execution scope for a script object. It resolves and invokes verbs and wires event handlers
    /// on objects created in it.
    /// </summary>
    public class ConstructScopeIL : IScope, IIreServiceContainer
    {
        /// <summary>
        /// Name given at construction and returned by GlobalName. GlobalScopeIL also registers it
        /// as a resource with the call site.
        /// </summary>
        string globalName;
        /// <summary>
        /// Script object this scope runs for. Its type supplies the event handler methods, it is
        /// the target of the handler delegates, and its type is passed to overload resolution.
        /// </summary>
        IProduireClass myObject;
        /// <summary>
        /// Plugin type of myObject, filled by InitType and scanned by RegisterEventHandlers for
        /// handler methods.
        /// </summary>
        PTypePlugin ptype;
        /// <summary>
        /// Supplies References for type lookup and the verb list, and services. It is also returned
        /// as Host.
        /// </summary>
        QualetroCallSite callSite;

        /// <summary>
        /// The fields are assigned before InitType runs, because InitType reads callSite and
        /// myObject.
        /// </summary>
        public ConstructScopeIL(string globalName, QualetroCallSite callSite, IProduireClass scopeObject)
        {
            this.globalName = globalName;
            this.myObject = scopeObject;
            this.callSite = callSite;

            InitType();
        }

        /// <summary>
        /// The type is resolved once and its verbs are registered, so lookups made later find them.
        /// </summary>
        void InitType()
        {
            // Once ptype is set, later calls from RegisterEventHandlers skip both the lookup and
            // the verb registration.
            if (ptype == null)
            {
                this.ptype = this.callSite.References.GetProduireType(this.myObject.GetType()) as PTypePlugin;
                this.callSite.References.AddVerbs(ptype);
            }
        }

        /// <summary>
        /// The new value is wrapped as an IPObject so its events can be enumerated. The variable's
        /// name is the prefix that handler method names must carry.
        /// </summary>
        public void AfterCreateObject(PVariableNameIL 名前, IProduireClass value)
        {
            IPObject pobj = PObjectPluginEx.Create(callSite, value);
            this.RegisterEventHandlers(pobj, (string)名前);
        }

        /// <summary>
        /// Host and CallSite return the same call site object.
        /// </summary>
        public IreHost Host
        {
            get { return this.callSite; }
        }

        public QualetroCallSite CallSite
        {
            get { return this.callSite; }
        }

        /// <summary>
        /// Binds each event of obj to a scope method named name+"が"+event+"時" or
        /// name+"の"+event+"時". For name "A" and event "B", that is "AがB時" or "AのB時". With no name,
        /// just "B時" matches.
        /// </summary>
        internal void RegisterEventHandlers(IPObject obj, string name)
        {
            var pt = obj.ProduireType;
            // Makes sure ptype is set before its Methods are scanned.
            InitType();
            foreach (var evName in pt.GetEventNames())
            {
                foreach (var methd in this.ptype.Methods)
                {
                    var mi = (methd as 外部手順定義).MethodInfo;
                    string lps = string.IsNullOrEmpty(name) ? "" : name + "が";
                    string lpp = string.IsNullOrEmpty(name) ? "" : name + "の";
                    string evNameLast = evName + "時";
                    // Names must match exactly. With name "btn" and event "押された", only "btnが押された時"
                    // or "btnの押された時" matches.
                    if (methd.Name == lps + evNameLast || methd.Name == lpp + evNameLast)
                    {
                        IPEvent evInfo;
                        // An event named by the type but not found stops this event's search.
                        if (!pt.TryGetEvent(evName, out evInfo))
                            break;

                        // Every method in the scope type is assumed to be an external procedure
                        // with MethodInfo.
                        Delegate d = Delegate.CreateDelegate(evInfo.EventHandlerType, this.myObject, mi);
                        // d has the event's handler type and targets the script object. The bridge
                        // keeps it with obj as owner, and CreateHandler makes the delegate that is
                        // actually attached, routing calls through the bridge.
                        EventBridge conn = new EventBridge(evInfo.EventHandlerType, obj, d);
                        var ed = conn.CreateHandler();
                        pt.BindEvent(obj, evInfo, ed);
                        // Only the first matching method is bound, so each event gets at most one
                        // handler per call.
                        break;
                    }
                }
            }
        }

        public string GlobalName
        {
            get { return this.globalName; }
        }

        public IProduireClass MyObject
        {
            get { return this.myObject; }
        }

        /// <summary>
        /// The generic overloads resolve T with the registered, array and managed fallbacks. The
        /// string overloads use only References. Args variants carry constructor parameters; Props
        /// variants carry property names and values.
        /// </summary>
        public PTypeNameIL CreatePTypeName<T>(object[] parameters)
        {
            return new PTypeNameILArgs(GetProduireType(typeof(T)), this, parameters);
        }

        public PTypeNameIL CreatePTypeName<T>(string[] propNames, object[] propValues)
        {
            return new PTypeNameILProps(GetProduireType(typeof(T)), this, propNames, propValues);
        }

        public PTypeNameIL CreatePTypeName(string typeName, object[] parameters)
        {
            return new PTypeNameILArgs(GetProduireType(typeName), this, parameters);
        }

        public PTypeNameIL CreatePTypeName(string typeName, string[] propNames, object[] propValues)
        {
            return new PTypeNameILProps(GetProduireType(typeName), this, propNames, propValues);
        }

        PType GetProduireType(string typeName)
        {
            return this.callSite.References.GetProduireType(typeName);
        }
        /// <summary>
        /// Falls back from registered types to array types, then to a managed wrapper.
        /// </summary>
        PType GetProduireType(Type type)
        {
            // Example: an unregistered array type gets its PTypeArray type. An unregistered
            // ordinary type gets a PTypeManaged wrapper.
            PType ptype = this.callSite.References.GetProduireType(type);
            if (ptype == null)
                ptype = PTypeArray.GetPArrayType(type);
            if (ptype == null)
                ptype = PTypeManaged.GetInstance(type);
            return ptype;
        }

        /// <summary>
        /// Reads memberName from nounValue. A property is tried first, then a field, then a verb
        /// call taking the value with the "の" particle.
        /// </summary>
        public object GetDynamicObjectAccessValue(object caller, string memberName, object nounValue)
        {
            if (caller is not IProduireClass)
            {
                caller = PConverter.CreateValue(caller);
            }

            PType nvptype;
            // nvptype comes from the script object's type, from the plugin conversion of a class,
            // or from the wrapped value. In the last case nounValue itself is replaced, so the
            // branches below see the wrapped value.
            if (nounValue is IPObject)
            {
                nvptype = (nounValue as IPObject).ProduireType;
            }
            else if (nounValue is IProduireClass)
            {
                nvptype = PluginManager.ConvertType(nounValue.GetType());
            }
            else
            {
                nounValue = PConverter.CreateValue(nounValue);
                nvptype = (nounValue as IProduireValue).ProduireType;
            }

            if (nvptype.TryGetPropertyInfo(memberName, out IPPropertyInfo propInfo))
            {
                PPropertyInfoPlugin prop = propInfo as PPropertyInfoPlugin;
                // Wrapped objects read through the managed path. A class with non-plugin property
                // info is first wrapped with PObjectPlugin. Plugin properties read directly from
                // the class.
                if (nounValue is IPObject)
                {
                    return PType.GetPropertyValueManaged(nounValue as IPObject, propInfo, this);
                }
                else if (prop == null)
                {
                    return PType.GetPropertyValueManaged(PObjectPlugin.CreateFrom(callSite, nounValue as IProduireClass), propInfo, this);
                }
                else
                {
                    return prop.GetPropertyValue(nounValue as IProduireClass);
                }
            }
            else if (nvptype.TryGetField(memberName, out IPField field))
            {
                // Wrapped values and PField fields on classes are read. Any other field
                // combination yields null.
                if (nounValue is IProduireValue)
                {
                    return nvptype.GetFieldValue(nounValue as IProduireValue, field);
                }
                else if (field is PField && nounValue is IProduireClass)
                {
                    return (field as PField).GetValue(nounValue as IProduireClass);
                }
                return null;
            }
            else
            {
                // With no such member, the name is treated as a verb. Reading "長さ" from v becomes
                // a call of verb "長さ" with v as its only argument, marked "の", with no receiver
                // and no return value requested.
                return this.Invoke(null, memberName, null, new string[] { "の" }, new object[] { nounValue }, false);
            }
        }

        public object Invoke(string shortVerbName, string[] names, string[] particles, object[] arguments, bool acceptReturnValue)
        {
            // These overloads default to no receiver, no partial call and no last value.
            return this.Invoke(null, shortVerbName, names, particles, arguments, acceptReturnValue);
        }

        public object Invoke(object targetObject, string shortVerbName, string[] names, string[] particles, object[] arguments, bool acceptReturnValue)
        {
            return this.Invoke(targetObject, shortVerbName, names, particles, arguments, acceptReturnValue, false, null);
        }

        /// <summary>
        /// Resolves a verb by short name against the argument types and invokes it. Throws 105 for
        /// an unknown verb, 118 when no overload fits, and 311 when no receiver results.
        /// </summary>
        public object Invoke(object targetObject, string shortVerbName, string[] names, string[] particles, object[] arguments, bool useReturnValue, bool isPartial, object lastValue)
        {
            // Plain values are wrapped so the type lookups below work on script values. Null and
            // existing script values are left as they are.
            if (targetObject != null &&
                !(targetObject is IProduireValue) &&
                !(targetObject is IProduireClass))
            {
                targetObject = PConverter.CreateValue(targetObject);
            }

            // Receiver type drives verb registration. An ordinal receiver argument can override it
            // below.
            PType th = targetObject != null ? this.GetProduireType(GetRealValueType(targetObject)) : null;
            var refs = this.callSite.References;
            // argTypes has one slot per argument and is empty for null arguments. A slot stays
            // null for an ordinal whose indexer type has no corresponding type.
            Type[] argTypes = new Type[arguments != null ? arguments.Length : 0];
            if (arguments != null)
            {
                for (int i = 0; i < arguments.Length; i++)
                {
                    object arg = arguments[i];
                    Type t;
                    PType ptype = null;
                    if (arg is IPObject)
                    {
                        ptype = (arg as IPObject).ProduireType;
                        if (ptype is PTypePlugin)
                        {
                            // Array and dictionary objects keep their managed type. Plugin
                            // primitives use their corresponding type, so overloads match native
                            // values.
                            if (ptype.ManagedType == WKTypes.配列)
                            {
                                t = ptype.ManagedType;
                            }
                            else if (ptype.ManagedType == WKTypes.辞書)
                            {
                                t = ptype.ManagedType;
                            }
                            else if (ptype.IsPrimitive)
                            {
                                t = (ptype as PTypePlugin).CorrespondType;
                            }
                            else
                            {
                                t = ptype.ManagedType;
                            }
                        }
                        else if (ptype is ICorrespondType)
                        {
                            t = (ptype as ICorrespondType).CorrespondType;
                        }
                        else
                        {
                            t = (arg as IPObject).ManagedObject.GetType();
                        }
                    }
                    else if (arg is PVariableNameIL)
                    {
                        // A variable argument is typed by the value it currently holds.
                        t = GetRealValueType((arg as PVariableNameIL).GetValue<object>());
                    }
                    else if (arg is IProduireDelegate)
                    {
                        // Any script delegate is typed as PDelegate, whatever its signature.
                        t = typeof(PDelegate);
                    }
                    else if (arg is POrdinal)
                    {
                        ptype = (arg as POrdinal).Indexer.ProduireType;
                        if (ptype is ICorrespondType)
                        {
                            t = (ptype as ICorrespondType).CorrespondType;
                        }
                        else
                            t = null;
                        // When several ordinal receivers are passed, the last one with a receiver
                        // sets th.
                        if (arg is POrdinalReceiver)
                        {
                            IProduireValue recv = (arg as POrdinalReceiver).Receiver;
                            if (recv != null)
                                th = recv.ProduireType;
                        }
                    }
                    else
                    {
                        // Other values use their unwrapped runtime type, and that type's verbs are
                        // registered as well.
                        t = GetRealValueType(arg);
                        ptype = this.GetProduireType(t);
                    }
                    argTypes[i] = t;
                    // Registering each argument's verbs before the lookup lets verbs defined on
                    // argument types be found.
                    if (ptype != null)
                    {
                        refs.AddVerbs(ptype);
                    }
                }
            }

            // Without a receiver type, the verb list is refreshed instead of extended.
            if (th != null)
                refs.AddVerbs(th);
            else
                refs.RefreshVerbs(false);


            if (!refs.VerbList.TryGetVerbShort(shortVerbName, out 動詞語 pvb))
                throw new ProduireException(105, new object[] { shortVerbName });

            // The scope object's type is given to the resolver beside the receiver type th.
            var objType = GetProduireType(GetRealValueType(this.myObject));
            var resolver = new ProcedurePrototype(names, particles, argTypes, arguments, pvb, th, objType, useReturnValue);

            // Null means no overload fits the names, particles and argument types.
            var prot = resolver.SelectProcedure(isPartial, lastValue);

            if (prot == null)
                throw new ProduireException(118, new object[] { shortVerbName, resolver.PVerb.Overloads.GetDisplayText() });

            // BuildArguments can set or replace targetObject by ref, so the null check must follow
            // it.
            object[] realArgs = resolver.BuildArguments(this, ref targetObject, isPartial, lastValue, this.callSite);

            if (targetObject == null)
                throw new ProduireException(311, new object[] { prot.名前 });

            // Apply by-ref results only after the call, using the same argument array.
            object result = (prot as 外部手順定義).Call(targetObject, realArgs);
            // The call may have written by-ref results into realArgs, and the resolver copies them
            // back to the caller's values.
            resolver.ApplyByRefResults(realArgs);
            return result;
        }

        /// <summary>
        /// Unwraps managed wrappers recursively. A null value gives a null type.
        /// </summary>
        static Type GetRealValueType(object value)
        {
            // A wrapper whose ManagedObject is itself a wrapper is unwrapped again until a
            // non-wrapper value is reached.
            if (value is IPManagedValue)
                return GetRealValueType((value as IPManagedValue).ManagedObject);
            return value?.GetType();
        }

        /// <summary>
        /// Calls a .NET method by reflection. A static type wrapper calls with no instance.
        /// </summary>
        public object InvokeSimple(object receiverObject, string functionName, object[] arguments)
        {
            // A static type wrapper is called with a null target, which reaches static members.
            // Any other receiver is converted to its managed type and used as the instance.
            IProduireValue recv = PConverter.CreateValue(receiverObject);
            PType pty = recv.ProduireType;
            if (recv is PManagedStaticType)
            {
                return pty.ManagedType.InvokeMember(functionName, BindingFlags.InvokeMethod, null, null, arguments);
            }
            object mobj = PConverter.ConvertTo(recv, pty.ManagedType);
            return pty.ManagedType.InvokeMember(functionName, BindingFlags.InvokeMethod, null, mobj, arguments);
        }

        public object InvokeSimple(string functionName, object[] arguments)
        {
            // Unlike the reflection overload, this one goes through verb resolution with no
            // receiver and asks for the return value.
            return this.Invoke(null, functionName, null, null, arguments, true, false, null);
        }

        public T GetSerivce<T>()
            where T : IIreHostService
        {
            // Services come from the call site.
            return this.callSite.GetSerivce<T>();
        }
    }

    /// <summary>
    /// Scope for the top-level script object, which also registers its name as a resource.
    /// </summary>
    public class GlobalScopeIL : ConstructScopeIL
    {
        public GlobalScopeIL(string ns, QualetroCallSite callSite, IProduireClass myObject)
            : base(ns, callSite, myObject)
        {
            // The base constructor has already run InitType when the resource is registered.
            callSite.RegisterResource(ns);
        }
    }
}
