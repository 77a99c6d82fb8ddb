/*
 * Factory bound to one IPPropertyInfo: each token it creates is a 設定項目名字句 for that property, and
 * the class itself is tagged with the 設定項目名字句 phrase type.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;

	[TokenKind(PhraseTypes.設定項目名字句)]
	internal class SettingItemFactory : ITokenFactory
	{
		private readonly IPPropertyInfo propertyInfo;

		internal SettingItemFactory(IPPropertyInfo info)
		{
			propertyInfo = info;
		}

		public bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(設定項目名字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			return phraseType == PPhrase.GetPhraseType(typeof(設定項目名字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new 設定項目名字句(text, propertyInfo);
		}
	}
}
