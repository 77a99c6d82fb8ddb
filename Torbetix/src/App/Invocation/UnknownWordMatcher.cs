/*
 * Turns a run of text that no matcher claimed into an unknown-word token, or into a whitespace
 * token if the run is blank. FindIndex returns 0, so Tokenizer only picks it explicitly.
 */
using System;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation
{
  internal sealed class UnknownWordMatcher : ITokenMatcher
  {
    public bool MatchesType(TokenCursor t, Type x)
    {
      return x.IsAssignableFrom(typeof(未知語字句));
    }
    public bool Matches(TokenCursor t)
    {
      // The length is the match index Scan stored on the cursor before calling Matches.
      var startToken=t.sourceText.Substring(t.GetPosition(), t.GetMatchIndex());

      Token token;
      if(startToken.Trim().Length==0)
			{
        token = new 空白字句(startToken);
      }
      else
			{
        token = 未知語字句.CreateUnknownToken(startToken);
      }
      t.SetToken(token);

      return true;
    }
    public bool IsCompatible(TokenCursor t, Type type)
		{
      return Matches(t);
		}

    public int FindIndex(string st, int index, Type type)
		{
      return 0;
		}

    internal static UnknownWordMatcher Instance = new UnknownWordMatcher();
  }
}
