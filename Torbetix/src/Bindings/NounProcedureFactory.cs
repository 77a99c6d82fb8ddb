/*
 * Verb-based factory that wraps the inherited verb in a 名詞手順名字句 token and accepts type queries for
 * that token class; phrase-type handling is inherited.
 */
namespace Bindings
{
	using Torbetix.Ast;
	using Torbetix.TypeModel;
	using System;
	using Parsing;

	internal class NounProcedureFactory : App.Invocation.VerbTokenFactoryBase
	{
		internal NounProcedureFactory(動詞語 verbWord) : base(verbWord)
		{
		}

		public override bool AcceptsType(Type type)
		{
			return type.IsAssignableFrom(typeof(名詞手順名字句));
		}

		public override Token CreateToken(TrieNode<ITokenFactory> node, string text)
		{
			return new 名詞手順名字句(text, verb);
		}
	}
}
