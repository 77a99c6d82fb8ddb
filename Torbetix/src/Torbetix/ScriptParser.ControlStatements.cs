/*
 * Parses the control-flow statements of the script language from a TokenCursor: event-handler
 * assignments, if chains with else-if and else branches, repeat loops, branch statements with
 * cases, and object-scoped blocks, plus two helpers that infer a variable's type from a member
 * access or an assigned value. Each block parser walks tokens until a block-end word
 * (TryParseBlockEnd or TryParseAndBlockEnd), an end verb or the end of input, handing ordinary
 * lines to ParseCodeElements together with a scope owned by that block. Block scopes are unbound
 * and their variables numbered before the statement is returned. Most syntax problems become PE-
 * or PS-coded error phrases or reports placed into the tree, so parsing carries on past them.
 */
using Parsing;
using Bindings;
using App.Invocation;
using System;
using System.Collections.Generic;
using System.Linq;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix;

partial class ScriptParser
{
    /// <summary>
    /// Gives a variable receiver the type that declares the accessed member: the property's
    /// declaring type for a 設定項目名字句, the field's declaring type when the member variable is an
    /// IPField, or the sole candidate's declaring type for a メンバ名字句. Receivers that are not
    /// variable tokens are left alone.
    /// </summary>
    private void InferReceiverTypeFromMember(ObjectAccessPhrase q)
    {
        if (q.ReceiverPhrase is IVariableToken && q.MemberPhrase is 設定項目名字句)
        {
            ApplyTypeToTarget(q.ReceiverPhrase, (q.MemberPhrase as 設定項目名字句)!.PropertyInfo.DeclaringType);
        }
        else if (q.ReceiverPhrase is IVariableToken && q.MemberPhrase is IVariableToken)
        {
            var v = (q.MemberPhrase as IVariableToken)!.Variable;
            if (v is IPField)
            {
                ApplyTypeToTarget(q.ReceiverPhrase, (v as IPField)!.DeclaringType);
            }
        }
        else if (q.ReceiverPhrase is IVariableToken && q.MemberPhrase is Torbetix.Ast.メンバ名字句)
        {
            var members = (q.MemberPhrase as Torbetix.Ast.メンバ名字句)!.Candidates;
            // Only a single, unambiguous candidate fixes the receiver type. With zero or several
            // candidates the receiver keeps whatever type it had.
            if (members.Count == 1)
            {
                var member = members.SingleMember();
                ApplyTypeToTarget(q.ReceiverPhrase, member.DeclaringType);
            }
        }
    }

    /// <summary>
    /// Runs only when box has no array type yet and is a variable token. If other has a known type,
    /// the variable's value type is set from it: a number makes the variable a Flex PTypeArray with
    /// a null element type, and a string makes it the 辞書 type. Other value types change nothing.
    /// </summary>
    private void InferVariableTypeFromValue(IPhrase box, IPhrase other, PType? typeContext)
    {
        var boxType = box.GetPType() as PTypeArray;
        if (boxType == null && box is IVariableToken variableToken)
        {
            var variable = variableToken.Variable;
            var otherPType = other.GetPType();
            // The variable counts as still open to inference when there is no variable object, its
            // typing mode is not Static, or it is Static but has no type assigned yet.
            if (otherPType != null && (variable == null || variable.GetTypingMode() != TypingMode.Static || !variable.IsTypeAssigned()))
            {
                if (otherPType.IsNumberType)
                {
                    boxType = PTypeArray.GetInstance((PType)null, PTypeArray.ArrayKind.Flex);
                    ApplyValueType(variable!, boxType);
                }
                else if (otherPType.PrimitiveType == PPrimitiveType.文字列)
                {
                    ApplyValueType(variable!, PluginManager.GetProduireType(typeof(Torbetix.CoreLibrary.辞書)));
                }
            }
        }
    }

