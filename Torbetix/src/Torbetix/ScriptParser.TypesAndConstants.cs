/*
 * Parses bracketed array and dictionary constants, indexed lists that become enumeration
 * definitions, blocks with their own scope, field and variable declarations, type references and
 * identifier names for the script parser. The parsing methods share one TokenCursor and advance it
 * past what they read. Where they may need to rewind, or to anchor an error range at a starting
 * token, they clone it first. The tokens they read are gathered into PhraseCollections, so each
 * resulting phrase keeps its full source text, separators and trivia included. Resolved types have
 * their verbs added to the current file's References, and an indexed list can also register a type
 * definition in the current file's Constructs.
 */
using Parsing;
using Torbetix.Ast;
using App.Invocation;
using Bindings;
using Torbetix.TypeModel;
using System.Collections.Generic;
using Fragments;
using Torbetix.CoreLibrary;
using System.Text;
using System;

namespace Torbetix
{
    public sealed partial class ScriptParser
    {
        #region 補助メソッド

        /// <summary>
        /// Parses a bracketed list that starts at the opening bracket under q. The result is an
        /// array phrase, or a dictionary constant once any key/value marker has appeared. Returns
        /// false only when an element or separator cannot be read, with r set to an error phrase
        /// that starts at the bracket. A missing close bracket still returns true, with r as an
        /// error phrase.
        /// </summary>
        private bool ParseConstantList(TokenCursor q, out IPhrase r, IVariableTable s)
        {
            括弧字句 aa = q.GetToken() as 括弧字句;
            PhraseCollection ab = new PhraseCollection();
            // ac turns true when any condition phrase, equality expression, equality operator, は
            // or が marker is seen; array versus dictionary is decided from it only at the close.
            bool ac = false;
            // ad keeps the opening bracket position so every error range below starts there.
            TokenCursor ad = q.Clone();
            q.MoveNext();
            while (!q.IsEnd())
            {
                if (!CollectPhrasesUntilSeparator(q, ab))
                {
                    r = ParseErrorToBoundary(q, ad, "PE-46", "配列定数として解釈できませんでした。", s);
                    return false;
                }
                if (q.IsSymbolKind(ParseStage.Close))
                {
                    break;
                }
                else if (q.IsSymbolRefKind(ParseStage.Close))
                {
                    // A nested opening bracket is parsed recursively, and whatever phrase it
                    // yields, error or not, is added as one element.
                    IPhrase ae;
                    ParseConstantList(q, out ae, s);
                    ab.Add(ae);
                }
                else if (q.IsPhrase(PhraseTypes.カンマ字句))
                {
                    ab.Add(q.GetToken() as カンマ字句);
                    q.MoveNext();
                }
                else
                {
                    // Any other element is read as a call phrase. A condition phrase, or a binary
                    // expression whose operator is an equality comparison, already forms a
                    // key/value pair and switches to dictionary mode.
                    IPhrase af;
                    if (!ParseCallPhrase(q, out af, s, true))
                    {
                        r = ParseErrorToBoundary(q, ad, "PE-66", "配列定数として解釈できませんでした。", s);
                        return false;
                    }
                    if (af is 日本語条件句 || (af is 二項演算式 && (af as 二項演算式).OperatorPhrase.PhraseType == PhraseTypes.等価比較演算子字句)) { ac = true; }
                    ab.Add(af);
                }
                // After an element, trivia is collected again and one separator is expected. A
                // token that is neither a listed separator nor a symbol token is left in place and
                // read as the next element.
                if (!CollectPhrasesUntilSeparator(q, ab))
                {
                    r = ParseErrorToBoundary(q, ad, "PE-47", "配列定数として解釈できませんでした。", s);
                    return false;
                }
                if (q.IsSymbolKind(ParseStage.Close))
                {
                    break;
                }
                else if (q.IsPhrase(PhraseTypes.カンマ字句))
                {
                    ab.Add(q.GetToken() as カンマ字句);
                    q.MoveNext();
                }
                else if (q.IsPhrase(PhraseTypes.句点字句))
                {
                    ab.Add(q.GetToken() as 句点字句);
                    q.MoveNext();
                }
                else if (q.HasToken<等価比較演算子字句>())
                {
                    ac = true;
                    ab.Add(q.GetToken() as 等価比較演算子字句);
                    q.MoveNext();
                }
                else if (TryParseTopicParticle(q, ab) || TryAddPhraseKind(q, PhraseTypes.が助詞, ab))
                {
                    // A は or が particle after an element marks that element as a key whose value
                    // follows, so the list becomes a dictionary.
                    ac = true;
                }
                else if (q.HasToken<ISymbolToken>())
                {
                    r = ParseErrorToBoundary(q, ad, "PE-48", "定数は、指定できません。", s);
                    return false;
                }
            }
            if (q.IsSymbolKind(ParseStage.Close))
            {
                括弧字句 ba = q.GetToken() as 括弧字句;
                // Splits the collected phrases into keys ca and values da, skipping whitespace and
                // newlines and keeping the two lists in step. For key1, は, 1, comma, key2, は, 2:
                // key1 gives counts (1,0), は takes 1 as its value and skips it (1,1), the comma is
                // passed over because the counts are equal, and key2 and 2 end at (2,2).
                if (ac)
                {
                    List<IPhrase> ca = new List<IPhrase>();
                    PhraseCollection da = new PhraseCollection();
                    for (int i = ab.Count, j = 0; j < i; j++)
                    {
                        IPhrase ea = ab[j];
                        if (!PPhrase.IsWhiteSpaceNewLine(ea))
                        {
                            // Condition phrases and equality expressions already hold a whole
                            // pair, so their two sides go straight to the keys and the values.
                            if (ea is 日本語条件句)
                            {
                                日本語条件句 fa = ea as 日本語条件句;
                                ca.Add(fa.左辺);
                                da.Add(fa.右辺);
                            }
                            else if (ea is 二項演算式)
                            {
                                二項演算式 ga = ea as 二項演算式;
                                ca.Add(ga.LeftPhrase);
                                da.Add(ga.RightPhrase);
                            }
                            else if (ca.Count == da.Count)
                            {
                                // With keys and values balanced, the next meaningful phrase must
                                // be a key; commas and periods between pairs are passed over here.
                                if (ab[j].PhraseType != PhraseTypes.カンマ字句 && ab[j].PhraseType != PhraseTypes.句点字句)
                                {
                                    // Strings and numbers are kept as they are, and a
                                    // double-quoted phrase is unwrapped to its inner phrase.
                                    // Anything else is replaced in ab by a 名前句 with the same text
                                    // and range, and that 名前句 becomes the key.
                                    if (ea is 連結文字列句 || ea is 文字列定数句)
                                    {
                                        ca.Add(ea);
                                    }
                                    else if (ea is DoubleQuotedPhrase)
                                    {
                                        DoubleQuotedPhrase ha = ea as DoubleQuotedPhrase;
                                        ca.Add(ha.ActualPhrase);
                                    }
                                    else if (ea is 数値字句)
                                    {
                                        数値字句 ia = ea as 数値字句;
                                        ca.Add(ia);
                                    }
                                    else if (ea is 二項演算式)
                                    {
                                        r = ParseErrorToBoundary(q, ad, "PE-49", "辞書定数として解釈できませんでした。", s);
                                    }
                                    else
                                    {
                                        ab[j] = new 名前句(ea.Text, ea.Range);
                                        ca.Add(ab[j]);
                                    }
                                }
                            }
                            else
                            {
                                // With one more key than values, only an equality operator, は or が
                                // may follow. It takes the very next phrase as the value and moves
                                // j past that phrase. A marker at the end of the list, or any
                                // other phrase here, such as a second key with no marker, leads to
                                // PE-50.
                                if (ea is 等価比較演算子字句 || (ea is IKeywordToken && (ea as IKeywordToken).Keyword == Keywords.は助詞) || ea.PhraseType == PhraseTypes.が助詞)
                                {
                                    if (ab.Count > j + 1)
                                    {
                                        da.Add(ab[j = j + 1]);
                                        continue;
                                    }
                                }
                                r = ParseErrorToBoundary(q, ad, "PE-50", "辞書定数として解釈できませんでした。", s);
                                return false;
                            }
                        }
                    }
                    // The brackets are added only after the split, so they are never counted as
                    // keys or values but still belong to the phrase's full text.
                    ab.Insert(0, aa);
                    ab.Add(ba);
                    r = new 辞書定数句(ca.ToArray(), da.ToArray(), ab.ToArray());
                }
                else
                {
                    // In array mode the separators and trivia between elements stay inside the
                    // array phrase.
                    r = new 配列句(aa, ab.ToArray(), ba);
                }
                q.MoveNext();
            }
            else
            {
                // Tokens ran out before any close bracket. The partial contents become an error
                // phrase named after the mode reached so far, and true is returned.
                ab.Insert(0, aa);
                r = CreateParseError("PE-27", (ac ? "辞書定数" : "配列定数") + ParseErrorPhrase.NotInterpretableError, s, ab.ToArray());
                q.MoveNext();
            }
            return true;
        }

