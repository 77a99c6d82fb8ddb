namespace Torbetix
{
    public enum BreakResult
    {
        /// <summary>
        /// None is 0, separate from the Continue and Stop choices.
        /// </summary>
        None,
        /// <summary>
        /// 継続
        /// </summary>
        Continue,
        /// <summary>
        /// 停止
        /// </summary>
        Stop
    }
}
