/*
 * Writes text to a file and keeps a copy in memory. Every write goes both to the StreamWriter and
 * to 書込内容, so 内容 returns everything written so far through this object.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/stringwriter.htm")]
	public class ファイル書込器 : IProduireClass
	{
		private System.IO.StreamWriter writer;
		private readonly System.Text.StringBuilder 書込内容 = new System.Text.StringBuilder();

		/// <summary>
		/// Create truncates an existing file, so writing starts from an empty file.
		/// </summary>
		public ファイル書込器(string ファイル名)
		{
			writer = new System.IO.StreamWriter(new System.IO.FileStream(ファイル名, System.IO.FileMode.Create, System.IO.FileAccess.Write));
		}

		public ファイル書込器(string ファイル名, System.Text.Encoding 文字コード)
		{
			writer = new System.IO.StreamWriter(new System.IO.FileStream(ファイル名, System.IO.FileMode.Create, System.IO.FileAccess.Write), 文字コード);
		}

		[自分へ]
		public void 加える([を] string 内容)
		{
			writer.Write(内容);
			書込内容.Append(内容);
		}

		[自分へ, 動詞("加えて改行する")]
		public void 加えて改行する([を] string 内容)
		{
			writer.WriteLine(内容);
			// Appending writer.NewLine keeps the copy identical to the file even after 改行文字 has
			// changed the line ending.
			書込内容.Append(内容).Append(writer.NewLine);
		}

		public string 内容 => 書込内容.ToString();

		public System.Text.Encoding 文字コード => writer.Encoding;

		/// <summary>
		/// A new line ending only affects later 加えて改行する calls.
		/// </summary>
		public string 改行文字
		{
			get
			{
				return writer.NewLine;
			}
			set
			{
				writer.NewLine = value;
			}
		}
	}
}
