/*
 * Builds a token for a run of text that no matcher claimed, used when Scan runs with q true.
 * FindIndex returns 0, so it never wins a longest-match search and is only picked explicitly.
 */
using System;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation
{
  internal sealed class StringSegmentMatcher : ITokenMatcher
  {
    public bool MatchesType(TokenCursor t, Type type)
    {
      return type.IsAssignableFrom(typeof(文字列字句片));
    }
    public bool Matches(TokenCursor t)
    {
      // The length is the cursor's match index, which Scan sets to the run length beforehand. A
      // run of only whitespace becomes a whitespace token.
      var startToken = t.sourceText.Substring(t.GetPosition(), t.GetMatchIndex());

      Token token;
      if (startToken.Trim().Length == 0)
      {
        token = new 空白字句(startToken);
      }
      else
      {
        token = new 文字列字句片(startToken);
      }
      t.SetToken(token);

      return true;
    }
    public bool IsCompatible(TokenCursor t, Type type)
		{
      return this.Matches(t);
		}
    public int FindIndex(string st, int index, Type type)
    {
      return 0;
    }
    internal static StringSegmentMatcher Instance = new StringSegmentMatcher();
  }
}
