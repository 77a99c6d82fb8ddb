/*
 * Runs a script procedure as the body of a .NET event handler. CreateDelegate binds the private
 * Invoke to this instance under a given handler type. Each time the event fires, Invoke asks the
 * subclass for a fresh call scope, binds 発生元 and イベント in it, then passes it to ExecuteProcedure,
 * so no scope is shared between firings. An object given to SetTarget before the event fires
 * replaces the sender as 発生元.
 */
using System;
using Torbetix;
using Bindings;

namespace Parsing
{
    /// <summary>
    /// スクリプトの手順やブロックを、イベントハンドラのデリゲートとして実行する基本クラスです。
    /// </summary>
    internal abstract class ExecutorBase
    {
        protected readonly ScriptEngine Engine;
        private IPObject target;

        protected ExecutorBase(ScriptEngine engine)
        {
            this.Engine = engine;
        }

        /// <summary>
        /// イベントの発生元として渡すオブジェクトを設定します。
        /// </summary>
        internal void SetTarget(IPObject target)
        {
            this.target = target;
        }

        /// <summary>
        /// 指定したイベントハンドラ型のデリゲートを作成します。呼ばれると手順を実行します。
        /// </summary>
        internal Delegate CreateDelegate(Type handlerType)
        {
            // Taking the MethodInfo from an EventHandler avoids looking Invoke up by name;
            // CreateDelegate throws ArgumentException when handlerType's signature cannot bind to
            // (object, EventArgs).
            return Delegate.CreateDelegate(handlerType, this, new EventHandler(this.Invoke).Method);
        }

        /// <summary>
        /// 新しい実行スコープを作り、発生元とイベントを特別な変数に設定してから実行します。
        /// </summary>
        private void Invoke(object sender, EventArgs e)
        {
            CallScopeBase context = CreateContext();
            IProduireValue source = target != null ? target : PConverter.CreateValue(sender);
            BindSpecialVariable(context, "発生元", source);
            BindSpecialVariable(context, "イベント", PConverter.CreateValue(e));
            ExecuteProcedure(context);
        }

        protected abstract CallScopeBase CreateContext();

        protected abstract void ExecuteProcedure(CallScopeBase c);

        protected abstract void BindSpecialVariable(CallScopeBase g, string name, IProduireValue value);
    }
}
