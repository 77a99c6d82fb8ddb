/*
 * Base for single-character matchers. A subclass reports where a character sits in its set, and
 * this class turns that offset into a one-character length for longest-match scans or into a token
 * stored on the cursor.
 */
using System;
using Parsing;
using Torbetix.Ast;

namespace App.Invocation
{
  internal abstract class CharTokenMatcher : ITokenMatcher
  {
    public bool Matches(TokenCursor t)
    {
      var based = t.sourceText[t.GetPosition()];
      var index = IndexOfCharacter(based);
      if(index==-1)
			{
        // Matches expects a character from the set; any other character throws, with the character
        // itself as the message.
        throw new ArgumentException(based.ToString());
			}

      var token = CreateToken(index);

      t.SetToken(token);
      return true;
    }
    public bool IsCompatible(TokenCursor t, Type type)
		{
      return Matches(t);
    }
    public int FindIndex(string s, int index, Type type)
		{
      var word = s[index];
      var hit = IndexOfCharacter(word);
      // A hit is always exactly one character long, so the length is 1, or 0 when the character is
      // not in the set.
      return hit == -1 ? 0 : 1;
    }

    public abstract bool MatchesType(TokenCursor t, Type type);

    public abstract Token CreateToken(int index);
    public abstract int IndexOfCharacter(char based);
	}
}