    /// <summary>
    /// Returns false with a null statement when the cursor is not on Keywords.時の手順, or when no
    /// topic particle follows, in which case the cursor is rewound. Otherwise the handler is read
    /// either as a quoted block or as a procedure name or call phrase. The subject is then split
    /// into receiver and event name, and an AssignEventStatement is built. PE-21 and PE-22 come
    /// back with false, while PE-20 and PE-23 come back with true.
    /// </summary>
    private bool ParseEventHandlerStatement(TokenCursor q, IPhrase subject, IVariableTable produireBlock, out IStatement? statement)
    {
        if (!q.IsKeyword(Keywords.時の手順))
        {
            statement = default(IStatement);
            return false;
        }

        var h = new PhraseCollection();
        h.Add(subject);
        h.Add(q.GetToken());

        // Saved before the keyword is consumed, so the caller can retry other statement forms from
        // the same token when this one does not fit.
        var startPoint = q.Clone();
        q.MoveNext();
        if (!TryParseTopicParticle(q, h))
        {
            q.CopyFrom(startPoint);
            statement = default(IStatement);
            return false;
        }
        if (IsStatementEnd(q))
        {
            statement = CreateParseError("PE-20", ParseErrorPhrase.StatementError, produireBlock, [.. h]);
            return true;
        }

        Procedure? f;
        IPhrase x;
        IPhrase y, z;
        PType? w;
        IPEvent? v;
        // A quoted block at the Middle stage is an inline handler body, which has no named
        // Procedure, so f stays null and no PE-68 check is made for it.
        if (q.IsSymbolRefKind(ParseStage.Middle))
        {
            if (!ParseQuotedBlock(q, out x, produireBlock))
            {
                statement = CreateParseError("PE-21", ParseErrorPhrase.StatementError, produireBlock, [.. h]);
                return false;
            }
            f = null;
        }
        else
        {
            var lx1 = q.Clone();
            if (!ParseIdentifierName(q, out IdentName funcName, ScopeKind.Unknown))
            {
                q.CopyFrom(startPoint);
                statement = CreateParseError("PE-22", ParseErrorPhrase.StatementError, produireBlock, [.. h]);
                return false;
            }

            // A name that resolves directly to a procedure in the enclosing block is stored as a
            // plain 名前句. Only unresolved names take the slower reparse below.
            if (((IProcedureResolver)produireBlock).TryResolveProcedure(funcName.Name, out f))
            {
                x = new 名前句(funcName);
            }
            else
            {
                q.CopyFrom(lx1); // 関数名が見つからなかった時はメソッド名で解析しなおす
                // When the name is directly followed by the statement end, there is no call phrase
                // to parse, and x becomes null.
                if (IsStatementEnd(q))
                {
                    x = (IPhrase?)null!;
                }
                else if (!ParseCallPhrase(q, out x, produireBlock, false))
                {
                    statement = CreateParseError("PE-23", ParseErrorPhrase.StatementError, produireBlock, [.. h]);
                    return true;
                }

                // A static call carries its target method, which is used when it is a Procedure.
                // Any other phrase is looked up again by its full text.
                if (x is StaticCallExpression)
                {
                    f = (x as StaticCallExpression)!.MethodInfo as Procedure;
                }
                else if (x != null)
                {
                    _ = ((IProcedureResolver)produireBlock).TryResolveProcedure(x.ActualText, out f);
                }

            }
            // An unresolved handler does not stop the statement. The handler phrase is wrapped in
            // a PE-68 error, so the assignment is still built around it.
            if (f == null)
            {
                var proc = CreateParseError("PE-68", "手順が見つかりません。", produireBlock, [x]);
                x = proc;
            }
        }
        h.Add(x);

        // Splits the subject into receiver and member. A Sentence, or a DynamicCallExpression with
        // more than two phrases, is rewrapped as an ObjectAccessPhrase. A dynamic call with two or
        // fewer phrases is kept whole and treated as a bare event name.
        if (subject is Sentence)
        {
            subject = new ObjectAccessPhrase((subject as Sentence)!.Phrases!);
        }
        else if (subject is DynamicCallExpression)
        {
            var accessor = (subject as DynamicCallExpression)!;
            if (accessor.Phrases.Length > 2)
            {
                subject = new ObjectAccessPhrase(accessor.Phrases);
            }
        }

        if (subject is ObjectAccessPhrase)
        {
            var receiver = subject as ObjectAccessPhrase;
            y = receiver!.ReceiverPhrase;
            z = receiver.MemberPhrase;
            w = y.GetPType();
        }
        else
        {
            y = null;
            z = subject;
            // With no receiver, the event is looked up on the type that the enclosing block's
            // Construct() returns, and the receiver y is null.
            w = ((IProcedureResolver)produireBlock).Construct();
        }

        if (f != null)
        {
            // Marks the shared Procedure object itself as an event handler, so this change is
            // visible everywhere that procedure is referenced.
            f.Kind = Procedure.ProcedureKinds.EventHandle;
        }

        if (w != null)
        {
            // The result of TryGetEvent is ignored, so an unknown event name still yields an
            // AssignEventStatement that carries the name text and whatever v the lookup produced.
            w.TryGetEvent(z.ActualText, out v);
        }
        else
        {
            v = default;
        }

        statement = new AssignEventStatement(h.ToArray(), y, z.ActualText, v, x!, f);
        return true;
    }

    private IStatement ParseIfStatement(TokenCursor q, IDeclarationScope h)
    {
        // Start position kept so that, when no condition header is found, PS-11 can wrap
        // everything from the keyword onward.
        var lx = q.Clone();
        var h1 = new PhraseCollection();
        h1.Add(q.GetToken());
        // Consumes the commas and whitespace after the keyword into the header phrases and stops
        // on the first other token, which is where the condition starts. A statement end reached
        // first means the keyword stands alone, which gives PS-10.
        while (q.MoveNext())
        {
            if (IsStatementEnd(q))
            {
                return CreateParseError("PS-10", "「もし終わり」で「もし」文が閉じられていません", (IVariableTable)h, [.. h1]);
            }
            if (!q.IsPhrase(PhraseTypes.カンマ字句) && !q.IsWhiteSpaceToken())
            {
                break;
            }
            h1.Add(q.GetToken());
        }
        var lx1 = ParseIfConditionHeader(h1, q, (IVariableTable)h);
        if (lx1 == null)
        {
            var message = "「もし」に対応する「～なら」が見つかりません。";
            return ReadErrorPhrase(q, lx, (IVariableTable)h, "PS-11", message);
        }
        h1.Clear();
        return ParseIfBlock(q, h, lx1);
    }

