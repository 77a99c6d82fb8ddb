namespace Torbetix.Compiler
{
	/// <summary>
	/// 内部エラーのメッセージの断片です。句の文字列を挟んで一つの文になります。
	/// </summary>
	internal static class AP
	{
		/// <summary>
		/// 識別できない句の前に置く引用符です。
		/// </summary>
		internal const string INTERNAL_UNKNOWN_2 = "\"";

		/// <summary>
		/// 識別できない句の後に置く文です。
		/// </summary>
		internal const string INTERNAL_UNKNOWN_4 = "\"が識別できないエラー";
	}
}
