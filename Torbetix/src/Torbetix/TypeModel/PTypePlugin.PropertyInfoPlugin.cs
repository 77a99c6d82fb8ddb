/*
 * Describes a property of a plugin type, together with metadata read from attributes: the required
 * action, default value, category, description and localizability. Values go through delegates
 * emitted once per instance. When the declaring plugin type is an interface, reflection GetValue
 * and SetValue are used on each call instead. Visibility is a flag mask checked against the
 * caller's target. The indexer classes derive from this one and reuse its metadata.
 */
using System;
using Torbetix.Ast;
using System.ComponentModel;
using System.Reflection;
using Parsing;

namespace Torbetix.TypeModel
{
    [種類("プラグイン設定項目定義", DocUrl = "/core/reflection/pluginproperty.htm")]
    public class PPropertyInfoPlugin : IPPropertyInfo
    {
        public readonly PropertyInfo PropertyInfo;
        /// <summary>
        /// Name and ToString both read names.Text.
        /// </summary>
        private IPName names;
        /// <summary>
        /// Flag mask of targets the property is hidden from; see IsVisible.
        /// </summary>
        private VisibilityTarget visibility;
        private PTypePlugin declaringType;
        /// <summary>
        /// Left at the enum's default value when the property has no 要求動作 attribute.
        /// </summary>
        RequireActions action;
        private ObjectTransform _get;
        private ObjectAction _set;
        private static readonly System.Type[] d_getter = new Type[] { WKTypes.Object };
        private static readonly System.Type[] s_setter =
                    new Type[] { WKTypes.Object, WKTypes.Object };

        public PPropertyInfoPlugin(PropertyInfo property, IPName names, VisibilityTarget visibility, PTypePlugin declaringType)
        {
            this.PropertyInfo = property;
            this.names = names;
           
            this.visibility = visibility;
            this.declaringType = declaringType;
            var attr = PTypePlugin.FindAttribute<要求動作Attribute>(property);
            if (attr != null)
                this.action = attr.Action;
        }
        public object GetPropertyValue(IProduireClass baseObject)
        {
            // Interface properties take the reflection path, so no delegates are emitted for them.
            if (!declaringType.IsInterface)
            {
                if (this._get == null)
                    LoadGetter();
                return this._get(baseObject);
            }
            else
                return PropertyInfo.GetValue(baseObject, new object[0]);
        }
        /// <summary>
        /// The value is passed on unconverted; callers must already supply the property's type.
        /// </summary>
        public void SetPropertyValue(IProduireClass baseObject, object value)
        {
            if (!declaringType.IsInterface)
            {
                if (this._set == null)
                    LoadSetter();
                this._set(baseObject, value);
            }
            else
                PropertyInfo.SetValue(baseObject, value, new object[0]);
        }
      