		/// <summary>
		/// Parses a name r, the token after it and a bracketed list into a 列挙体定義文 of entries,
		/// optionally with values. Returns false only when no opening bracket follows that token,
		/// and by then the cursor has moved one token. Every other outcome returns true, with t as
		/// either the definition or an error phrase. When u is true the finished definition is also
		/// registered as a 列挙型定義 in the current file's Constructs.
		/// </summary>
		private bool ParseIndexedConstant(TokenCursor q, IPhrase r, IVariableTable s, out IPhrase t, bool u)
        {
            // v, the definition's name, is r's actual text.
            string v = r.ActualText;
            PhraseCollection w = CreatePhraseCollection(r);
            w.Add(q.GetToken());
            q.MoveNext();
            if (!q.IsSymbolRefKind(ParseStage.Close))
            {
                t = null;
                return false;
            }
            括弧字句 x = q.GetToken() as 括弧字句;
            w.Add(x);
            bool y = false;
            // z anchors every error range at the opening bracket.
            TokenCursor z = q.Clone();
            q.MoveNext();
            while (!q.IsEnd())
            {
                if (!CollectPhrasesUntilSeparator(q, w))
                {
                    t = ParseErrorToBoundary(q, z, "PE-51", "配列定数として解釈できませんでした。", s);
                    return true;
                }
                if (q.IsSymbolKind(ParseStage.Close))
                {
                    break;
                }
                else if (q.IsSymbolRefKind(ParseStage.Resume))
                {
                    IPhrase aa;
                    ParseQuotedString(q, out aa, s);
                    w.Add(aa);
                }
                else if (q.IsPhrase(PhraseTypes.カンマ字句))
                {
                    w.Add(q.GetToken() as カンマ字句);
                    q.MoveNext();
                }
                else
                {
                    IdentName ab;
                    // An entry that reads as an identifier becomes an enumeration name token with
                    // no value attached.
                    if (ParseIdentifierName(q, out ab, ScopeKind.Shared))
                    {
                        列挙体名字句 ac = new 列挙体名字句(ab.Name, null) { Range = ab.Range };
                        w.Add(ac);
                    }
                    else
                    {
                        // Otherwise the entry is read as a simple phrase. If that fails, the raw
                        // tokens up to the next close, comma, equality operator, complement start,
                        // が, whitespace, newline or end are kept, so unreadable text still becomes
                        // part of the entry.
                        PhraseCollection ad = NewPhraseCollection();
                        PhraseStack ae = NewPhraseStack();
                        IPhrase af;
                        if (!ParseSimplePhrase(q, out af, ae, s, true, false, true))
                        {
                            while (!q.IsSymbolKind(ParseStage.Close) && !q.IsPhrase(PhraseTypes.カンマ字句) && !q.HasToken<等価比較演算子字句>() && !HasComplementStart(q) && !q.HasToken<GaParticleToken>() && !q.IsWhiteSpaceToken() && !q.IsNewLineToken() && !q.IsEnd())
                            {
                                ad.Add(q.GetToken() as IPhrase);
                                q.MoveNext();
                            }
                        }
                        else
                        {
                            // After a successful parse, errors stacked during it are reported into
                            // ad, and leftover tokens before the next stop token are appended to
                            // the same entry.
                            if (ae.Count > 0) { AddCallError(ad, ae, s); }
                            ad.Add(af);
                            while (!q.IsSymbolKind(ParseStage.Close) && !q.IsPhrase(PhraseTypes.カンマ字句) && !q.HasToken<等価比較演算子字句>() && !HasComplementStart(q) && !q.HasToken<GaParticleToken>() && !q.IsWhiteSpaceToken() && !q.IsNewLineToken() && !q.IsEnd())
                            {
                                ad.Add(q.GetToken() as IPhrase);
                                q.MoveNext();
                            }
                        }
                        // The pieces of the entry are folded into a single phrase.
                        w.Add(ad.GetSinglePhrase());
                    }
                }
                // Separators work as in ParseConstantList, except that a period is not accepted;
                // an equality operator, は or が sets dictionary mode y.
                if (!CollectPhrasesUntilSeparator(q, w))
                {
                    t = ParseErrorToBoundary(q, z, "PE-52", "配列定数として解釈できませんでした。", s);
                    return true;
                }
                if (q.IsSymbolKind(ParseStage.Close))
                {
                    break;
                }
                else if (q.IsPhrase(PhraseTypes.カンマ字句))
                {
                    w.Add(q.GetToken() as カンマ字句);
                    q.MoveNext();
                }
                else if (q.HasToken<等価比較演算子字句>())
                {
                    y = true;
                    w.Add(q.GetToken() as 等価比較演算子字句);
                    q.MoveNext();
                }
                else if (TryParseTopicParticle(q, w) || TryAddPhraseKind(q, PhraseTypes.が助詞, w))
                {
                    y = true;
                }
                else if (q.HasToken<ISymbolToken>())
                {
                    t = ParseErrorToBoundary(q, z, "PE-53", "定数は、指定できません。", s);
                    return true;
                }
            }
            if (q.IsSymbolKind(ParseStage.Close))
            {
                括弧字句 alb = q.GetToken() as 括弧字句;

                List<IPhrase> elements = new List<IPhrase>();
                PhraseCollection elementValues = new PhraseCollection();
                int i = w.Count;
                int j = 0;
                // This first loop skips r, the token after it and the opening bracket x, so only
                // the list contents are split.
                for (; j < i; j++)
                {
                    if (w[j] == x) { j++; break; }
                }
                for (; j < i; j++)
                {
                    IPhrase ae = w[j];
                    if (!PPhrase.IsWhiteSpaceNewLine(ae))
                    {
                        // Without dictionary mode, every non-comma entry becomes an element with
                        // no value. In dictionary mode this branch runs only while elements and
                        // values are balanced. For A, =, 1, comma, B, =, 2 this yields elements A
                        // and B with values 1 and 2.
                        if (!y || elements.Count == elementValues.Count)
                        {
                            if (w[j].PhraseType != PhraseTypes.カンマ字句)
                            {
                                if (ae is 連結文字列句 || ae is 文字列定数句)
                                {
                                    elements.Add(ae);
                                }
                                else if (ae is DoubleQuotedPhrase)
                                {
                                    DoubleQuotedPhrase df = ae as DoubleQuotedPhrase;
                                    elements.Add(df.ActualPhrase);
                                }
                                else if (ae is 数値字句)
                                {
                                    数値字句 ef = ae as 数値字句;
                                    elements.Add(ef);
                                }
                                else if (ae is 二項演算式)
                                {
                                    // A binary expression cannot serve as an element name, so it
                                    // ends the whole definition with an error.
                                    t = ParseErrorToBoundary(q, z, "PE-54", "辞書定数の要素" + ParseErrorPhrase.NotInterpretableError, s);
                                    return true;
                                }
                                else
                                {
                                    w[j] = new 名前句(ae.Text, ae.Range);
                                    elements.Add(w[j]);
                                }
                            }
                        }
                        else
                        {
                            // A marker takes the following entry as the value and skips it. A
                            // trailing marker, a comma or a second name while a value is pending
                            // all give PE-55; for example, A, B = 2 fails at the comma.
                            if (ae is 等価比較演算子字句 || (ae is IKeywordToken && (ae as IKeywordToken).Keyword == Keywords.は助詞) || ae.PhraseType == PhraseTypes.が助詞)
                            {
                                if (w.Count > j + 1)
                                {
                                    elementValues.Add(w[j = j + 1]);
                                    continue;
                                }
                            }
                            t = ParseErrorToBoundary(q, z, "PE-55", "辞書定数として解釈できませんでした。", s);
                            return true;
                        }
                    }
                }
                // The close bracket is appended before building, so the definition's phrases span
                // the whole source text.
                w.Add(alb);
                列挙体定義文 cc = new 列挙体定義文(v, elements.ToArray(), elementValues.ToArray(), w.ToArray());
                t = cc;
                // Registration happens only when u is set and the list has closed without errors,
                // so a malformed list registers no type.
                if (u)
                {
                    列挙型定義 bb = new 列挙型定義(s.CurrentFile(), cc);
                    s.CurrentFile().Constructs.Register(bb);
                }
                q.MoveNext();
            }
            else
            {
                // As in ParseConstantList, hitting the end before a close bracket yields an error
                // phrase named after the mode reached, and still returns true.
                t = CreateParseError("PE-28", (y ? "辞書定数" : "配列定数") + ParseErrorPhrase.NotInterpretableError, s, w.ToArray());
                q.MoveNext();
            }
            return true;
        }

