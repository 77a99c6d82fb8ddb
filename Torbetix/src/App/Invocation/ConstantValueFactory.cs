/*
 * Stateless token factory that turns matched text into a 定数値名字句 token and reports that token class
 * for type and phrase-type queries; callers use the static Instance because the constructor is
 * private.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;

	internal class ConstantValueFactory : ITokenFactory
	{
		private ConstantValueFactory()
		{
		}

		public bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(定数値名字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			return phraseType == PPhrase.GetPhraseType(typeof(定数値名字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new 定数値名字句(text);
		}

		internal static readonly ConstantValueFactory Instance = new ConstantValueFactory();
	}
}
