/*
 * Reads comparison, equality, negation and shift symbols, accepting half- and full-width forms and
 * letting them mix freely. Each character is looked up in one symbol table, and its index chooses
 * the operator. For '<', '>' and '=', the following character can extend the operator to two
 * characters. CreateToken then picks the token class from the resulting OperatorTypes, and the
 * same file defines those token classes and two single-character shift tokens.
 */
using Parsing;
using Torbetix;
using Torbetix.Ast;
using System;

namespace App.Invocation
{
	internal class OperatorMatcher : ITokenMatcher
	{
		private OperatorMatcher()
		{
		}

		public bool MatchesType(TokenCursor h, Type t)
		{
			// Unlike the other matchers, this accepts both base types and subclasses of either
			// token class.
			return t.IsAssignableFrom(typeof(比較演算子字句)) || typeof(比較演算子字句).IsAssignableFrom(t) || t.IsAssignableFrom(typeof(等価比較演算子字句)) || typeof(等価比較演算子字句).IsAssignableFrom(t);
		}
		public bool Matches(TokenCursor h)
		{
			string source = h.sourceText;
			int position = h.GetPosition();
			int start = position;
			// Index in the table: 0–1 '<', 2 '≦', 3–4 '>', 5 '≧', 6–7 '=', 8 '≠', 9–10 '!', with
			// half-width before full-width; -1 means the character is not a symbol.
			int kind = "<＜≦>＞≧=＝≠!！".IndexOf(source[position]);
			position++;
			OperatorTypes type;
			Token token;
			switch (kind)
			{
			case 0:
			case 1:
				if (position < source.Length)
				{
					int next = "<＜≦>＞≧=＝≠!！".IndexOf(source[position]);
					// '<' followed by '=' is less-or-equal, by '>' not-equal and by '<' a left
					// shift; otherwise '<' stands alone. Example: "＜=" gives SmallEqual with a
					// two-character text.
					if (next == 6 || next == 7)
					{
						position++;
						type = OperatorTypes.SmallEqual;
						break;
					}
					if (next == 3 || next == 4)
					{
						position++;
						type = OperatorTypes.NotEqual;
						break;
					}
					if (next == 0 || next == 1)
					{
						position++;
						type = OperatorTypes.LeftShift;
						break;
					}
					type = OperatorTypes.SmallerThan;
					break;
				}
				else
				{
					type = OperatorTypes.SmallerThan;
					break;
				}
			case 2:
				type = OperatorTypes.SmallEqual;
				break;
			case 3:
			case 4:
				if (position < source.Length)
				{
					// '>' followed by '=' is greater-or-equal and by '>' a right shift; otherwise
					// it stands alone.
					int next = "<＜≦>＞≧=＝≠!！".IndexOf(source[position]);
					if (next == 6 || next == 7)
					{
						position++;
						type = OperatorTypes.LargerEqual;
						break;
					}
					if (next == 3 || next == 4)
					{
						position++;
						type = OperatorTypes.RightShift;
						break;
					}
					type = OperatorTypes.LargerThan;
					break;
				}
				else
				{
					type = OperatorTypes.LargerThan;
					break;
				}
			case 5:
				type = OperatorTypes.LargerEqual;
				break;
			case 6:
			case 7:
				if (position < source.Length)
				{
					// '=' also combines in reverse order: "=<" is less-or-equal and "=>"
					// greater-or-equal.
					int next = "<＜≦>＞≧=＝≠!！".IndexOf(source[position]);
					if (next == 0 || next == 1)
					{
						position++;
						type = OperatorTypes.SmallEqual;
						break;
					}
					if (next == 3 || next == 4)
					{
						position++;
						type = OperatorTypes.LargerEqual;
						break;
					}
					type = OperatorTypes.Equal;
					break;
				}
				else
				{
					type = OperatorTypes.Equal;
					break;
				}
			case 8:
				type = OperatorTypes.NotEqual;
				break;
			
			// Indices 9 and 10 are the exclamation marks, read as negation.
			case 9:
			case 10:
				type = OperatorTypes.Not;
				break;
			default:
				// The first character is not a symbol: nothing is matched.
				return false;
			}

			// The token text is exactly the characters consumed, one or two.
			token = CreateToken(source.Substring(start, position - start), type);
			h.SetToken(token);
			return true;
		}
		public bool IsCompatible(TokenCursor h, Type t)
		{
			return Matches(h);
		}
		/// <summary>
		/// Equal gets the equality token and the two shifts get シフト演算子句; every other kind, Not
		/// included, becomes a 比較演算子字句 carrying its OperatorTypes.
		/// </summary>
		private static Token CreateToken(string h, OperatorTypes t)
		{
			if (t == OperatorTypes.Equal)
			{
				return new 等価比較演算子字句(h);
			}
			if (t == OperatorTypes.LeftShift || t == OperatorTypes.RightShift)
			{
				return new シフト演算子句(h, t);
			}
			return new 比較演算子字句(h, t);
		}
		/// <summary>
		/// Measures the operator at t without building a token. The result is 0 when h[t] is not in
		/// the table. It is 2 when '&lt;' or '&gt;' in either width is followed by '=' or '＝', or
		/// when '&lt;' is followed by '&gt;'. Every other symbol gives 1.
		/// </summary>
		public int FindIndex(string h, int t, Type y)
		{
			string text = "<＜≦>＞≧=＝≠!！";
			int kind = text.IndexOf(h[t]);
			if (kind != -1)
			{
				t++;
				int length = 1;
				if (t < h.Length)
				{
					int next = text.IndexOf(h[t]);
					if ((kind == 0 || kind == 1 || kind == 3 || kind == 4) && "＝=".IndexOf(h[t]) != -1)
					{
						t++;
						length = 2;
					}
					else if (kind == 0 || kind == 1)
					{
						if (next == 3 || next == 4)
						{
							t++;
							length = 2;
						}
					}
				}
				return length;
			}
			return 0;
		}
		internal static readonly OperatorMatcher Instance = new OperatorMatcher();
	}
}
namespace Torbetix.Ast
{
	public class 左シフト演算子 : シフト演算子字句
	{
		public override PhraseTypes PhraseType => PhraseTypes.左シフト演算子;

