/*
 * Matches the fixed word もの and yields it as an ordinary ひらがな字句 rather than a dedicated token
 * type, so later stages see it like any other hiragana word.
 */
using Torbetix;
using Torbetix.Ast;
using System;
using App.Invocation;
using Parsing;

namespace Bindings
{
    internal class ThingTokenFactory : StringMatcher
    {
        public static readonly ThingTokenFactory Instance = new ThingTokenFactory();

        private ThingTokenFactory()
            : base("もの")
        {
        }

        public override bool AcceptsType(Type i)
        {
            return i.IsAssignableFrom(typeof(ひらがな字句));
        }

        public override bool AcceptsPhraseType(PhraseTypes i)
        {
            return i == PPhrase.GetPhraseType(typeof(ひらがな字句));
        }

        public override Token CreateToken(TrieNode<ITokenFactory> i, string m)
        {
            return new ひらがな字句(m);
        }
    }
}
