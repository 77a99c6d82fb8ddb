using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 「番目」で指定された要素の位置を表します。位置は1から始まります。
    /// </summary>
    [順序数詞項目("番")]
    public struct 番目 : IMeasureWord
    {
        /// <summary>
        /// 1から始まる位置を取得します。
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// 番目の新しいインスタンスを初期化します。
        /// </summary>
        /// <param name="index">1から始まる位置</param>
        public 番目(int index)
        {
            Index = index;
        }
    }
}
