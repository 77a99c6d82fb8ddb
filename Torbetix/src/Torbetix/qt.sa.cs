/*
 * Both methods return their own identifiers, so iT and it differ.
 */
namespace qt
{
    /// <summary>
    /// 隠された文字列の表です。各項目は自分の名前を返します。
    /// </summary>
    internal static class sa
    {
        public static string iT() => nameof(iT);
        public static string it() => nameof(it);
    }
}