		/// <summary>
		/// Consumes one phrase of kind r, then any trivia and at most one comma, appending them to
		/// s. Returns false without moving when the current phrase is not r. Returns true even when
		/// the input ends right after that phrase.
		/// </summary>
		private bool TryAddPhraseKind(TokenCursor q, PhraseTypes r, PhraseCollection s)
        {
			bool success = q.IsPhrase(r);
			if (!success) { return false; }
			s.Add(q.GetToken() as IPhrase);
			success = q.MoveNext();
			if (!success) { return true; }
			TryCollectTrivia(q, s);
			if (q.IsPhrase(PhraseTypes.カンマ字句))
			{
				s.Add(q.GetToken() as IPhrase);
				q.MoveNext();
			}
			return true;
        }

		/// <summary>
		/// Accepts a は keyword as a key/value marker only when whitespace, one or more commas, a
		/// symbol token, a number, or a 真値字句, バツ字句 or 無字句 sequence follows it. On success, は and
		/// the trivia and commas after it are merged into one KeywordToken appended to r, and q
		/// moves past them. Otherwise q is untouched and false is returned, including when は is the
		/// last token.
		/// </summary>
		private bool TryParseTopicParticle(TokenCursor q, PhraseCollection r)
        {
			if (!q.IsKeyword(Keywords.は助詞)) { return false; }
			TokenCursor basePoint = q.Clone();
			PhraseCollection phrases = this.CreatePhraseCollection(basePoint.GetToken());
			if (!basePoint.MoveNext()) { return false; }
			bool flag = false;
			// flag records whitespace right after は; it must be checked before TryCollectTrivia
			// consumes that whitespace.
			if (basePoint.IsWhiteSpaceToken())
			{
				flag = true;
			}
			TryCollectTrivia(basePoint, phrases);
			if (basePoint.IsPhrase(PhraseTypes.カンマ字句))
			{
				do
				{
					phrases.Add(basePoint.GetToken() as カンマ字句);
					basePoint.MoveNext();
				}
				while (basePoint.IsPhrase(PhraseTypes.カンマ字句));
			}
			else if (!basePoint.HasToken<ISymbolToken>() && !MatchTokenType<数値字句>(basePoint) && !MatchPhraseTypeSequence(basePoint, PhraseTypes.真値字句) && !MatchPhraseTypeSequence(basePoint, PhraseTypes.バツ字句) && !MatchPhraseTypeSequence(basePoint, PhraseTypes.無字句) && !flag)
			{
				return false;
			}
			// Because everything is merged into one marker, the dictionary split in
			// ParseConstantList finds the value directly after the marker.
			r.Add(new KeywordToken(PPhrase.ConcatText(phrases), Keywords.は助詞));
			q.CopyFrom(basePoint);
			return true;
		}

