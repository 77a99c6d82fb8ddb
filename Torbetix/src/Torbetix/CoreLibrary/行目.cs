using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 「行目」で指定された行の位置を表します。位置は1から始まります。
    /// </summary>
    [順序数詞項目("行")]
    public struct 行目 : IMeasureWord
    {
        /// <summary>
        /// 1から始まる位置を取得します。
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// 行目の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="index">1から始まる位置</param>
        public 行目(int index)
        {
            Index = index;
        }
    }
}
