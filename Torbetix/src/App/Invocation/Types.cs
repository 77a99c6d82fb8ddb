/*
 * Three token matchers read numeric literals from the cursor's source text: a signed decimal form
 * with an optional fraction, a 0x hexadecimal form and a 0b binary form, each accepting ASCII and
 * full-width digits. Matches builds the value digit by digit in a decimal. It then picks the
 * narrowest 数値字句 type that its rule allows, stores the token with SetToken and always returns
 * true. FindIndex only measures how many characters the literal spans. Each class exposes a static
 * Instance, and every Matches call overwrites that instance's value field.
 */
using System;
using Parsing;
using Torbetix.Ast;
namespace App.Invocation {
	internal sealed class DecimalLiteralRule : ITokenMatcher {
		private decimal value;
		public bool MatchesType(TokenCursor cursor, Type type) {
			return type.IsAssignableFrom(typeof(数値字句));
		}
		/// <summary>
		/// k marks that a decimal point was seen, and m is the place value of the next fractional
		/// digit. n1 counts integer digits; from the point on, it counts down once for the point
		/// and once for each fractional digit.
		/// </summary>
		public bool Matches(TokenCursor cursor) {
			var s = cursor.sourceText;
			int i = cursor.GetPosition();
			bool k = false;
			decimal m = decimal.One;
			int n0 = i, n1 = 0;
			value = new decimal();
			bool kk = false;
			// A leading ASCII or full-width plus is skipped. A minus or one of the dash characters
			// sets kk, so the value is negated after the digits are read. s[i] is read without a
			// bounds check, so the position must lie inside the text.
			if ("＋+".IndexOf(s[i]) != -1) {
				i++;
			} else if ("－-−–—".IndexOf(s[i]) != -1) {
				kk = true;
				i++;
			}
			while (i < s.Length) {
				var c = s[i];
				// 65296 to 65305 are the full-width digits 0 to 9, and both digit forms add the
				// same digit value.
				if (65296 <= c && c <= 65305) {
					if (n1 < 28) {
						if (k) m *= new decimal(0.1);
						else value *= new decimal(10);
					}
					value += (c - 65296) * m;
				} else if ('0' <= c && c <= '9') {
					if (n1 < 28) {
						if (k) m *= new decimal(0.1);
						else value *= new decimal(10);
					}
					value += (c - 0x30) * m;
				} else if (n0 < i && ".．".IndexOf(c) > -1) {
					k = true;
					n1 = 0;
				} else break;
				if (k) --n1;
				else ++n1;
				++i;
			}
			string w = s.Substring(cursor.GetPosition(), i - cursor.GetPosition());
			数値字句 q = null;
			if (kk) value = -value;
			// The fraction length sets the type. For "1.5", n1 ends at -2, which is above -7, so
			// the token is a float. Fractions of up to five digits give float, up to fourteen give
			// double, and longer ones fall through to decimal.
			if (k) {
				if (n1 > -7) {
					q = new 数値字句<float>((float)value, w);
				} else if (n1 > -16) {
					q = new 数値字句<double>((double)value, w);
				}
			} else if (value < 0) {
				q = new 数値字句<decimal>(value, w);
			} else if (value <= int.MaxValue) {
				q = new 数値字句<int>((int)value, w);
			} else if (value <= long.MaxValue) {
				q = new 数値字句<long>((long)value, w);
			}
			if (q == null) q = new 数値字句<decimal>(value, w);
			cursor.SetToken(q);
			return true;
		}
		public bool IsCompatible(TokenCursor cursor, Type type) {
			return Matches(cursor);
		}
		/// <summary>
		/// Measures the literal without building a value: an optional sign, then digits or points,
		/// counted from start with the sign included; "-12.5x" gives 5.
		/// </summary>
		public int FindIndex(string text, int start, Type type) {
			int i = start, n0 = i;
			if ("＋+".IndexOf(text[i]) != -1) {
				i++;
			} else if ("－-−–—".IndexOf(text[i]) != -1) {
				i++;
			}
			while (i < text.Length) {
				var c = text[i];
				if ((65296 <= c && c <= 65305) || ('0' <= c && c <= '9') || (n0 < i && ".．".IndexOf(c) > -1)) {
					i++;
				} else break;
			}
			return i - n0;
		}
		internal static DecimalLiteralRule Instance = new DecimalLiteralRule();
	}
	internal sealed class HexLiteralRule : ITokenMatcher {
		private decimal value;
		public bool MatchesType(TokenCursor cursor, Type type) {
			return type.IsAssignableFrom(typeof(数値字句));
		}
		public bool Matches(TokenCursor cursor) {
			var s = cursor.sourceText;
			int i = cursor.GetPosition(), n = 0;
			value = decimal.Zero;
			// The two prefix characters are skipped without being checked; IsHexPrefix is where a
			// 0x prefix is tested.
			i += 2;
			while (i < s.Length) {
				var c = s[i];
				// Past 28 digits the digits are still checked but nothing more is added.
				int m;
				// Characters below 256 are tested against ASCII digits and letters, and others
				// against the full-width digit and A to F ranges; anything else ends the literal.
				if (c < 256) {
					if ('0' <= c && c <= '9') m = c - 0x30;
					else if ('A' <= c && c <= 'F') m = c - 'A' + 10;
					else if ('a' <= c && c <= 'f') m = c - 'a' + 10;
					else break;
				} else if (65296 <= c && c <= 65305) m = c - 65296;
				else if (65313 <= c && c <= 65318) m = c - 65313 + 10;
				else if (65345 <= c && c <= 65350) m = c - 65345 + 10;
				else break;
				if (n < 28) {
					value *= new decimal(16);
					value += m;
				}
				++n;
				++i;
			}
			string w = s.Substring(cursor.GetPosition(), i - cursor.GetPosition());
			数値字句 q;
			// value is never negative here, so int is used up to int.MaxValue; "0x80000000" is
			// 2147483648 and becomes a long.
			if (int.MinValue <= value && value <= int.MaxValue) {
				q = new 数値字句<int>((int)value, w);
			} else if (long.MinValue <= value && value <= long.MaxValue) {
				q = new 数値字句<long>((long)value, w);
			} else {
				q = new 数値字句<decimal>(value, w);
			}
			cursor.SetToken(q);
			return true;
		}
		public bool IsCompatible(TokenCursor cursor, Type type) {
			return Matches(cursor);
		}
		/// <summary>
		/// Unlike Matches, this accepts no lowercase letters; the count includes the two prefix
		/// characters.
		/// </summary>
		public int FindIndex(string text, int start, Type type) {
			int i = start;
			// Without a prefix the length is 0; with one, the result is at least 2 even when no
			// digit follows.
			if (!IsHexPrefix(text, i)) return 0;
			int n0 = i;
			i += 2;
			while (i < text.Length) {
				var c = text[i];
				if ((65296 <= c && c <= 65305) || ('0' <= c && c <= '9') || (65313 <= c && c <= 65318) || ('A' <= c && c <= 'F')) {
					++i;
				} else break;
			}
			return i - n0;
		}
		/// <summary>
		/// True when the text at start is an ASCII or full-width 0 followed by x or X in either
		/// width. At least three characters must remain from start, so a bare "0x" at the very end
		/// is rejected.
		/// </summary>
		internal static bool IsHexPrefix(string text, int start) {
			if (text.Length - start < 3) return false;
			var c = text[start];
			switch (c) {
			case '0':
			case '０':
				++start;
				c = text[start];
				switch (c) {
				case 'X':
				case 'Ｘ':
				case 'x':
				case 'ｘ':
					return true;
				}
				break;
			}
			return false;
		}
		internal static HexLiteralRule Instance = new HexLiteralRule();
	}
	/// <summary>
	/// Reads a binary literal after a 0b prefix with ASCII or full-width 0 and 1; past 28 digits
	/// nothing more is added to the value, as in the hex rule.
	/// </summary>
	internal sealed class BinaryLiteralRule : ITokenMatcher {
		private decimal value;
		public bool MatchesType(TokenCursor cursor, Type type) {
			return type.IsAssignableFrom(typeof(数値字句));
		}
		public bool Matches(TokenCursor cursor) {
			var s = cursor.sourceText;
			int i = cursor.GetPosition(), n = 0;
			value = decimal.Zero;
			// As in the hex rule, the prefix is skipped unchecked, and IsBinaryPrefix does the
			// test.
			i += 2;
			while (i < s.Length) {
				var c = s[i];
				int m;
				if (c < 256) {
					if (c < '0' || '1' < c) break;
					m = c - 0x30;
				} else {
					if (65296 > c || c > 65297) break;
					m = c - 65296;
				}
				if (n < 28) {
					value *= new decimal(2);
					value += m;
				}
				++n;
				++i;
			}
			string w = s.Substring(cursor.GetPosition(), i - cursor.GetPosition());
			数値字句 q;
			// "0b101" gives 5 and an int token; only values above int.MaxValue move on to long,
			// and then to decimal.
			if (value <= int.MaxValue) {
				q = new 数値字句<int>((int)value, w);
			} else if (value <= long.MaxValue) {
				q = new 数値字句<long>((long)value, w);
			} else {
				q = new 数値字句<decimal>(value, w);
			}
			cursor.SetToken(q);
			return true;
		}
		public bool IsCompatible(TokenCursor cursor, Type type) {
			return Matches(cursor);
		}
		/// <summary>
		/// Accepts exactly the digits Matches reads, so "0b102" measures 4.
		/// </summary>
		public int FindIndex(string text, int start, Type type) {
			int i = start;
			if (!IsBinaryPrefix(text, i)) return 0;
			int n0 = i;
			i += 2;
			while (i < text.Length) {
				var c = text[i];
				if (65296 <= c && c <= 65297) {
					++i;
				} else if ('0' <= c && c <= '1') {
					++i;
				} else break;
			}
			return i - n0;
		}
		/// <summary>
		/// The same test as IsHexPrefix, with b or B in either width as the second character.
		/// </summary>
		internal static bool IsBinaryPrefix(string text, int start) {
			if (text.Length - start < 3) return false;
			var c = text[start];
			switch (c) {
			case '0':
			case '０':
				++start;
				c = text[start];
				switch (c) {
				case 'B':
				case 'Ｂ':
				case 'b':
				case 'ｂ':
					return true;
				}
				break;
			}
			return false;
		}
		internal static BinaryLiteralRule Instance = new BinaryLiteralRule();
	}
}