		/// <summary>
		/// Pure lookahead on a clone. Returns true only for a variable token, then a 助数詞字句, then a
		/// 助詞字句 or a 名詞手順名字句; input that ends early gives false. q never moves.
		/// </summary>
		private bool IsCountedVariableReference(TokenCursor q)
        {
			if (!q.HasToken<変数字句>()) { return false; }
			TokenCursor basePoint = q.Clone();
			if (!basePoint.MoveNext()) { return false; }
			if (!basePoint.HasToken<助数詞字句>()) { return false; }
			if (!basePoint.MoveNext()) { return false; }
			if (basePoint.HasToken<助詞字句>()) { return true; }
			if (basePoint.HasToken<名詞手順名字句>()) { return true; }
			return false;
		}

        private PhraseCollection CreatePhraseCollection(params IPhrase[] phrases)
        {
            return new PhraseCollection(phrases);
        }

		/// <summary>
		/// Each phrase is inserted at the front, so the collection holds the stack's enumeration
		/// order reversed.
		/// </summary>
		private PhraseCollection ToReversedPhraseCollection(PhraseStack q)
        {
            PhraseCollection collection = new PhraseCollection(q.Count);
            foreach (IPhrase phrase in q)
            {
                collection.Insert(0, phrase);
            }
            return collection;
        }

        private PhraseCollection NewPhraseCollection()
        {
            return new PhraseCollection();
        }
        private PhraseStack NewPhraseStack() { return new PhraseStack(); }
        /// <summary>
        /// Creates a stack that starts with q as its only entry.
        /// </summary>
        private PhraseStack NewPhraseStackWith(IPhrase q)
        {
            PhraseStack stack = new PhraseStack();
            stack.Push(q);
            return stack;
        }
		#endregion

