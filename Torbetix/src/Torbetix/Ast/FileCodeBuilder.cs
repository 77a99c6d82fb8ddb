/*
 * Writes generated source straight to one file through a StreamWriter, with the same indent and
 * line-break handling as the in-memory builder. The constructor opens the file, and Write calls
 * stream text out. Close must be called at the end to flush, report the length and release the
 * file.
 */
using System;
using System.IO;
using System.Text;

namespace Torbetix.Ast
{
	/// <summary>
	/// 1 つのファイルを出力する、ICodeBuilderNL を実装したクラス。
	/// </summary>
	public class FileCodeBuilder : ICodeBuilderNL
	{

		public FileCodeBuilder(string fullPath, Encoding textEncoding)
		{
			// FileMode.Create replaces any existing file with an empty one.
			this.fs_ = File.Open(fullPath, FileMode.Create, FileAccess.Write);
			this.sw_ = new StreamWriter(this.fs_, textEncoding);
		}

		/// <summary>
		/// ファイルを閉じます。
		/// </summary>
		/// <returns>書き込んだファイルの長さ。</returns>
		public long Close()
		{
			// Flushing first makes the stream length include text still buffered in the writer.
			this.sw_.Flush();

			long len = this.fs_.Length;
			this.sw_.Close();

			this.fs_.Close();

			return len;
		}

		/// <summary>
		///  改行を挿入します。
		/// </summary>
		public void WriteLine()
		{
			this.Write( (string)null, CodePartsType.NewLine );
		}

		/// <summary>
		///  テキストデータを挿入します。
		/// </summary>
		public void Write( IStatement statement, CodePartsType type )
		{
			this.Write( statement.Text, type );
		}

		/// <summary>
		///  テキストデータを挿入します。
		/// </summary>
		/// <param name="text">挿入するテキスト。</param>
		public void Write( string text )
		{
			this.Write( text, CodePartsType.Text );
		}

		/// <summary>
		///  テキストデータを挿入します。
		/// </summary>
		/// <param name="text">挿入するテキスト。</param>
		public void Write( string text, CodePartsType type )
		{
			if ( this.isNeedIndent_ )
			{
				if ( this.indent != null )
				{
					this.sw_.Write( this.indent );
				}
				this.isNeedIndent_ = false;
			}

			if ( type == CodePartsType.NewLine )
			{
				if ( string.IsNullOrEmpty( this.newLine_ ) )
				{
					this.sw_.WriteLine( );
				}
				else
				{
					this.sw_.Write( this.newLine_ );
				}

				this.isNeedIndent_ = true;
			}
			else
			{
				// Text goes out unchanged; line breaks inside it are not converted as they are in
				// CodeBuilder.
				this.sw_.Write( text );
			}
		}

		/// <summary>
		/// Defaults to Environment.NewLine; setting it to null or empty makes line breaks use the
		/// writer's WriteLine.
		/// </summary>
		private string newLine_ = Environment.NewLine;
		private string indent;

		/// <summary>
		/// 行末の改行文字。
		/// </summary>
		public string NewLineString
		{
			get{ return this.newLine_; }
			set{ this.newLine_ = value; }
		}


		private FileStream fs_;
		private StreamWriter sw_;
		private bool isNeedIndent_;

		/// <summary>
		/// ビルドを開始します。
		/// </summary>
		public void StartBuild()
		{
			
		}

		/// <summary>
		/// ビルドを終了します。
		/// </summary>
		public void FinishBuild()
		{
			
		}

		/// <summary>
		/// インデント
		/// </summary>
		public string Indent
		{
			get{ return this.indent; }
			set{ this.indent = value; }
		}
	}
}
