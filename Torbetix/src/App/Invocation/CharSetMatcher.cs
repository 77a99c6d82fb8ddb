/*
 * Turns one character from a fixed string into a token of type T0. T0's constructor receives the
 * character's offset in that string, and CharTokenMatcher supplies the shared matching steps.
 */
using System;
using Torbetix;
using Torbetix.Ast;
using Parsing;
using System.Diagnostics.CodeAnalysis;

namespace App.Invocation
{
  internal class CharSetMatcher<T0> : CharTokenMatcher where T0 : Token
  {
    internal CharSetMatcher(string chars)
    {
      _Query = chars;
    }
    public override bool MatchesType(TokenCursor cursor, Type type)
    {
      return type.IsAssignableFrom(typeof(T0));
    }
    public override Token CreateToken(int index)
    {
      // The binding flags include NonPublic, so T0 only needs a non-public constructor that takes
      // the int offset.
      return (Token)Activator.CreateInstance(typeof(T0), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, new object[] { index }, null);
    }
    public override int IndexOfCharacter(char c)
    {
      return _Query.IndexOf(c);
    }
    private string _Query;
  }
}
