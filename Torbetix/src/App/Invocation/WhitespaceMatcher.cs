/*
 * Consumes the longest run of characters from Lexicon.WhitespaceChars starting at the position.
 * Matches stores the run on the cursor as a 空白字句, and FindIndex returns its length in a raw
 * string.
 */
using Torbetix.Ast;
using Parsing;
using System;

namespace App.Invocation
{
    internal class WhitespaceMatcher : ITokenMatcher
	{
		private WhitespaceMatcher()
		{
		}

		public bool MatchesType(TokenCursor h, Type t)
		{
			return t.IsAssignableFrom(typeof(空白字句));
		}

		public bool Matches(TokenCursor h)
		{
			string source = h.sourceText;
			int position = h.GetPosition();
			int i;
			// Matches always succeeds: with no whitespace at the position the run is zero
			// characters long and the token holds no text.
			for (i = 0; position + i < source.Length && Array.IndexOf(Lexicon.WhitespaceChars, source[position + i]) != -1; i++)
			{
			}
			Token token = new 空白字句(source.Substring(position, i));
			h.SetToken(token);
			return true;
		}

		public bool IsCompatible(TokenCursor h, Type t)
		{
			return Matches(h);
		}

		public int FindIndex(string h, int t, Type y)
		{
			int i;
			// Returns 0 when h[t] is not whitespace or t is at or past the end.
			for (i = 0; t + i < h.Length && Array.IndexOf(Lexicon.WhitespaceChars, h[t + i]) != -1; i++)
			{
			}
			return i;
		}

		internal static readonly WhitespaceMatcher Instance = new WhitespaceMatcher();
	}
}
