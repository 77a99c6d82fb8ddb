/*
 * Logical conjunction tokens. An abstract base reads its text from Lexicon.LogicalOperatorWords by
 * index, and sealed And and Or subclasses report their OperatorTypes. A list matcher builds the
 * right subclass from the index tagged on the matched word.
 */
using System;
using App.Invocation;
using Parsing;
using Torbetix;
using Torbetix.Ast;

namespace Torbetix.Ast
{
	public abstract class 接続詞字句 : StringsToken, ICompareOperator, IOperator, IToken, IPhrase, IStatement, ICodeElement
	{
		public abstract OperatorTypes CompareType
		{
			get;
		}

		protected 接続詞字句(int index)
			: base(index)
		{
		}

		public override string this[int index] => Lexicon.LogicalOperatorWords[index];
	}

	[TokenKind(PhraseTypes.論理和字句)]
	public sealed class 論理和字句 : 接続詞字句
	{
		public override OperatorTypes CompareType => OperatorTypes.Or;

		public override PhraseTypes PhraseType => PhraseTypes.論理和字句;

		internal 論理和字句(int c)
			: base(c)
		{
		}
	}
	[TokenKind(PhraseTypes.論理積字句)]
	public sealed class 論理積字句 : 接続詞字句
	{
		public override OperatorTypes CompareType => OperatorTypes.And;

		public override PhraseTypes PhraseType => PhraseTypes.論理積字句;

		internal 論理積字句(int c)
			: base(c)
		{
		}
	}
}

namespace Bindings
{
	internal class ConjunctionTokenFactory : StringListMatcher
	{
		public static readonly ConjunctionTokenFactory Instance = new ConjunctionTokenFactory();

		private ConjunctionTokenFactory() : base(Lexicon.LogicalOperatorWords) 
		{
		}

		public override bool AcceptsType(Type i)
		{
			// Accepts the abstract base and both subclasses, so a request for any conjunction type
			// matches.
			return typeof(接続詞字句).IsAssignableFrom(i);
		}

		public override bool AcceptsPhraseType(PhraseTypes i)
		{
			return i == PhraseTypes.論理積字句 || i == PhraseTypes.論理和字句;
		}

		public override Token CreateToken(TrieNode<ITokenFactory> i, string m)
		{
			int index = (i.Value as TaggedMatcher<int>).Value();
			// Index 0 yields the And token and every other index yields Or; for example, a tag of
			// 1 gives 論理和字句.
			if (index == 0)
			{
				return new 論理積字句(index);
			}
			return new 論理和字句(index);
		}
	}
}
