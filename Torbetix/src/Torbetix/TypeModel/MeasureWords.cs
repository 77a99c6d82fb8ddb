using System;
using Torbetix.CoreLibrary;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// 助数詞から、序数詞付きのインデクサに渡す位置オブジェクトを作ります。
    /// </summary>
    public static class MeasureWords
    {
        /// <summary>
        /// 助数詞と位置から、位置オブジェクトを作成します。
        /// </summary>
        /// <param name="measureWord">助数詞（「番」「行」「列」「文字」）</param>
        /// <param name="index">1から始まる位置</param>
        public static IMeasureWord Create(string measureWord, int index)
        {
            switch (measureWord)
            {
                case "番":
                    return new 番目(index);
                case "行":
                    return new 行目(index);
                case "列":
                    return new 列目(index);
                case "文字":
                    return new 文字目(index);
                default:
                    // Only the counter words of the core library's ordinal types are known here.
                    throw new ArgumentException(measureWord + "という助数詞はありません。", nameof(measureWord));
            }
        }
    }
}
