/*
 * Describes a .NET property for script code. Reads and writes go through delegates emitted on
 * first use and cached in s_get and s_set. GetPropertyValue turns the raw result into a script
 * value with the PConverter service taken from ireService. SetPropertyValue converts the incoming
 * script value to the property's type before calling the setter. Names, types and staticness come
 * from PropertyInfo; visibility, description and modifier are fixed answers.
 */
using System;
using System.Reflection;
using Torbetix.Ast;
using Parsing;

namespace Torbetix.TypeModel
{
    [種類("ドットネット型設定項目定義")]
    public class PPropertyInfoManaged : IPPropertyInfo
    {
        public readonly PropertyInfo PropertyInfo;
        private PTypeManaged declaring;
        /// <summary>
        /// Per-instance cache of the emitted getter; null until the first read.
        /// </summary>
        private ObjectTransform s_get;
        private ObjectAction s_set;
        /// <summary>
        /// The emitted getter takes one object, the target.
        /// </summary>
        private static readonly System.Type[] s_getter =
            new Type[] { WKTypes.Object };
        private static readonly System.Type[] s_setter =
            new Type[] { WKTypes.Object, WKTypes.Object };
        public PPropertyInfoManaged(PropertyInfo property, PTypeManaged declaringType)
        {
            PropertyInfo = property;
            this.declaring = declaringType;
        }
       
        public IProduireValue GetPropertyValue(object baseObject,IIreServiceContainer ireService)
        {
            // Checking first keeps LoadGetter from running with a null getter for a write-only
            // property.
            if (!CanRead)
                throw new ProduireException(PErrors.プロパティGetterアクセス不可, this.Name);
            if (this.s_get == null)
                LoadGetter();
            object pobj = this.s_get(baseObject);
            // The converter comes from the service container on each call, so the mapping of
            // results can differ per context.
            return ireService.GetSerivce<PConverter>()._ToProduireValue( pobj);
        }
        private void LoadGetter()
        {
            // Despite its name, this holds the declaring type. It is used both as the
            // DynamicMethod owner and for the value-type check.
            var method = PropertyInfo.DeclaringType;
            System.Reflection.MethodInfo getter = PropertyInfo.GetGetMethod(true);
            // Skipping visibility checks with the declaring type as owner lets the delegate call
            // non-public getters found by GetGetMethod(true).
            System.Reflection.Emit.DynamicMethod dm = new System.Reflection.Emit.DynamicMethod("DynamicGet", WKTypes.Object, s_getter,
                method, true);
            var il = dm.GetILGenerator();
            // Static getters need no target, so argument 0 is ignored.
            if (!getter.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                // A struct target is unboxed to its address so the getter runs on the boxed value.
                if (method.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, method);
            }
            // Virtual getters on reference types use Callvirt, so overrides in derived types are
            // dispatched.
            il.Emit(getter.IsVirtual && !method.IsValueType ? System.Reflection.Emit.OpCodes.Callvirt : System.Reflection.Emit.OpCodes.Call, getter);
            System.Type t = getter.ReturnType;
            // Value-type results are boxed to match the object return type.
            if (t.IsValueType)
                il.Emit(System.Reflection.Emit.OpCodes.Box, t);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            s_get = (ObjectTransform)dm.CreateDelegate(typeof(ObjectTransform));
        }

        public void SetPropertyValue(object baseObject, IProduireValue value)
        {
            if (!this.CanWrite)
                throw new ProduireException(PErrors.プロパティSetterアクセス不可, this.Name);  
            // The value must implement IPConvertable, or the cast throws. Conversion runs before
            // LoadSetter, so a failing conversion leaves the setter unbuilt.
            object nobj = PConverter.ToManagedValue((IPConvertable)value, PropertyInfo.PropertyType);
            if (this.s_set == null)
                LoadSetter();
            this.s_set(baseObject, nobj);
        }
        private void LoadSetter()
        {
            var method = PropertyInfo.DeclaringType;
            System.Reflection.MethodInfo setter = PropertyInfo.GetSetMethod(true);
            System.Reflection.Emit.DynamicMethod dm = new System.Reflection.Emit.DynamicMethod("DynamicSet", typeof(void), s_setter, method, true);
            var il = dm.GetILGenerator();
            if (!setter.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                if (method.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, method);
            }
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
            // A property setter's only parameter is the value, so its type decides whether
            // unboxing is needed.
            var pt = setter.GetParameters()[0].ParameterType;
            if (pt.IsValueType)
            {
                // Unbox followed by Ldobj copies the struct out of the box to pass it by value.
                il.Emit(System.Reflection.Emit.OpCodes.Unbox, pt);
                il.Emit(System.Reflection.Emit.OpCodes.Ldobj, pt);
            }
            // As with the getter, Callvirt is used only for virtual setters on reference types.
            il.Emit(setter.IsVirtual && !method.IsValueType ? System.Reflection.Emit.OpCodes.Callvirt : System.Reflection.Emit.OpCodes.Call, setter);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            s_set = (ObjectAction)dm.CreateDelegate(typeof(ObjectAction));
        }
        public System.Type GetEnumType()
        {
            return PConverter.GetEnumType(PropertyInfo.PropertyType);
        }
        public bool IsVisible(VisibilityTarget target)
        {
            // Managed properties are visible to every target.
            return true;
        }
        public string GetDescription()
        {
            return null;
        }
        [設定項目("名前")]
        public virtual string Name
        {
            get { return PropertyInfo.Name; }
        }
        [設定項目("よみがな")]
        public string Yomigana
        {
            get { return null; }
        }
        public IPName Names
        {
            get
            {
                // A new PName is built on each call from the reflected name.
                return new PName(Name);
            }
        }
        public bool CanWrite
        {
            get { return this.PropertyInfo.CanWrite; }
        }
        public bool CanRead
        {
            get { return this.PropertyInfo.CanRead; }
        }
        public PType DeclaringType
        {
            get { return declaring; }
        }
        [設定項目("定義型")]
        public System.Type ManagedType
        {
            get { return PropertyInfo.PropertyType; }
        }
        [設定項目("型")]
        public PType ValueType
        {
            // Maps the reflected property type to a type-model type on each call.
            get { return PTypeManaged.GetInstance(ManagedType); }
        }
        public RequireActions RequireAction
        {
            get { return RequireActions.None; }
        }
        public Torbetix.Ast.AccessModifiers Modifier
        {
            get
            {
                return Torbetix.Ast.AccessModifiers.Public;
            }
        }
        public bool IsDynamic
        {
            get
            {
                // The getter is preferred, and the setter is used for a write-only property. The
                // bitwise test with Private (1) is also met by Assembly (3) and FamORAssem (5).
                var method = PropertyInfo.GetGetMethod(true);
                if (method == null)
                    method = PropertyInfo.GetSetMethod(true);
                return (method.Attributes & System.Reflection.MethodAttributes.Private) == System.Reflection.MethodAttributes.Private;
            }
        }
        public bool IsStatic
        {
            get
            {
                // Staticness is taken from whichever accessor exists, the getter first.
                var method = PropertyInfo.GetGetMethod(true);
                if (method == null)
                    method = PropertyInfo.GetSetMethod(true);
                return method.IsStatic;
            }
        }
        public override string ToString()
        {
            return this.Name;
        }
    }
}
