/*
 * Stateless factory, reached through its static Instance, that turns matched text into a イベント手順名字句
 * token; the token is created with a null event, so its EventInfo stays null.
 */
namespace App.Invocation
{
	using Parsing;
	using Torbetix;
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;

	internal class EventProcedureFactory : ITokenFactory
	{
		private EventProcedureFactory()
		{
		}

		public bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(イベント手順名字句));
		}

		public bool AcceptsPhraseType(PhraseTypes phraseType)
		{
			return phraseType == PPhrase.GetPhraseType(typeof(イベント手順名字句));
		}

		public Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new イベント手順名字句(text, null);
		}

		internal static readonly EventProcedureFactory Instance = new EventProcedureFactory();
	}
}
