/*
 * A plugin indexer addressed by ordinal: a number together with a counter word. Both directions
 * wrap the two into one index object via MeasureWords.Create and pass it as a one-element array to
 * emitted delegates. Those delegates unpack the array into the accessor's index parameters. Reads
 * wrap the raw result with PConverter.CreateValue, and writes first convert the script value with
 * PConverter.ConvertTo. The delegates are built once and cached per instance.
 */
using System;
using System.Reflection;
using Torbetix.Ast;
using Parsing;

namespace Torbetix.TypeModel
{
    [種類("プラグインインデクサ定義")]
    public class POrdinalIndexerInfoPlugin : PPropertyInfoPlugin, IPOrdinalIndexerInfo
    {
        private ObjectInvoker _get;
        private ObjectArrayAction _set;
        /// <summary>
        /// The emitted getter takes the target and the index array.
        /// </summary>
        private static readonly System.Type[] s_dynamic =
                     new Type[] { WKTypes.Object, WKTypes.ArrayObject };
        /// <summary>
        /// The emitted setter adds the value after the index array.
        /// </summary>
        private static readonly System.Type[] d_setter =
             new Type[] { WKTypes.Object, WKTypes.ArrayObject, WKTypes.Object };

        /// <summary>
        /// Stored as given; the emitted code reads index parameters from PropertyInfo instead.
        /// </summary>
        public ParameterInfo[] Parameters { get; private set; }
        public POrdinalIndexerInfoPlugin(System.Reflection.PropertyInfo property, IPName names, ParameterInfo[] parameters, VisibilityTarget visibility, PTypePlugin declaringType)
            : base(property, names, visibility, declaringType) 
        {
            this.Parameters = parameters;
        }
        public object GetOrdinalValue(IProduireValue receiver, int index,string measureWord)
        {
            // For index 3, the array holds the single object MeasureWords.Create builds from
            // measureWord and 3. The emitted loop loads as many elements as the accessor has index
            // parameters, so one index parameter matches this array.
            object[] index23 = new object[] { MeasureWords.Create(measureWord, index) };
            object o = GetRealObject(receiver);
            if (_get == null)
                LoadGetter();
            return PConverter.CreateValue(_get(o, index23));
        }
        public void SetOrdinalValue(IProduireValue receiver, int index,string measureWord, IProduireValue value)
        {
            // The setter passes the same single index object as the getter, built by MeasureWords
            // from the counter word and the number.
            object[] index23 = new object[] { MeasureWords.Create(measureWord, index) };
            // The value is converted before the receiver is unwrapped or the setter is built, so a
            // conversion failure leaves the cache untouched.
            object rv = PConverter.ConvertTo(value, this.PropertyInfo.PropertyType);
            object o = GetRealObject(receiver);
            if (_set == null)
                LoadSetter();
            _set(o, index23, rv);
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
                // For a struct declaring type, the accessor is called on the address inside the
                // box.
                if (PropertyInfo.DeclaringType.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, PropertyInfo.DeclaringType);
            }
            ParameterInfo[] pars = PropertyInfo.GetIndexParameters();
            for (int i = 0; i < pars.Length; i++)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
                // Pushes the element position i for Ldelem_Ref.
                ILUtils.EmitFastInt(il, i);
                il.Emit(System.Reflection.Emit.OpCodes.Ldelem_Ref);
                System.Type t = pars[i].ParameterType;
                // Unbox_Any turns the boxed index into a value-type parameter; reference types
                // pass through as loaded.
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
            // The index parameters come first in the setter's list, and the value parameter
            // follows them.
            ParameterInfo[] parss = method.GetParameters();
            ParameterInfo[] pinfos = PropertyInfo.GetIndexParameters();
            int i = 0;
            for (; i < pinfos.Length; i++)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
                ILUtils.EmitFastInt(il, i);
                il.Emit(System.Reflection.Emit.OpCodes.Ldelem_Ref);
                var pt = parss[i].ParameterType;
                if (pt.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox_Any, pt);
            }
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_2);
            // After the loop, i points at the value parameter, which comes right after the index
            // parameters.
            var t = parss[i++].ParameterType;
            if (t.IsValueType)
            {
                // Unbox plus Ldobj copies a struct value out of its box.
                il.Emit(System.Reflection.Emit.OpCodes.Unbox, t);
                il.Emit(System.Reflection.Emit.OpCodes.Ldobj, t);
            }
            ILUtils.EmitCall(il, method);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            _set = (ObjectArrayAction)dm.CreateDelegate(typeof(ObjectArrayAction));
        }

        /// <summary>
        /// IPManagedValue receivers are unwrapped, and IProduireClass receivers are used directly.
        /// The result is null when the object is not an IProduireClass, and null for any other
        /// receiver.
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
    }
}
