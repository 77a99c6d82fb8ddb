/*
 * Walks a string one character at a time, treating a CR LF pair as a single step so that Index
 * lands just past both characters.
 */
using System;

namespace Parsing;

internal class TextCursor
{
	private string text;

	private int position;

	internal TextCursor(string text, int position)
	{
		this.text = text;
		this.position = position;
	}

	internal bool Advance()
	{
		if (IsAtEnd()) {
			return false;
		}
		if (text[position] == '\r' && position + 1 < text.Length && text[position + 1] == '\n') {
			position++;
		}
		position++;
		return true;
	}

	internal bool IsAtEnd()
	{
		// Also true for empty text; CurrentChar and IsAtNewline throw once the cursor is at the
		// end.
		return position >= text.Length || text.Length == 0;
	}

	internal char CurrentChar()
	{
		return text[position];
	}

	internal bool IsAtNewline()
	{
		return text[position] == '\r' || text[position] == '\n';
	}

	internal int Index()
	{
		return position;
	}
}
