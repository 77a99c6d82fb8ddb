/*
 * Every method returns its own identifier through nameof, fixed at compile time. Names that differ
 * only in case or in one letter, such as qi and qj, still return different strings.
 */
namespace qo
{
    /// <summary>
    /// 隠された文字列の表です。各項目は自分の名前を返します。
    /// </summary>
    internal static class rw
    {
        public static string BJ() => nameof(BJ);
        public static string Qe() => nameof(Qe);
        public static string Qz() => nameof(Qz);
        public static string aW() => nameof(aW);
        public static string ai() => nameof(ai);
        public static string iL() => nameof(iL);
        public static string po() => nameof(po);
        public static string qA() => nameof(qA);
        public static string qi() => nameof(qi);
        public static string qj() => nameof(qj);
    }
}
