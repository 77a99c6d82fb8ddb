/*
 * Constant strings that the compiler reads by name: names of decimal arithmetic methods and the
 * texts of two error messages.
 */
namespace Torbetix.Compiler
{
	/// <summary>
	/// 翻訳器が使う名前と文言です。番号付きの名前は、同じ文言の何番目の使い道かを表します。
	/// </summary>
	internal static class VMLocale
	{
		/// <summary>
		/// decimal の加算・減算・乗算・除算を行うメソッドの名前です。
		/// </summary>
		internal const string 引数数の組合せが異なります0 = "Add";
		internal const string 引数数の組合せが異なります1 = "Subtract";
		internal const string 引数数の組合せが異なります2 = "Multiply";
		internal const string 引数数の組合せが異なります3 = "Divide";

		/// <summary>
		/// 式が何も指していないときのエラーです。
		/// </summary>
		internal const string 式の指し先がnullのオブジェクトを返却しました10 = "式の指し先がnullのオブジェクトを返却しました";
		/// <summary>
		/// Its value is its own identifier text, produced by nameof.
		/// </summary>
		internal const string __3ac58094b90e8ec4cf1b623017 = nameof(__3ac58094b90e8ec4cf1b623017);

		/// <summary>
		/// 他の言語で書かれたモジュールの変数を読もうとしたときのエラーです。
		/// </summary>
		internal const string 他言語のモジュールのアクセスは不可能18 = "他言語のモジュールのアクセスは不可能です";
	}
}