    /// <summary>
    /// Builds the if statement starting from its first case, and switches the target collection h1
    /// and the LocalScope lh each time an else-if or else begins. A body on the same line as the
    /// header (hasEndWord) ends at the next newline unless the following line continues the chain.
    /// A body that starts on a new line runs until a block-end word, an end verb or a Middle-stage
    /// symbol.
    /// </summary>
    private IStatement ParseIfBlock(TokenCursor q, IDeclarationScope h, CaseIf lx)
    {
        var s = new もし文(lx.Range);
        s.CaseList.Add(lx);

        var hq = new PhraseCollection();
        var l = q.Clone();

        var h1 = lx.Statements;
        CopyInlineTokens(q, (ICodeElementCollection)h1);

        // True when the header is followed by more code on the same line rather than a newline.
        // This choice sets how newlines are treated in the loop below.
        var hasEndWord = !q.IsNewLineToken();
        s.pendingFlag = hasEndWord;

        var d = false; // 「でなければ」が既に現れたか
        var d1 = false; // 終わりの語で閉じられたか
        // standalone is cleared as soon as a branch reaches an else, an else-if or the block end
        // without returning a value. While it stays true and an else branch exists, the whole if
        // statement counts as returning.
        var standalone = true; // すべての分岐で値が返されているか
        // Each branch gets its own LocalScope, so variables declared in one branch are unbound
        // before the next branch starts.
        LocalScope lh = new((IVariableTable)h, s);
        while (!q.IsEnd())
        {
            // Inline tokens are copied straight into the current branch before any keyword tests.
            if (CopyInlineTokens(q, h1))
            {
                continue;
            }
            else if (q.IsNewLineToken())
            {
                // In the same-line form, a newline ends the statement unless the next line begins
                // with 他なら or でなければ followed by more code, or with 他でもし. Example: a line holding
                // only でなければ, with nothing after it, ends this if rather than joining it.
                if (hasEndWord)
                {
                    var lx1 = q.Clone()!;
                    lx1.MoveNext();
                    if (lx1.GetLookahead().IsKeyword(Keywords.他なら) || lx1.GetLookahead().IsKeyword(Keywords.でなければ))
                    {
                        SkipTrivia(lx1);
                        lx1.MoveNext();
                        var vb = lx1.GetLookahead()!;
                        if (!vb.IsPhrase(PhraseTypes.開き括弧字句) &&
                            !vb.IsPhrase(PhraseTypes.カンマ字句) &&
                            !vb.IsKeyword(Keywords.もし) &&
                            IsStatementEnd(vb))
                        {
                            break;
                        }
                    }
                    else if (lx1.GetLookahead().IsKeyword(Keywords.他でもし))
                    {
                        SkipTrivia(lx1);
                        lx1.MoveNext();
                    }
                    else
                    {
                        break;
                    }
                }
                // Newlines and the indentation after them are kept inside the current branch as
                // statements. The whitespace is wrapped in インデント空白 so the layout is preserved.
                h1.Add(q.GetToken());
                if (!q.MoveNext())
                {
                    break;
                }
                if (q.IsPhrase(PhraseTypes.空白字句))
                {
                    h1.Add(new インデント空白((q.GetToken() as 空白字句)!));
                    q.MoveNext();
                }
                continue;
            }
            else if (TryParseBlockEnd(q, ReservedVerbs.もし終わり, BlockTypes.もし, s, out var lx2))
            {
                // A closing word ends the last branch, so its return state is checked here in the
                // same way as at each branch change.
                if (standalone && !lh.IsReturned())
                {
                    standalone = false;
                }
                d1 = true;
                s.BlockEnd = lx2;
                break;
            }
            else if (TryParseAndBlockEnd(q, BlockTypes.もし, s, out var lx3))
            {
                if (standalone && !lh.IsReturned())
                {
                    standalone = false;
                }
                d1 = true;
                s.BlockEnd = lx3!;
                break;
            }
            else if (q.IsSymbolKind(ParseStage.Middle))
            {
                // A Middle-stage symbol or the end verb of an enclosing block stops this statement
                // without a closing word. The PS-15 check after the loop decides whether that is
                // an error.
                break;
            }
            else if (IsEndVerbPhrase(q))
            {
                break;
            }
            else if (q.IsKeyword(Keywords.他なら) || q.IsKeyword(Keywords.でなければ) || q.HasToken<NegatedConditionEndToken>())
            {
                // Collects the else header. A NegatedConditionEndToken must be followed by なら,
                // otherwise PS-12 is reported. The token then added at the next step is that なら,
                // or the 他なら or でなければ keyword itself.
                var sq = new PhraseCollection();
                CaseIfElse ks;
                if (q.HasToken<NegatedConditionEndToken>())
                {
                    var startPoint1 = q.Clone()!;
                    sq.Add(q.GetToken());
                    q.MoveNext();
                    if (!q.IsKeyword(Keywords.なら))
                    {
                        ParseErrorToEnd(q, startPoint1, "PS-12", "「なら」がありません。", (IVariableTable)h);
                    }
                }

                // A second else makes the whole statement an error phrase covering the text from
                // the first body onward, and no もし文 is returned.
                if (d)
                {
                    var message = "一つの「もし」文に複数の「でないなら」が存在します。";
                    return ReadErrorPhrase(q, l, (IVariableTable)h, "PS-13", message);
                }

                sq.Add(q.GetToken());
                // Commas after the else word join its header, stopping at the first non-comma
                // token or at a newline.
                while (q.MoveNext())
                {
                    if (!q.IsPhrase(PhraseTypes.カンマ字句))
                    {
                        break;
                    }
                    if (q.IsNewLineToken())
                    {
                        break;
                    }
                    sq.Add(q.GetToken());
                }
                ks = new CaseIfElse(sq.ToArray());
                h1 = ks.Statements;
                s.ElseCase = ks;

                d = true;
                if (standalone && !lh.IsReturned())
                {
                    standalone = false;
                }
                lh.UnbindAllVariables();
                lh = new LocalScope((IVariableTable)h, s);
                // In the multi-line form the loop goes straight back for the newline that follows.
                // In the same-line form it falls through, so the else body on the same line is
                // parsed at once.
                if (!hasEndWord)
                {
                    continue;
                }
            }
            else if (q.IsKeyword(Keywords.他でもし))
            {
                // Else-if header: the keyword, trivia, an optional comma and more trivia are
                // gathered into hq before the condition. hq is emptied by BuildCaseIf on success,
                // or here on failure, so it can be reused for the next else-if.
                var startPoint2 = q.Clone()!;
                hq.Add(q.GetToken());
                q.MoveNext();
                TryCollectTrivia(q, hq);
                if (q.IsPhrase(PhraseTypes.カンマ字句))
                {
                    hq.Add(q.GetToken());
                    q.MoveNext();
                    TryCollectTrivia(q, hq);
                }
                lx = ParseIfConditionHeader(hq, q, (IVariableTable)h)!;
                // A missing then-word does not end the if. The error phrase is added to the
                // current branch and parsing continues.
                if (lx == null)
                {
                    hq.Clear();
                    var message = "「もし」に対応する「～なら」が見つかりません。";
                    var errorExpr = ReadErrorPhrase(q, startPoint2, (IVariableTable)h, "PS-14", message);
                    h1.Add(errorExpr);
                    continue;
                }
                if (standalone && !lh.IsReturned())
                {
                    standalone = false;
                }
                lh.UnbindAllVariables();
                lh = new LocalScope((IVariableTable)h, s);
                h1 = lx.Statements;
                s.CaseList.Add(lx);
                continue;
            }
            if (!ParseCodeElements(h1, q, lh))
            {
                break;
            }
        }

        // Only the multi-line form needs a closing word. It is reported missing when the loop
        // stopped on something other than the end of input or an enclosing end verb.
        if (!hasEndWord && !d1)
        {
            if (!q.IsEnd() && !IsEndVerbPhrase(q))
            {
                var message = "『もし』に対応する『もし終わり』が不足しています。";
                ReportParseError("PS-15", message, (IVariableTable)h, s);
            }
        }

        // The enclosing scope counts as returned only when an else exists and every branch
        // returned. Example: if A returns 1 and else returns 2, the scope ends. Without an else, a
        // false condition falls through, so the scope does not end.
        if (standalone && d)
        {
            h.EndScope(ScopeEnds.ReturnedValue);
        }

        if (lh != null)
        {
            lh.UnbindAllVariables();
        }
        // Only the last branch's scope supplies variableList. Earlier branch scopes were unbound
        // when they were replaced.
        s.variableList = lh!.variables;
        lh.NumberInnerVariables();
        return s;
    }

