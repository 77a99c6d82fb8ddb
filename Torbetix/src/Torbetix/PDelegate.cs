namespace Torbetix
{
    /// <summary>
    /// プラグインへ渡される手順（コードブロックや手順の参照）を表します。
    /// </summary>
    public class PDelegate
    {
        /// <summary>
        /// 手順を作成したスコープ
        /// </summary>
        protected readonly IScope scope;

        /// <summary>
        /// 実行する手順
        /// </summary>
        public readonly IProduireDelegate pDelegate;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="scope">手順を実行するスコープ</param>
        /// <param name="pDelegate">実行する手順</param>
        public PDelegate(IScope scope, IProduireDelegate pDelegate)
        {
            this.scope = scope;
            this.pDelegate = pDelegate;
        }

        /// <summary>
        /// 作成時のスコープで手順を実行します。
        /// </summary>
        /// <typeparam name="T">戻り値の型</typeparam>
        /// <param name="parameters">引数</param>
        public T Invoke<T>(params object[] parameters)
        {
            return InvokeWith<T>(this.scope, parameters);
        }

        /// <summary>
        /// 指定したスコープで手順を実行します。
        /// </summary>
        /// <typeparam name="T">戻り値の型</typeparam>
        /// <param name="scope">実行するスコープ</param>
        /// <param name="parameters">引数</param>
        public T InvokeWith<T>(IScope scope, params object[] parameters)
        {
            return this.pDelegate.Invoke<T>(scope, parameters);
        }
    }
}
