/*
 * Factory bound to one IPField: every token it creates is a フィールド名字句 for that field, so the
 * field's value type becomes the token's PType.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;

	internal class FieldItemFactory : ITokenFactory
	{
		private readonly IPField field;

		internal FieldItemFactory(IPField fieldInfo)
		{
			field = fieldInfo;
		}

		public bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(フィールド名字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			return phraseType == PPhrase.GetPhraseType(typeof(フィールド名字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new フィールド名字句(text, field);
		}
	}
}