		/// <summary>
		/// The text is one fixed character, so index 0 is the only valid index.
		/// </summary>
		public override char this[int index] => "≪"[index];

		internal 左シフト演算子(int c)
			: base(c)
		{
		}
	}
	public class 右シフト演算子 : シフト演算子字句
	{
		public override PhraseTypes PhraseType => PhraseTypes.右シフト演算子;

		public override char this[int index] => "≫"[index];

		internal 右シフト演算子(int c)
			: base(c)
		{
		}
	}
	public class 比較演算子字句 : Token, ICompareOperator, IOperator, IToken, IPhrase, IStatement, ICodeElement
	{
		private readonly string text;

		private readonly OperatorTypes compareType;
		public OperatorTypes CompareType => compareType;

		public override string Text => text;

		public override PhraseTypes PhraseType => PhraseTypes.比較演算子字句;
		internal 比較演算子字句(string c, OperatorTypes d)
		{
			text = c;
			compareType = d;
		}
	}

	public class 等価比較演算子字句 : Token, ICompareOperator, IOperator, IToken, IPhrase, IStatement, ICodeElement
	{
		private readonly string text;
		public OperatorTypes CompareType => OperatorTypes.Equal;

		public override string Text => text;

		public override PhraseTypes PhraseType => PhraseTypes.等価比較演算子字句;

		internal 等価比較演算子字句(string c)
		{
			text = c;
		}
	}

	public class シフト演算子句 : Token, IOperator, IToken, IPhrase, IStatement, ICodeElement
	{
		private readonly string text;

		private readonly OperatorTypes operatorType;

		public override string Text => text;

		/// <summary>
		/// Derived from the operator kind given at construction; any kind other than the two shifts
		/// gives なし.
		/// </summary>
		public override PhraseTypes PhraseType
		{
			get
			{
				if (operatorType == OperatorTypes.LeftShift)
				{
					return PhraseTypes.左シフト演算子句;
				}
				if (operatorType == OperatorTypes.RightShift)
				{
					return PhraseTypes.右シフト演算子句;
				}
				return PhraseTypes.なし;
			}
		}

		internal シフト演算子句(string c, OperatorTypes d)
		{
			text = c;
			operatorType = d;
		}
	}
}
