/*
 * Recognises comments at a token cursor's position: block comments opened by a slash and an
 * asterisk in either width, and single-line comments introduced by any entry of
 * Lexicon.CommentMarks. Matches builds the token, attaches a range and stores it on the cursor,
 * while FindIndex only measures the comment's length in a raw string and leaves the cursor alone.
 * Block comments may span lines, so Matches counts the breaks inside them with LineBreakMatcher to
 * work out the end position. Line comments stop before the break, which stays in the source for
 * the line-break matcher.
 */
using Torbetix.Ast;
using Parsing;
using System;

namespace App.Invocation
{
    internal class CommentMatcher : ITokenMatcher
	{
		private CommentMatcher()
		{
		}

		public bool MatchesType(TokenCursor h, Type t)
		{
			return t.IsAssignableFrom(typeof(コメント字句));
		}

		public bool Matches(TokenCursor h)
		{
			string source = h.sourceText;
			int position = h.GetPosition();
			int lineNo = h.GetLineNo();
			int lineStart = h.GetLineStart();
			Token token = null;
			if ((source[position] == '/' || source[position] == '／') && (source[position + 1] == '*' || source[position + 1] == '＊'))
			{
				int i;
				for (i = position; i < source.Length - 1; i++)
				{
					if ((source[i] == '*' || source[i] == '＊') && (source[i + 1] == '/' || source[i + 1] == '／'))
					{
						i += 2;
						token = new コメント字句(source.Substring(position, i - position));
						position = i;
						break;
					}
					// A break inside the comment moves the line count on and makes the character
					// after it the new column origin; for a \r\n break, i skips the \n so it is
					// not counted twice.
					int lineBreakLength = LineBreakMatcher.Instance.FindIndex(source, i, null);
					if (lineBreakLength > 0)
					{
						lineNo++;
						i += lineBreakLength - 1;
						lineStart = i + 1;
					}
				}
				if (token == null)
				{
					token = new コメント字句(source.Substring(position, i - position));
					position = i;
				}
			}
			else
			{
				int markIndex = -1;
				for (int j = 0; j < Lexicon.CommentMarks.Length; j++)
				{
					// Marks are tried in array order and the first that matches wins.
					if (string.Compare(source, position, Lexicon.CommentMarks[j], 0, Lexicon.CommentMarks[j].Length) == 0)
					{
						markIndex = j;
						break;
					}
				}
				if (markIndex != -1)
				{
					// The mark's own text becomes the token's prefix, kept apart from the body
					// that follows.
					string text = source.Substring(position, Lexicon.CommentMarks[markIndex].Length);
					position += text.Length;
					int i;
					for (i = position; i < source.Length; i++)
					{
						if (LineBreakMatcher.Instance.FindIndex(source, i, null) > 0)
						{
							token = new 一行コメント字句(text, source.Substring(position, i - position));
							break;
						}
					}
					// With no closing break the comment runs to the end of the text.
					if (i == source.Length)
					{
						token = new 一行コメント字句(text, source.Substring(position));
					}
					position = i;
				}
			}

			CodePosition codePosition = new CodePosition(h.GetLineNo() + 1, h.GetColumn(), h.GetPosition());
			// The end column counts from the start of the last line the comment reached, so for a
			// multi-line comment it is relative to that line.
			CodePosition codePosition2 = new CodePosition(lineNo + 1, position - lineStart, position);
			token.Range = new CodeRange(codePosition, codePosition2);
			h.SetToken(token);
			return true;
		}

		public bool IsCompatible(TokenCursor h, Type t)
		{
			// Delegates to Matches, so a compatibility check also stores a token on the cursor.
			return Matches(h);
		}

		public int FindIndex(string h, int t, Type y)
		{
			bool matched = false;
			int end = t;
			int markLength = -1;
			if (t + 2 < h.Length && (h[t] == '/' || h[t] == '／') && (h[t + 1] == '*' || h[t + 1] == '＊'))
			{
				matched = true;
				while (end < h.Length - 1)
				{
					if ((h[end] == '*' || h[end] == '＊') && (h[end + 1] == '/' || h[end + 1] == '／'))
					{
						end += 2;
						break;
					}
					end++;
				}
			}
			else if (t + 1 < h.Length)
			{
				for (int i = 0; i < Lexicon.CommentMarks.Length; i++)
				{
					if (string.Compare(h, t, Lexicon.CommentMarks[i], 0, Lexicon.CommentMarks[i].Length) == 0)
					{
						markLength = Lexicon.CommentMarks[i].Length;
						break;
					}
				}
				if (markLength != -1)
				{
					end = t + markLength;
					TokenCursor.SkipUntilRule(LineBreakMatcher.Instance, h, ref end);
					matched = true;
				}
			}
			
			// The result is the comment's length in characters, or 0 when neither form starts at
			// t.
			if (matched)
			{
				return end - t;
			}
			return 0;
		}

		public static readonly CommentMatcher Instance = new CommentMatcher();
	}
}
