using System.Text;

namespace Torbetix.CoreLibrary
{
	/// <summary>
	/// 文字列とバイト列を相互に変換するときの文字エンコーディングです。
	/// </summary>
	[種類(ClassLoadMode.Explicit)]
	[対応型(typeof(Encoding))]
	public class 文字エンコーディング : ClassWarpper<Encoding>
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public 文字エンコーディング()
		{
		}

		/// <summary>
		/// 指定したエンコーディングを包みます。
		/// </summary>
		public 文字エンコーディング(Encoding encoding)
		{
			baseObject = encoding;
		}

		/// <summary>
		/// エンコーディングの名前(utf-8、shift_jisなど)を取得します。
		/// </summary>
		[設定項目]
		public string 内容
		{
			get
			{
				return baseObject?.WebName;
			}
		}
	}
}