    /// <summary>
    /// Parses the condition into a phrase stack. If that fails it returns null, and the caller
    /// reports the missing then-word.
    /// </summary>
    private CaseIf? ParseIfConditionHeader(PhraseCollection h, TokenCursor q, IVariableTable lh)
    {
        var h1 = NewPhraseStack();
        if (!ParseColonPhrase(q, h1, out var sq2, lh, false, false, true))
        {
            return null;
        }

        return BuildCaseIf(h, sq2, q, h1, lh);
    }

    /// <summary>
    /// Builds one CaseIf from the header phrases h, the condition h1 and any unreduced phrases
    /// still on stack w. The condition counts as complete when a なら or でなければ follows, or when the
    /// condition itself ends in a hypothetical verb form. Otherwise the rest of the line up to the
    /// then-word is swallowed into a PS-16 error. The header, the condition, the tail tokens and
    /// the negation flag go into the case, and h is emptied afterwards.
    /// </summary>
    private CaseIf? BuildCaseIf(PhraseCollection h, IPhrase h1, TokenCursor q, PhraseStack w, IVariableTable produireBlock)
    {
        var w1 = new PhraseCollection();
        TryCollectTrivia(q, w1);

        // でなければ both ends the condition and negates it, so it sets isnotCondition as well as
        // counting as a then-word.
        var isnotCondition = q.IsKeyword(Keywords.でなければ);
        var isThenWord = q.IsKeyword(Keywords.なら) || isnotCondition;
        var isConditionCompleted = isThenWord;

        if (!isConditionCompleted)
        {
            isConditionCompleted = IsHypotheticalVerb(h1);
        }

        // Leftover stack phrases mean the condition was the last part of a longer sentence. They
        // are rebuilt in source order into a Sentence. A sentence with a Former becomes a 複文条件句
        // using the Equal operator. Anything else is reported as a call error.
        if (w.Count > 0)
        {
            w.Push(h1);
            var items = ToReversedPhraseCollection(w);
            var s = Sentence.CreateFromPhrases(items, produireBlock);

            if (s != null && s.Former != null)
            {
                h1 = new 複文条件句(s.Former!, h1, OperatorTypes.Equal, items.ToArray());
                w.Clear();
            }
            else
            {
                h1 = default(IPhrase)!;

                ReportCallError(ref h1, w, produireBlock);
            }
        }

        // An incomplete condition makes the parser scan ahead on the same line. Reaching a newline
        // first rewinds the cursor and returns null, so the caller emits its "not found" error.
        if (!isConditionCompleted)
        {
            var point = q.Clone()!;

            PhraseCollection extra = [];
            extra.Add(h1);

            while (!q.IsEnd())
            {
                if (q.IsNewLineToken())
                {
                    q.CopyFrom(point);
                    return default(CaseIf);
                }
                else if (q.IsKeyword(Keywords.なら))
                {
                    isThenWord = true;
                    break;
                }
                else if (q.IsKeyword(Keywords.でなければ))
                {
                    isnotCondition = true;
                    break;
                }
                else
                {
                    extra.Add(q.GetToken()!);
                    q.MoveNext();
                }
            }

            // Whatever was scanned, including the partial condition, is replaced by a single PS-16
            // error phrase, and the error becomes the case's condition.
            h1 = CreateParseError("PS-16", "条件式として解釈できませんでした。", produireBlock, [.. extra]);
        }

        // When isThenWord is set, the then-word token is moved into the case's trailing tokens.
        if (isThenWord)
        {
            w1.Add(q.GetToken());
            q.MoveNext();
        }

        // Trailing commas after the then-word are absorbed into the same trailing collection,
        // stopping at the first non-comma token or at a newline.
        do
        {
            if (!q.IsPhrase(PhraseTypes.カンマ字句))
            {
                break;
            }

            if (q.IsNewLineToken())
            {
                break;
            }

            w1.Add(q.GetToken());
        }
        while (q.MoveNext());

        var s1 = new CaseIf(h.ToArray(), h1, w1.ToArray(), isnotCondition);

        // The caller's collection is emptied only after its contents have been copied into the
        // CaseIf, so it can be reused for the next header.
        h.Clear();
        return s1;
    }

