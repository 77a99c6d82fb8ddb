/*
 * Parses conditions and call expressions for the script language as a chain of recursive-descent
 * levels that all take the same cursor, pending-phrase stack, variable table and flags:
 * ParseSuffixedPhrase calls ParseAttributedPhrase, then the or, exclusive-or and and levels,
 * ParseConditionPhrase, ParseComparisonPhrase and ParseAmpersandPhrase, so each level's operands
 * come from the next, tighter one. The PhraseStack holds phrases already read but not yet bound to
 * a verb; the levels stop early when a verb still needs them, and ParseCallPhrase,
 * ParsePhraseSequence and BindVerbSentence turn such runs into procedure calls. Speculative
 * branches save the cursor with Clone and rewind with CopyFrom when they give up.
 * ParseStatementText and ParseExpressionText add a scope's type members and block symbols to the
 * lexicon for one parse and remove them afterwards, and ParseWatchStatement builds a try/catch
 * statement.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Torbetix.Ast;
using Torbetix.TypeModel;
using Parsing;
using Bindings;
using App.Invocation;
using System.Diagnostics.CodeAnalysis;
using Torbetix.CoreLibrary;
using Fragments;

namespace Torbetix {
    public sealed partial class ScriptParser {
        #region 条件句の解釈

        /// <summary>
        /// Top of the condition ladder. After the attributed phrase, and unless the statement ends
        /// or a verb still needs the stacked phrases, it may extend a comma-introduced 論理和字句 chain
        /// and then add one trailing suffix: a WhileSuffixPhrase for a between phrase, or an
        /// ordinal built from a counter token. Once the first stage has succeeded and parsing goes
        /// on, the method reports true.
        /// </summary>
        private bool ParseSuffixedPhrase(TokenCursor tokens, out IPhrase token, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var result = ParseAttributedPhrase(tokens, out token, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            // Stops with the first stage's result, which can be false, when that stage failed, the
            // statement ends, or a verb still waits for the stacked phrases.
            if (!result || IsStatementEnd(tokens.GetLookahead()) || HasPendingVerbPhrase(elements, token))
                return result;

            // Each operand of the chain is parsed by ParseAttributedPhrase, so the operands can
            // themselves carry attribute lists or 論理積字句 chains.
            if (PeekTokenAfterComma<論理和字句>(tokens)) {
                ParseBinaryChain<論理和字句>(tokens, ref token, pPhrase, ParseAttributedPhrase);
            }
            // 末尾に繰り返し文を解釈するかどうか
            if (IsBetweenPhrase(tokens)) {
                // Without loopPhrase the between tokens are left unconsumed for the caller, and
                // the counter branch below is not tried either.
                if (loopPhrase) {
                    // Consumes two tokens, the current one and the one after it; the as cast
                    // leaves io null if that second token is not a 助詞字句.
                    var jo = tokens.GetToken();
                    tokens.MoveNext();
                    var io = tokens.GetToken() as 助詞字句;
                    token = new WhileSuffixPhrase([token, jo, io], token, io);
                    tokens.MoveNext();
                }
            }
            else if (tokens.HasToken<助数詞字句>()) {
                // A counter token after the phrase turns it into an ordinal phrase whose children
                // are the phrase and the counter.
                var ordIndicativTok = tokens.GetToken();
                var ord = new 序数詞句(token, ordIndicativTok, [token, ordIndicativTok]);
                token = ord;
                tokens.MoveNext();
                // A verb directly after the ordinal is bound to it as an OrdinalVerbPhrase, which
                // also receives pPhrase.Construct(); only one verb is taken.
                if (tokens.HasToken<動詞字句>()) {
                    var verb = tokens.GetToken() as 動詞字句;
                    var coll = CreatePhraseCollection([token]);
                    coll.Add(verb);
                    token = new OrdinalVerbPhrase(ord, verb, [.. coll], pPhrase.Construct());
                    tokens.MoveNext();
                }
            }
            return true;
        }

        /// <summary>
        /// Sits between the suffix level and ParseOrPhrase: either a comma-introduced 論理積字句 chain
        /// over ParseOrPhrase operands, or a comma list ending in a 連体詞の字句 followed by a type
        /// token. Like the level above, it tries neither when the statement ends or a verb waits
        /// for the stacked phrases.
        /// </summary>
        private bool ParseAttributedPhrase(TokenCursor tokens, out IPhrase phrase, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var result = ParseOrPhrase(tokens, out phrase, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (!result || IsStatementEnd(tokens.GetLookahead()) || HasPendingVerbPhrase(elements, phrase))
                return result;

            if (PeekTokenAfterComma<論理積字句>(tokens)) {
                result = ParseBinaryChain<論理積字句>(tokens, ref phrase, pPhrase, ParseOrPhrase);
            }
            // 属性句等の解釈
            else if (tokens.MatchTokenSequence<連体詞の字句, IPTypeToken>()) {
                // The current phrase joins the pending phrases and the whole stack is emptied into
                // coll, so the resulting phrase owns every phrase read so far and nothing is left
                // for the caller to bind.
                elements.Push(phrase);
                var coll = elements.PopAll();
                IPTypeToken attrType = null;
                TryCollectTrivia(tokens, coll);

                // Alternates commas and items; the loop ends at the end of input, after the 連体詞の字句
                // and type token pair is consumed, when neither a comma nor that pair is next, or
                // when an item fails to parse.
                while (!tokens.IsEnd()) {
                    if (tokens.GetLookahead().IsPhrase(PhraseTypes.カンマ字句)) {
                        coll.Add(tokens.GetToken());
                        tokens.MoveNext();
                        TryCollectTrivia(tokens, coll);
                    }
                    else {
                        // Reaching the pair consumes both tokens, keeping any trivia between them
                        // in coll, and records the type so an AttributedTypeNamePhrase is built
                        // instead of a plain value list.
                        if (!tokens.MatchTokenSequence<連体詞の字句, IPTypeToken>()) break;
                        coll.Add(tokens.GetToken());
                        tokens.MoveNext();
                        TryCollectTrivia(tokens, coll);
                        coll.Add(tokens.GetToken());
                        attrType = tokens.GetToken() as IPTypeToken;
                        tokens.MoveNext();
                        break;
                    }

                    // Items are parsed at the condition level with expansion and loop handling
                    // off; a failing item only ends the list, and anything the item left on the
                    // stack is appended right after it.
                    if (!ParseConditionPhrase(tokens, out var ph, elements, pPhrase, args_bgn, false, false))
                        break;
                    coll.Add(ph);
                    coll.AddRange(elements.PopToArray());
                }

                if (attrType != null) {
                    phrase = new AttributedTypeNamePhrase(attrType, [.. coll]);
                }
                else {
                    // With no type consumed, the collected phrases form an initial attribute value
                    // list.
                    phrase = new 初期属性値列挙句([.. coll]);
                }
            }

            return true;
        }

        /// <summary>
        /// Or level. Its operands come from ParseExclusiveOrPhrase, which uses ParseAndPhrase, so
        /// with operands A, B and C the text A or B and C groups as A or (B and C). This level has
        /// no statement-end or pending-verb check, and when a chain is parsed its result replaces
        /// the operand's.
        /// </summary>
        private bool ParseOrPhrase(TokenCursor tokens, out IPhrase phrase, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var coll = ParseExclusiveOrPhrase(tokens, out phrase, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (tokens.GetLookahead().IsPhrase(PhraseTypes.論理和演算子)) {
                coll = ParseBinaryChain<論理和演算子>(tokens, ref phrase, pPhrase, ParseExclusiveOrPhrase);
            }

            return coll;
        }

        /// <summary>
        /// Exclusive-or level between or and and; its chain operands come from ParseAndPhrase, so
        /// and binds tighter.
        /// </summary>
        private bool ParseExclusiveOrPhrase(TokenCursor tokens, out IPhrase phrase, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var coll = ParseAndPhrase(tokens, out phrase, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (tokens.GetLookahead().IsPhrase(PhraseTypes.排他的論理和演算子)) {
                coll = ParseBinaryChain<排他的論理和演算子>(tokens, ref phrase, pPhrase, ParseAndPhrase);
            }

            return coll;
        }

        /// <summary>
        /// And level; its operands are full condition phrases, so a comparison or Japanese
        /// condition is complete before and joins it.
        /// </summary>
        private bool ParseAndPhrase(TokenCursor tokens, out IPhrase phrase, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var coll = ParseConditionPhrase(tokens, out phrase, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (tokens.GetLookahead().IsPhrase(PhraseTypes.論理積演算子)) {
                coll = ParseBinaryChain<論理積演算子>(tokens, ref phrase, pPhrase, ParseConditionPhrase);
            }

            return coll;
        }

        /// <summary>
        /// Turns a comparison operand into a condition by trying, in order, a Japanese type or
        /// value condition, an equality comparison and a compound condition built from stacked
        /// phrases, then wraps the result if a negated condition ending follows. A branch that
        /// cannot finish rewinds to bgn and returns the bare operand with true, so only the first
        /// stage can make this method fail.
        /// </summary>
        private bool ParseConditionPhrase(TokenCursor tokens, out IPhrase result, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var coll = ParseComparisonPhrase(tokens, out var _result, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (!coll || IsStatementEnd(tokens.GetLookahead()) || HasPendingVerbPhrase(elements, _result)) {
                result = _result;
                return coll;
            }

            // A hypothetical verb form is returned at once, so no condition or comparison is
            // attached after it.
            if (IsHypotheticalVerb(_result)) {
                result = _result;
                return true;
            }

            coll = false;
            // Cursor right after the operand; each branch rewinds here when it gives up, handing
            // the tokens it read back to the caller.
            var bgn = tokens.Clone();
            if (TryParseTypeOfCondition(tokens, _result, elements, out result, pPhrase, statementConditionExpansion)) {
                coll = true;
            }
            // 比較演算式へ移行
            else if (tokens.GetLookahead().IsPhrase(PhraseTypes.等価比較演算子字句)) {
                // Children start with the operand, then trivia, the operator and the trivia after
                // it, keeping source order.
                var coll2 = CreatePhraseCollection([_result]);
                TryCollectTrivia(tokens, coll2);
                var compToken = tokens.GetToken();
                coll2.Add(compToken);
                tokens.MoveNext();
                TryCollectTrivia(tokens, coll2);

                // The right side gets its own stack so its leftovers cannot mix with the phrases
                // the caller is still holding.
                var ruleOrder = NewPhraseStack();
                if (!ParseComparisonPhrase(tokens, out var right2, ruleOrder, pPhrase, args_bgn, false, false)) {
                    tokens.CopyFrom(bgn);
                    result = _result;
                    return true;
                }

                // The comparison is kept only when the right operand is followed by a block
                // boundary, the statement end or a negated condition ending; any other follower
                // rewinds the whole comparison and returns the left operand alone.
                if (IsBlockBoundary(tokens.GetLookahead()) || IsStatementEnd(tokens.GetLookahead()) || tokens.GetLookahead().TryToken<NegatedConditionEndToken>()) {
                    coll2.Add(right2);
                    if (ruleOrder.Count > 0) {
                        coll2.AddRange(ruleOrder.PopToArray());
                    }
                    result = new 二項演算式(_result, compToken, right2, [.. coll2]);
                    coll = true;
                }
                else {
                    tokens.CopyFrom(bgn);
                    result = _result;
                    return true;
                }
            }
            // 複文条件句への移行
            else if (tokens.GetLookahead().HasToken<条件末尾字句>() && elements.Count > 0) {
                // Compound condition: a condition ending token follows while other phrases are
                // pending. The operand is stacked with them, and the stack, reversed, is read as a
                // sentence whose Former part becomes the condition's statement.
                elements.Push(_result);
                var rd = ToReversedPhraseCollection(elements);
                var sen = Sentence.CreateFromPhrases(rd, pPhrase);
                if (sen != null && sen.Former != null) {
                    var stm = sen.Former;
                    TryCollectTrivia(tokens, rd);
                    var switchToken = tokens.GetToken() as 条件末尾字句;
                    rd.Add(switchToken);
                    tokens.MoveNext();
                    // The comparison type comes from the ending token; the pending stack is
                    // cleared because all its phrases now belong to this condition.
                    result = new 複文条件句(stm, _result, switchToken.CompareType, [.. rd]);
                    elements.Clear();
                    coll = true;
                }
                else {
                    result = _result;
                }
            }
            else
                result = _result;
            // A negated condition ending applies to whatever result stands now, a built condition
            // or the bare operand. When whitespace comes first it is kept as trivia and the
            // negation gets the full child list; otherwise it gets only the result and the ending
            // token.
            if (tokens.GetLookahead().TryToken<NegatedConditionEndToken>()) {
                if (tokens.IsWhiteSpaceToken()) {
                    var rd = CreatePhraseCollection([result]);
                    TryCollectTrivia(tokens, rd);
                    tokens.TryToken<NegatedConditionEndToken>();
                    rd.Add(tokens.GetToken());
                    result = new 否定条件句(result, tokens.GetToken(), [.. rd]);
                }
                else
                    result = new 否定条件句(result, tokens.GetToken());
                tokens.MoveNext();
            }
            else if (!IsBlockBoundary(tokens.GetLookahead())) {
                // In expansion mode a condition that reaches the statement end is undone, even one
                // just built, so the statement-level parser sees the plain operand and the
                // remaining tokens.
                if (statementConditionExpansion && IsStatementEnd(tokens.GetLookahead())) {
                    tokens.CopyFrom(bgn);
                    result = _result;
                    return true;
                }

                // When no branch built anything, trivia read while trying is handed back by
                // rewinding.
                if (!coll) {
                    tokens.CopyFrom(bgn);
                    result = _result;
                }
            }
            return true;
        }

        /// <summary>日本語条件句の解釈試行</summary>
        private bool TryParseTypeOfCondition(TokenCursor tokens, IPhrase subject, PhraseStack elements, out IPhrase result, IVariableTable pPhrase, bool statementConditionExpansion) {
            // Reads subject, particle and predicate as a condition. The particle is が, or a topic
            // particle outside expansion mode. A type followed by である gives a TypeOfCondition;
            // otherwise ParseSwitchCondition reads the predicate, which is accepted with a
            // condition ending, with である, or before one of a fixed set of followers. Rejections
            // after the particle rewind the cursor to bgn.
            var bgn = tokens.Clone();
            var rd = new PhraseCollection();
            if (!TryAddPhraseKind(tokens, PhraseTypes.が助詞, rd) && (statementConditionExpansion || !TryParseTopicParticle(tokens, rd))) {
                result = null;
                return false;
            }
            // Children of the condition: the subject first, then the particle phrases and the
            // predicate.
            var rt = CreatePhraseCollection([subject]);
            // The type attempt runs on a copy, so if no である follows, the main cursor still stands
            // right after the particle.
            var ip = tokens.Clone();

            // 型による条件式
            IPhrase typeToken;
            // A double-quoted name is read as the type; if the closing mark is missing, error
            // PE-30 takes its place, so the である check can still complete the condition.
            if (ip.IsSymbolRefKind(ParseStage.Recover)) {
                if (ParseDoubleQuoted(ip, out var dt))
                    typeToken = dt;
                else {
                    typeToken = ParseErrorToBoundary(ip, ip, "PE-30", "『\"』で閉じられていません。", pPhrase);
                }
            }
            else if (ip.TryToken<IPTypeToken>()) {
                typeToken = ip.GetToken();
                ip.MoveNext();
            }
            else if (ip.TryToken<変数型字句>()) {
                typeToken = ip.GetToken();
                ip.MoveNext();
            }
            else
                typeToken = null;
            // Only a type followed by である commits the copy; the particle phrase is taken from rd
            // with GetSinglePhrase.
            if (ip.IsKeyword(Keywords.である) && typeToken is not null) {
                var ptoken = rd.GetSinglePhrase();
                result = new TypeOfCondition(subject, ptoken, typeToken, ip.GetToken());
                ip.MoveNext();
                tokens.CopyFrom(ip);
                return true;
            }

            // 変換でfalseが返った場合は、式の解釈を打ち切る
            if (!ParseSwitchCondition(tokens, out var expr, pPhrase)) {
                result = null;
                tokens.CopyFrom(bgn);
                return false;
            }
            // 決定表条件文
            if (expr is SwitchConditionPhrase expr1) {
                // A predicate ending in a condition ending token yields a suffixed condition
                // carrying the predicate's value phrase and that ending; stacked elements are not
                // drawn into it.
                rt.AddRange(rd);
                rt.AddRange(expr1.Phrases);
                result = new 末尾付き日本語条件句([.. rt], subject, expr1.ValuePhrase, expr1.SuffixToken);
            }
            // 変換後が動詞字句の場合は、日本語条件式は成立しない
            else if (expr is 動詞字句) {
                // A verb as predicate makes the text a call rather than a condition, so everything
                // after the subject is handed back.
                tokens.CopyFrom(bgn);
                result = null;
                return false;
            }
            // 結果がであるで終了する
            else {
                // With an explicit である, phrases the caller stacked are placed in front of the
                // subject and the keyword is consumed as the last child; elements is null when
                // ParsePhraseSequence calls this method.
                if (tokens.IsKeyword(Keywords.である)) {
                    if (elements != null) rt.InsertRange(0, elements.PopToArray());
                    rt.AddRange(rd);
                    rt.Add(expr);
                    rt.Add(tokens.GetToken());
                    tokens.MoveNext();
                    result = new 日本語条件句([.. rt], subject, expr);
                }

                // 接続詞なら、状況により成立する
                // 連体助詞なら、属性値を示す式になるため、後続の解析を続行
                // 読点が続けば、配列の解釈になるため、式解釈を続行
                else if (IsBlockBoundary(tokens.GetLookahead()) || tokens.GetLookahead().TryToken<NegatedConditionEndToken>() || tokens.GetLookahead().TryToken<接続詞字句>() || tokens.MatchTokenSequence<連体詞の字句, IPTypeToken>() || tokens.GetLookahead().TryToken<カンマ字句>() || (statementConditionExpansion && IsStatementEnd(tokens.GetLookahead()))) {
                    // Without である the condition still holds before one of the listed followers;
                    // the follower is not consumed, so a comma or conjunction can continue the
                    // surrounding list or condition.
                    if (elements != null) rt.InsertRange(0, elements.PopToArray());
                    rt.AddRange(rd);
                    rt.Add(expr);
                    result = new 日本語条件句([.. rt], subject, expr);
                }
                else {
                    // 日本語条件式の成立を拒否する場合
                    tokens.CopyFrom(bgn);
                    // Any other follower rejects the condition: the cursor returns to before the
                    // particle and result is the subject, not null.
                    result = subject;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True when the phrase, once unwrapped from its quotes, is a verb while phrases are
        /// stacked: the verb still has complements to bind, so the operator levels stop instead of
        /// treating it as an operand.
        /// </summary>
        private bool HasPendingVerbPhrase(PhraseStack elements, IPhrase phrase) {
            if (phrase is DoubleQuotedPhrase quoted) {
                phrase = quoted.ActualPhrase;
            }
            return phrase is 動詞字句 && elements.Count > 0;
        }

        /// <summary>
        /// Ordered comparison level; one operator is read after the ampersand-level operand. The
        /// right operand is parsed on a fresh stack with expansion and loop handling off, and a
        /// failure rewinds and returns the left operand with true. On success the caller's stacked
        /// phrases move to the front of the expression's children, so they are no longer pending.
        /// </summary>
        private bool ParseComparisonPhrase(TokenCursor tokens, out IPhrase result, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var coll = ParseAmpersandPhrase(tokens, out var left, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (!coll || IsStatementEnd(tokens.GetLookahead()) || HasPendingVerbPhrase(elements, left)) {
                result = left;
                return coll;
            }

            var bgn = tokens.Clone();
            if (tokens.GetLookahead().HasToken<比較演算子字句>()) {
                var coll2 = CreatePhraseCollection([left]);
                TryCollectTrivia(tokens, coll2);
                var compToken = tokens.GetToken();
                coll2.Add(compToken);
                tokens.MoveNext();
                TryCollectTrivia(tokens, coll2);
                if (!ParseAmpersandPhrase(tokens, out var right, NewPhraseStack(), pPhrase, args_bgn, false, false)) {
                    tokens.CopyFrom(bgn);
                    result = left;
                    return true;
                }
                coll2.InsertRange(0, elements.PopToArray());
                coll2.Add(right);
                result = new 二項演算式(left, compToken, right, [.. coll2]);
            }
            else {
                result = left;
            }
            return true;
        }

        /// <summary>
        /// Parses the predicate of a Japanese condition. A condition end or a form complement fails
        /// at once with null. Depending on the IsSymbolRefKind checks, the predicate is a variable
        /// declaration phrase, a quoted block returned directly, or a range-suffix phrase parsed
        /// with args_bgn set. A predicate that uses every token succeeds, one that leaves stacked
        /// phrases fails, one before a condition ending token is wrapped with that token in a
        /// SwitchConditionPhrase, and otherwise P is returned as parsed.
        /// </summary>
        private bool ParseSwitchCondition(TokenCursor tokens, [NotNullWhen(true)] out IPhrase P, IVariableTable pPhrase) {
            if (IsConditionEnd(tokens)) {
                P = null;
                return false;
            }

            var elements = NewPhraseStack();
            if (tokens.IsSymbolRefKind(ParseStage.Fail)) {
                if (!ParseVariableDeclarationPhrase(tokens, out P, pPhrase, true))
                    return false;
            }
            else if (tokens.IsSymbolRefKind(ParseStage.Middle)) {
                return ParseQuotedBlock(tokens, out P, pPhrase);
            }
            else if (tokens.IsPhrase(PhraseTypes.形式補語字句)) {
                P = null;
                return false;
            }
            else {
                if (!ParseRangeSuffixPhrase(tokens, out P, elements, pPhrase, true, false, false))
                    return false;
            }

            // トークン列が消費し切っているなら正常終了
            if (tokens.IsEnd())
                return true;

            // 残りのトークン列があり、未消化の句があるなら解釈失敗
            if (elements.Count > 0)
                return false;

            // 式の末尾が条件末尾字句である場合はSwitch文に変換する
            if (tokens.GetLookahead().HasToken<条件末尾字句>()) {
                var rs = P;
                var rt = CreatePhraseCollection([rs]);
                TryCollectTrivia(tokens, rt);
                var date = tokens.GetToken() as 条件末尾字句;
                _ = date.CompareType;
                rt.Add(date);
                tokens.MoveNext();
                P = new SwitchConditionPhrase([.. rt], rs, date);
            }

            return true;
        }

        #endregion

        /// <summary>
        /// Builds a try/catch statement from a 監視 block. The body is copied into main until an
        /// end-verb phrase or the keyword sequence 発生した場合, which is consumed; the error variable is
        /// declared next; then, unless an end-verb phrase stands, the handler is copied into last
        /// until 監視終わり or the other block-end form. A missing end is reported as PS-44, and the
        /// statement is returned either way.
        /// </summary>
        private IStatement ParseWatchStatement(TokenCursor q, IDeclarationScope r) {
            StatementCollection main = new StatementCollection();
            StatementCollection last = new StatementCollection();
            TryCatchStatement tcs = new TryCatchStatement(main, last) {
                Range = new CodeRange(new CodePosition(q), 0),
            };
            q.MoveNext();
            PhraseCollection pessimisticPhrases = new PhraseCollection();
            while (!q.IsEnd()) {
                // A positive result checks whether the body ends here; a negative one parses the
                // current line into main, and a failing parse ends the body.
                var fr = CopyIndentedLines(q, main);
                if (fr != 0) {
                    // 成功
                    if (fr > 0) {
                        if (IsEndVerbPhrase(q)) break;
                        else if (!MatchKeywordSequence(q, Keywords.発生した場合)) continue;
                        q.MoveNext();
                        break;
                    }
                    // 失敗
                    pessimisticPhrases.Add(q.GetToken());
                    if (!ParseCodeElements(main, q, r))
                        break;
                }
            }

            // The error variable is typed エラー情報 and added with an empty name; if that add returns
            // null, an existing variable named エラー is used instead, and either becomes the
            // statement's ErrorVariable.
            var a_t = r.CurrentFile().References.GetProduireType(typeof(エラー情報));
            var av = ((IVariableTable)r).AddVariable("", a_t, true);
            if (av is null)
                ((IVariableTable)r).TryGetVariable3("エラー", out av);
            tcs.ErrorVariable = av;

            ブロック終了文 blockEnd = null;
            // An end-verb phrase right after the body means there is no handler part, and last
            // stays empty.
            if (!IsEndVerbPhrase(q)) {
                while (!q.IsEnd()) {
                    var fr = CopyIndentedLines(q, last);
                    if (fr != 0) {
                        // 成功
                        if (fr > 0) {
                            if (IsEndVerbPhrase(q)) break;
                            // The block end, 監視終わり or the form TryParseAndBlockEnd accepts, is
                            // stored as the last statement of the handler.
                            if (TryParseBlockEnd(q, ReservedVerbs.監視終わり, BlockTypes.監視, tcs, out var ret_last)) {
                                blockEnd = ret_last;
                                last.Add(blockEnd);
                                break;
                            }
                            else if (!TryParseAndBlockEnd(q, BlockTypes.監視, tcs, out ret_last)) {
                                continue;
                            }
                            blockEnd = ret_last;
                            last.Add(blockEnd);
                            break;
                        }
                        // 失敗
                        if (!ParseCodeElements(last, q, r))
                            break;
                    }
                }
            }

            // Reported only when no block end was read and the cursor still holds tokens that are
            // not an end-verb phrase.
            if (blockEnd == null && !q.IsEnd() && !IsEndVerbPhrase(q)) {
                ReportParseError("PS-44", "『監視開始』に対応する『監視終わり』が見つかりません。", (IVariableTable)r, tcs);
            }

            return tcs;
        }

        /// <summary>
        /// Parses one statement from text inside a parent scope. The scope's type members and block
        /// symbols are added to its tokenizer's lexicon for the parse and removed afterwards in
        /// reverse order; declarations go to a new LocalScope over the parent. Empty text yields
        /// 文字列字句片.Empty.
        /// </summary>
        internal IStatement ParseStatementText(string text, ScopeBase parent) {
            EnsureScopeInitialized(parent);

            Tokenizer f = parent.GetCallFrame();
            AddTypeMembers((PType)parent.Construct(), f.Lexicon(), (IVariableTable)parent);
            AddBlockSymbols(parent, f.Lexicon());
            LocalScope VM = new LocalScope((IVariableTable)parent);
            TokenCursor g = f.Begin(text);
            IStatement result;
            if (g.MoveNext()) {
                result = ParseStatement(g, (IDeclarationScope)VM);
            }
            else {
                result = Ast.文字列字句片.Empty;
            }
            RemoveBlockSymbols(parent, f.Lexicon());
            RemoveTypeMembers((PType)parent.Construct(), f.Lexicon(), (IVariableTable)parent);
            return result;
        }

        /// <summary>
        /// Ampersand level, below comparison and above range suffixes. The &amp; chain is parsed
        /// only when ProdelRevision reaches the value in the condition; below it the &amp; token is
        /// left for the caller. The chain also receives args_bgn.
        /// </summary>
        private bool ParseAmpersandPhrase(TokenCursor tokens, out IPhrase phrase, PhraseStack elements, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var coll = ParseRangeSuffixPhrase(tokens, out phrase, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (!coll || IsStatementEnd(tokens.GetLookahead()) || HasPendingVerbPhrase(elements, phrase)) {
                return coll;
            } else if (ProdelRevision >= 1337 && tokens.GetLookahead().IsPhrase(PhraseTypes.アンパサンド字句)) {
                coll = ParseAmpersandChain(tokens, ref phrase, pPhrase, args_bgn, ParseRangeSuffixPhrase);
            }

            return coll;
        }

        /// <summary>
        /// Expression counterpart of ParseStatementText: no local scope is created, and pending
        /// variables and calls are resolved while the added symbols are still in the lexicon.
        /// </summary>
        internal IPhrase ParseExpressionText(string text, ScopeBase parent) {
            EnsureScopeInitialized(parent);

            Tokenizer tokenizer = parent.GetCallFrame();
            AddTypeMembers((PType)parent.Construct(), tokenizer.Lexicon(), (IVariableTable)parent);
            AddBlockSymbols(parent, tokenizer.Lexicon());
            IPhrase result = ParseExpressionFrom(text, (IVariableTable)parent, tokenizer);
            ResolvePendingVariablesAndCalls();
            RemoveBlockSymbols(parent, tokenizer.Lexicon());
            RemoveTypeMembers((PType)parent.Construct(), tokenizer.Lexicon(), (IVariableTable)parent);
            return result;
        }

        /// <summary>
        /// Parses the whole text as a call phrase; the success flag is dropped and only the phrase,
        /// possibly an error phrase, is returned.
        /// </summary>
        internal IPhrase ParseExpressionFrom(string text, IVariableTable parent, Tokenizer tokenizer) {
            TokenCursor q = tokenizer.Begin(text);
            if (q.MoveNext()) {
                ParseCallPhrase(q, out var result, parent, false);
                return result;
            }
            else {
                return Ast.文字列字句片.Empty;
            }
        }

        /// <summary>
        /// Parses a call from a fresh stack. A single leftover phrase with no result becomes the
        /// result and is resolved; a call of the reserved verb 作る is replaced by the created object
        /// when one is produced, and this branch returns true whatever the sequence reported. A
        /// result with no leftovers is resolved the same way; any other leftovers turn the result
        /// into error PE-05.
        /// </summary>
        private bool ParseCallPhrase(TokenCursor tokens, out IPhrase phrase, IVariableTable s, bool args_bgn) {
            var elements = NewPhraseStack();

            // 呼び出しの解釈
            var coll = ParseColonPhrase(tokens, elements, out phrase, s, args_bgn, false, true);

            if (phrase is null && elements.Count == 1) {
                phrase = elements.Pop();
                ResolvePrototype(ref phrase, s);
                if (phrase is ProcedureCallExpression) {
                    var meth = phrase as ProcedureCallExpression;
                    if (meth.Expression.PVerb.IsReservedVerb(ReservedVerbs.作る)) {
                        var almond = CreateObjectFromCall(meth, s);
                        if (almond != null) {
                            phrase = almond;
                        }
                    }
                }
                return true;
            }
            else if (phrase != null && elements.Count == 0) {
                ResolvePrototype(ref phrase, s);
            }

            // 残りの句がある場合はエラーとする
            if (elements.Count > 0)
                ReportCallError(ref phrase, elements, s);
            return coll;
        }

        /// <summary>
        /// Replaces P with error PE-05 whose children are the stacked phrases in reversed stack
        /// order followed by P.
        /// </summary>
        private void ReportCallError(ref IPhrase P, PhraseStack C, IVariableTable s) {
            var coll = ToReversedPhraseCollection(C);
            if (P != null) {
                coll.Add(P);
            }
            P = CreateParseError("PE-05", "手順呼出し文として解釈できませんでした。呼び出す手順の動詞と動詞に係る助詞が合致していません。", s, coll.ToArray());
        }

        /// <summary>
        /// Adds error PE-08 holding all stacked phrases to coll, emptying the stack.
        /// </summary>
        private void AddCallError(PhraseCollection coll, PhraseStack rest, IVariableTable s) {
            var errExpr = CreateParseError("PE-08", "手順呼出し文として解釈できませんでした。呼び出す手順の動詞と動詞に係る助詞が合致していません。", s, rest.PopToArray());
            coll.Add(errExpr);
        }

        /// <summary>
        /// After the phrase sequence, a colon stacks the phrase and lets ParseProcedureCall build a
        /// call from the whole stack. Before とする or にする everything is left for the caller.
        /// Otherwise, with no phrase but stacked phrases, the top one is popped as the result.
        /// </summary>
        private bool ParseColonPhrase(TokenCursor tokens, PhraseStack elements, out IPhrase phrase, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            var coll = ParsePhraseSequence(tokens, elements, out phrase, pPhrase, args_bgn, statementConditionExpansion, loopPhrase);
            if (coll && tokens.IsPhrase(PhraseTypes.コロン字句)) {
                elements.Push(phrase);
                return ParseProcedureCall(tokens, elements, out phrase, args_bgn, pPhrase);
            } else if (tokens.IsKeyword(Keywords.とする) || tokens.IsKeyword(Keywords.にする)) {
                return coll;
            } else if (coll && phrase == null && elements.Count > 0) {
                phrase = elements.Pop();
            }
            return coll;
        }

        /// <summary>
        /// A bare verb becomes a no-argument prototype; a prototype expression, including one
        /// created this way if it is one, is built into a procedure call.
        /// </summary>
        private void ResolvePrototype(ref IPhrase C, IVariableTable A) {
            if (C is 動詞字句) {
                var verb = C as 動詞字句;
                C = new NoArgsPrototypePhrase(verb, A.Construct());
            }
            if (C is Ast.IPrototypeExpression) {
                C = BuildProcedureCall(C as Ast.IPrototypeExpression, A);
            }
        }

        /// <summary>
        /// Reads phrases until IsPhraseStart accepts the lookahead, stacking complements and
        /// binding them when a verb arrives. A form complement met before any verb sets a retry
        /// point; if the next verb fails to bind, stack and cursor go back there and the form
        /// complement is read again against that verb. Returns false when no token was consumed or
        /// a simple phrase fails to parse.
        /// </summary>
        private bool ParsePhraseSequence(TokenCursor tokens, PhraseStack elements, out IPhrase phrase, IVariableTable pPhrase, bool args_bgn, bool statementConditionExpansion, bool loopPhrase) {
            TypeModel.動詞語 speculative = null;
            phrase = null;
            bool success = true;
            int bgn = tokens.GetPosition();
            TokenCursor retryPoint = null;
            Ast.IPhrase[] savedElements = null;
            while (!IsPhraseStart(tokens.GetLookahead())) {
                CollectTriviaToStack(tokens, elements);
                // Colons, keywords and comparison operators end the sequence only after it has
                // consumed something, so a sequence may begin with one of them.
                if ((tokens.GetLookahead().IsPhrase(PhraseTypes.コロン字句) || tokens.GetLookahead().HasToken<IKeywordToken>() || tokens.GetLookahead().HasToken<Ast.ICompareOperator>()) && bgn != tokens.GetPosition())
                    break;
                IPhrase current;
                // A comma is stacked with whatever PushPhrasesToStack stacks after it; the same
                // iteration then goes on to the form complement and simple phrase handling below.
                if (tokens.IsPhrase(PhraseTypes.カンマ字句)) {
                    elements.Push(tokens.GetToken());
                    tokens.MoveNext();
                    PushPhrasesToStack(tokens, elements);
                }
                else if (tokens.HasToken<連体詞の字句>()) {
                    var fg = tokens.GetToken() as 連体詞の字句;
                    tokens.MoveNext();
                    IPhrase result6;
                    if (elements.Count > 0 && ParseVerbPhrase(tokens, pPhrase, out result6, out _)) {
                        var t10 = result6 as 動詞字句;
                        var coll = NewPhraseCollection();
                        coll.Add(fg);
                        coll.Add(t10);
                        var ordered = BuildComplementPhrase(elements, coll, null, t10, pPhrase);
                        // A keyword, が or negated condition ending after the verb ends the
                        // sequence with the complement phrase; otherwise the phrase may continue
                        // as a complement of a later verb.
                        if (tokens.HasToken<IKeywordToken>() || tokens.GetLookahead().IsPhrase(PhraseTypes.が助詞) || tokens.GetLookahead().HasToken<NegatedConditionEndToken>()) {
                            phrase = ordered;
                            break;
                        }
                        else if (TryParseComplement(tokens, elements, ordered, pPhrase)) {
                            continue;
                        }
                        else {
                            phrase = ordered;
                            break;
                        }
                    }
                    else {
                        elements.Push(fg);
                        continue;
                    }
                }
                // Form complements are stacked as tokens here; inside loop phrases they are read
                // by ParseSimplePhrase instead.
                if (!loopPhrase && tokens.IsPhrase(PhraseTypes.形式補語字句)) {
                    // Only on the retry pass is a verb known: if it accepts this form complement's
                    // text the token is stacked, otherwise the token is re-matched against the
                    // declaration token types and stacked only if it is still a form complement.
                    if (speculative != null) {
                        if (speculative.HasFormComplement(tokens.GetToken().ActualText)) {
                            elements.Push(tokens.GetToken());
                            tokens.MoveNext();
                        } else {
                            tokens.MatchRules(declarationTokenTypes);
                            if (tokens.IsPhrase(PhraseTypes.形式補語字句)) {
                                elements.Push(tokens.GetToken());
                                tokens.MoveNext();
                            }
                        }
                    } else if (retryPoint == null) {
                        // First form complement with no verb yet: the cursor and stack are saved
                        // so a failed binding can be retried from here.
                        retryPoint = tokens.Clone();
                        savedElements = elements.ToArray();
                        elements.Push(tokens.GetToken());
                        tokens.MoveNext();
                    } else {
                        elements.Push(tokens.GetToken());
                        tokens.MoveNext();
                    }
                }
                else {
                    if (ParseSimplePhrase(tokens, out current, elements, pPhrase, args_bgn, statementConditionExpansion, loopPhrase)) {
                        // Verb handling looks at the actual phrase, so a wrapped verb is bound
                        // too; a noun procedure name followed by とする is not bound here.
                        var ac2 = PPhrase.GetActual(current);
                        if (ac2 is 動詞字句) {
                            if (!(ac2 is 名詞手順名字句) || !tokens.GetLookahead().IsKeyword(Keywords.とする)) {
                                speculative = (ac2 as 動詞字句).Verb;
                                // A failed binding with a retry point restores stack and cursor
                                // and loops again, while speculative keeps the failed verb for the
                                // form complement check. Pushing the snapshot from its last index
                                // down to zero rebuilds the stack when ToArray lists the top
                                // first.
                                if (!BindVerbSentence(tokens, speculative, ref current, elements, pPhrase, statementConditionExpansion) && retryPoint != null) {
                                    elements.Clear();
                                    for (int p = savedElements.Length - 1; p != -1; p--)
                                        elements.Push(savedElements[p]);
                                    tokens.CopyFrom(retryPoint);
                                    retryPoint = null;
                                    continue;
                                }
                                speculative = null;
                                retryPoint = null;
                            }
                        }
                        var a3 = tokens.GetLookahead();
                        // Complement phrases and compound sentence phrases stay stacked for a
                        // later verb; a 連用形基底 verb form ends the sequence.
                        if (current is 実補語句) {
                            elements.Push(current);
                            continue;
                        }
                        else if (current is 複文句) {
                            elements.Push(current);
                            continue;
                        }
                        else if (current is 連用形基底動詞字句) {
                            phrase = current;
                            break;
                        }
                        else if (a3.IsKeyword(Keywords.とする) || a3.IsKeyword(Keywords.にする) || IsHypotheticalVerb(current)
                            || a3.IsPhrase(PhraseTypes.コロン字句) || a3.IsPhrase(PhraseTypes.連体詞の字句)
                            || a3.IsPhrase(PhraseTypes.等価比較演算子字句) || a3.HasToken<CloseBracketToken>()
                            || MatchPhraseTypeFollowed(a3, PhraseTypes.でない条件末尾字句)
                            || IsConditionEnd(a3) || IsElseKeyword(a3) || a3.IsKeyword(Keywords.とは) || a3.TryMatchText("という属性")) {
                            phrase = current;
                            break;
                        }
                        else if (!args_bgn && tokens.GetLookahead().IsPhrase(PhraseTypes.カンマ字句)) {
                            elements.Push(current);
                            continue;
                        }
                        else if (TryParseTypeOfCondition(tokens, current, null, out IPhrase result2, pPhrase, statementConditionExpansion)) {
                            phrase = result2;
                            break;
                        }
                        else if (current.PhraseType == PhraseTypes.形式補語字句) {
                            elements.Push(current);
                            continue;
                        }
                        else if (TryParseComplement(tokens, elements, current, pPhrase)) {
                            continue;
                        }
                        else {
                            phrase = current;
                            break;
                        }
                    }
                    // Reached only when ParseSimplePhrase fails.
                    success = false;
                    break;
                }
            }
            // No progress counts as failure even when success is still true.
            if (bgn == tokens.GetPosition())
                return false;
            return success;
        }

        /// <summary>
        /// Binds the stacked phrases to a verb. A null stack binds nothing and succeeds; a mismatch
        /// with the verb's complements fails, which lets ParsePhraseSequence retry. Otherwise the
        /// collected arguments become a call where the procedure resolver finds one, then may be
        /// wrapped as a compound sentence or a past access. Once complements match, the method
        /// returns true.
        /// </summary>
        private bool BindVerbSentence(TokenCursor tokens, TypeModel.動詞語 verb, ref Ast.IPhrase phrase, PhraseStack elements, IVariableTable pPhrase, bool statementConditionExpansion) {
            if (elements == null)
                return true;
            int num;
            if (!MatchVerbComplements(elements, verb, pPhrase, out num))
                return false;
            phrase = Sentence.CollectArguments(elements, phrase, verb, pPhrase, num);
            Ast.IPrototypeExpression parent;
            if (phrase is Ast.IPrototypeExpression)
                parent = phrase as Ast.IPrototypeExpression;
            else if (phrase is 連用形基底動詞字句)
                parent = new NoArgsPrototypePhrase(phrase as 連用形基底動詞字句, pPhrase.Construct());
            else {
                if (phrase is 動詞過去形字句 && IsMemberOrSettingPhrase(tokens))
                    phrase = WrapPastAccessPhrase(tokens, phrase);
                return true;
            }
            // In expansion mode a full sentence at the statement end gets ApplyFlagToSentence with
            // false, unless its verb is a 連用形基底 form.
            if (statementConditionExpansion && parent is Sentence && IsStatementEnd(tokens.GetLookahead()) && !(parent.動詞字句 is 連用形基底動詞字句))
                ApplyFlagToSentence((IPhrase)parent, false);
            // CreateCall may return null, leaving the argument phrase as the result; the wrapping
            // below still applies.
            var expr = Ast.ProcedureCallExpression.CreateCall(parent, (IProcedureResolver)pPhrase);
            if (expr != null) {
                phrase = expr;
                RegisterArrayReturnVerbs(expr.MethodInfo, pPhrase);
                // A static call to a create method becomes the created object; other static calls
                // resolve their variable-name complements.
                if (expr is StaticCallExpression) {
                    if ((expr as StaticCallExpression).MethodInfo.IsCreateMethod) {
                        phrase = CreateObjectFromCall(expr, pPhrase);
                    }
                    else
                        ResolveComplementVariables(expr, pPhrase);
                }
                else if (expr is DynamicCallExpression) {
                    // For dynamic calls, the receiver complement's phrase gets the method's
                    // declaring type, a 作る call is replaced by the created object when one is
                    // produced, variable complements are bound and the call is tracked.
                    var expr2 = expr as DynamicCallExpression;
                    var meth = expr.MethodInfo;
                    IPhrase pred;
                    if (meth != null && meth.GetReceiverComplement() != null && ((IComplementOwner)parent).TryGetPhrase(meth.GetReceiverComplement().Particle, out pred)) {
                        ApplyTypeToPhrase(pred, meth.DeclaringType);
                    }
                    // 新規作成文の場合
                    if (verb.IsReservedVerb(ReservedVerbs.作る)) {
                        var almond = CreateObjectFromCall(expr, pPhrase);
                        if (almond != null) {
                            phrase = almond;
                        }
                    }
                    BindVariableComplements(expr2, pPhrase);
                    TrackDynamicCall(expr2, pPhrase);
                }
                if (phrase is ProcedureCallExpression) phrase = WrapRepeatPhrase(phrase as ProcedureCallExpression);
            }
            var verbToken = parent.動詞字句;
            // A 連用形基底 verb not followed by a phrase start or すべて makes a compound sentence: all
            // stacked phrases in reversed stack order, then the call, become its children, and the
            // stack is cleared.
            if (verbToken is 連用形基底動詞字句 && !IsPhraseStart(tokens.GetLookahead()) && !tokens.TryKeyword(Keywords.すべて)) {
                if (phrase is IItReferedPhrase) MarkPhraseReferred(pPhrase, phrase as IItReferedPhrase);
                var collB = ToReversedPhraseCollection(elements);
                collB.Add(phrase);
                elements.Clear();
                phrase = new 複文句(phrase, verbToken, [.. collB]);
            }
            if (verbToken is 動詞過去形字句 && IsMemberOrSettingPhrase(tokens)) {
                phrase = WrapPastAccessPhrase(tokens, phrase);
            }
            if (phrase is ProcedureCallExpression) {
                var meth = phrase as ProcedureCallExpression;
                MarkPhraseReferred(pPhrase, (IItReferedPhrase)meth);
            }
            return true;
        }

        /// <summary>
        /// For each actual complement declared to take a PVariableName, or a type derived from it,
        /// whose argument is a literal but not a variable token, looks the literal up as a variable
        /// target. When found, the literal is replaced in the base sentence by the phrase
        /// ResolveVariableTarget returned, and an unknown token is also pointed at the variable;
        /// unresolved literals are left untouched.
        /// </summary>
        private void ResolveComplementVariables(ProcedureCallExpression call, IVariableTable pPhrase) {
            foreach (var comp in call.MethodInfo.Complements) {
                if (comp is 実補語定義) {
                    var impl = comp as 実補語定義;
                    IPhrase phrase;
                    if (typeof(PVariableName).IsAssignableFrom(impl.ManagedValueType) && ((IComplementOwner)call.Expression).TryGetPhrase(impl.Particle, out phrase) && phrase is ILiteralPhrase && !(phrase is IVariableToken)) {
                        PVariable pv;
                        IPhrase nw;
                        pv = ResolveVariableTarget(phrase, null, false, out nw, pPhrase);
                        if (pv != null) {
                            var stm = call.Expression.BaseSentence;
                            if (stm != null) {
                                stm.Replace(phrase, nw);
                            }
                            if (phrase is IUnknownToken) (phrase as IUnknownToken).SetActualVariable(pv);
                        }
                    }
                }
            }
        }
    }
}
