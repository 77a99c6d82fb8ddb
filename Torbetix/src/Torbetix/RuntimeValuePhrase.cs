using Torbetix.Ast;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;

namespace Torbetix
{
    /// <summary>
    /// デバッグ用。実行時に名前付き変数の名前等を表示できない場合の代用。
    /// </summary>
    public class RuntimeValuePhrase : ILiteralPhrase, IPhrase, IStatement, ICodeElement
    {
        private object value;
        private PType ptype;
        public RuntimeValuePhrase(object value, PType ptype)
        {
            this.value = value;
            this.ptype = ptype;
        }

        /// <summary>
        /// A null value leaves ptype null.
        /// </summary>
        public RuntimeValuePhrase(object value)
        {
            this.value = value;
            if (value != null)
                this.ptype = PluginManager.ConvertType(value.GetType());
        }

        public PType GetPType()
        {
            return this.ptype;
        }

        public string ActualText
        {
            get { return this.Text; }
        }

        public string DisplayText
        {
            get { return this.Text; }
        }

        public string Text
        {
            // A null value gives empty text.
            get { return this.value == null ? "" : this.value.ToString(); }
        }

        public CodeRange Range
        {
            get { return CodeRange.Empty; }
        }

        public int TextLength
        {
            // Always 0, unlike the box phrase, which reports the length of its name.
            get { return 0; }
        }

        public PhraseTypes PhraseType
        {
            get { return PhraseTypes.RuntimeValuePhrase; }
        }
    }
    /// <summary>
    /// デバッグ用。実行時に名前付き変数の名前等を表示できない場合の代用。
    /// </summary>
    public class RuntimeValueBoxPhrase : ILiteralPhrase, IPhrase, IStatement, ICodeElement
    {
        private PVariableNameIL valueBox;
        public RuntimeValueBoxPhrase(PVariableNameIL valueBox)
        {
            this.valueBox = valueBox;
        }

        public PType GetPType()
        {
            // Read on each call, so the type follows the variable's current value and is null
            // while it holds null.
            object value = this.valueBox.GetValue<object>();
            return value == null ? null : PluginManager.ConvertType(value.GetType());
        }

        public string ActualText
        {
            get { return this.Text; }
        }

        public string DisplayText
        {
            get { return this.Text; }
        }

        public string Text
        {
            get { return this.valueBox.VariableName; }
        }

        public CodeRange Range
        {
            get { return CodeRange.Empty; }
        }

        public int TextLength
        {
            get { return this.Text.Length; }
        }

        public PhraseTypes PhraseType
        {
            get { return PhraseTypes.RuntimeValuePhrase; }
        }
    }

    public class PTargetRuntime : PTarget
    {
        private readonly object targetObject;
        private readonly object args;
        public PTargetRuntime(object targetObject, object element)
        {
            this.targetObject = targetObject;
            this.args = element;
        }

        /// <summary>
        /// The cast runs on every call; the result is not stored.
        /// </summary>
        public override T GetTargetObject<T>()
        {
            return PConverter.CastTo<T>(targetObject);
        }

        public override T GetElement<T>()
        {
            return PConverter.CastTo<T>(args);
        }
    }

    [非表示]
    public class PFunctionStyle : IPConvertable
    {
        public readonly string FunctionName;
        public readonly object[] Args;
        ConstructScopeIL scope;
        public PFunctionStyle(ConstructScopeIL scope, string functionName, object[] args)
        {
            this.FunctionName = functionName;
            this.Args = args;
            this.scope = scope;
        }

        public bool ToManagedValue(Type managedType, out object result)
        {
            // Only the first element of Args is passed to the dynamic access, and true is returned
            // whatever CastTo produces.
            result = scope.GetDynamicObjectAccessValue(null, this.FunctionName, this.Args[0]);
            result = PConverter.CastTo(result, managedType);
            return true;
        }
    }



}
