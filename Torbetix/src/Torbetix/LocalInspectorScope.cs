/*
 * Wraps one ScopeBase and forwards each inspection request to it. Variable lists and call stacks
 * are added to lists the caller supplies, and variable values come back through a try-pattern. It
 * holds no other state, so each result reflects the scope at the moment of the call.
 */
using System.Collections.Generic;
using App.Invocation;
using Torbetix.Ast;

namespace Torbetix
{
    /// <summary>
    /// 同じプロセス内で実行中のスコープを調べるインスペクタです。RemoteInspectorScopeの元になります。
    /// </summary>
    internal class LocalInspectorScope
    {
        private readonly ScopeBase scope;

        internal LocalInspectorScope(ScopeBase scope)
        {
            this.scope = scope;
        }

        /// <summary>
        /// スコープから見える変数を一覧に加えます。
        /// </summary>
        internal void GetVariableList(List<PVariable> list)
        {
            scope.CollectCallees(list);
        }

        /// <summary>
        /// 変数の値を取得します。
        /// </summary>
        internal bool GetVariableValue(PVariable variable, out IProduireValue value)
        {
            return scope.TryGetVariableValue(variable, out value);
        }

        /// <summary>
        /// 呼び出し履歴を一覧に加えます。
        /// </summary>
        internal void GetCallStack(List<InspectorCalleeInfo> list)
        {
            scope.CollectCallees(list);
        }

        /// <summary>
        /// 最後に評価した値を返します。
        /// </summary>
        internal IProduireValue GetLastResultValue()
        {
            return scope.CurrentValue();
        }
    }
}
