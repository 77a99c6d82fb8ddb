namespace Torbetix
{
    /// <summary>
    /// 「AのB」のように、対象と要素の組で受け取る引数を表します。
    /// </summary>
    public abstract class PTarget
    {
        /// <summary>
        /// 対象を取得します。
        /// </summary>
        public abstract T GetTargetObject<T>();

        /// <summary>
        /// 要素を取得します。
        /// </summary>
        public abstract T GetElement<T>();
    }
}
