namespace Torbetix.TypeModel
{
    /// <summary>
    /// 序数詞付きのインデクサ（「3番目」など）に渡される位置を表します。
    /// </summary>
    public interface IMeasureWord
    {
        /// <summary>
        /// 1から始まる位置を取得します。
        /// </summary>
        int Index { get; }
    }
}
