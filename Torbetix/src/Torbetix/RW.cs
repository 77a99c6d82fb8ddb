namespace Torbetix
{
    /// <summary>
    /// 色情報と検査用データで使う決まった文字列です。
    /// </summary>
    internal static class RW
    {
        /// <summary>
        /// 色名の後ろに付けられる一文字です。「赤色」は「赤」として読まれます。
        /// </summary>
        internal const string COLOR_SUFFIX = "色";

        /// <summary>
        /// 16進数の色番号の前に付ける二文字です。
        /// </summary>
        internal const string COLOR_PREFIX = "0x";

        /// <summary>
        /// 6桁の色番号に補う、不透明のアルファ値です。
        /// </summary>
        internal const string COLOR_ALPHA = "FF";

        /// <summary>
        /// 色を配列で指定したときの要素数の誤りを伝えます。
        /// </summary>
        internal const string ARRAY_ERROR = "色は、3つ(赤,緑,青)または4つ(アルファ,赤,緑,青)の数値の配列で指定してください。";

        /// <summary>
        /// 値が無いときに表示する文字列です。
        /// </summary>
        internal const string OBJECT_NULL = "無";

        /// <summary>
        /// 検査用データで値の前に付ける文字列です。
        /// </summary>
        internal const string INSPECT_PREFIX = "";
    }
}
