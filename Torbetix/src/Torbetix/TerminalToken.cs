using System;
using Torbetix.Ast;

namespace Torbetix
{
/// <summary>
/// 終端記号字句
/// </summary>
public abstract class TerminalToken : Token, ILiteralPhrase
	{
		protected string text;

		/// <summary>
		/// TerminalTokenの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="value"></param>
		protected TerminalToken( string value ) : this( value, Ast.CodeRange.Empty )
		{
		}

		/// <summary>
		/// TerminalTokenの新しいインスタンスを初期化します。
		/// </summary>
		/// <param name="value"></param>
		protected TerminalToken( string value, Ast.CodeRange range )
			: base( range )
		{
			// A null value is stored as it is, and Text then returns null.
			text = value;
		}

		/// <summary>
		/// 指定の文字列配列のいずれかの文字列にマッチするかどうかを判定します。
		/// </summary>
		/// <param name="strings"></param>
		/// <returns>マッチする場合は True。それ以外は False。</returns>
		public bool Match( string[] strings )
		{
			return Array.IndexOf( strings, text ) != -1;
		}

		/// <summary>
		/// TerminalTokenを表す文字列
		/// </summary>
		public override string Text
		{
			get
			{
        return text;
      }
		}
    
    /// <summary>
    /// Returns true for any one-character string; the loop only compares the character with itself.
    /// </summary>
    internal bool IsSingleCharacter(string c)
		{
      if(c.Length!=1)
			{
        return false;
			}

      for(int i=0; i< c.Length; i++)
			{
        if(c[0] == c[i])
				{
          return true;
				}
			}

      return false;
		}
	}
}
