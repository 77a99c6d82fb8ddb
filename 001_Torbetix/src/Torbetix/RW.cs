namespace Torbetix
{
    /// <summary>
    /// 調査表示と色の変換で使う決まった文字列。
    /// </summary>
    internal static class RW
    {
        /// <summary>
        /// 添字などを持たない値の調査表示の前に付ける文字列。
        /// </summary>
        internal const string INSPECT_PREFIX = "";

        /// <summary>
        /// 値がないときの表示。
        /// </summary>
        internal const string OBJECT_NULL = "無";

        /// <summary>
        /// 色の名前の後ろに付けられる一文字（「赤色」の「色」）。
        /// </summary>
        internal const string COLOR_SUFFIX = "色";

        /// <summary>
        /// 16進数で書いた色の前に付ける二文字。
        /// </summary>
        internal const string COLOR_PREFIX = "0x";

        /// <summary>
        /// 6桁の16進数の色に補う不透明の透明度。
        /// </summary>
        internal const string COLOR_ALPHA = "FF";

        /// <summary>
        /// 色を表す配列の要素の数が合わないときのメッセージ。
        /// </summary>
        internal const string ARRAY_ERROR = "色を配列で表すときは、3つ（赤、緑、青）か4つ（透明度、赤、緑、青）の整数を指定してください。";
    }
}
