/*
 * Stateless factory, used through its static Instance, that turns matched text into a 定型字句 token
 * and reports that token class for type and phrase-type queries.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;

	internal class FixedPhraseFactory : ITokenFactory
	{
		private FixedPhraseFactory()
		{
		}

		public bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(定型字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			return phraseType == PPhrase.GetPhraseType(typeof(定型字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new 定型字句(text);
		}

		internal static readonly FixedPhraseFactory Instance = new FixedPhraseFactory();
	}
}