    /// <summary>
    /// Works out the loop form from the particles attached to the header `when`. It then chooses
    /// the counter variable, its type and its direction, decides between a single-line and a block
    /// body, and parses that body from startPoint within a LocalScope of its own. e selects the
    /// each-element form, and actualStatement, when given, is the body that has already been
    /// parsed.
    /// </summary>
    private IStatement? ParseRepeatStatement(IComplementsExpression when, bool e, ブロック句? actualStatement, TokenCursor startPoint, IVariableTable h)
    {
        繰り返し文 s = new(when);
        // Both particles together are reported, but parsing goes on. The checks below run in a
        // fixed order, so 回 wins and the loop becomes a Count loop.
        if (s.HasPhrase(PParticle.まで) && s.HasPhrase(PParticle.Create("回")))
        {
            ReportParseError("PS-20", "『～まで』,『～回』を同時に指定することはできません。", h, (IStatement)when);
        }
        s.LoopCount = default(IPhrase);
        s.EndValue = default(IPhrase);
        IPhrase object1 = default(IPhrase)!;
        IPhrase item;

        if (s.TryFindPhrase(PParticle.Create("回"), out item))
        {
            if (item == null)
            {
                ReportParseError("PS-21", "『～回』を指定してください。", h, (IStatement)when);
            }

            s.LoopCount = item;
            s.ForLoopType = 繰り返し文.ForTypes.Count;
        }
        else if (s.TryFindPhrase(PParticle.まで, out item))
        {
            if (item == null)
            {
                ReportParseError("PS-22", "『～まで』を指定してください。", h, (IStatement)when);
            }

            s.EndValue = item;
            s.ForLoopType = 繰り返し文.ForTypes.ToNumber;
        }
        else if (s.TryFindPhrase(PParticle.Create("間"), out item))
        {
            if (item == null)
            {
                ReportParseError("PS-23", "『～の間』を指定してください。", h, (IStatement)when);
            }
            s.Condition = item;
            s.ForLoopType = 繰り返し文.ForTypes.While;
        }
        else if (s.TryFindPhrase(PParticle.Create("限り"), out item))
        {
            if (item == null)
            {
                ReportParseError("PS-24", "『～限り』を指定してください。", h, (IStatement)when);
            }
            s.Condition = item;
            s.ForLoopType = 繰り返し文.ForTypes.While;
        }
        else if (s.TryFindPhrase(PParticle.Create("になるまで"), out item) ||
            s.TryFindPhrase(PParticle.Create("となるまで"), out item))
        {
            if (item == null)
            {
                ReportParseError("PS-25", "『～になるまで』を指定してください。", h, (IStatement)when);
            }
            s.Condition = item;
            s.ForLoopType = 繰り返し文.ForTypes.Until;
        }
        else if (e)
        {
            // In the each form, a Sentence is told that it lacks a を particle. The array comes
            // either from のすべての, with the counter taken from について, or from a plain を.
            if (when is Sentence)
            {
                ((when as Sentence)!).MarkMissingParticle(PParticle.を);
            }
            s.ForLoopType = 繰り返し文.ForTypes.Each;
            if (s.TryFindPhrase(PParticle.Create("のすべての"), out item))
            {
                s.IterateArray = item;
                if (s.IterateArray == null)
                {
                    ReportParseError("PS-26", "配列変数を指定してください。", h, (IStatement)when);
                }
                if (!s.TryFindPhrase(PParticle.Create("について"), out object1))
                {
                    ReportParseError("PS-27", "『～について』を指定してください。", h, (IStatement)when);
                }
            }
            else if (!s.TryFindPhrase(PParticle.を, out s.IterateArray))
            {
                ReportParseError("PS-28", "『～を』を指定してください。", h, (IStatement)when);
            }
        }
        else if (s.ComplementCount == 0 || s.TryFindPhrase(PParticle.を, out item) || s.TryFindPhrase(PParticle.Create("ことを"), out item))
        {
            // With no complements, or with a を or ことを phrase and none of the conditions above, the
            // loop repeats with no end condition.
            s.ForLoopType = 繰り返し文.ForTypes.Infinity;
        }
        else
        {
            ReportParseError("PS-29", "繰り返せ文の文法に誤りがあります。", h, (IStatement)when);
        }

        var c2 = false;

        // The verb sets the counter's direction, +1 or −1, and which particle names the counter.
        // With 増やす or 減らす the を phrase is the counter, so c2 is set and を no longer marks a
        // single-line body.
        if (s.ContainsVerb(ReservedVerbs.カウント))
        {
            s.CountBound = 1;
            if (s.TryFindPhrase((IPParticle)PParticle.へ, out object1))
            {
                s.IsCounterFixed = true;
            }
        }
        else if (s.ContainsVerb(ReservedVerbs.増やす))
        {
            s.CountBound = 1;
            if (s.TryFindPhrase(PParticle.を, out object1))
            {
                s.IsCounterFixed = true;
                c2 = true;
            }
        }
        else if (s.ContainsVerb(ReservedVerbs.減らす))
        {
            s.CountBound = -1;
            if (s.TryFindPhrase(PParticle.を, out object1))
            {
                c2 = true;
                s.IsCounterFixed = true;
            }
        }
        else
        {
            s.CountBound = 0;
            // Without a direction verb, a へ phrase names the counter only when について has not
            // already supplied one. In the each form that counter is not fixed.
            if (object1 == null && s.TryFindPhrase((IPParticle)PParticle.へ, out object1))
            {
                s.IsCounterFixed = !e;
            }
        }

        // Counter type: 長整数 when there is no counter. With a numeric counter, the counter's own
        // type is used. With a non-numeric counter, the type of the 回 or まで value is used if it is
        // numeric, and 整数 otherwise.
        PType? targetPtye = 長整数.TypeDescriptor;

        if (object1 != null)
        {
            if (囲い句.IsEnclosure(object1))
            {
                object1 = PPhrase.GetActual(object1);
            }

            // A declared counter is added to the lexicon so that later tokens in the body
            // recognise the new name.
            if (object1 is 変数宣言句)
            {
                var declaration = ((object1 as 変数宣言句)!);

                startPoint.parser.Lexicon().AddPhrase((ITokenFactory)GetVariableWrapper(declaration.Variable), declaration.Text);
            }
            else if (object1 is 二項演算式)
            {
                ReportParseError("PS-30", "カウンタする変数に式は指定できません。", h, (IStatement)object1);
            }

            s.CountVariable = object1;
            targetPtye = object1.GetPType();

            if (!PType.IsNumber(targetPtye))
            {
                targetPtye = null;
            }
        }

        if (targetPtye == null)
        {
            if (s.LoopCount != null)
            {
                targetPtye = s.LoopCount.GetPType();
            }
            if (s.EndValue != null)
            {
                targetPtye = s.EndValue.GetPType();
            }
            if (targetPtye == null || !PType.IsNumber(targetPtye))
            {
                targetPtye = 整数.TypeDescriptor;
            }
        }

        s.CounterPType = targetPtye;
        // The loop's own scope holds the counter and the body's variables, and is unbound after
        // the body is parsed.
        var lx = new LocalScope(h);
        if (object1 != null)
        {
            // An existing variable gets the counter type when it is fixed, or the array's element
            // type in the each form.
            if (object1 is IVariableToken)
            {
                if (s.IsCounterFixed)
                {
                    ApplyTypeToPhrase(object1, targetPtye);
                }
                else if (e)
                {
                    var type = s.GetElementPType();
                    if (type != null)
                    {
                        ApplyTypeToPhrase(object1, type);
                    }
                }
            }
            else
            {
                var a4 = object1;
                // Any other counter phrase is resolved into a variable in the loop scope and
                // replaced by that variable, both in the header and as CountVariable.
                var variable = ResolveVariableTarget(a4, default(IPhrase)!, false, out object1, lx);
                if (variable != null)
                {
                    if (s.IsCounterFixed)
                    {
                        variable.SetInferredType(targetPtye);
                    }

                    else if (e && s.IterateArray != null)
                    {
                        var retType = s.GetElementPType();

                        if (retType != null)
                        {
                            variable.SetInferredType(retType);
                        }
                    }

                    when.Replace(a4, object1);
                    s.CountVariable = object1;
                }
            }
        }

        if (s.TryFindPhrase(PParticle.から, out item))
        {
            s.InitValue = item;
        }
        else
        {
            s.InitValue = null;
        }

        if (s.TryFindPhrase(PParticle.Create("ずつ"), out item))
        {
            s.Steps = PPhrase.GetActual(item);
            if (s.Steps == null)
            {
                ReportParseError("PS-31", "『～ずつ』を指定してください。", h, (IStatement)s);
            }
        }
        else
        {
            s.Steps = null;
        }
        // With no direction verb, literal integer bounds decide the direction. For example,
        // 1から10まで gives +1, while 10から1まで, or equal bounds, gives −1.
        if (s.CountBound == 0 &&
            s.InitValue != null && 数値字句.TryGetInt(s.InitValue, out var num1) &&
            s.EndValue != null && 数値字句.TryGetInt(s.EndValue, out var num2))
        {
            s.CountBound = num1 < num2 ? 1 : -1;
        }
        s.InnerVariables = lx.variables;
        // A counter that is not fixed is dropped, except in the each form, where CountVariable
        // holds the element variable.
        if (!s.IsCounterFixed && s.ForLoopType != 繰り返し文.ForTypes.Each)
        {
            s.IsCounterFixed = false;
            s.CountVariable = null;
        }
        // ことを or a body given in advance makes the loop a single line. Otherwise a を that names
        // the counter, a missing を, or the each form makes it a block. A plain を with no counter
        // leaves it a single line.
        if (s.HasPhrase(PParticle.Create("ことを")) || actualStatement != null)
        {
            s.IsSingleLine = true;
        }
        else if (c2 || !s.HasPhrase(PParticle.を))
        {
            s.IsSingleLine = false;
        }
        else if (e)
        {
            s.IsSingleLine = false;
        }
        else
        {
            s.IsSingleLine = true;
        }

        // A declared counter is moved out of the outer table into the loop scope under the same
        // name and type, so it is visible only inside the loop.
        if (s.CountVariable is 変数宣言句)
        {
            var variable1 = (s.CountVariable as 変数宣言句)!.Variable;
            h.RemoveVariable(variable1);
            var v2 = lx.AddVariable(variable1.Name, variable1.ValueType, true);
            (s.CountVariable as 変数宣言句)!.SetVariable(v2!);
        }

        var statements = s.Statements;

        if (!s.IsSingleLine)
        {
            var hasEndWord = false;
            // CopyIndentedLines drives the block: zero means loop again, and positive means a line
            // start where the end words are tested. If no end word matches there, the loop repeats
            // without parsing. A negative result hands the line to ParseCodeElements unless a
            // Middle-stage symbol is next.
            while (!startPoint.IsEnd())
            {
                var c = CopyIndentedLines(startPoint, statements);
                if (c == 0)
                {
                    continue;
                }
                if (c > 0)
                {
                    if (MatchesVerb(startPoint, ReservedVerbs.終わり))
                    {
                        hasEndWord = true;
                        break;
                    }
                    else if (TryParseBlockEnd(startPoint, ReservedVerbs.繰り返し終わり, BlockTypes.繰り返し, s, out var lx1))
                    {
                        statements.BlockEnd = lx1;
                        hasEndWord = true;
                        break;
                    }
                    if (!TryParseAndBlockEnd(startPoint, BlockTypes.繰り返し, s, out var lx2))
                    {
                        continue;
                    }

                    hasEndWord = true;
                    statements.BlockEnd = lx2;
                    break;
                }
                if (!startPoint.IsSymbolKind(ParseStage.Middle) && ParseCodeElements(statements, startPoint, lx))
                {
                    continue;
                }
                break;
            }

            // PS-33 is reported only when the block stopped before the end of input without any
            // end word.
            if (!hasEndWord && !startPoint.IsEnd())
            {
                var message = "『繰り返す』に対応する『繰り返し終わり』が不足しています。";
                ReportParseError("PS-33", message, h, (IStatement)s);
            }
        }
        else
        {
            // Without a body given in advance, the single-line body is taken from the ことを phrase,
            // or otherwise the を phrase, when that phrase is a ブロック句.
            if (actualStatement == null)
            {
                var val1 = s.Header as IComplementOwner;
                if (!val1!.TryGetPhrase(PParticle.Create("ことを"), out var item2))
                {
                    var dummy = val1.TryGetPhrase(PParticle.を, out item2);
                }
                if (item2 is ブロック句)
                {
                    actualStatement = (item2 as ブロック句);
                }
            }
            if (actualStatement != null)
            {
                statements.AddRange(actualStatement.Statements);
            }
        }

        lx.UnbindAllVariables();
        lx.NumberInnerVariables();

        // Ends the loop's own scope when its body returned, not the enclosing scope.
        if (lx.IsReturned())
        {
            lx.EndScope(ScopeEnds.ReturnedValue);
        }

        // A prototype sentence's call expression is removed from dynamic-call tracking once it has
        // been consumed as a loop header.
        if (when is IPrototypeSentence)
        {
            UntrackDynamicCall((when as IPrototypeSentence)!.CallExpression!);
        }

        return s;
    }

