/*
 * Gives scripts access to the console. コンソール is a static class of display, input, clearing, colour
 * and window or buffer properties that pass straight through to System.Console. 標準出力 derives from
 * it and adds an instance 書き出す. The object-taking output methods first replace an
 * IPStringConvertable with its 内容.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/console.htm")]
	public class 標準出力 : コンソール
	{
		/// <summary>
		/// Writes the text as given, with no IPStringConvertable unwrapping and no line break.
		/// </summary>
		[自分へ]
		public void 書き出す([をと] string text)
		{
			System.Console.Write(text);
		}
	}

	[種類(DocUrl = "/core/console.htm")]
	[説明("コンソール(コマンドプロンプト)に、文字を表示したり、入力したりするための部品です。")]
	public class コンソール : IProduireStaticClass
	{
		[自分へ]
		public static void 表示([をと] object 内容)
		{
			if (内容 is IPStringConvertable)
			{
				内容 = (内容 as IPStringConvertable).内容;
			}
			System.Console.Write(内容);
		}

		[自分へ]
		public static void 表示して改行([をと] object 内容)
		{
			if (内容 is IPStringConvertable)
			{
				内容 = (内容 as IPStringConvertable).内容;
			}
			System.Console.WriteLine(内容);
		}

		/// <summary>
		/// For a string argument the compiler picks this overload over the object one, so strings
		/// skip the unwrapping check.
		/// </summary>
		[自分へ]
		public static void 出力([をと] string 内容)
		{
			System.Console.Write(内容);
		}

		[自分へ]
		public static void 出力して改行([をと] string 内容)
		{
			System.Console.WriteLine(内容);
		}

		[自分へ]
		public static void 出力([をと] object 内容)
		{
			if (内容 is IPStringConvertable)
			{
				内容 = (内容 as IPStringConvertable).内容;
			}
			System.Console.Write(内容);
		}

		[自分へ]
		public static void 出力して改行([をと] object 内容)
		{
			if (内容 is IPStringConvertable)
			{
				内容 = (内容 as IPStringConvertable).内容;
			}
			System.Console.WriteLine(内容);
		}

		[自分から]
		public static string 受け取る()
		{
			return System.Console.ReadLine();
		}

		/// <summary>
		/// A null or empty prompt prints nothing and the call just reads a line; ReadLine returns
		/// null once input is exhausted.
		/// </summary>
		[自分で]
		public static string 聞く([をと][省略] string メッセージ)
		{
			if (!string.IsNullOrEmpty(メッセージ))
			{
				System.Console.WriteLine(メッセージ);
			}
			return System.Console.ReadLine();
		}

		[自分を]
		public static void 初期化する()
		{
			System.Console.ResetColor();
		}

		[自分を]
		public static void クリアする()
		{
			System.Console.Clear();
		}

		/// <summary>
		/// The cast throws InvalidCastException when the value does not implement IPConvertable.
		/// </summary>
		[自分で]
		public static string 文字列化([を] IProduireValue 内容)
		{
			return PConverter.ToString((IPConvertable)内容);
		}

		/// <summary>
		/// Buffer size in columns and rows; the window properties below set the position and size
		/// of the visible area within that buffer.
		/// </summary>
		public static int 桁数
		{
			get => System.Console.BufferWidth;
			set => System.Console.BufferWidth = value;
		}
		public static int 行数
		{
			get => System.Console.BufferHeight;
			set => System.Console.BufferHeight = value;
		}

		public static int 横
		{
			get => System.Console.WindowLeft;
			set => System.Console.WindowLeft = value;
		}
		public static int 縦
		{
			get => System.Console.WindowTop;
			set => System.Console.WindowTop = value;
		}
		public static int 幅
		{
			get => System.Console.WindowWidth;
			set => System.Console.WindowWidth = value;
		}
		public static int 高さ
		{
			get => System.Console.WindowHeight;
			set => System.Console.WindowHeight = value;
		}

		public static System.ConsoleColor 文字色
		{
			get => System.Console.ForegroundColor;
			set => System.Console.ForegroundColor = value;
		}
		public static System.ConsoleColor 背景色
		{
			get => System.Console.BackgroundColor;
			set => System.Console.BackgroundColor = value;
		}
	}
}
