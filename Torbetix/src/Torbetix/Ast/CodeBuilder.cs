/*
 * Accumulates generated source text in memory. Write calls append either text or a line break.
 * After a line break the Indent string is held back and written only before the next output.
 * NewLineString, when set, replaces the platform line break both for explicit breaks and for
 * breaks found inside text. ToString returns what has been built since the last StartBuild.
 */
using System.Text;

namespace Torbetix.Ast
{
	/// <summary>
	/// 文を構築するコードビルダ クラス。
	/// </summary>
	public class CodeBuilder : ICodeBuilderNL
	{

		public CodeBuilder()
		{
		}

		/// <summary>
		///  改行を挿入します。
		/// </summary>
		public void WriteLine()
		{
			this.Write( (string)null, CodePartsType.NewLine );
		}

		/// <summary>
		///  文のテキストデータを挿入します。
		/// </summary>
		/// <param name="statement">挿入する文。</param>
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
			// Indentation is owed only after a line break, so a trailing WriteLine leaves no
			// dangling indent.
			if ( this.isNeedIndent_ )
			{
				if ( this.indent != null )
				{
					this.codeSB_.Append( this.indent );
				}
				this.isNeedIndent_ = false;
			}
			
			if ( type == CodePartsType.NewLine )
			{
				// newLine_ starts null here, so by default AppendLine supplies
				// Environment.NewLine.
				if ( string.IsNullOrEmpty( this.newLine_ ) )
				{
					this.codeSB_.AppendLine( );
				}
				else
				{
					this.codeSB_.Append( this.newLine_ );
				}
				
				this.isNeedIndent_ = true;
			}
			else
			{
				this.AppendText( text );
			}
		}

		private string newLine_;
		private string indent;

		/// <summary>
		/// 行末の改行文字。
		/// </summary>
		public string NewLineString
		{
			get{ return this.newLine_; }
			set{ this.newLine_ = value; }
		}
		
		/// <summary>
		/// Copies text character by character, turning CR, LF and CRLF into one configured line
		/// break each, so "a\r\nb\nc" becomes a, break, b, break, c. These breaks do not set
		/// isNeedIndent_, so the lines that follow them get no indent.
		/// </summary>
		private void AppendText(string c)
		{
			int len = c.Length;
			for (int i = 0; i < len; i++)
			{
				bool addNewline = false;
				char s = c[i];
				if (s == '\r')
				{
					bool hasLF = (i + 1 < len && c[i + 1] == '\n');
					addNewline |= hasLF;
					if (hasLF)
						i++;

					addNewline = true;
				}
				else if (s == '\n')
				{
					addNewline = true;
				}
				

				if ( addNewline )
				{
					if (string.IsNullOrEmpty( this.newLine_ ) )
					{
						this.codeSB_.AppendLine( );
					}
					else
					{
						this.codeSB_.Append(this.newLine_);
					}
				}
				else
				{
					this.codeSB_.Append(s);
				}
			}
		}


		private StringBuilder codeSB_ = new StringBuilder();
		private bool isNeedIndent_;

		/// <summary>
		/// ビルドを開始します。
		/// </summary>
		public void StartBuild()
		{
			this.codeSB_ = new StringBuilder();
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

		public override string ToString()
		{
			return this.codeSB_.ToString();
		}
	}
}
