/*
 * Each method returns its own identifier as a compile-time string, so the result always matches
 * the method name exactly, including case.
 */
namespace qa
{
    /// <summary>
    /// 隠された文字列の表です。各項目は自分の名前を返します。
    /// </summary>
    internal static class re
    {
        public static string LT() => nameof(LT);
        /// <summary>
        /// nameof keeps case, so Lt returns "Lt" while LT returns "LT".
        /// </summary>
        public static string Lt() => nameof(Lt);
        public static string LU() => nameof(LU);
        public static string Lu() => nameof(Lu);
        public static string LV() => nameof(LV);
        public static string Qo() => nameof(Qo);
        public static string aE() => nameof(aE);
        public static string oL() => nameof(oL);
    }
}
