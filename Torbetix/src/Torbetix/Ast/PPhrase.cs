/*
 * Static helpers shared by the phrase classes and the parser. They compute positions, ranges, text
 * and lengths over phrase lists, usually skipping null entries. They reduce several phrases to
 * one, either an unknown-word phrase or a parse error. They also hit-test by position, unwrap
 * enclosures, replace phrases in place through nested containers, and classify whitespace kinds.
 * The container classes build Text, Range, hit testing and Replace on these helpers, and
 * PhraseStack and PhraseCollection use them to collapse their contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// IPhrase系のユーティリティクラス。
    /// </summary>
    public static class PPhrase
    {
        internal static CodePosition GetStartPosition(params IPhrase[] phrases)
        {
            return GetStartPosition((ICollection<IPhrase>)phrases);
        }

        /// <summary>
        /// Null phrases and phrases whose start is CodePosition.Empty are skipped. The start of the
        /// first remaining phrase is returned, or Empty if there is none.
        /// </summary>
        internal static CodePosition GetStartPosition(ICollection<IPhrase> phrases)
        {
            CodePosition start = CodePosition.Empty;
            if (phrases.Count > 0)
            {
                foreach (var wk in phrases)
                {
                    if (wk != null)
                    {
                        var wk2 = wk.Range.Start;
                        if (wk2 != CodePosition.Empty)
                        {
                            start = wk2;
                            break;
                        }
                    }
                }
            }
            return start;
        }

        /// <summary>
        /// Null entries add nothing. For phrases derived from PhraseBase, TextLength is the length
        /// of their Range.
        /// </summary>
        internal static int SumTextLength(params IPhrase[] phrases)
        {
            int length = 0;
            for (int i = 0; i < phrases.Length; i++)
            {
                if (phrases[i] != null)
                {
                    length += phrases[i].TextLength;
                }
            }
            return length;
        }

        internal static int SumTextLength(ICollection<IPhrase> phrases)
        {
            int length = 0;
            foreach (var wk in phrases)
            {
                if (wk != null)
                {
                    length += wk.TextLength;
                }
            }
            return length;
        }

        /// <summary>
        /// 範囲を返す。
        /// </summary>
        internal static CodeRange GetRange(params IPhrase[] phrases)
        {
            return GetRange((IList<IPhrase>)phrases);
        }

        /// <summary>
        /// 範囲を返す。
        /// </summary>
        internal static CodeRange GetRange(IList<IPhrase> phrases)
        {
            var start = CodeRange.Empty;
            var end = CodeRange.Empty;
            foreach (var wk in phrases)
            {
                if (wk != null)
                {
                    var rnd = wk.Range;
                    if (rnd != CodeRange.Empty)
                    {
                        start = rnd;
                        break;
                    }
                }
            }
            for (int i = phrases.Count - 1; i > -1; i--)
            {
                var en = phrases[i];
                if (en != null)
                {
                    var rnd = en.Range;
                    if (rnd != CodeRange.Empty)
                    {
                        end = rnd;
                        break;
                    }
                }
            }
            var r = new CodeRange(start.Start, end.End);
            return r;
        }

        /// <summary>
        /// 文節を文字列に変換する。
        /// </summary>
        internal static string JoinText(params IPhrase[] phrases)
        {
            // A single non-null phrase returns its Text directly. Every other case, including a
            // single null, goes through ConcatText, which skips nulls.
            if (phrases == null) return "";
            if (phrases.Length == 1 && phrases[0] != null)
            {
                return phrases[0].Text;
            }
            return ConcatText((ICollection<IPhrase>)phrases);
        }

        /// <summary>
        /// 文節を文字列に変換する。
        /// </summary>
        internal static string ConcatText(ICollection<IPhrase> phrases)
        {
            var sb = new StringBuilder();
            foreach (var wk in phrases)
            {
                if (wk != null)
                {
                    sb.Append(wk.Text);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each non-null phrase adds its Text followed directly by its PhraseType name, and entries
        /// are separated by single spaces. For example, phrase "x" of kind 空白字句 gives "x空白字句".
        /// </summary>
        internal static string JoinTextWithTypes(ICollection<IPhrase> phrases)
        {
            var sb = new StringBuilder();
            foreach (var wk in phrases)
            {
                if (wk != null)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }
                    sb.Append(wk.Text);
                    sb.Append(wk.PhraseType);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The method makes two passes: it counts, then copies the phrases that are not spaces,
        /// newlines, comments or indentation. Elements must be non-null, because the whitespace
        /// checks read PhraseType. It returns null when nothing is left, the phrase itself when one
        /// is left, and the CombinePhrases result otherwise.
        /// </summary>
        internal static IPhrase CompactPhrases(ICollection<IPhrase> phrases)
        {
            int count = 0;
            foreach (var wk in phrases)
            {
                if (!PPhrase.IsWhiteSpaceNewLine(wk)) count++;
            }
            var compact = new IPhrase[count];
            count = 0;
            foreach (var wk in phrases)
            {
                if (!PPhrase.IsWhiteSpaceNewLine(wk)) compact[count++] = wk;
            }
            if (compact.Length == 0)
            {
                return null;
            }
            else if (compact.Length == 1)
            {
                return compact[0];
            }
            else
            {
                return CombinePhrases(compact);
            }
        }

        /// <summary>
        /// The first non-null phrase the comparer hits is chosen. If that phrase is a container, it
        /// is asked for its own element at the position, which may be null or a deeper descendant.
        /// </summary>
        internal static ICodeElement HitTestPhrase(IPositionComparer comp, params IPhrase[] phrases)
        {
            ICodeElement ce = null;
            for (int i = 0; i < phrases.Length; i++)
            {
                var phrase = phrases[i];
                if (phrase != null && comp.HitTest(phrase))
                {
                    ce = phrase;
                    break;
                }
            }
            if (ce != null && ce is ICodeElementContainer)
            {
                ce = (ce as ICodeElementContainer).GetElementFromPosition(comp);
            }
            return ce;
        }

        /// <summary>
        /// This drains the stack before collapsing its contents.
        /// </summary>
        internal static IPhrase GetTopPhrase(PhraseStack stack)
        {
            return SingleOrCombined(stack.PopAll());
        }

        /// <summary>
        /// Zero phrases give null, and one phrase is returned unchanged. For two or more, any
        /// ISymbolToken or IExpressionPhrase makes the result a PE-62 error holding every item.
        /// Otherwise the phrases are joined by CombinePhrases.
        /// </summary>
        internal static IPhrase SingleOrCombined(ICollection<IPhrase> phrases)
        {
            if (phrases.Count == 0) return null;
            if (phrases.Count == 1)
            {
                foreach (var wk in phrases)
                {
                    return wk;
                }
            }
            {
                int index = 0;
                var errorFound = false;
                var items = new IPhrase[phrases.Count];
                // Once an error is found, the remaining items are still copied, so the error
                // phrase covers the full input.
                foreach (var wk in phrases)
                {
                    if (!errorFound)
                    {
                        if (wk is ISymbolToken || wk is IExpressionPhrase)
                        {   // 記号や式が混じっていたら解釈できない
                            errorFound = true;
                        }
                    }
                    items[index++] = wk;
                }
                if (errorFound)
                {
                    return new ParseErrorPhrase(
                        "PE-62",
                        "式を正しく解釈できませんでした",
                        items);
                }
                else
                {
                    return CombinePhrases(items);
                }
            }
        }

        /// <summary>
        /// This follows the same rule as SingleOrCombined, but the error code is PE-63. Plain
        /// phrases become one 未知語字句. For example, "あ", "い", "う" become "あいう", ranging from the
        /// first phrase's start to the last phrase's end.
        /// </summary>
        internal static IPhrase CombinePhrases(IPhrase[] phrases)
        {
            if (phrases.Length == 0) return null;
            if (phrases.Length == 1)
            {
                return phrases[0];
            }
            {
                int index = 0;
                var errorFound = false;
                var items = new IPhrase[phrases.Length];
                foreach (var wk in phrases)
                {
                    if (!errorFound)
                    {
                        if (wk is ISymbolToken || wk is IExpressionPhrase)
                        {   // 記号や式が混じっていたら解釈できない
                            errorFound = true;
                        }
                    }
                    items[index++] = wk;
                }
                if (errorFound)
                {
                    return new ParseErrorPhrase(
                        "PE-63",
                        "式を正しく解釈できませんでした",
                        items);
                }
                else
                {
                    return new 未知語字句(PPhrase.JoinText(phrases), PPhrase.GetRange(phrases));
                }
            }
        }

        /// <summary>
        /// Containers count as hit only when they can find a nested element at the position. Other
        /// statements ask the comparer directly.
        /// </summary>
        internal static bool HitTestStatement(IStatement statment, IPositionComparer comp)
        {
            if (statment is IStatementContainer)
            {
                return (statment as IStatementContainer).GetElementFromPosition(comp) != null;
            }
            else
            {
                return comp.HitTest(statment);
            }
        }

        /// <summary>
        /// 突き止めたIPhraseを返す。
        /// </summary>
        public static IPhrase GetActual(IPhrase phrase)
        {
            // Enclosures are unwrapped repeatedly, so ((x)) yields x. If an enclosure has no
            // content, IsEnclosure(null) is false, the loop stops and null is returned. After
            // that, at most one IUnknownToken is resolved to its ActualPhrase, when it has one.
            do
            {
                if (囲い句.IsEnclosure(phrase))
                {
                    phrase = (phrase as 囲い句).ActualPhrase;
                    continue;
                }
                break;
            } while (true);
            if (phrase is IUnknownToken)
            {
                var ph2 = phrase as IUnknownToken;
                if (ph2.ActualPhrase != null)
                {
                    phrase = ph2.ActualPhrase;
                }
            }
            return phrase;
        }

        /// <summary>
        /// 置き換え操作。
        /// </summary>
        public static void Replace(IPhrase[] phrases, IPhrase oldPhrase, IPhrase newPhrase)
        {
            // Matching is by reference on each array slot, and a matched slot is overwritten in
            // place. Otherwise the search goes deeper. IRefactorableElement is tested before
            // IPhraseContainer, so a PhraseContainer child handles the request through its own
            // Replace override.
            if (oldPhrase == newPhrase) return;
            for (int i = 0; i < phrases.Length; i++)
            {
                var wk = phrases[i];
                if (wk == oldPhrase)
                {
                    phrases[i] = newPhrase;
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
        /// 空白系文字の判定。
        /// </summary>
        public static bool IsWhiteSpace(ICodeElement element)
        {
            // Newlines and indentation are not counted as whitespace here. IsWhiteSpaceNewLine
            // includes them.
            switch (element.PhraseType)
            {
                case PhraseTypes.空白字句:
                case PhraseTypes.一行コメント字句:
                case PhraseTypes.コメント字句:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 改行/空白系文字の判定。
        /// </summary>
        public static bool IsWhiteSpaceNewLine(ICodeElement element)
        {
            switch (element.PhraseType)
            {
                case PhraseTypes.空白字句:
                case PhraseTypes.改行字句:
                case PhraseTypes.一行コメント字句:
                case PhraseTypes.コメント字句:
                case PhraseTypes.インデント空白:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// PhraseTypesを返す。
        /// </summary>
        internal static PhraseTypes GetPhraseType(Type rt)
        {
            // The kind comes from a TokenKindAttribute found on the type or inherited by it. Types
            // without the attribute map to default(PhraseTypes).
            PhraseTypes value;
            if (!phraseTypeCache.TryGetValue(rt, out value))
            {
                var attribute = PTypePlugin.FindAttributeInherited<TokenKindAttribute>(rt, true);
                value = attribute != null ? attribute.PhraseType : default(PhraseTypes);
                phraseTypeCache[rt] = value;
            }
            return value;
        }
        /// <summary>
        /// Results, including the default for types without the attribute, are stored per Type, so
        /// each type's attribute is looked up only once.
        /// </summary>
        private static readonly Dictionary<Type, PhraseTypes> phraseTypeCache = new Dictionary<Type, PhraseTypes>();
    }
}
