/*
 * Wraps another factory and attaches a value to it. Every ITokenFactory call is forwarded
 * unchanged, so the tag adds data, such as index 2 for a list's third string, without changing
 * matching.
 */
using System;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace App.Invocation
{
  internal class TaggedMatcher<T0> : ITokenFactory
  {
    internal TaggedMatcher(ITokenFactory factory, T0 value)
    {
      _Value = value;
      _Factory = factory;
    }

    Token ITokenFactory.CreateToken(TrieNode<ITokenFactory> node, string text)
    {
      return _Factory.CreateToken(node, text);
    }

    bool ITokenFactory.AcceptsType(Type type)
    {
      return _Factory.AcceptsType(type);
    }

    bool ITokenFactory.AcceptsPhraseType(PhraseTypes type)
    {
      return _Factory.AcceptsPhraseType(type);
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal T0 Value()
    {
      return _Value;
    }

    private ITokenFactory _Factory;
    private T0 _Value;
  }
}