		#region メッセージで始まるブロック
		/// <summary>
		/// Parses statements that follow the token under q and end at a Middle-kind symbol into a
		/// ブロック句 with its own ReturnTypeScope built over s. Always returns true. If the input ends
		/// right after the opening token, or the closing symbol is missing, r is an error phrase
		/// running from the opening token to the end.
		/// </summary>
		private bool ParseQuotedBlock(TokenCursor q, out IPhrase r, IVariableTable s)
        {
			TokenCursor basePoint = q.Clone();
			IPhrase p = q.GetToken();
			q.MoveNext();
			if (q.IsEnd())
			{
				r = ParseErrorToEnd(q, basePoint, "PS-50", "』" + ParseErrorPhrase.MissingError, s);
				return true;
			}
			ReturnTypeScope preG = new ReturnTypeScope(s);
			// The new scope's referred phrase is set to null before the body is parsed.
			preG.ItReferedPhrase(null);
			StatementCollection ab3 = new StatementCollection();
			ParseStatements(ab3, q, preG);
			// Variables are unbound and numbered before the closer check. The error path therefore
			// also receives the finished scope, and the block gets preG.variables in their
			// numbered form.
			preG.UnbindAllVariables();
			preG.NumberInnerVariables();
			if (!q.IsSymbolKind(ParseStage.Middle))
			{
				r = ParseErrorToEnd(q, basePoint, "PS-51", "』" + ParseErrorPhrase.MissingError, preG);
				return true;
			}
			IPhrase ab5 = q.GetToken();
			q.MoveNext();
			ブロック句 fa = new ブロック句(ab3, p, ab5, preG.variables);
			// The block keeps the cursor's source text, and the verbs of its PType are added to
			// the current file's references.
			fa.SetSource(q.sourceText);
			r = fa;
            PType ao = fa.GetPType();
            preG.CurrentFile().References.AddVerbs(ao);
            return true;
        }

        #endregion

        #region ブロック外の宣言

		/// <summary>
		/// Reads a field definition: the leading token, a name, an optional colon and type, and a
		/// closing Fail-kind symbol. No error phrase is produced here; any mismatch returns with q
		/// left wherever reading stopped.
		/// </summary>
		private void ParseFieldDefinition(TokenCursor q, IVariableTable s)
        {
			q.MoveNext();
			SkipTrivia(q);
			IdentName ae;
			if (!ParseIdentifierName(q, out ae, ScopeKind.Shared))
			{
				return;
			}
			// The field starts with AccessModifiers.None, read and write access and no static
			// type, which is set only when a colon and type follow.
			フィールド変数定義 fa2 = new フィールド変数定義(ae.Name, null, AccessModifiers.None, FieldAccessTypes.ReadAndWrite, null);
			new 変数字句(fa2, ae.Text, ae.Range);
			SkipTrivia(q);
			if (q.IsPhrase(PhraseTypes.コロン字句))
			{
				q.MoveNext();
				SkipTrivia(q);
				IPTypeToken cb;
				// true lets a bare identifier stand as the type name.
				if (!ParseTypeReference(q, s, true, out cb))
				{
					return;
				}
				fa2.SetStaticType(cb.ProduireType);
			}
			SkipTrivia(q);
			if (!q.IsSymbolKind(ParseStage.Fail))
			{
				return;
			}
			q.MoveNext();
		}
		#endregion

		#region 宣言

        /// <summary>
        /// Reads a variable declaration into a 変数宣言句: the leading token, a name, an optional colon
        /// and type, and a closing Fail-kind symbol. Always returns true; on failure r is an error
        /// phrase that starts at the leading token. When t is true, the variable is a new
        /// PLocalVariable that is not added to s.
        /// </summary>
        private bool ParseVariableDeclarationPhrase(TokenCursor q, out IPhrase r, IVariableTable s, bool t)
        {
            TokenCursor basePoint = q.Clone();
            PhraseCollection data = CreatePhraseCollection(q.GetToken());
            q.MoveNext();
            TryCollectTrivia(q, data);
            IdentName ae;
            if (!ParseIdentifierName(q, out ae, ScopeKind.Shared))
            {
                r = ParseErrorToBoundary(q, basePoint, "PE-56", "変数名として解釈できませんでした。", s);
                return true;
            }
            PVariable lb;
            if (t)
            {
                lb = new PLocalVariable(ae.Name, null, null);
            }
            else if (s is ConstructScope)
            {
                // In a ConstructScope, an existing variable of the same name is reused, so
                // declaring a name already visible there is not an error.
                if (!s.TryGetVariable3(ae.Name, out lb))
                {
                    lb = s.AddVariable(ae.Name, null, true);
                }
            }
            else
            {
                // When AddVariable returns null and the name already exists, a PE-57 duplicate
                // error is added to the phrases in place of the variable token, and parsing goes
                // on.
                lb = s.AddVariable(ae.Name, null, true);
            }
            変数字句 ab = new 変数字句(lb, ae.Text, ae.Range);
            if (lb != null)
            {
                data.Add(ab);
            }
            else if (s.TryGetVariable3(ae.Name, out lb))
            {
                data.Add(CreateParseError("PE-57", "変数『" + ae.Name + "』は、すでに宣言されています。", s, ab));
            }
            TryCollectTrivia(q, data);
            IPTypeToken cb;
            if (q.IsPhrase(PhraseTypes.コロン字句))
            {
                data.Add(q.GetToken() as IPhrase);
                q.MoveNext();
                TryCollectTrivia(q, data);
                if (!ParseTypeReference(q, s, true, out cb))
                {
                    r = ParseErrorToBoundary(q, basePoint, "PE-58", "種類名として解釈できませんでした。", s);
                    return true;
                }
                data.Add(cb);
                // The static type is set on the variable object itself.
                lb.SetStaticType(cb.ProduireType);
            }
            else
            {
                cb = null;
            }
            TryCollectTrivia(q, data);
            // The declaration must end with a Fail-kind symbol; otherwise the result is PE-59.
            if (!q.IsSymbolKind(ParseStage.Fail))
            {
                r = ParseErrorToBoundary(q, basePoint, "PE-59", "】で閉じられていません。", s);
                return true;
            }
            data.Add(q.GetToken() as IPhrase);
            q.MoveNext();
            r = new 変数宣言句(lb, data.ToArray());
            return true;
        }

        #endregion

