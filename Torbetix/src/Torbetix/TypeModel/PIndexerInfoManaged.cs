/*
 * Exposes a .NET indexer property to scripts. GetIndexerValue and SetIndexerValue check CanRead or
 * CanWrite, unwrap the receiver to its managed object, and on first use emit a DynamicMethod that
 * calls the property's accessor. The resulting delegate is cached in _get or _set for later calls.
 * Both emitted methods take the target as object and the index as object[], matching the
 * ObjectInvoker and ObjectArrayAction delegate shapes.
 */
using System;
using System.Reflection;
using Torbetix.Ast;
using Parsing;
namespace Torbetix.TypeModel
{
    [種類("ドットネット型インデクサ定義")]
    public class PIndexerInfoManaged : PPropertyInfoManaged,IPIndexerInfo
    {
        /// <summary>
        /// Parameter list of the emitted getter: the target object, then the index array.
        /// </summary>
        private static readonly System.Type[] t_dynamic =
                   new Type[] { WKTypes.Object, WKTypes.ArrayObject };
        /// <summary>
        /// The setter takes a third object, the value being assigned.
        /// </summary>
        private static readonly System.Type[] t_setter =
            new Type[] { WKTypes.Object, WKTypes.ArrayObject, WKTypes.Object };
        /// <summary>
        /// Null until the first read or write; each instance builds its own delegates.
        /// </summary>
        private ObjectInvoker _get;
        private ObjectArrayAction _set;
        /// <summary>
        /// The display name is passed in separately, so Name need not equal the reflected property
        /// name.
        /// </summary>
        public PIndexerInfoManaged(PropertyInfo property, string name, ParameterInfo[] parameters, PTypeManaged declaringType)
            : base(property, declaringType) { this.name = name; Parameters = parameters; }
        readonly string name;
        public System.Type PropertyType
        {
            get { return PropertyInfo.PropertyType; }
        }
        public ParameterInfo[] Parameters
        {
            get;
            private set;
        }
        public override string Name
        {
            get
            {
                return name;
            }
        }
        public object GetIndexerValue(IProduireValue receiver, object[] indexer)
        {
            // The check runs before LoadGetter, so a write-only indexer never reaches
            // GetGetMethod, which would return null.
            if (!this.CanRead)
                throw new ProduireException(PErrors.プロパティGetterアクセス不可, this.Name);
            object o = this.GetRealObject(receiver);
            if (_get == null)
                LoadGetter();
            return _get(o,indexer);
        }

        public void SetIndexerValue(IProduireValue receiver, object[] indexer, object value)
        {
            if (!this.CanWrite)
                throw new ProduireException(PErrors.プロパティSetterアクセス不可, this.Name);
            object o = this.GetRealObject(receiver);
            if (_set == null)
                LoadSetter();
            _set(o, indexer, value);
        }
        private void LoadGetter()
        {
            // GetGetMethod(true) also returns non-public accessors. The DynamicMethod is owned by
            // the declaring type and skips visibility checks, so it can call them.
            System.Reflection.MethodInfo method = PropertyInfo.GetGetMethod(true);
            var dm = new System.Reflection.Emit.DynamicMethod("GetDynamicIndexer", WKTypes.Object, t_dynamic,
                                                               PropertyInfo.DeclaringType, true);
            var il = dm.GetILGenerator();
            // A static accessor takes no instance, so argument 0 is not pushed at all.
            if (!method.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                // For a struct, Unbox pushes the address of the value inside the box, so the
                // accessor runs on the boxed instance.
                if (PropertyInfo.DeclaringType.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, PropertyInfo.DeclaringType);
            }
            // The whole index array is pushed as one argument to the accessor.
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1); 
            il.Emit(System.Reflection.Emit.OpCodes.Call, method);
            var returntype = method.ReturnType;
            // Value-type results are boxed so they fit the object return type.
            if (returntype.IsValueType)
                il.Emit(System.Reflection.Emit.OpCodes.Box, returntype);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            _get = (ObjectInvoker)dm.CreateDelegate(typeof(ObjectInvoker));
        }

         private void LoadSetter()
        {
            System.Reflection.MethodInfo method = PropertyInfo.GetSetMethod(true);
            var dm = new System.Reflection.Emit.DynamicMethod("SetDynamicIndexer", typeof(void), t_setter,
                                                               PropertyInfo.DeclaringType, true);
            var il = dm.GetILGenerator();
            if (!method.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                if (PropertyInfo.DeclaringType.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, PropertyInfo.DeclaringType);
            }
            // The index array is pushed first, then the value, in the order the setter's
            // parameters are read.
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_2);
            // The last parameter is taken as the value's type; the index parameters come
            // ahead of it.
            ParameterInfo[] parss = method.GetParameters();
            var t = parss[parss.Length - 1].ParameterType;
            if (t.IsValueType)
            {
                // Unbox gives an address, and Ldobj copies the struct out of it so it is passed by
                // value.
                il.Emit(System.Reflection.Emit.OpCodes.Unbox, t);
                il.Emit(System.Reflection.Emit.OpCodes.Ldobj, t);
            }
            il.Emit(System.Reflection.Emit.OpCodes.Call, method);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            _set = (ObjectArrayAction)dm.CreateDelegate(typeof(ObjectArrayAction));
        }
        /// <summary>
        /// The receiver must be a PObjectManaged. For any other value, the as-cast yields null, and
        /// reading ManagedObject from it throws.
        /// </summary>
        object GetRealObject(IProduireValue c)
        {
            return (c as PObjectManaged).ManagedObject;
        }
    }
}
