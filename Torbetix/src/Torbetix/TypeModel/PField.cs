/*
 * Describes a reflected field for the type model. The constructor resolves the script-side value
 * type once, first with PluginManager.GetProduireType and then with PluginManager.ConvertType when
 * that yields null. Reads and writes pass the target straight to FieldInfo. Subclasses supply only
 * DeclaringType.
 */
using System;
using System.Reflection;
using Torbetix.Ast;

namespace Torbetix.TypeModel
{
    public abstract class PField : IPField
    {
        protected readonly System.Reflection.FieldInfo fieldInfo;
        private PType valueType;
        protected PField(System.Reflection.FieldInfo field)
        {
            this.fieldInfo = field;
            this.valueType = PluginManager.GetProduireType(fieldInfo.FieldType);
            // Fallback for field types that GetProduireType does not map; whatever ConvertType
            // returns, null included, is kept.
            if (this.valueType == null)
                this.valueType = PluginManager.ConvertType(fieldInfo.FieldType);
        }
        public System.Reflection.FieldInfo Field
        {
            get { return fieldInfo; }
        }
        public abstract PType DeclaringType { get; }
        public PType ValueType
        {
            get { return this.valueType; }
        }
        public void SetValue(IProduireClass target, object value)
        {
            this.fieldInfo.SetValue(target, value);
        }
        public object GetValue(IProduireClass target)
        {
            return this.fieldInfo.GetValue(target);
        }
        public string Name
        {
            get { return fieldInfo.Name; }
        }
        public string Yomigana
        {
            // No reading is recorded for fields, so this is always null.
            get { return null; }
        }

        public Torbetix.Ast.AccessModifiers Modifier
        {
            // Every field reports Public, whatever the visibility of the underlying FieldInfo.
            get { return Torbetix.Ast.AccessModifiers.Public; }
        }
        public override string ToString()
        {
            return string.Format("{0} ({1})", Name, GetType().Name);
        }
    }
}
