/*
 * Base for factories built on a fixed list of strings. PhraseLexicon.AddValueList reads Values()
 * and registers one tagged entry per string, and subclasses decide the accepted types and how
 * tokens are built.
 */
using System;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation
{
  internal abstract class StringListMatcher : ITokenFactory
  {
    protected StringListMatcher( params string[] values )
    {
      this.values = values;
    }
    public abstract bool AcceptsType( Type t );

    public abstract bool AcceptsPhraseType( PhraseTypes t );

    public abstract Token CreateToken( TrieNode<ITokenFactory> node, string text );

    [global::System.Runtime.CompilerServices.SpecialName]
    public string[] Values()
		{
      return values;
		}

    protected string[] values;
  }
}
