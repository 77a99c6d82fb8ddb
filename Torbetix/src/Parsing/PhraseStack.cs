/*
 * A stack of phrases used while parsing. Besides the normal stack operations it offers two kinds
 * of helper. The draining helpers (GetRange, PopAll, PopToArray, PopLastWord) empty the stack, or
 * part of it, and hand the phrases back in the order they were pushed, bottom first. The
 * inspecting helpers (GetCombinedPhrase and the two counters) read a ToArray snapshot and leave
 * the stack unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torbetix;
using Torbetix.Ast;

namespace Parsing
{
    /// <summary>
    /// Phraseのスタック。
    /// </summary>
    class PhraseStack : Stack<IPhrase>
    {
        public PhraseStack() : base() { }
        public PhraseStack(PhraseStack source) : base(source) { }

        /// <summary>
        /// This empties the stack as a side effect, because it gets its phrases through PopAll
        /// before measuring them.
        /// </summary>
        internal CodeRange GetRange()
        {
            return PPhrase.GetRange((IList<IPhrase>)this.PopAll());
        }

        internal void SetSingle(IPhrase phrase)
        {
            Clear();
            base.Push(phrase);
        }

        /// <summary>
        /// Pop yields the newest phrase first, so inserting each one at index 0 restores push
        /// order. For example, pushing A, B, C returns [A, B, C].
        /// </summary>
        internal PhraseCollection PopAll()
        {
            var collection = new PhraseCollection(this.Count);
            while (this.Count > 0)
            {
                collection.Insert(0, this.Pop());
            }
            return collection;
        }

        /// <summary>
        /// The array is filled from its last slot backwards, so it ends up in push order, the same
        /// as PopAll.
        /// </summary>
        public IPhrase[] PopToArray()
        {
            if (this.Count == 0)
            {
                return new IPhrase[] { };
            }
            IPhrase[] result = new IPhrase[this.Count];
            int index = this.Count;
            while (this.Count > 0)
            {
                result[--index] = this.Pop();
            }
            return result;
        }

        /// <summary>
        /// This does not change the stack. A lone 実補語句 is replaced by the combination of its own
        /// Phrases.
        /// </summary>
        internal IPhrase GetCombinedPhrase()
        {
            if (this.Count == 0) return null;
            if (this.Count == 1)
            {
                var phrase = this.Peek();
                if (phrase is 実補語句)
                {
                    return PPhrase.CombinePhrases((phrase as 実補語句).Phrases);
                }
                else
                {
                    return phrase;
                }
            }
            // Stack.ToArray lists the top phrase first, and the loop reverses it. With items [C,
            // B, A], index runs 2, 1, 0 and fills ordered[0]=A, ordered[1]=B, ordered[2]=C.
            var items = this.ToArray();
            IPhrase[] ordered = new IPhrase[items.Length];
            int index = items.Length;
            do
            {
                index--;
                ordered[(items.Length - index) - 1] = items[index];
            }
            while (index != 0);
            return PPhrase.CombinePhrases(ordered);
        }

        /// <summary>
        /// Only spaces and comments are skipped, so newlines and indentation are counted.
        /// </summary>
        internal int CountNonWhiteSpace()
        {
            int count = 0;
            var wks = this.ToArray();
            for (int i = wks.Length - 1; i > -1; i--)
            {
                if (!PPhrase.IsWhiteSpace(wks[i])) count++;
            }
            return count;
        }

        /// <summary>
        /// This skips spaces, newlines, comments, indentation and commas. For example, [a, ",",
        /// space, b] counts as 2.
        /// </summary>
        internal int CountArguments()
        {
            var count = 0;
            var wks = this.ToArray();
            for (int i = wks.Length - 1; i > -1; i--)
            {
                if (!(PPhrase.IsWhiteSpaceNewLine(wks[i]) || wks[i].PhraseType == PhraseTypes.カンマ字句))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Phrases are popped until a space or comment is on top, and that separator is left on the
        /// stack. If a separator is already on top, nothing is popped, GetSinglePhrase sees an
        /// empty collection and the result is null.
        /// </summary>
        internal IPhrase PopLastWord()
        {
            if (this.Count == 0) return null;
            var collection = new PhraseCollection();
            while (this.Count > 0 && !PPhrase.IsWhiteSpace(this.Peek()))
            {
                collection.Insert(0, this.Pop());
            }
            return collection.GetSinglePhrase();
        }
    }
}
