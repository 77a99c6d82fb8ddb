/*
 * Base for factories tied to one key string. PhraseLexicon.AddNamedMatcher registers the instance
 * under Text(), and subclasses decide the accepted types and how tokens are built.
 */
using System;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation
{
  internal abstract class StringMatcher : ITokenFactory
  {
    protected StringMatcher(string key)
    {
      _Key = key;
    }
    public abstract bool AcceptsType(Type type);

    public abstract bool AcceptsPhraseType(PhraseTypes type);

    public abstract Token CreateToken(TrieNode<ITokenFactory> node, string query);

    [global::System.Runtime.CompilerServices.SpecialName]
    public string Text()
    {
      return _Key;
    }

    private string _Key;
  }
}