    /// <summary>
    /// Takes the branch target from the によって or について phrase, then reads cases until 分岐終わり or a
    /// combined block end. Lines before the first case go into the branch's own statements. A case
    /// line lists comma-separated conditions ended by の場合, and その他の場合 starts the default case.
    /// </summary>
    private IStatement ParseBranchStatement(Sentence h, TokenCursor q, IDeclarationScope a)
    {
        if (!h.TryGetPhrase("によって", out var item2) &&
            !h.TryGetPhrase("について", out item2))
        {
            return CreateParseError("PS-40", "分岐文として解釈できませんでした。", (IVariableTable)a, [h]);
        }

        分岐文 s = new 分岐文(item2, h);
        s.Range = item2.Range;
        ICodeElementCollection statements = s.Statements;
        bool flag = false;
        while (!q.IsEnd())
        {
            // A zero result does nothing and loops again. A positive result is a line start where
            // end words and その他の場合 are tested. A negative result is tried as a case header and,
            // failing that, parsed as code.
            var flag2 = CopyIndentedLines(q, statements);
            if (flag2 != 0)
            {
                SwitchCaseBase? switchCaseBase = null;
                if (flag2 > 0)
                {
                    if (TryParseBlockEnd(q, ReservedVerbs.分岐終わり, BlockTypes.分岐, (IStatementContainer)s, out ブロック終了文 ブロック終了文))
                    {
                        flag = true;
                        s.Statements.Add(ブロック終了文);
                        break;
                    }
                    if (TryParseAndBlockEnd(q, BlockTypes.分岐, (IStatementContainer)s, out ブロック終了文))
                    {
                        flag = true;
                        s.Statements.Add(ブロック終了文);
                        break;
                    }
                    // A bare 終わり stops the loop without setting flag, so PS-42 is still reported
                    // unless input has ended.
                    if (MatchesVerb(q, ReservedVerbs.終わり))
                    {
                        break;
                    }
                    if (MatchKeywordSequence(q, Keywords.その他の場合))
                    {
                        switchCaseBase = new SwitchCaseBase(q.GetToken());
                        s.ElseCase = switchCaseBase;
                        s.AddCase(switchCaseBase);
                        statements = switchCaseBase.Statements;
                        q.MoveNext();
                    }

                }
                else
                {
                    var point = q.Clone()!;
                    PhraseCollection phraseCollection = [];
                    // Collects conditions separated by commas. A statement end or a failed
                    // condition rewinds to the start of the line. A following もし stops the
                    // collection so the line can be read as an if statement.
                    while (!q.IsEnd())
                    {
                        if (IsStatementEnd(q))
                        {
                            q.CopyFrom(point);
                            break;
                        }
                        if (q.GetLookahead().IsKeyword(Keywords.もし))
                        {
                            break;
                        }
                        if (!ParseSwitchCondition(q, out var phrase, (IVariableTable)a))
                        {
                            q.CopyFrom(point);
                            break;
                        }
                        phraseCollection.Add(phrase);
                        if (!q.GetLookahead().IsPhrase(PhraseTypes.カンマ字句))
                        {
                            break;
                        }
                        TryCollectTrivia(q, phraseCollection);
                        phraseCollection.Add(q.GetToken());
                        q.MoveNext();
                    }
                    if (q.IsKeyword(Keywords.の場合))
                    {
                        IPhrase item;
                        // Example: "1、2の場合" yields two conditions and a comma token, which are
                        // combined into a カンマ列挙句. A single condition is used on its own.
                        if (phraseCollection.Count > 1)
                        {
                            item = new カンマ列挙句([.. phraseCollection]);
                        }
                        else
                        {
                            item = phraseCollection.GetSinglePhrase();
                        }
                        phraseCollection.Clear();
                        switchCaseBase = new SwitchCase(item, q.GetToken()!);
                    }
                    else
                    {
                        q.CopyFrom(point);
                    }
                    if (q.IsEnd())
                    {
                        break;
                    }
                    if (switchCaseBase != null)
                    {
                        s.AddCase(switchCaseBase);
                        statements = switchCaseBase.Statements;
                        q.MoveNext();
                        // After の場合, the rest of the line is read inline. Sentence ends are
                        // skipped, a newline or comma stops the reading, and every other token is
                        // wrapped in a PS-41 error.
                        while (!q.IsEnd())
                        {
                            if (CopyInlineTokens(q, statements))
                            {
                                continue;
                            }
                            if (q.IsNewLineToken() || q.IsPhrase(PhraseTypes.カンマ字句))
                            {
                                break;
                            }
                            if (IsSentenceEnd(q))
                            {
                                q.MoveNext();
                            }
                            else
                            {
                                switchCaseBase.Statements.Add(CreateParseError("PS-41", "～の場合または他の場合が書かれていません", (IVariableTable)a, [q.GetToken()]));
                                q.MoveNext();
                            }
                        }
                        continue;
                    }
                    // Lines that are not cases are parsed into the current case, or into the
                    // branch's own statements before the first case.
                    if (!ParseCodeElements(statements, q, a))
                    {
                        break;
                    }
                    continue;
                }
            }
        }
        if (!flag && !q.IsEnd())
        {
            ReportParseError("PS-42", "『分岐』に対応する『分岐終わり』がありません。", (IVariableTable)a, s);
        }
        return s;
    }

