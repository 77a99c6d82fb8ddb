/*
 * Builds condition-ending tokens from the words in Lexicon.ComparisonWords. The base list matcher
 * finds the word, and CreateToken turns the integer tag stored on the matched trie node into a
 * 条件末尾字句, whose index selects the comparison. A separate fixed token stands for the negated ending
 * でない.
 */
using Torbetix;
using Torbetix.Ast;
using App.Invocation;
using System;
using Parsing;

namespace Bindings
{
    internal class ConditionEndTokenFactory : StringListMatcher
    {
        public static readonly ConditionEndTokenFactory Instance = new ConditionEndTokenFactory();

        private ConditionEndTokenFactory()
            : base(Lexicon.ComparisonWords)
        {
        }

        public override bool AcceptsType(Type i)
        {
            return i.IsAssignableFrom(typeof(条件末尾字句));
        }

        public override bool AcceptsPhraseType(PhraseTypes i)
        {
            return i == PPhrase.GetPhraseType(typeof(条件末尾字句));
        }

        public override Token CreateToken(TrieNode<ITokenFactory> i, string m)
        {
            // The tag is passed on as the token's index, which 条件末尾字句 uses to look up both its
            // word and its comparison kind.
            return new 条件末尾字句((i.Value as TaggedMatcher<int>).Value());
        }
    }

	internal class NegatedConditionEndToken : Token
	{
		public override string Text => "でない";

		public override PhraseTypes PhraseType => PhraseTypes.でない条件末尾字句;
	}
}
