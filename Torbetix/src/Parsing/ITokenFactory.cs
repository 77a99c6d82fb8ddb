/*
 * Contract for objects that check requested token types and create tokens from matched text.
 */
namespace Parsing
{
	using Torbetix;
	using Torbetix.Ast;
	using System;

	internal interface ITokenFactory
	{
		bool AcceptsType(Type type);

		bool AcceptsPhraseType(PhraseTypes phraseType);

		Token CreateToken(TrieNode<ITokenFactory> node, string text);
	}
}
