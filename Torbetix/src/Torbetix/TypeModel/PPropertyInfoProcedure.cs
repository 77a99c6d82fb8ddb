/*
 * A property defined in script, backed by a getter procedure and a setter procedure, either of
 * which may be null. RunGetter and RunSetter each build a fresh ProcedureScope bound to the
 * object's executor and the given world, then run it with a ScriptRunner on that scope's engine.
 * Read and write ability, value type and modifier all follow from which procedures are present.
 */
using System;
using Torbetix.Ast;
using Bindings;
using App.Invocation;
namespace Torbetix.TypeModel
{
    [種類("ユーザ設定項目定義", DocUrl = "/core/reflection/userproperty.htm")]
    public class PPropertyInfoProcedure : IPPropertyInfo
    {
        string name;
        Torbetix.Ast.Construct declaringType;
        /// <summary>
        /// Null when no getter is defined, which makes CanRead false.
        /// </summary>
        internal Torbetix.Ast.Procedure getProcedure;
        internal Torbetix.Ast.Procedure setProcedure;

        internal PPropertyInfoProcedure(string name, Construct parentTypeConstruct)
        {
            this.name = name;
            this.declaringType = parentTypeConstruct;
        }
        internal IProduireValue RunGetter(PObjectConstruct bobj, ScopeBase world)
        {
            // A new scope per call, so no local state carries over between reads.
            ProcedureScope ins = new ProcedureScope(getProcedure, bobj.GetExecutor(), world);
            ScriptRunner runner = new ScriptRunner(ins.Engine);
            // The getter runs with no arguments, and its result is returned as is.
            return ins.RunProcedure(runner, System.Array.Empty<IProduireValue>());
        }
        internal void RunSetter(PObjectConstruct bobj, IProduireValue value, ScopeBase world)
        {
            ProcedureScope ins = new ProcedureScope(this.setProcedure, bobj.GetExecutor(), world);
            // The special variable 設定値 is assigned in the new scope before the procedure runs.
            ins.AssignTypedVariable((PVariable)this.setProcedure.GetSpecialVariable("設定値", true), value);
            ScriptRunner runner = new ScriptRunner(ins.Engine);
            // 「～を設定する手順」は設定値を引数としても受け取ります。
            ins.RunProcedure(runner, new IProduireValue[] { value });
        }
        public System.Type GetEnumType()
        {
            return null;
        }
        public bool IsVisible(VisibilityTarget target)
        {
            return true;
        }
        public string GetDescription()
        {
            return null;
        }
        [設定項目("名前")]
        public string Name
        {
            get { return name; }
        }
        [設定項目("よみがな")]
        public string Yomigana
        {
            get { return null; }
        }
        public IPName Names
        {
            get { return new PName(name); }
        }
        public bool CanWrite
        {
            get { return setProcedure != null; }
        }
        public bool CanRead
        {
            get { return getProcedure != null; }
        }
        public bool IsStatic
        {
            get
            {
                // Script-defined properties are always instance properties.
                return false;
            }
        }
        [設定項目("定義型")]
        public PType DeclaringType
        {
            get { return declaringType; }
        }
        public System.Type ManagedType
        {
            // Values cross as IProduireValue, whatever the script-side type.
            get { return WKTypes.IProduireValue; }
        }
        [設定項目("型")]
        public PType ValueType
        {
            get
            {
                // The getter's return type wins. Without a getter the setter's ReturnValueType is
                // used, and with neither the result is null.
                if (getProcedure != null)
                    return getProcedure.ReturnValueType;
                else if (setProcedure != null)
                    return setProcedure.ReturnValueType;
                return null;
            }
        }
        public RequireActions RequireAction 
        {
            get { return RequireActions.None; }
        }
        public Torbetix.Ast.AccessModifiers Modifier
        {
            get {
                // The getter decides when both procedures exist; the setter decides otherwise.
                var p = getProcedure == null ? setProcedure : getProcedure;
                if (p == null) return Torbetix.Ast.AccessModifiers.None;
                // Public only when the chosen procedure is Public; any other modifier is reported
                // as Private.
                if (p.Modifier == AccessModifiers.Public && p.Modifier == AccessModifiers.Public)
                    return AccessModifiers.Public;
                else return AccessModifiers.Private;
            }
        }
        public bool IsDynamic
        {
            // Dynamic exactly when the declaring type is a wrapper type.
            get { return DeclaringType.IsWarpperType; }
        }
        public Torbetix.Ast.Procedure GetterProcedure
        {
            get { return this.getProcedure; }
        }
        public Torbetix.Ast.Procedure SetterProcedure
        {
            get { return this.setProcedure; }
        }
        public override string ToString()
        {
            return this.name;
        }
    }
}
