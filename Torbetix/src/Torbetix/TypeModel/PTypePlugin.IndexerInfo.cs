/*
 * An indexer on a plugin type. It reuses the plugin property's metadata but has its own emitted
 * accessors. Those accessors unpack the object[] index array element by element into the
 * accessor's index parameters instead of passing it whole. Delegates are built on first get or set
 * and cached per instance.
 */
using System;
using System.Reflection;
using Torbetix.Ast;
using Parsing;

namespace Torbetix.TypeModel
{
    [種類("プラグインインデクサ定義")]
    public class PIndexerInfoPlugin : PPropertyInfoPlugin, IPIndexerInfo
    {
        private ObjectInvoker _get;
        private ObjectArrayAction _set;

        public PIndexerInfoPlugin(PropertyInfo property, IPName names , ParameterInfo[] parameters, VisibilityTarget visibility, PTypePlugin declaringType)
            : base(property, names, visibility, declaringType) 
        {
            this.Parameters = parameters;
        }

        public System.Type PropertyType
        {
            get { return PropertyInfo.PropertyType; }
        }

        public ParameterInfo[] Parameters
        {
            get;
            private set;
        }

        /// <summary>
        /// IPManagedValue receivers are unwrapped to their managed object, and IProduireClass
        /// receivers are used directly. In both cases the result is null when the object is not an
        /// IProduireClass, and null for any other receiver.
        /// </summary>
        private static IProduireClass GetRealObject(IProduireValue c)
        {
            if (c is IPManagedValue)
                return (c as IPManagedValue).ManagedObject as IProduireClass;
            else if (c is IProduireClass)
                return c as IProduireClass;
            else
                return null;
        }
        /// <summary>
        /// The emitted getter takes the target and the index array.
        /// </summary>
        private static readonly System.Type[] s_dynamic =
                     new Type[] { WKTypes.Object, WKTypes.ArrayObject };
        public object GetIndexerValue(IProduireValue receiver, object[] indexer)
        {
            object o = GetRealObject(receiver);
            if(_get == null)
                LoadGetter();
            return _get(o,indexer);
        }
        public void SetIndexerValue(IProduireValue receiver, object[] indexer, object value)
        {
            object o = GetRealObject(receiver);
            if (_set == null)
                LoadSetter();
            _set(o,indexer, value);
        }
        private void LoadGetter()
        {
            System.Reflection.MethodInfo method = PropertyInfo.GetGetMethod(true);
            var dm = new System.Reflection.Emit.DynamicMethod("GetDynamicIndexer", WKTypes.Object, s_dynamic,
                                                               PropertyInfo.DeclaringType, true);
            var il = dm.GetILGenerator();
            if (!method.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                if (PropertyInfo.DeclaringType.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, PropertyInfo.DeclaringType);
            }
            // One array element is loaded per index parameter. For this[int row, string col] and
            // {3, "A"}, element 0 is unboxed to int 3 and element 1 is passed as the string. An
            // array shorter than the parameter count throws IndexOutOfRangeException when the
            // delegate runs.
            ParameterInfo[] pars = PropertyInfo.GetIndexParameters();
            for (int i = 0; i < pars.Length; i++)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
                // Pushes the element position for Ldelem_Ref.
                il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, i);
                il.Emit(System.Reflection.Emit.OpCodes.Ldelem_Ref);
                System.Type t = pars[i].ParameterType;
                if (t.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, t);
            }
            ILUtils.EmitCall(il, method);
            var returntype = method.ReturnType;
            if (returntype.IsValueType)
                il.Emit(System.Reflection.Emit.OpCodes.Box, returntype);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            _get = (ObjectInvoker)dm.CreateDelegate(typeof(ObjectInvoker));
        }
        /// <summary>
        /// The emitted setter takes the target, the index array and the value.
        /// </summary>
        private static readonly System.Type[] d_setter =
             new Type[] { WKTypes.Object, WKTypes.ArrayObject, WKTypes.Object };

        private void LoadSetter()
        {
            System.Reflection.MethodInfo method = PropertyInfo.GetSetMethod(true);
            var dm = new System.Reflection.Emit.DynamicMethod("SetDynamicIndexer", typeof(void), d_setter,
                                                               PropertyInfo.DeclaringType, true);
            var il = dm.GetILGenerator();
            if (!method.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                if (PropertyInfo.DeclaringType.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, PropertyInfo.DeclaringType);
            }
            // The setter's parameters are the index parameters followed by the value. The loop
            // counts from the property's index parameters but takes types from the setter.
            ParameterInfo[] parss = method.GetParameters();
            ParameterInfo[] pinfos = PropertyInfo.GetIndexParameters();
            int i = 0;
            for (; i < pinfos.Length; i++)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
                il.Emit(System.Reflection.Emit.OpCodes.Ldc_I4, i);
                il.Emit(System.Reflection.Emit.OpCodes.Ldelem_Ref);
                var pt = parss[i].ParameterType;
                if (pt.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, pt);
            }
            // After the loop, i equals the number of index parameters. With two of them, parss[2]
            // is the value parameter.
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_2);
            var t = parss[i++].ParameterType;
            if (t.IsValueType)
            {
                // Unbox plus Ldobj copies a value-type value out of its box.
                il.Emit(System.Reflection.Emit.OpCodes.Unbox, t);
                il.Emit(System.Reflection.Emit.OpCodes.Ldobj, t);
            }
            ILUtils.EmitCall(il, method);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            _set = (ObjectArrayAction)dm.CreateDelegate(typeof(ObjectArrayAction));
        }
    }
}
