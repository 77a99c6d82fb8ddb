/*
 * Turns words from Lexicon.BooleanWords into true or false tokens, using the index tagged on the
 * matched trie node.
 */
using Torbetix;
using Torbetix.Ast;
using App.Invocation;
using Parsing;
using System;

namespace Bindings
{
    internal class BooleanTokenFactory : StringListMatcher
    {
        /// <summary>
        /// The single shared instance; the private constructor keeps it the only one.
        /// </summary>
        public static readonly BooleanTokenFactory Instance = new BooleanTokenFactory();

        private BooleanTokenFactory()
            : base(Lexicon.BooleanWords)
        {
        }

        public override bool AcceptsType(Type i)
        {
            return typeof(真偽値字句).IsAssignableFrom(i);
        }

        public override bool AcceptsPhraseType(PhraseTypes i)
        {
            return i == PhraseTypes.真値字句 || i == PhraseTypes.偽値字句;
        }

        /// <summary>
        /// Even indices and any index above 5 become true. Odd indices from 1 to 5 become false.
        /// </summary>
        public override Token CreateToken(TrieNode<ITokenFactory> i, string m)
        {
            // Example: index 4 gives a 真値字句, 3 gives a 偽値字句, and 7 gives a 真値字句; the index is
            // passed on to the token. A node value that is not a TaggedMatcher<int> makes this
            // line throw NullReferenceException.
            int index = (i.Value as TaggedMatcher<int>).Value();
            if (index % 2 == 0 || index > 5)
            {
                return new 真値字句(index);
            }
            return new 偽値字句(index);
        }
    }
}
