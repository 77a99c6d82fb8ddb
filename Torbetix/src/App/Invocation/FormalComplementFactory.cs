/*
 * Factory for 形式補語字句 tokens, shared through the public static Instance; its protected constructor
 * leaves room for subclasses, and it keeps no state, so CreateToken ignores the trie node.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;

	internal class FormalComplementFactory : ITokenFactory
	{
		protected FormalComplementFactory()
		{
		}

		public bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(形式補語字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			return phraseType == PPhrase.GetPhraseType(typeof(形式補語字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new 形式補語字句(text);
		}

		public static readonly FormalComplementFactory Instance = new FormalComplementFactory();
	}
}
