namespace Torbetix
{
    /// <summary>
    /// 評価せず、種類名として受け取る引数を表します。
    /// </summary>
    public abstract class PTypeName
    {
        /// <summary>
        /// 種類名
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// 種類のオブジェクトを作成します。
        /// </summary>
        /// <param name="名前">作成したオブジェクトを設定する変数（省略時はnull）</param>
        public abstract T CreateObject<T>(PVariableName 名前);
    }
}
