/*
 * Wraps a parsed phrase as a named variable whose reads and writes go through the owning scope, so
 * each access evaluates or assigns the phrase there instead of holding a value here. Creating
 * plugin objects is handed to the scope as well.
 */
using Torbetix;
using Torbetix.Ast;
using System;

namespace App.Invocation
{
    internal class ScriptVariable : PVariableName, IProduireValue, IPConvertable
    {
        private readonly ScopeBase scope;
        private readonly IPhrase phrase;
        internal ScriptVariable(ScopeBase the, IPhrase phrase)
            : base(phrase.ActualText)
        {
            this.scope = the;
            this.phrase = phrase;
        }

        public override T GetValue<T>()
        {
            // The success flag of TryEvaluateAs is not checked, so the out value is returned as it
            // stands.
            this.scope.TryEvaluateAs(this.phrase, out T a);
            return a;
        }

        public override void SetValue<T>(T value)
        {
            this.scope.AssignValue(this.phrase, PConverter.CreateValue(value));
        }
        public override T CreateObject<T>()
        {
            return this.scope.CreatePluginObject<T>(this);
        }
        public Torbetix.TypeModel.PType ProduireType => null;
        internal ScopeBase GetHost() => this.scope;

        /// <summary>
        /// Always reports that no managed conversion exists, with result set to null.
        /// </summary>
        public bool ToManagedValue(Type managedType, out Object result)
        {
            result = null; 
            return false;
        }
    }
}
