/*
 * A list of phrases that adds collapse, type and range helpers on top of PPhrase. It is the result
 * type of PhraseStack.PopAll, and composite phrases such as 連結文字列句 are built from it.
 */
using System;
using System.Collections.Generic;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 文節の集まり。
    /// </summary>
    public class PhraseCollection : List<IPhrase>
    {
        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public PhraseCollection() : base()
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="capacity"></param>
        public PhraseCollection(int capacity) : base(capacity)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="phrases"></param>
        public PhraseCollection(params IPhrase[] phrases) : base(phrases)
        {
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public PhraseCollection(IEnumerable<IPhrase> collection) : base(collection)
        {
        }

        /// <summary>
        /// This replaces the whole contents with one phrase.
        /// </summary>
        internal void SetSingle(IPhrase phrase)
        {
            Clear();
            Add(phrase);
        }

        /// <summary>
        /// This follows the same rules as PPhrase.Replace, applied to the list's own slots:
        /// reference match first, then refactorable elements, then nested containers.
        /// </summary>
        internal void ReplacePhrase(IPhrase oldPhrase, IPhrase newPhrase)
        {
            if (oldPhrase == newPhrase) return;
            for (int i = 0; i < Count; i++)
            {
                var wk = this[i];
                if (wk == oldPhrase)
                {
                    this[i] = newPhrase;
                }
                else if (wk is IRefactorableElement)
                {
                    (wk as IRefactorableElement).Replace(oldPhrase, newPhrase);
                }
                else if (wk is IPhraseContainer)
                {
                    PPhrase.Replace((wk as IPhraseContainer).Phrases, oldPhrase, newPhrase);
                }
            }
        }

        /// <summary>
        /// A lone element gives its type even if it is whitespace. Otherwise exactly one phrase
        /// that is not a space or comment must be present and must have a type. Two such phrases, a
        /// null type, or none at all give null. For example, [space, number, space] gives the
        /// number's type. Newlines are not treated as whitespace here.
        /// </summary>
        internal PType GetCombinedPType()
        {
            if (Count == 1)
            {
                return this[0].GetPType();
            }
            var result = null as PType;
            foreach (var wk in this)
            {
                if (!PPhrase.IsWhiteSpace(wk))
                {
                    if (result != null)
                    {
                        return null;
                    }
                    else
                    {
                        result = wk.GetPType();
                        if (result == null) return null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Empty gives null and one element is returned as is. Two or more are combined, which can
        /// yield a ParseErrorPhrase when symbols or expressions are mixed in.
        /// </summary>
        internal IPhrase GetSinglePhrase()
        {
            if (Count == 0) return null;
            if (Count == 1)
            {
                return this[0];
            }
            return PPhrase.SingleOrCombined(this);
        }

        /// <summary>
        /// Spaces, newlines, comments and indentation are dropped before collapsing, so [space, x,
        /// newline] yields x.
        /// </summary>
        internal IPhrase GetMeaningfulPhrase()
        {
            return PPhrase.CompactPhrases(this);
        }

        /// <summary>
        /// 範囲を返す。
        /// </summary>
        public CodeRange GetRange()
        {
            return PPhrase.GetRange((IList<IPhrase>)this);
        }

        /// <summary>
        /// 含まれている空白系以外の文節の数。
        /// </summary>
        internal int CountNonWhiteSpace
        {
            // Only spaces and comments are excluded, so newlines and indentation count.
            get
            {
                var count = 0;
                foreach (var wk in this)
                {
                    if (!PPhrase.IsWhiteSpace(wk))
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// 文節列を返す。
        /// </summary>
        public override string ToString()
        {
            return PPhrase.ConcatText(this);
        }
    }
}