        #region ローカル変数の宣言
        /// <summary>
        /// Reads a declaration whose name is already a resolved 変数字句. An optional colon must be
        /// followed by a single 種類字句, and a Fail-kind closer must come last. On success a
        /// DeclareFieldStatement for that variable is appended to r. Returns false on any mismatch
        /// without restoring q. Compound types are not read here, because only one type token is
        /// taken.
        /// </summary>
        private bool ParseFieldDeclarationStatement(TokenCursor q, CodeElementCollection r, IVariableTable s)
        {
            PhraseCollection phrases = this.NewPhraseCollection();
            phrases.Add(q.GetToken() as IPhrase);
            q.MoveNext();
            TryCollectTrivia(q, phrases);
            if (!q.HasToken<変数字句>()) { return false; }
            変数字句 ca = q.GetToken() as 変数字句;
            PVariable cc = ca.Variable;
            phrases.Add(ca);
            q.MoveNext();
            TryCollectTrivia(q, phrases);
            IPTypeToken cb = null;
            if (q.IsPhrase(PhraseTypes.コロン字句))
            {
                phrases.Add(q.GetToken() as IPhrase);
                q.MoveNext();
                TryCollectTrivia(q, phrases);
                cb = q.GetToken() as 種類字句;
                if (cb == null) { return false; }
                // The type is set on the variable before the closer is checked, so a declaration
                // that fails later still leaves the variable typed.
                cc.SetStaticType(cb.ProduireType);
                phrases.Add(cb);
                q.MoveNext();
                TryCollectTrivia(q, phrases);
            }
            if (!q.IsSymbolKind(ParseStage.Fail)) { return false; }
            phrases.Add(q.GetToken() as IPhrase);
            q.MoveNext();
            DeclareFieldStatement fa = new DeclareFieldStatement(cc, null, phrases.ToArray(), false);
            r.Add(fa);
            return true;
        }

        #endregion

        #region 種類要素

