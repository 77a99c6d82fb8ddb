/*
 * Token factory bound to one PTypeEnum: each token it creates is a 列挙体名字句 carrying that enum type,
 * and MemberCandidates reads the enum's name from enumType for its labels.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;

	internal class EnumFactory : ITokenFactory
	{
		internal readonly PTypeEnum enumType;

		internal EnumFactory(PTypeEnum type)
		{
			enumType = type;
		}

		public bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(列挙体名字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			return phraseType == PPhrase.GetPhraseType(typeof(列挙体名字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new 列挙体名字句(text, enumType);
		}
	}
}
