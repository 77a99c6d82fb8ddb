/*
 * Recognises a single line break, which is \r\n, a lone \r or a lone \n. Matches sets it on the
 * cursor as a 改行字句, and FindIndex gives its length in a raw string, which other matchers use to
 * find and step over breaks.
 */
using Torbetix.Ast;
using Parsing;
using System;

namespace App.Invocation
{
    internal class LineBreakMatcher : ITokenMatcher
	{
		private LineBreakMatcher()
		{
		}

		public bool MatchesType(TokenCursor h, Type t)
		{
			return t.IsAssignableFrom(typeof(改行字句));
		}

		public bool Matches(TokenCursor h)
		{
			string source = h.sourceText;
			int position = h.GetPosition();
			Token token;
			switch (source[h.GetPosition()])
			{
			case '\r':
				// A \r followed by \n is one two-character break; a \r at the end of the text or
				// before anything else stands alone.
				token = (position + 1 < source.Length && '\n' == source[position + 1]) ? 改行字句.Create("\r\n") : 改行字句.Create("\r");
				break;
			case '\n':
				token = 改行字句.Create("\n");
				break;
			default:
				return false;
			}
			token.Range = new CodeRange(new CodePosition(h.GetLineNo() + 1, h.GetColumn() - 1, h.GetPosition()), token.TextLength);
			h.SetToken(token);
			return true;
		}

		public bool IsCompatible(TokenCursor h, Type t)
		{
			return Matches(h);
		}

		public int FindIndex(string h, int t, Type y)
		{
			if (t >= h.Length)
			{
				return 0;
			}
			int result = 0;
			switch (h[t])
			{
			case '\r':
				// Example: in "a\r\nb" at t = 1 this gives 2, and any character other than \r or
				// \n gives 0.
				result = ((t + 1 < h.Length && '\n' == h[t + 1]) ? 2 : 1);
				break;
			case '\n':
				result = 1;
				break;
			}
			return result;
		}

		internal static readonly LineBreakMatcher Instance = new LineBreakMatcher();
	}
}
