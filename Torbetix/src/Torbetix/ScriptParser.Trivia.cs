/*
 * Parses the smaller phrase forms of a script from a TokenCursor: dotted and generic names,
 * attribute values, verb phrases, words and pronouns, quoted and bracketed strings, square-bracket
 * subscripts and double-quoted verb names. It also supplies the trivia handling and boundary
 * predicates that all of these share. Most parsers clone the cursor before trying an alternative.
 * On failure they restore it with CopyFrom, so the caller sees an unmoved cursor; on success they
 * copy the clone back. The recovery helpers rewind to a saved cursor and fold the tokens up to a
 * statement end or boundary into a single parse-error phrase. Trivia is either skipped, when
 * NotGenerateCode is set, or kept in the phrase collection being built.
 */
using System.Text;
using App.Invocation;
using Bindings;
using Fragments;
using Parsing;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix
{
    public sealed partial class ScriptParser
    {
        /// <summary>
        /// Extends r in place in two stages. First it folds each period and the identifier after it
        /// into one 名前句 that starts where r started; for example, r "a" followed by ". b . c"
        /// becomes "a.b.c" with length 5. Then, if a SmallerThan operator follows, it tries to read
        /// a generic argument list on a cloned cursor.
        /// </summary>
        private void ParseNameSuffix(TokenCursor q, ref Torbetix.Ast.IPhrase r)
        {
            // sb stays null unless a period is present, so r is left untouched when no dotted
            // suffix follows.
            StringBuilder sb = null;
            var start = r.Range.Start;
            while (q.IsPhrase(PhraseTypes.ピリオド字句))
            {
                sb ??= new StringBuilder(r.Text);
                sb.Append(q.GetToken().Text);

                // The loop ends at a period followed by whitespace or by something that is not an
                // identifier.
                if (q.MoveNext() is not false && q.IsWhiteSpaceToken() is false
                    && this.ParseIdentifierName(q, out IdentName name, ScopeKind.Local) is true)
                {
                    sb.Append(name.Text);
                }
                else break;
            }
            // The new range starts at r's original start, and its length is the length of the
            // joined text rather than the span of the tokens.
            if (sb is not null)
                r = new 名前句(sb.ToString(), new(start, sb.Length));

            // The argument list is read on q2, and q moves only when a closing LargerThan is
            // reached. A "<" that turns out not to open a generic list therefore leaves q on the
            // "<".
            if (q.IsOperator(OperatorTypes.SmallerThan) is true)
            {
                TokenCursor q2 = q.Clone();
                // names begins with the base name and the "<" token, so the final array holds the
                // whole written form.
                var names = this.CreatePhraseCollection(new Torbetix.Ast.IPhrase[] { r, q2.GetToken() });
                while (q2.MoveNext() is true)
                {
                    this.TryCollectTrivia(q2, names);
                    if (this.ParseIdentifierName(q2, out IdentName name, ScopeKind.Local) is true)
                    {
                        Torbetix.Ast.IPhrase ip = new 名前句(name);
                        // The recursion lets each generic argument be dotted or generic itself, as
                        // in "a.B<C<D>>".
                        this.ParseNameSuffix(q2, ref ip);
                        names.Add(ip);
                        this.TryCollectTrivia(q2, names);
                        if (q2.IsOperator(OperatorTypes.LargerThan) is true)
                        {
                            names.Add((Token)q2.GetToken());
                            break;
                        }
                        else
                        {
                            // Commas separate the arguments. Any other token ends the scan without
                            // a closing ">", which abandons the generic form.
                            if (q2.IsPhrase(PhraseTypes.カンマ字句) is true)
                            {
                                names.Add((Token)q2.GetToken());
                            }
                            else break;
                        }
                    }
                    else break;
                }
                // Only a closing ">" commits the generic form. For "List<int, string>", names
                // becomes [List, <, int, ",", string, >], and q ends up past the ">".
                if (q2.IsOperator(OperatorTypes.LargerThan) is true)
                {
                    r = new ジェネリック型名句(r, names.ToArray());
                    q2.MoveNext();
                    q.CopyFrom(q2);
                }
            }
        }

        /// <summary>
        /// Reads the value that follows the parameter token at q and dispatches on the kind of
        /// token after it. q stays on the parameter until one of the branches succeeds. If no
        /// branch matches, r is null and q is unchanged.
        /// </summary>
        private bool ParseAttributeValue(TokenCursor q, out Torbetix.Ast.IPhrase r, EntryPointScope s)
        {
            Torbetix.Ast.Token param = q.GetToken();
            TokenCursor q2 = q.Clone();
            q2.MoveNext();

            if (q2.IsSymbolRefKind(ParseStage.Close) is true)
            {
                // Constant lists and operands are parsed against s.UnbindAllVariables(), whereas
                // the quoted-string branch receives s itself as a variable table.
                this.ParseConstantList(q2, out Torbetix.Ast.IPhrase content, s.UnbindAllVariables());
                r = new 属性値代入句(param, content);
                q.CopyFrom(q2);
            }
            else if (q2.IsSymbolRefKind(ParseStage.Resume) is true)
            {
                this.ParseQuotedString(q2, out Torbetix.Ast.IPhrase content, (IVariableTable)s);
                r = new 属性値代入句(param, content);
                q.CopyFrom(q2);
            }
            else if (q2.IsSymbolRefKind(ParseStage.Pending) is true || q2.IsSymbolRefKind(ParseStage.Finish) is true) // 式
            {
                // This branch parses a whole operand expression, which may span several tokens.
                this.ParseOperand(q2, out Torbetix.Ast.IPhrase content, null, s.UnbindAllVariables(), true, false, false);
                r = new 属性値代入句(param, content);
                q.CopyFrom(q2);
            }
            else if (this.MatchTokenInterface<数値字句>(q2) is true
                || this.MatchTokenInterface<変数字句>(q2) is true
                || this.MatchTokenInterface<種類字句>(q2) is true
                || this.MatchTokenInterface<定数値名字句>(q2) is true) // 数値、変数、型名及び定数
            {
                // A number, variable, type name or constant is stored as the bare token, and the
                // cursor steps past that single token.
                r = new AssignPropertyLiteralPhrase(param, q2.GetToken());
                q2.MoveNext();
                q.CopyFrom(q2);
            }
            else
            {
                r = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tries to read a verb at q and returns both the phrase r and the verb t. It accepts a
        /// quoted verb name that resolves through IProcedureResolver, a 動詞名詞化字句 token, or a 動詞字句.
        /// Outside EntryPointScope it also accepts a 動詞字句 that TryConsumeVerb approves. Every false
        /// path restores q from q2, except an unclosed quote, which also returns false but leaves r
        /// set to the error phrase.
        /// </summary>
        private bool ParseVerbPhrase(TokenCursor q, IVariableTable s, out Torbetix.Ast.IPhrase r, out 動詞語 t)
        {
            TokenCursor q2 = q.Clone();
            if (q.IsSymbolRefKind(ParseStage.Recover) is true)
            {
                if (this.ParseDoubleQuoted(q, out DoubleQuotedPhrase actHandler) is false)
                {
                    // In this case q ends at the boundary reached by ParseErrorToBoundary, not at
                    // q2. Callers must look at r as well as the result.
                    r = this.ParseErrorToBoundary(q, q2, "PE-40", "「\"」で閉じられていません。", s);
                    t = null;
                    return false;
                }
                else
                {
                    Torbetix.Ast.IPhrase phrase = actHandler.ActualPhrase;
                    // s is cast to IProcedureResolver without a check. If the quoted text does not
                    // resolve to a verb, the whole attempt is rewound.
                    if (((IProcedureResolver)s).TryResolveVerb(phrase.ActualText, out t) is true)
                    {
                        actHandler.IsEnclosure(new Torbetix.Ast.動詞字句(phrase.Text, t));
                        r = actHandler;
                    }
                    else
                    {
                        q.CopyFrom(q2);
                        r = null;
                        return false;
                    }
                }
            }
            else if (q.TryToken<Torbetix.Ast.動詞名詞化字句>())
            {
                r = q.GetToken();
                q.MoveNext();
                // A noun-form verb token supplies its own verb through PVerb.
                t = (r as Torbetix.Ast.動詞名詞化字句).PVerb;
            }
            else if (q.HasToken<Torbetix.Ast.動詞字句>() is true || s is not EntryPointScope && TryConsumeVerb(q) is true)
            {
                Torbetix.Ast.動詞字句 verb = q.GetToken() as Torbetix.Ast.動詞字句;
                q.MoveNext();
                // A verb followed directly by a 連用助詞 becomes one 連用形動詞字句 spanning both tokens.
                if (q.IsPhrase(PhraseTypes.連用助詞) is true)
                {
                    PhraseCollection col = new();
                    col.Add(verb);
                    col.Add(q.GetToken());
                    t = verb.Verb;
                    r = new 連用形動詞字句(col.ToString(), t, col.GetRange());
                    q.MoveNext();
                }
                else if (verb is 短縮連用形動詞字句
                    && q.HasToken<ISymbolToken>() is false
                    && MatchTokenType<数値字句>(q) is false
                    && IsConjunctiveContinuation(q) is false)
                {
                    // This path is taken for a 短縮連用形動詞字句 that is not followed by a symbol, a
                    // number or a continuation token. It is not treated as a verb here.
                    q.CopyFrom(q2);
                    r = null;
                    t = null;
                    return false;
                }
                else if (verb is 連用形基底動詞字句
                    && q.TryMatchText("なければ") is true)
                {
                    // A 連用形基底動詞字句 followed by the text "なければ" forms a 動詞否定仮定形字句 over both tokens.
                    t = verb.Verb;
                    PhraseCollection col = new();
                    col.Add(verb);
                    col.Add(q.GetToken());
                    r = new 動詞否定仮定形字句(col.ToString(), t, col.GetRange());
                    q.MoveNext();
                }
                else if (IsConjunctiveContinuation(q) is true)
                {
                    // flag marks a chain that ends in a 連用助詞, and flag2 marks a chain that ends in
                    // a continuation token whose text ends in "れば". Each continuation token is
                    // added to the chain. The continue statement reaches the while condition,
                    // which advances the cursor.
                    bool flag = false, flag2 = false;
                    PhraseCollection col = new();
                    col.Add(verb);
                    do
                    {
                        if (IsConjunctiveContinuation(q) is true)
                        {
                            col.Add(q.GetToken());
                            if (q.GetToken().Text.EndsWith("れば"))
                            {
                                flag2 = true;
                                q.MoveNext();
                                break;
                            }
                            else continue;
                        }
                        else if (q.TryPhraseOnRule(PhraseTypes.連用助詞) is true)
                        {
                            // The particle ends the chain and is consumed with it.
                            flag = true;
                            col.Add(q.GetToken());
                            q.MoveNext();
                            break;
                        }
                        else break;
                    }
                    while (q.MoveNext() is true);
                    // Both break paths have already stepped past their last token. The final
                    // else-break does not advance, so q is left on the first token outside the
                    // chain. For example, a verb, then a continuation token, then a "れば"-ending
                    // token gives a 仮定形動詞字句 over all three.
                    t = verb.Verb;
                    if (flag2) r = new 仮定形動詞字句(col.ToString(), t, col.GetRange());
                    else if (flag) r = new 連用形動詞字句(col.ToString(), t, col.GetRange());
                    else r = new 動詞字句(col.ToString(), t, col.GetRange());
                }
                else if (verb is Torbetix.Ast.名詞手順名字句 && q.GetLookahead().IsKeyword(Keywords.とする) is true)
                {
                    // A 名詞手順名字句 whose lookahead is the とする keyword is refused as a verb here, and
                    // the cursor is rewound.
                    q.CopyFrom(q2);
                    r = null;
                    t = null;
                    return false;
                }
                else
                {
                    // Here t comes from PVerb, whereas the other 動詞字句 branches use Verb.
                    r = verb;
                    t = verb.PVerb;
                }
            }
            else
            {
                q.CopyFrom(q2);
                r = null;
                t = null;
                return false;
            }

            // After a verb is read, it is kept only in these cases: connective or hypothetical
            // forms, which continue into what follows; a past form before a member or setting
            // phrase; or a following token that ends a statement, argument or phrase, is a
            // NegatedConditionEndToken, or is the すべて keyword.
            if (r is 連用形基底動詞字句
                || r is 仮定形動詞字句
                || r is 付帯連用形動詞字句)
            {
                // 動詞を継続させる条件が揃っているか
            }
            else if (r is 動詞過去形字句
                && IsMemberOrSettingPhrase(q) is true)
            {
                // これは条件
            }
            else if (IsStatementEnd(q.GetLookahead()) is false
                && IsArgumentEnd(q) is false
                && IsPhraseStart(q.GetLookahead()) is false
                && q.HasToken<NegatedConditionEndToken>() is false
                && q.TryKeyword(Keywords.すべて) is false)
            {
                // A verb that fails the check is rewound even though it was read, so the caller
                // can try another parse from the original position.
                q.CopyFrom(q2);
                r = null;
                t = null;
                q.ApplyRule();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decides on a clone whether the 動詞字句 at q stands as a verb. Hypothetical, past and 連用形基底
        /// forms are accepted at once, as is a verb that is the last token. Any other form is
        /// accepted only if the next token ends an argument, statement or condition, or continues
        /// the word.
        /// </summary>
        private static bool TryConsumeVerb(TokenCursor q)
        {
            TokenCursor q2 = q.Clone();
            if (q2.TryToken<Torbetix.Ast.動詞字句>() is false)
                return false;
            Torbetix.Ast.Token phrase = q2.GetToken();
            if(phrase is not Torbetix.Ast.仮定形動詞字句
                && phrase is not Torbetix.Ast.動詞過去形字句
                && phrase is not 連用形基底動詞字句
                && q2.MoveNext() is true)
            {
                if (IsArgumentEnd(q2) is false
                    && IsStatementEnd(q2) is false
                    && IsConditionEnd(q2) is false
                    && IsConjunctiveContinuation(q2) is false)
                {
                    return false;
                }
            }
            // Only after acceptance is TryToken repeated on q itself, so a refusal leaves the
            // caller's cursor untouched.
            q.TryToken<Torbetix.Ast.動詞字句>();
            return true;
        }

        /// <summary>
        /// The は keyword counts as a continuation unless a complement starts there. Apart from that
        /// keyword, only 送りがな字句 and ひらがな字句 tokens count.
        /// </summary>
        private static bool IsConjunctiveContinuation(TokenCursor q)
        {
            if (q.IsKeyword(Keywords.は助詞) is true)
            {
                if (HasComplementStart(q) is true) return false;
                else return true;
            }
            else return q.IsPhrase(PhraseTypes.送りがな字句) || q.HasToken<ひらがな字句>();
        }

        /// <summary>
        /// Reads a word at q. Single-character tokens are first checked for the pronoun and nil
        /// forms that MatchWordFollowed recognises with "そ", "こ" and "無". A non-keyword token, or a
        /// keyword that is a conjunctive continuation, is then merged with following tokens into an
        /// unknown word. Any other keyword is returned as a single token.
        /// </summary>
        private void ParseWordPhrase(TokenCursor q, out Torbetix.Ast.IPhrase r, IVariableTable s)
        {
            if (q.GetToken().TextLength == 1)
            {
                if (this.MatchWordFollowed(q, "そ") is true)
                {
                    Torbetix.Ast.ItPronounContextToken token = new(s);
                    token.Range = q.GetToken().Range;
                    r = token;
                    // A その pronoun with no phrase to refer to becomes error PE-41. The cursor
                    // still advances, so parsing carries on past it.
                    if (s is IItReferenceHolder && (s as IItReferenceHolder).HasItReferedPhrase() is false)
                    {
                        r = this.CreateParseError("PE-41", "「その」が示す文がありません。", s, new Torbetix.Ast.IPhrase[] { token });
                    }
                    q.MoveNext();
                    return;
                }
                else if (this.MatchWordFollowed(q, "こ") is true)
                {
                    Torbetix.Ast.ThisPronounContextToken token = new(s);
                    token.Range = q.GetToken().Range;
                    r = token;
                    q.MoveNext();
                    return;
                }
                else if (this.MatchWordFollowed(q, "無") is true)
                {
                    Torbetix.Ast.無字句 nilLit = new();
                    nilLit.Range = q.GetToken().Range;
                    r = nilLit;
                    q.MoveNext();
                    return;
                }
            }
            if (q.HasToken<KeywordToken>() is false
                || IsConjunctiveContinuation(q) is true)
            {
                PhraseCollection col = null;
                Token firstPhrase = q.GetToken();
                // The merge stops before the とする, にする or である keywords, before すべて, before a
                // procedure declaration and before a 助数詞字句. The stopping token is not consumed.
                while (q.MoveNext() is true)
                {
                    if (q.IsKeyword(Keywords.とする) is true
                        || q.IsKeyword(Keywords.にする) is true
                        || q.IsKeyword(Keywords.である) is true
                        || q.TryKeyword(Keywords.すべて) is true
                        || IsProcedureDeclaration(q) is true
                        || q.HasToken<助数詞字句>() is true) break;
                    // Tokens that match a particle rule, and the text "もの", stay part of the word.
                    // Other tokens stop the word at a phrase start or argument end, unless they
                    // are a 単位数詞字句.
                    bool isIncludIII = q.MatchRules(particleTokenTypes);
                    if (q.HasToken<単位数詞字句>() is false)
                    {
                        if (q.TryMatchText("もの") is true)
                        {
                            isIncludIII = true;
                        }
                        else if (IsPhraseStart(q.GetLookahead()) is true || IsArgumentEnd(q) is true || q.HasToken<助数詞字句>() is true) break;
                    }
                    if (isIncludIII == false)
                    {
                        q.SetMatchIndex(1);
                        UnknownWordMatcher.Instance.Matches(q);
                    }
                    // col is created lazily, so a one-token word returns firstPhrase itself rather
                    // than a new 未知語字句.
                    if (col == null) col = this.CreatePhraseCollection(new Torbetix.Ast.IPhrase[] { firstPhrase });
                    col.Add(q.GetToken());
                }
                if (col == null) r = firstPhrase;
                else r = new 未知語字句(col.ToString(), col.GetRange());
                // An entry in fixedPhraseTable takes priority. Failing that, a 種類メンバ名字句 whose
                // member is not in scope is downgraded to a 未知語字句 with firstPhrase's range.
                if (fixedPhraseTable.TryGetValue(r.ActualText, out IPhrase clsInfoBase))
                {
                    r = new 定型句(clsInfoBase, r);
                }
                else if (r is 種類メンバ名字句 memberToken)
                {
                    if (s.ContainsMember(memberToken.MemberInfo) is false)
                        r = new 未知語字句(r.Text, firstPhrase.Range);
                }
                // Unknown words are queued together with their scope, but only while
                // deferredUnknowns is non-null.
                if (r is Torbetix.Ast.IUnknownToken un && 
                    deferredUnknowns != null)
                {
                    deferredUnknowns.Add(new DeferredUnknownItem(un, s));
                }
            }
            else
            {
                r = q.GetToken();
                q.MoveNext();
            }
        }

        /// <summary>
        /// Rewinds q to q2 and gathers tokens up to the statement end, keeping each
        /// Resume-delimited run whole through CollectUntilToken. It then replaces everything in col
        /// with the single resulting error.
        /// </summary>
        private void RecoverToStatementEnd(TokenCursor q, TokenCursor q2, PhraseCollection col, IVariableTable s, string code, string msg)
        {
            q.CopyFrom(q2);
            PhraseCollection parms = new();
            while (IsStatementEnd(q.GetLookahead()) is false)
            {
                if (q.IsSymbolRefKind(ParseStage.Resume) is true)
                {
                    this.CollectUntilToken(q, ParseStage.Resume, parms);
                }
                else
                {
                    parms.Add(q.GetToken());
                    q.MoveNext();
                }
            }
            Torbetix.Ast.ParseErrorPhrase error = this.CreateParseError(code, msg, s, parms.ToArray());
            col.SetSingle(error);
        }

        /// <summary>
        /// Rewinds to q2 and collects tokens until one of PhraseType pt, or a newline when i is
        /// true, or the end of input. The stopping token is not consumed. A null msg becomes
        /// NotInterpretableError. The error is appended to col rather than replacing its contents,
        /// and it is raised as a script error only when the scope is not fixed.
        /// </summary>
        private void RecoverUntilPhraseType(TokenCursor q, TokenCursor q2, PhraseCollection col, IVariableTable s, string code, string msg,
            PhraseTypes pt, bool i)
        {
            q.CopyFrom(q2);
            PhraseCollection parms = new();
            while (!q.IsEnd() && 
                (q.GetToken().PhraseType == pt 
                || i is true && q.IsNewLineToken() is true) is false)
            {
                parms.Add(q.GetToken());
                q.MoveNext();
            }
            if (msg == null) msg = Torbetix.Ast.ParseErrorPhrase.NotInterpretableError;
            Torbetix.Ast.ParseErrorPhrase error = this.CreateParseError(code, msg, s, parms.ToArray());
            if (!s.IsFixed()) this.RaiseScriptError(code, msg, error.Range, s);
            col.Add(error);
        }

        /// <summary>
        /// Collects tokens the same way as RecoverToStatementEnd, but returns the error instead of
        /// storing it in a collection.
        /// </summary>
        private Torbetix.Ast.IPhrase ParseErrorToEnd(TokenCursor q, TokenCursor q2, string code, string msg, IVariableTable s)
        {
            q.CopyFrom(q2);
            PhraseCollection parms = new();
            while (IsStatementEnd(q.GetLookahead()) is false)
            {
                if (q.IsSymbolRefKind(ParseStage.Resume) is true)
                {
                    this.CollectUntilToken(q, ParseStage.Resume, parms);
                }
                else
                {
                    parms.Add(q.GetToken());
                    q.MoveNext();
                }
            }
            return this.CreateParseError(code, msg, s, parms.ToArray());
        }

        /// <summary>
        /// Because the loop is a do-while, the first token is collected unless it is itself a
        /// boundary. q is left on the condition end or terminator that stopped the scan.
        /// </summary>
        private Torbetix.Ast.IPhrase ParseErrorToBoundary(TokenCursor q, TokenCursor q2, string code, string msg, IVariableTable s)
        {
            q.CopyFrom(q2);
            PhraseCollection col = new();
            do
            {
                if (IsConditionEnd(q) is true || IsTerminatorPhrase(q) is true) break;
                col.Add(q.GetToken());
            }
            while(q.MoveNext() is true);
            return this.CreateParseError(code, msg, s, col.ToArray());
        }
        /// <summary>
        /// Adds tokens up to and including the first token of kind t, then steps past it. If a
        /// statement end comes first, the scan stops without one.
        /// </summary>
        private void CollectUntilToken(TokenCursor q, ParseStage t, PhraseCollection s)
        {
            while (!IsStatementEnd(q.GetLookahead()))
            {
                s.Add(q.GetToken());
                if (q.IsSymbolKind(t) is true)
                {
                    q.MoveNext();
                    break;
                }
                else q.ReadNextFiltered(true);
            }
        }
        /// <summary>
        /// In skip mode this always returns true. In collecting mode it returns false only when the
        /// cursor runs out while trivia is being collected.
        /// </summary>
        private bool TryCollectTrivia(TokenCursor q, PhraseCollection s)
        {
            if (this.NotGenerateCode)
            {
                SkipTrivia(q);
            }
            else
            {
                while (IsTrivia(q))
                {
                    s.Add(q.GetToken());
                    if (q.MoveNext() is false) return false;
                    if (IsTrivia(q) is false) break;
                }
            }
                    
            return true;
        }
        /// <summary>
        /// Works the same way as TryCollectTrivia, but pushes the trivia onto a PhraseStack and
        /// reports nothing.
        /// </summary>
        private void CollectTriviaToStack(TokenCursor q, PhraseStack r)
        {
            if (this.NotGenerateCode)
            {
                SkipTrivia(q);
            }
            else
            {
                while (IsTrivia(q))
                {
                    r.Push(q.GetToken());
                    if (q.MoveNext() is false) break;
                    if (IsTrivia(q) is false) break;
                }
            }
        }
        private static void SkipTrivia(TokenCursor q)
        {
            while (IsTrivia(q) is true)
            {
                if (q.MoveNext() is false) break;
            }
        }

        /// <summary>
        /// Block comments, whitespace and line comments count as trivia. At the end of input the
        /// result is always false.
        /// </summary>
        private static bool IsTrivia(TokenCursor q)
        {
            if (q.IsEnd() is not true &&
                (q.GetToken().PhraseType is PhraseTypes.コメント字句 
                || q.GetToken().PhraseType is PhraseTypes.空白字句 
                || q.GetToken().PhraseType is PhraseTypes.一行コメント字句))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Extends the trivia test to commas, so that separator lists can be skipped or kept along
        /// with comments and whitespace.
        /// </summary>
        private static bool IsSeparatorTrivia(TokenCursor q)
        {
            if (q.IsEnd() is not true &&
                (q.GetToken().PhraseType is PhraseTypes.カンマ字句
                || q.GetToken().PhraseType is PhraseTypes.コメント字句 
                || q.GetToken().PhraseType is PhraseTypes.空白字句 
                || q.GetToken().PhraseType is PhraseTypes.一行コメント字句))
            {
                return true;
            }
            return false;
        }
        private void SkipSeparators(TokenCursor q)
        {
            while (IsSeparatorTrivia(q))
            {
                if (q.MoveNext() is false) break;
            }
        }
        /// <summary>
        /// This returns false only when the input runs out while separators are being collected.
        /// </summary>
        private bool CollectSeparators(TokenCursor q, PhraseCollection s)
        {
            if (this.NotGenerateCode)
            {
                SkipSeparators(q);
            }
            else
            {
                while (IsSeparatorTrivia(q))
                {
                    s.Add(q.GetToken());
                    if (q.MoveNext() is false) return false;
                    if (IsSeparatorTrivia(q) is false) break;
                }
            }
            return true;
        }
        /// <summary>
        /// A period counts as a statement end here. A period that is part of a dotted name must
        /// therefore be read, as ParseNameSuffix does, before these checks are applied.
        /// </summary>
        private static bool IsStatementEnd(TokenCursor q)
        {
            if (q.IsEnd() is true
                || q.IsNewLineToken() is true
                || q.IsPhrase(PhraseTypes.一行コメント字句) is true
                || q.IsPhrase(PhraseTypes.句点字句) is true
                || q.IsPhrase(PhraseTypes.ピリオド字句) is true
                || q.IsSymbolKind(ParseStage.Middle) is true)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The keyword tests look at the lookahead cursor, but IsBetweenPhrase is given q itself.
        /// </summary>
        private static bool IsConditionEnd(TokenCursor q)
        {
            TokenCursor q2 = q.GetLookahead();
            return q2.IsKeyword(Keywords.なら) is true
                || q2.IsKeyword(Keywords.でなければ) is true
                || q2.IsKeyword(Keywords.のいずれか) is true
                || q2.IsKeyword(Keywords.の場合) is true
                || IsBetweenPhrase(q) is true;
        }
        private static bool IsElseKeyword(TokenCursor q)
        {
            return q.IsKeyword(Keywords.でなければ) is true
                || q.IsKeyword(Keywords.他なら) is true
                || q.IsKeyword(Keywords.他でもし) is true;
        }
        private static bool IsBlockBoundary(TokenCursor q)
        {
            return IsConditionEnd(q) is true
                || IsTerminatorPhrase(q) is true;
        }
        /// <summary>
        /// Callers in this file pass a lookahead cursor to this method.
        /// </summary>
        private bool IsPhraseStart(TokenCursor q)
        {
            return IsConditionEnd(q) is true 
                || IsStatementEnd(q) is true
                || q.HasToken<CloseBracketToken>() is true;
        }
        /// <summary>
        /// A 条件末尾字句 ends an operand only outside the global scope.
        /// </summary>
        private static bool IsOperandEnd(TokenCursor q, ScopeKind s)
        {
            return q.HasToken<一文字記号字句>() is true
                || q.HasToken<IOperator>() is true
                || q.IsWhiteSpaceToken() is true
                || (s != ScopeKind.Global && q.HasToken<条件末尾字句>() is true)
                || HasComplementStart(q) is true
                || IsProcedureDeclaration(q) is true;
        }
        /// <summary>
        /// Because this passes ScopeKind.Local, a 条件末尾字句 always ends an argument.
        /// </summary>
        private static bool IsArgumentEnd(TokenCursor q)
        {
            return IsOperandEnd(q, ScopeKind.Local) is true
                || q.HasToken<NegatedConditionEndToken>() is true
                || q.HasToken<Torbetix.Ast.助詞字句>() is true
                || q.HasToken<連体詞の字句>() is true
                || q.IsKeyword(Keywords.とは) is true
                || q.IsKeyword(Keywords.とする) is true;
        }
        private bool IsProcedureKeyword(TokenCursor q)
        {
            return q.IsKeyword(Keywords.手順宣言) is true
                || q.IsKeyword(Keywords.時の手順) is true;
        }
        /// <summary>
        /// 時の手順 always counts as a procedure declaration. 手順宣言 counts only when, after any
        /// whitespace, it is followed by a colon or a statement end; for example, "手順宣言 :" is true.
        /// Any other token, or running out of input, gives false.
        /// </summary>
        private static bool IsProcedureDeclaration(TokenCursor q)
        {
            if (q.IsKeyword(Keywords.時の手順)) return true;
            else if (q.IsKeyword(Keywords.手順宣言) is true)
            {
                TokenCursor q2 = q.Clone();
                if (q2.MoveNext() is false) return false;
                while (true)
                {
                    if (q2.IsPhrase(PhraseTypes.コロン字句) is true || IsStatementEnd(q2) is true)
                    {
                        return true;
                    }
                    else if (q2.IsWhiteSpaceToken() is false) break;
                    if (q2.MoveNext() is false) return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses a bracketed string that starts at the opening token. An immediate closer gives an
        /// empty constant, and a nested opener is handed to ParseBracketedText. Otherwise text runs
        /// become fragments, and Pending-opened square brackets become embedded phrases. The result
        /// is a 文字列定数句 when exactly one fragment lies between the brackets, and a 連結文字列句 otherwise.
        /// </summary>
        private void ParseQuotedString(TokenCursor q, out Torbetix.Ast.IPhrase r, IVariableTable s)
        {
            PhraseCollection col = new();
            TokenCursor q2 = q.Clone();
            Torbetix.Ast.括弧字句 enClosing1 = q.GetToken() as Torbetix.Ast.括弧字句;
            col.Add(enClosing1);
            q.ReadNextFiltered(true);
            // If the input ends right after the opener, the result is error PE-42, built from q2.
            if (q.IsEnd())
            {
                r = this.ParseErrorToBoundary(q, q2, "PE-42", "」で閉じられていません。", s);
                return;
            }
            if (q.IsSymbolKind(ParseStage.Resume) is true)
            {
                Torbetix.Ast.括弧字句 enClsosing2 = q.GetToken() as Torbetix.Ast.括弧字句;
                q.MoveNext();
                col.Add(enClsosing2);
                // Only the bracket texts are kept, with no middle fragment.
                r = new 文字列定数句(enClosing1.Text, enClsosing2.Text, col.GetRange());
                return;
            }
            else if (q.IsSymbolRefKind(ParseStage.Resume) is true)
            {
                this.ParseBracketedText(q, q2, col, s, out r);
                return;
            }

            Torbetix.Ast.CodeRange lastCodeRange = q.GetToken().Range;
            StringBuilder sb = null;
            int strCount = 0;
            do
            {
                // Pending text is flushed as a fragment whenever a closer or an embedded bracket
                // is met. This is the only place where strCount grows.
                if (q.IsSymbolKind(ParseStage.Resume) is true || q.IsSymbolRefKind(ParseStage.Pending) is true)
                {
                    if (sb != null)
                    {
                        if (sb.Length > 0)
                        {
                            col.Add(new 文字列字句片(sb.ToString(), lastCodeRange));
                            sb = new();
                            strCount++;
                        }
                        lastCodeRange = q.GetToken().Range;
                    }
                    if (q.IsSymbolKind(ParseStage.Resume) is true)
                    {
                        break;
                    }
                    else if (q.IsSymbolRefKind(ParseStage.Pending) is true)
                    {
                        TokenCursor q3 = q.Clone();
                        if (this.ParseSquareBrackets(q, out Torbetix.Ast.IPhrase phrase, s, true) is true)
                        {
                            lastCodeRange = phrase.Range;
                            col.Add(phrase);
                        }
                        else
                        {
                            q.CopyFrom(q3);
                            // An embedded bracket that fails to parse is folded into an error up
                            // to the next 閉じ括弧字句 without stopping at newlines. The closer itself
                            // is then added and stepped past.
                            this.RecoverUntilPhraseType(q, q3, col, s, null, null, PhraseTypes.閉じ括弧字句, false);
                            col.Add(q.GetToken());
                            q.MoveNext();
                        }
                    }
                }
                else
                {
                    if (sb == null) sb = new();
                    var token = q.GetToken();
                    lastCodeRange = token.Range;
                    sb.Append(token.Text);
                    q.ReadNextFiltered(true);
                }
            }
            while (!q.IsEnd());
            // Reaching the end of input without a closer gives error PE-43.
            if (q.IsSymbolKind(ParseStage.Resume) is false)
            {
                r = this.ParseErrorToBoundary(q, q2, "PE-43", "閉じ括弧" + Torbetix.Ast.ParseErrorPhrase.MissingError, s);
                return;
            }
            else
            {
                括弧字句 enClosing2 = q.GetToken() as 括弧字句;
                q.MoveNext();
                col.Add(enClosing2);
                // For 「abc」, col is [open, fragment, close], so strCount is 1 and the result is a
                // constant. For 「[x]」, col also has 3 entries but strCount is 0, so the result is
                // a 連結文字列句.
                if (col.Count == 3 && strCount == 1)
                {
                    var codeRange = col.GetRange();
                    r = new 文字列定数句(col[0].Text, col[1], col[2].Text, codeRange);
                    return;
                }
            }

            r = new 連結文字列句(col);
        }
        /// <summary>
        /// Reads text after a nested opener until two consecutive Resume closers appear. A single
        /// closer is kept as literal text. In a run of three or more closers, all but the last two
        /// are text; for example, with c1 c2 c3, c1 is appended to the text and c2 c3 close the
        /// string.
        /// </summary>
        private void ParseBracketedText(TokenCursor q, TokenCursor q2, PhraseCollection col, IVariableTable vr, out Torbetix.Ast.IPhrase r)
        {
            col.Add(q.GetToken());
            var lastCodeRange = q.GetToken().Range;
            q.ReadNextFiltered(true);
            StringBuilder sb = new StringBuilder();
            PhraseCollection closingCollection = this.NewPhraseCollection();
            while (!q.IsEnd())
            {
                if (q.IsSymbolKind(ParseStage.Resume))
                {
                    Token token = q.GetToken();
                    // q has already stepped past the first closer here, so the single-closer
                    // branch needs no extra advance.
                    q.MoveNext();
                    if (q.IsSymbolKind(ParseStage.Resume))
                    {
                        Token closingToken2 = q.GetToken();
                        q.MoveNext();
                        while (q.IsSymbolKind(ParseStage.Resume))
                        {
                            sb.Append(token.Text);
                            token = closingToken2;
                            closingToken2 = q.GetToken();
                            q.MoveNext();
                        }
                        closingCollection.Add(token);
                        closingCollection.Add(closingToken2);
                        break;
                    }
                    else
                    {
                        sb.Append(token.Text);
                    }
                }
                else
                {
                    sb.Append(q.GetToken().Text);
                    q.ReadNextFiltered(true);
                }
            }
            // If the input ends before a pair of closers is found, the result is error PE-44.
            if (closingCollection.Count == 0)
            {
                r = this.ParseErrorToBoundary(q, q2, "PE-44", "閉じ括弧" + Torbetix.Ast.ParseErrorPhrase.MissingError, vr);
                return;
            }

            Torbetix.Ast.IPhrase mid = new 文字列字句片(sb.ToString(), lastCodeRange);
            // The opening text is col's text, which includes the outer and nested openers, and the
            // range comes from col.
            r = new 文字列定数句(col.ToString(), mid, closingCollection.ToString(), col.GetRange());
        }
        /// <summary>
        /// Parses a square-bracket phrase starting at the opening token. The flag i chooses between
        /// ReadNextFiltered(true) and MoveNext for stepping past the closer. Short forms are tried
        /// first: a quote token or a nested opener followed by a closer, a closer used as text, or
        /// empty brackets. Otherwise the contents are parsed as a call phrase.
        /// </summary>
        private bool ParseSquareBrackets(TokenCursor q, out Torbetix.Ast.IPhrase r, IVariableTable s, bool i)
        {
            Torbetix.Ast.括弧字句 open1 = q.GetToken() as Torbetix.Ast.括弧字句;
            q.MoveNext();
            if (q.IsSymbolRefKind(ParseStage.Resume) is true || q.IsSymbolKind(ParseStage.Resume) is true)
            {
                TokenCursor q2 = q.Clone();
                Token close1Token = q.GetToken();
                if (q.MoveNext() is false)
                {
                    r = null;
                    return false;
                }
                // r is set here, but the closer is consumed later by the shared check below.
                if (q.IsSymbolKind(ParseStage.Pending) is true) r = new 四角囲い句(open1, new 文字列字句片(close1Token), (Token)q.GetToken());
                else
                {
                    // Rewinding to the quote token sends control on to the general expression
                    // path, with r still null.
                    r = null;
                    q.CopyFrom(q2);
                }
            }
            else if (q.IsSymbolRefKind(ParseStage.Pending) is true)
            {
                Token subOpen = q.GetToken();
                TokenCursor q2 = q.Clone();
                if (q.MoveNext() is false)
                {
                    r = null;
                    return false;
                }
                if (q.IsSymbolKind(ParseStage.Pending) is true)
                {
                    r = new 四角囲い句(open1, 
                        new 文字列字句片(subOpen), 
                        q.GetToken());
                }
                else
                {
                    q.CopyFrom(q2);
                    r = null;
                }
            }
            else if (q.IsSymbolKind(ParseStage.Pending) is true)
            {
                Token subOpen = q.GetToken();
                if (i) q.ReadNextFiltered(true);
                else q.MoveNext();
                if (q.IsSymbolKind(ParseStage.Pending) is true) r = new 四角囲い句(open1, new 文字列字句片(subOpen), (Torbetix.Ast.IPhrase)q.GetToken());
                else
                {
                    // Empty brackets: the first closer serves as the closer, and the cursor is
                    // already past it.
                    r = new 四角囲い句(open1, subOpen);
                    return true;
                }
            }
            else if (q.IsEnd() is true)
            {
                r = null;
                return false;
            }
            else r = null;

            // This shared step consumes the closer for any short form that left q on one.
            if (q.IsSymbolKind(ParseStage.Pending) is true)
            {
                if (i) q.ReadNextFiltered(true);
                else q.MoveNext();
                return true;
            }


            // General case: trivia, one call phrase, more trivia, then a closer is expected.
            PhraseCollection subSq = this.NewPhraseCollection();
            this.TryCollectTrivia(q, subSq);

            if (q.IsSymbolKind(ParseStage.Pending) is false)
            {
                this.ParseCallPhrase(q, out Torbetix.Ast.IPhrase number, s, false);
                if (number is not null)
                {
                    subSq.Add(number);
                }
            }

            this.TryCollectTrivia(q, subSq);
            if (q.IsEnd() is false && q.IsSymbolKind(ParseStage.Pending) is true)
            {
                r = new 四角囲い句(open1, subSq.ToArray(), (Torbetix.Ast.IPhrase)q.GetToken());
                if (i) q.ReadNextFiltered(true);
                else q.MoveNext();
            }
            else
            {
                // If anything else is left, the rest up to the closer is gathered and wrapped in
                // error PE-26. The method fails only if no closer is found before the statement
                // end.
                this.ParseUntilToken(q, s, subSq, ParseStage.Pending);
                if (q.IsSymbolKind(ParseStage.Pending) is true)
                {
                    r = new 四角囲い句(open1,
                        this.CreateParseError("PE-26", "式" + Torbetix.Ast.ParseErrorPhrase.NotInterpretableError, s, subSq.ToArray()), 
                        (Torbetix.Ast.IPhrase)q.GetToken());
                    q.MoveNext();
                }
                else
                {
                    r = null;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses call phrases, or else takes raw tokens one at a time, together with trivia. It
        /// stops before a statement end or the first token of kind cp, leaving that token
        /// unconsumed.
        /// </summary>
        private void ParseUntilToken(TokenCursor q, IVariableTable vr, PhraseCollection col, ParseStage cp)
        {
            while (!IsStatementEnd(q.GetLookahead()) &&
                          !q.IsSymbolKind(cp))
            {
                Torbetix.Ast.IPhrase elem;
                if (this.ParseCallPhrase(q, out elem, vr, false) is true)
                {
                    col.Add(elem);
                }
                else
                {
                    col.Add(q.GetToken());
                    q.MoveNext();
                }
                this.TryCollectTrivia(q, col);
            }
        }
        /// <summary>
        /// Collects the tokens after a double-quote opener up to the closing symbol and combines
        /// them into one phrase. A newline or the end of input before the closer fails. So does an
        /// empty quote, because at least one token must have been collected.
        /// </summary>
        private bool ParseDoubleQuoted(TokenCursor q, out DoubleQuotedPhrase r)
        {
            Torbetix.Ast.括弧字句 startHandler = q.GetToken() as Torbetix.Ast.括弧字句;
            q.MoveNext();
            if (q.IsEnd())
            {
                r = null;
                return false;
            }
            else
            {
                bool checkOK = true;
                PhraseCollection col = new();
                do
                {
                    if (q.IsSymbolRefKind(ParseStage.Recover) || q.IsSymbolKind(ParseStage.Recover) || q.IsSymbolKind(ParseStage.Middle))
                    {
                        break;
                    }
                    else if (q.IsEnd() || q.IsNewLineToken())
                    {
                        // q is left on the newline rather than restored, so the caller handles
                        // recovery.
                        checkOK = false;
                        break;
                    }
                    else
                    {
                        col.Add(q.GetToken());
                        q.MoveNext();
                    }
                }
                while (q.IsEnd() is false);

                if (checkOK is false)
                {
                    r = null;
                    return false;
                }
                else if ((q.IsSymbolKind(ParseStage.Recover) is true
                    || q.IsSymbolRefKind(ParseStage.Recover) is true
                    || q.IsSymbolRefKind(ParseStage.Middle) is true) && col.Count > 0)
                {
                    Torbetix.Ast.括弧字句 endHandler = q.GetToken() as Torbetix.Ast.括弧字句;
                    q.MoveNext();
                    r = new DoubleQuotedPhrase(startHandler, 
                        Torbetix.Ast.PPhrase.CombinePhrases(col.ToArray()), endHandler);
                    return true;
                }
                r = null;
                return false;
            }
        }
    }
}