    /// <summary>
    /// 対象限定文(～について)を解析
    /// </summary>
    private 対象限定文 ParseObjectScopeStatement(実補語句 complement, TokenCursor q, IVariableTable a)
    {
        // The complement's expression is the target object, and the complement and the keyword
        // token after it form the statement header.
        var phrase = complement.Expression!;
        var sq = NewPhraseCollection();
        sq.Add(complement);
        sq.Add(q.GetToken());
        q.MoveNext();

        // An OverloadScope whose scopeType is the target type is used, so names inside the block
        // are resolved against that type.
        var h1 = new OverloadScope(a);

        var targetType = phrase.GetPType();
        h1.scopeType = targetType;

        var visibleMembers = new List<IPEvent>();
        // While the block is parsed, the target type's events are bound as bare names on the
        // cursor. They are unbound after the loop, so the names do not leak into the code that
        // follows.
        if (targetType != null)
        {
            targetType.ListEvents(visibleMembers);
            BindMemberNames(q, visibleMembers);
        }

        var s = new 対象限定文(phrase, sq.ToArray(), h1.variables);
        var statements = s.Statements;
        while (!q.IsEnd())
        {
            // Uses the same CopyIndentedLines protocol as the repeat loop. Zero loops again, and a
            // positive result tests for 終わり or a combined block end.
            var flag = CopyIndentedLines(q, (ICodeElementCollection)statements);
            if (flag == 0)
            {
                continue;
            }
            if (flag > 0)
            {
                if (TryParseBlockEnd(q, ReservedVerbs.終わり, BlockTypes.対象限定, (IStatementContainer)s, out ブロック終了文 ブロック終了文))
                {
                    statements.BlockEnd = ブロック終了文;
                    break;
                }
                if (!TryParseAndBlockEnd(q, BlockTypes.対象限定, (IStatementContainer)s, out ブロック終了文))
                {
                    continue;
                }
                statements.BlockEnd = ブロック終了文;
                break;
            }

            if (!ParseCodeElements(statements, q, h1))
            {
                break;
            }
        }

        if (targetType != null)
        {
            UnbindMemberNames(q, visibleMembers);
        }

        // PS-43 is reported only when no block end was found and parsing stopped before the end of
        // input and before an enclosing end verb.
        if (statements.BlockEnd == null && !q.IsEnd() && !IsEndVerbPhrase(q))
        {
            ReportParseError("PS-43", "『～について』に対応する『終わり』が見つかりません。", a, s);
        }

        h1.NumberInnerVariables();
        return s;
    }
}
