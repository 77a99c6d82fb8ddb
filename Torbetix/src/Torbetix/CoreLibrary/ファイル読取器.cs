/*
 * Reads a file either one character at a time through 次へ進める and 現在文字, or one line at a time; 終わり
 * reports end of input once a read has reached it.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/stringreader.htm")]
	public class ファイル読取器 : IProduireClass
	{
		private System.IO.StreamReader reader;

		/// <summary>
		/// Stays false until a read actually reaches the end, so it is false on a new reader even
		/// for an empty file.
		/// </summary>
		private bool end;
		private int currentChar;

		public ファイル読取器(string ファイル名)
		{
			reader = new System.IO.StreamReader(new System.IO.FileStream(ファイル名, System.IO.FileMode.Open, System.IO.FileAccess.Read));
		}

		public ファイル読取器(string ファイル名, System.Text.Encoding 文字コード)
		{
			reader = new System.IO.StreamReader(new System.IO.FileStream(ファイル名, System.IO.FileMode.Open, System.IO.FileAccess.Read), 文字コード);
		}

		[自分を, 手順名("次へ", "進める")]
		public void 次へ進める()
		{
			currentChar = reader.Read();
			end = currentChar == -1;
		}

		[自分から, 動詞("一行読み取る", "一行読む")]
		public string 一行読み取る()
		{
			var line = reader.ReadLine();
			if (line == null)
			{
				end = true;
			}
			return line;
		}

		[自分から, 手順名("すべて読む")]
		public byte[] すべて読む()
		{
			return null;
		}

		[自分が]
		public bool 終わり()
		{
			return end;
		}

		[設定項目("現在文字")]
		public char 現在文字 => (char)currentChar;
	}

}