        /// <summary>
        /// s allows a bare identifier as a type name. Returns true with q restored and t null when
        /// a type-like start cannot be read; false with q restored when no type results, or when a
        /// later part of a compound type fails.
        /// </summary>
        private bool ParseTypeReference(TokenCursor q, IVariableTable r, bool s, out IPTypeToken t)
        {
            // basePoint is where q returns on failure. After the first type it moves forward, so
            // later failures only undo the compound part.
            TokenCursor basePoint = q.Clone();
            if (!s && !MatchTokenInterface<IPTypeToken>(basePoint))
            {
                t = null;
                return false;
            }
            // ParseSingleTypeToken returns false, with t set, when a type token is followed by a
            // statement end or an equality comparison. That is a finished simple type, so true is
            // returned, keeping t and q after the token. Only a false with t null rewinds the
            // cursor.
            if (!this.ParseSingleTypeToken(q, r, s, out t))
            {
                if (t == null)
                {
                    q.CopyFrom(basePoint);
                }
                return true;
            }
            if (t == null)
            {
                q.CopyFrom(basePoint);
                return false;
            }
            basePoint.CopyFrom(q);
            // parameters holds the types read so far. Types joined by a ToParticleToken are
            // collected here as generic arguments; A と B gives two.
            List<PType> parameters = new List<PType>();
            PhraseCollection phrases = new PhraseCollection();
            phrases.Add(t);
            parameters.Add(t.ProduireType);
            while (q.HasToken<ToParticleToken>())
            {
                phrases.Add(q.GetToken() as IPhrase);
                q.MoveNext();
                if (!this.ParseSingleTypeToken(q, r, s, out t) || t == null)
                {
                    q.CopyFrom(basePoint);
                    return false;
                }
                phrases.Add(t);
                parameters.Add(t.ProduireType);
            }
            // Each 連体詞の字句 applies a suffix to the type read so far. An array keyword or ネット型 wraps
            // it; otherwise the next token's text is looked up as a generic type taking
            // parameters.Count arguments. The result then replaces parameters, so chained suffixes
            // nest.
            while (q.HasToken<連体詞の字句>())
            {
                phrases.Add(q.GetToken() as IPhrase);
                if (!q.MoveNext()) { return false; }
                PType pType = t.ProduireType;
                q.TryToken<種類字句>();
                bool flag1 = this.MatchKeywordThenNext(q, Keywords.固定長配列);
                bool flag2 = this.MatchKeywordThenNext(q, Keywords.多次元配列);
                this.MatchKeywordThenNext(q, Keywords.可変長配列);
                bool flag4 = this.MatchKeywordThenNext(q, Keywords.配列形);
                bool flag5 = this.MatchKeywordThenNext(q, Keywords.配列);
                bool managedType = this.MatchKeywordFollowed(q, Keywords.ネット型);
                if (flag5 | flag1 | flag2 | flag4 | managedType)
                {
                    phrases.Add(q.GetToken() as IPhrase);
                    string sss = phrases.ToString();
                    PTypeArray.ArrayKind kind;
                    PTypeArray arrayType;
                    if (managedType)
                    {
                        // For ネット型, sss minus its last five characters, trimmed, is resolved
                        // through the plugins as a managed type. If it does not resolve, the
                        // earlier element type stays as the pending type. t stays a ネット型名句 and
                        // arrayType stays null unless brackets follow.
                        t = new ネット型名句(phrases.ToArray());
                        string sss2 = sss.Substring(0, (sss.Length - 5)).Trim();
                        Type net = r.Plugins().ResolveType(sss2);
                        if (net != null)
                        {
                            pType = PTypeManaged.GetInstance(net);
                        }
                        t.SetPendingType(pType);
                    }
                    else
                    {
                        t = null;
                    }
                    if (!q.MoveNext()) { return false; }
                    // Among the matched keywords the kind is picked in this priority: Fixed, then
                    // Multi, then Abstract, otherwise Flex.
                    if (flag1) { kind = PTypeArray.ArrayKind.Fixed; }
                    else if (flag2) { kind = PTypeArray.ArrayKind.Multi; }
                    else if (flag4) { kind = PTypeArray.ArrayKind.Abstract; }
                    else { kind = PTypeArray.ArrayKind.Flex; }
                    arrayType = null;
                    // A Finish-kind bracket after the suffix gives the sizes, and the kind picked
                    // above is then replaced. A single expression makes a Fixed array and
                    // comma-separated expressions make a Multi array. The result is a
                    // ParameteredTypePhrase that wraps the type token and the size phrase.
                    if (q.IsSymbolRefKind(ParseStage.Finish))
                    {
                        括弧字句 fa;
                        fa = q.GetToken() as 括弧字句;
                        if (!q.MoveNext()) { return false; }
                        PhraseCollection ab = NewPhraseCollection();
                        TokenCursor cb = q.Clone();
                        bool flag6 = false;
                        while (!IsStatementEnd(q))
                        {
                            cb.CopyFrom(q);
                            PhraseStack db = new PhraseStack();
                            IPhrase ec;
                            if (ParseSimplePhrase(q, out ec, db, r, true, false, false))
                            {
                                ab.Add(ec);
                                if (q.IsPhrase(PhraseTypes.カンマ字句))
                                {
                                    ab.Add(q.GetToken() as IPhrase);
                                    q.MoveNext();
                                    // After a comma, a failed trivia collection is recovered up to
                                    // the next comma so that the remaining sizes can still be
                                    // read.
                                    if (!CollectPhrasesUntilSeparator(q, ab))
                                    {
                                        RecoverUntilPhraseType(q, cb, ab, r, null, null, PhraseTypes.カンマ字句, false);
                                    }
                                    flag6 = true;
                                }
                                else if (q.IsSymbolKind(ParseStage.Finish))
                                {
                                    break;
                                }
                            }
                        }
                        // If the closing bracket is missing, the whole reference returns false
                        // without restoring q.
                        if (!q.IsSymbolKind(ParseStage.Finish)) { return false; }
                        括弧字句 cc = q.GetToken() as 括弧字句;
                        if (!q.MoveNext()) { return false; }
                        IPhrase db2;
                        if (flag6)
                        {
                            db2 = new カンマ列挙句(ab.ToArray());
                            kind = PTypeArray.ArrayKind.Multi;
                        }
                        else
                        {
                            db2 = ab.GetSinglePhrase();
                            kind = PTypeArray.ArrayKind.Fixed;
                        }
                        arrayType = PTypeArray.GetArrayType(pType, kind);
                        種類字句 eb = new 種類字句(sss, phrases.GetRange(), arrayType);
                        PhraseCollection fb = new PhraseCollection();
                        fb.Add(eb);
                        fb.Add(fa);
                        fb.Add(db2);
                        fb.Add(cc);
                        t = new ParameteredTypePhrase(eb, db2, fb.ToArray());
                    }
                    else
                    {
                        // Without brackets, an array type token is built unless t already holds
                        // the ネット型 phrase.
                        if (t == null)
                        {
                            arrayType = PTypeArray.GetArrayType(pType, kind);
                            t = new 種類字句(sss, phrases.GetRange(), arrayType);
                        }
                    }
                    parameters.Clear();
                    parameters.Add(arrayType);
                    if (arrayType != null)
                    {
                        r.CurrentFile().References.AddVerbs(arrayType);
                    }
                }
                else
                {

                    // After A と B の X, for example, X is looked up as a generic type with two
                    // parameters, and the instance is created through the plugin namespace that
                    // owns the array type.
                    PType types = r.CurrentFile().References.FindGenericType(q.GetToken().Text, parameters.Count);
                    if (types != null)
                    {
                        phrases.Add(q.GetToken() as IPhrase);
                        string sss = phrases.ToString();
                        PTypeGenerics type = ((PNamespacePlugin)配列形.ArrayPType.Namespace).CreateGenericType(types, parameters);
                        r.CurrentFile().References.AddVerbs(type);
                        t = new 種類字句(sss, phrases.GetRange(), type);
                        phrases.Add(t);
                        if (!q.MoveNext()) { return false; }
                        parameters.Clear();
                        parameters.Add(type);
                    }
                    else
                    {
                        // An unknown word after the 連体詞 is not part of the type. The cursor
                        // rewinds to just after the first type and true is returned.
                        q.CopyFrom(basePoint);
                        return true;
                    }
                }
            }
            // The reference is complete when a Fail-kind symbol, a statement end, an equality
            // comparison or a particle follows. Otherwise it stands only if some type token was
            // produced.
            if (q.IsSymbolKind(ParseStage.Fail) || IsStatementEnd(q) || IsEqualityComparison(q) || q.HasToken<助詞字句>()) { return true; }
            if (t != null) { return true; }
            q.CopyFrom(basePoint);
            t = null;
            return false;
        }

