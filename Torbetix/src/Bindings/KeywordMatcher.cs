/*
 * Token factory for a single keyword. It accepts KeywordToken and its base types, matches only its
 * own keyword, and builds a KeywordToken from the matched text. Of caches one instance per keyword
 * in a static dictionary, so every registration of that keyword shares it.
 */
using System;
using System.Collections.Generic;
using Parsing;

using App.Invocation;
using Torbetix.Ast;
using Torbetix;

namespace Bindings
{
  internal class KeywordMatcher : IKeywordMatcher, ITokenFactory
  {
    private KeywordMatcher(Keywords query)
    {
      _Key = query;
    }

    public bool AcceptsType(Type t)
		{
     return t.IsAssignableFrom(typeof(KeywordToken));
    }

    public bool MatchKeyword( Keywords keyword)
    {
        return _Key == keyword;
    }

    public bool AcceptsPhraseType(PhraseTypes type)
		{
      // Compares against the phrase type that PPhrase maps to KeywordToken, the same test
      // KeywordToken.Accepts makes.
      return type == PPhrase.GetPhraseType(typeof(KeywordToken));
		}

    public Token CreateToken( TrieNode<ITokenFactory> node, string text )
    {
      return new KeywordToken( text, _Key );
    }

    private Keywords _Key;

    internal static KeywordMatcher Of(Keywords key)
		{
      KeywordMatcher value;
      if(!_Keywords.TryGetValue(key, out value))
			{
        value = new KeywordMatcher(key);
        _Keywords.Add(key, value);
			}
      return value;

    }

    static Dictionary<Keywords, KeywordMatcher> _Keywords = new Dictionary<Keywords, KeywordMatcher>();
  }
}
