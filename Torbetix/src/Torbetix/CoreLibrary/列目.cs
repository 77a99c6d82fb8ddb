using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 「列目」で指定された列の位置を表します。位置は1から始まります。
    /// </summary>
    [順序数詞項目("列")]
    public struct 列目 : IMeasureWord
    {
        /// <summary>
        /// 1から始まる位置を取得します。
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// 列目の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="index">1から始まる位置</param>
        public 列目(int index)
        {
            Index = index;
        }
    }
}