        /// <summary>
        /// Reads one type unit: a bracketed type reference, read recursively, a double-quoted
        /// managed type name, a ready 種類字句, or, when s allows it, a possibly dotted identifier
        /// resolved by ResolveTypeToken. Returns true with t null when none of these starts here.
        /// </summary>
        private bool ParseSingleTypeToken(TokenCursor q, IVariableTable r, bool s, out IPTypeToken t)
        {
            if (q.IsSymbolRefKind(ParseStage.Finish))
            {
                Token eb = q.GetToken();
                q.MoveNext();
                if (!this.ParseTypeReference(q, r, s, out t))
                {
                    return false;
                }
                if (!q.IsSymbolKind(ParseStage.Finish)) { return false; }
                Token ec = q.GetToken();
                q.MoveNext();
                t = new 型名囲い句(eb, t, ec);
            }
            else if (q.IsSymbolRefKind(ParseStage.Recover))
            {
                if (!ParseDoubleQuoted(q, out DoubleQuotedPhrase df))
                {
                    t = null;
                    return false;
                }
                // The quoted text is resolved through the plugins. An unknown name still yields a
                // 種類字句, with a null type.
                Type net = r.Plugins().ResolveType(df.ActualText);
                PType pType;
                if (net != null)
                {
                    pType = PTypeManaged.GetInstance(net);
                    r.CurrentFile().References.AddVerbs(pType);
                }
                else
                {
                    pType = null;
                }
                t = new 種類字句(df.Text, df.Range, pType);
            }
            else if (q.PeekToken<種類字句>())
            {
                t = q.GetToken() as 種類字句;
                // At the end of input after the token, true is returned and no verbs are added.
                if (!q.MoveNext()) { return true; }
                // A statement end or equality comparison after the token returns false with t set,
                // which ParseTypeReference takes as a finished simple type.
                if (IsStatementEnd(q) || IsEqualityComparison(q)) { return false; }
                r.CurrentFile().References.AddVerbs(t.ProduireType);
            }
            else
            {
                IdentName fa;
                if (s && this.ParseIdentifierName(q, out fa, ScopeKind.Local))
                {
                    // Dotted parts are joined as text, so A . B . C gives A.B.C. Reading stops,
                    // keeping the dot, at whitespace after a dot or at a part that is not an
                    // identifier. The new range starts at the first part and spans the joined
                    // length.
                    StringBuilder sb = null;
                    CodePosition sp = fa.Range.Start;
                    while (q.IsPhrase(PhraseTypes.ピリオド字句))
                    {
                        if (sb == null)
                        {
                            sb = new StringBuilder(fa.Text);
                        }
                        sb.Append(q.GetToken().Text);
                        if (!q.MoveNext() || q.IsWhiteSpaceToken()) { break; }
                        if (!ParseIdentifierName(q, out IdentName sss, ScopeKind.Local)) { break; }
                        sb.Append(sss.Text);
                    }
                    if (sb != null)
                    {
                        fa = new IdentName(sb.ToString(), new CodeRange(sp, sb.Length));
                    }
                    t = ResolveTypeToken(fa, r);
                }
                else
                {
                    t = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a name in one of two forms. A Recover-kind opening bracket starts a quoted name
        /// that ends at the next Recover-kind symbol of either kind, giving a QuotedIdentName with
        /// the inner text and the full bracketed text. Otherwise tokens are joined until a stop
        /// token. Returns false with r null when nothing is read.
        /// </summary>
        private bool ParseIdentifierName(TokenCursor q, out IdentName r, ScopeKind s, params Keywords[] keywords)
        {
            PhraseCollection phrases = new PhraseCollection();
            bool keywordContains = false;
            // An operand end blocks a name unless it is the opening bracket of the quoted form.
            if (q.IsEnd() || (IsOperandEnd(q, s) && !q.IsSymbolRefKind(ParseStage.Recover))) { r = null; return false; }
            if (q.IsSymbolRefKind(ParseStage.Recover))
            {
                括弧字句 da = q.GetToken() as 括弧字句;
                phrases.Add(da);
                q.ReadNextFiltered(false);
                if (q.IsEnd()) { r = null; return false; }
                StringBuilder a2 = new StringBuilder();
                do
                {
                    if (q.IsSymbolRefKind(ParseStage.Recover) || q.IsSymbolKind(ParseStage.Recover)) { break; }
                    phrases.Add(q.GetToken());
                    a2.Append(q.GetToken().Text);
                    q.ReadNextFiltered(false);
                }
                while (!q.IsEnd());
                // If the tokens run out before the closing symbol, the whole name fails, although
                // the cursor has already moved.
                if (!q.IsSymbolKind(ParseStage.Recover) && !q.IsSymbolRefKind(ParseStage.Recover)) { r = null; return false; }
                Token id = q.GetToken();
                phrases.Add(id);
                q.MoveNext();
                if (phrases.Count > 0)
                {
                    r = new QuotedIdentName(a2.ToString(), phrases.ToString(), phrases.GetRange());
                    return true;
                }
            }
            else
            {
                while (!q.IsEnd())
                {
                    // After the first token, a keyword that is not listed in keywords joins the
                    // name without the other stop checks; a listed keyword ends the name.
                    if (phrases.Count > 0 && q.HasToken<IKeywordToken>())
                    {
                        IKeywordToken pt = q.GetToken() as IKeywordToken;
                        for (int j = 0; j < keywords.Length; j++)
                            if (keywords[j] == pt.Keyword)
                            {
                                keywordContains = true;
                                break;
                            }
                        if (keywordContains) { break; }
                    }
                    else if (IsStatementEnd(q) || (phrases.Count > 0 && IsOperandEnd(q, s)) || (phrases.Count == 0 && q.HasToken<数値字句>()) || q.HasToken<一文字記号字句>() || IsEndVerbPhrase(q) || (s == ScopeKind.Local && q.IsPhrase(PhraseTypes.連体詞の字句)))
                    {
                        // The name also ends at a statement end, an operand end after the first
                        // token, a number as the first token, a one-character symbol, an end verb
                        // phrase, or a 連体詞 in Local scope.
                        break;
                    }
                    phrases.Add(q.GetToken());
                    // Outside Shared scope, a 主要助詞字句 is added to the name and consumed. Reading
                    // goes on only when a number follows it, so the particle and the number stay
                    // in one name; otherwise the particle ends the name.
                    if (s != ScopeKind.Shared && q.GetToken() is 主要助詞字句)
                    {
                        q.MoveNext();
                        if (!(q.GetToken() is 数値字句)) { break; }
                        continue;
                    }
                    q.MoveNext();
                }
                if (phrases.Count > 0)
                {
                    r = new IdentName(phrases.ToString(), phrases.GetRange());
                    return true;
                }
            }
            r = null;
            return false;
        }
        #endregion
    }
}