        public System.Type GetEnumType()
        {
            return PConverter.GetEnumType(PropertyInfo.PropertyType);
        }
        public bool IsVisible(VisibilityTarget target)
        {
            // Visible when the mask shares no bits with the target. With visibility 2 and target 2
            // the result is 2, so the property is hidden; with target 1 the result is 0, so it is
            // visible.
            return ((int)visibility & (int)target) <= 0;
        }
        public object GetDefaultValue()
        {
            var attr = PTypePlugin.FindAttribute<DefaultValueAttribute>(PropertyInfo);
            if (attr != null)
            {
                // The attribute's raw value is wrapped into a script value. Without the attribute,
                // null is returned.
                return PConverter.CreateValue(attr.Value);
            }
            return null;
        }
        public string GetCategory()
        {
            var attr = PTypePlugin.FindAttribute<CategoryAttribute>(PropertyInfo);
            if (attr != null)
                return attr.Category;
            // Properties without a CategoryAttribute fall under "基本".
            return "基本";
        }
        public string GetDescription()
        {
            var desc = PTypePlugin.FindAttribute<説明Attribute>(PropertyInfo);
            if (desc == null)
                return null;
            else
                return desc.Description;
        }
        private void LoadGetter()
        {
            // Returns early when the getter is already built.
            if (_get != null)
                return;
            var declType = PropertyInfo.DeclaringType;
            System.Reflection.MethodInfo getter = PropertyInfo.GetGetMethod(true);
            var dm = new System.Reflection.Emit.DynamicMethod("DynamicGet", WKTypes.Object, d_getter,
                                                               declType, true);
            var il = dm.GetILGenerator();
            if (!getter.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                // A struct target is unboxed so the getter runs on the boxed instance.
                if (declType.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, declType);
            }
            ILUtils.EmitCall(il, getter);
            var returntype = getter.ReturnType;
            if (returntype.IsValueType)
                il.Emit(System.Reflection.Emit.OpCodes.Box, returntype);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            _get = (ObjectTransform)dm.CreateDelegate(typeof(ObjectTransform));
        }
        private void LoadSetter()
        {
            if (_set != null)
                return;
            var declType = PropertyInfo.DeclaringType;
            System.Reflection.MethodInfo setter = PropertyInfo.GetSetMethod(true);
            var dm = new System.Reflection.Emit.DynamicMethod("DynamicSet", typeof(void), s_setter,
                                                               declType, true);
            var il = dm.GetILGenerator();
            if (!setter.IsStatic)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
                if (declType.IsValueType)
                    il.Emit(System.Reflection.Emit.OpCodes.Unbox, declType);
            }
            il.Emit(System.Reflection.Emit.OpCodes.Ldarg_1);
            // The setter's first parameter is the value; its type decides whether unboxing is
            // needed.
            var pt = setter.GetParameters()[0].ParameterType;
            if (pt.IsValueType)
            {
                il.Emit(System.Reflection.Emit.OpCodes.Unbox, pt);
                // Ldobj copies the unboxed struct so it is passed by value.
                il.Emit(System.Reflection.Emit.OpCodes.Ldobj, pt);
            }
            ILUtils.EmitCall(il, setter);
            il.Emit(System.Reflection.Emit.OpCodes.Ret);
            _set = (ObjectAction)dm.CreateDelegate(typeof(ObjectAction));
        }

        [設定項目("名前")]
        public string Name
        {
            get { return names.Text; }
        }
        [設定項目("よみがな")]
        public string Yomigana
        {
            get { return null; }
        }
        public IPName Names
        {
            get { return this.names; }
        }
        public bool CanWrite
        {
            get { return PropertyInfo.CanWrite; }
        }
        public bool CanRead
        {
            get { return PropertyInfo.CanRead; }
        }
        public bool IsStatic
        {
            get
            {
                // The getter is preferred, and the setter is used for a write-only property.
                var method = PropertyInfo.GetGetMethod(true);
                if (method == null)
                    method = PropertyInfo.GetSetMethod(true);
                return method.IsStatic;
            }
        }
        public PType DeclaringType
        {
            get { return declaringType; }
        }
        public PType ValueType
        {
            get {
                // Maps the reflected property type through PluginManager on each call.
                return PluginManager.ConvertType(PropertyInfo.PropertyType);
            }
        }
        public System.Type ManagedType
        {
            get { return PropertyInfo.PropertyType; }
        }
        public RequireActions RequireAction
        {
            get { return action; }
        }
        public bool IsDynamic
        {
            get
            {
                // Properties of wrapper types are always dynamic. Otherwise the accessor's Private
                // bit decides, and that bit is also set for Assembly and FamORAssem access.
                if (DeclaringType.IsWarpperType)
                    return true;
                var method = PropertyInfo.GetGetMethod(true);
                if (method == null)
                    method = PropertyInfo.GetSetMethod(true);
                return (method.Attributes & System.Reflection.MethodAttributes.Private) == System.Reflection.MethodAttributes.Private;
            }
        }
        public Torbetix.Ast.AccessModifiers Modifier
        {
            get { return Torbetix.Ast.AccessModifiers.Public; }
        }
       public string Dependence
        {
            get;
            set;
        }
        public bool GenerateLast
        {
            get;set;
        }
        public bool IsLocalizable 
        {
            get
            {
                // Only a LocalizableAttribute declared on this property counts; inherit is false.
                return PropertyInfo.IsDefined(typeof(LocalizableAttribute), false); 
            }
        }
        public override string ToString()
        {
            return names.Text;
        }
    }
}
