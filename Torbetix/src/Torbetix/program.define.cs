/*
 * Pairs a target phrase and an element phrase with the scope they came from, evaluating either one
 * in that scope only when it is requested.
 */
using System.Collections.Concurrent;
using Torbetix.TypeModel;
using App.Invocation;

namespace Torbetix
{
    public class PTargetInternal : PTarget
    {
        private readonly ScopeBase scope;
        private readonly Ast.IPhrase target;
        private readonly Ast.IPhrase element;
        internal PTargetInternal(ScopeBase scope, Ast.IPhrase target, Ast.IPhrase element)
        {
            this.scope = scope;
            this.target = target;
            this.element = element;
        }
        public override T GetTargetObject<T>()
        {
            // Evaluation happens on every call, so repeated calls can return different objects if
            // the scope changed in between.
            this.scope.TryEvaluateAs<T>(this.target, out var a);
            return a;
        }

        public override T GetElement<T>()
        {
            // As with the target, the out value is returned whether or not evaluation succeeded.
            this.scope.TryEvaluateAs<T>(this.element, out var a);
            return a;
        }
    }
}
