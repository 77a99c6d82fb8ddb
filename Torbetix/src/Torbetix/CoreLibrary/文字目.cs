using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 「文字目」で指定された文字の位置を表します。位置は1から始まります。
    /// </summary>
    [順序数詞項目("文字")]
    public struct 文字目 : IMeasureWord
    {
        /// <summary>
        /// 1から始まる位置を取得します。
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// 文字目の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="index">1から始まる位置</param>
        public 文字目(int index)
        {
            Index = index;
        }
    }
}
