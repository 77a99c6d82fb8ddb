/*
 * Turns token runs into AST nodes for user-defined parameters, statement lists and assignment
 * statements, then pushes inferred types onto the variables involved. The parameter parsers read
 * an optional arrow, type, name and particle in order, and gather every consumed token into a
 * PhraseCollection so the built node keeps its source text. Statement parsing loops over
 * whitespace, sentence-end tokens and statements, and each statement passes through
 * MarkIncompleteStatement before it is stored. Assignment parsing resolves the left side through
 * ResolveReferencedPhrase and ResolveVariableTarget, which may declare variables in the scope, and
 * ApplyAssignedValue and its helpers then merge types between both sides. Types not yet resolvable
 * are queued in pendingFieldTypes, and the NotGenerateCode flag makes these methods skip storing
 * whitespace and sentence-end tokens.
 */
using System.Collections.Generic;
using Parsing;

namespace Torbetix
{
    /// <summary>源からコードを構文解析するクラス</summary>
    public sealed partial class ScriptParser
    {
        /// <summary>
        /// ユーザ定義補語を探索する
        /// </summary>
        private bool ParseParticleParameter(App.Invocation.ParseScope q, TokenCursor r, out Torbetix.Ast.IUserParameter s)
        {
            // s stays null on every false return. t gathers each consumed token in source order so
            // the built node carries its full text. u is the out flag and v is the by-reference
            // flag.
            s = null;
            Torbetix.Ast.PhraseCollection t = new Torbetix.Ast.PhraseCollection();
            bool u = false, v = false;
            bool w;
            // w becomes IsEssential: a leading Done-kind symbol marks the parameter as not
            // essential, and a matching closing symbol is taken after the particle further down.
            if (r.IsSymbolRefKind(ParseStage.Done))
            {
                w = false;
                t.Add(r.GetToken());
                r.MoveNext();
            }
            else
                w = true;
            Torbetix.TypeModel.PType x;
            Torbetix.Ast.IPTypeToken y;
            // An arrow sets the passing mode: a Partial direction later sets IsForOut and a Prefix
            // direction sets IsByRef on the variable; any other direction only keeps the token.
            if (r.IsPhrase(PhraseTypes.矢印字句))
            {
                var z = r.GetToken() as Fragments.ArrowToken; if (z.GetDirection() == LookupMode.Partial)
                    u = true;
                else if (z.GetDirection() == LookupMode.Prefix)
                    v = true;
                t.Add(r.GetToken());
                r.MoveNext();
            }
            // A Pending or Fail symbol here means the bracketed variable starts at once with no
            // type in front, so both the type and its token stay null.
            if (r.IsSymbolRefKind(ParseStage.Pending) || r.IsSymbolRefKind(ParseStage.Fail))
            {
                x = null; y = null;
            }
            else
            {
                // aa remembers the position after the arrow so the pronoun probe and the である check
                // can rewind to it.
                var aa = r.Clone();
                Torbetix.Ast.IdentName ab;
                // A 自分 or これ pronoun directly followed by a particle becomes a receiver
                // complement: "の" gives UserDefaultReceiverComplement and any other particle gives
                // ユーザ主補語定義. Without a particle the cursor returns to aa and the pronoun is read
                // again as a name.
                if (r.IsPhrase(PhraseTypes.自分代名詞字句) || r.IsPhrase(PhraseTypes.これ代名詞字句))
                {
                    var ac = r.GetToken(); t.Add(ac); r.MoveNext();
                    if (r.HasToken<Torbetix.Ast.助詞字句>())
                    {
                        var ad = r.GetToken() as Torbetix.Ast.助詞字句; r.MoveNext(); t.Add(ad);
                        IPParticle ae = ad.ToParticle();
                        Torbetix.Ast.UserParticleParameter af;
                        if (ad.Text == "の")
                            af = new Torbetix.Ast.UserDefaultReceiverComplement(ac.Text, q.Construct(), ae, t.ToArray());
                        else
                            af = new Torbetix.Ast.ユーザ主補語定義(ac.Text, q.Construct(), ae, t.ToArray());
                        af.IsEssential = w;
                        s = af;
                        return true;
                    }
                    r.CopyFrom(aa);
                }
                if (r.IsEnd())
                    return false;
                // The name stops before である and the two procedure keywords so those stay visible
                // to the checks below.
                if (!ParseIdentifierName(r, out ab, ScopeKind.Private, new Keywords[] { Keywords.である, Keywords.手順宣言, Keywords.時の手順 }))
                {
                    ReportParseError("PD-32", "名前として解釈できませんでした。", q, r.GetToken());
                    return false;
                }
                // The form "type である [name] particle": である must be followed by a Pending or Fail
                // symbol, the opener; otherwise the cursor rewinds, the name is re-read in Local
                // scope and false is returned. On success the type token is stored before the である
                // token.
                if (r.IsKeyword(Keywords.である))
                {
                    var ag = r.GetToken(); r.MoveNext();
                    if (!r.IsSymbolRefKind(ParseStage.Pending) && !r.IsSymbolRefKind(ParseStage.Fail))
                    {
                        r.CopyFrom(aa); ParseIdentifierName(r, out ab, ScopeKind.Local, new Keywords[] { Keywords.手順宣言, Keywords.時の手順 }); return false;
                    }
                    y = ResolveTypeToken(ab, q); x = y.ProduireType; t.Add(y); t.Add(ag);
                }
                else
                {
                    // Without である the name alone is the parameter: a procedure keyword right after
                    // it means the name belongs to the procedure header, so false; an empty name
                    // gives PD-33; otherwise a ユーザ形式補語定義 holding just that name is returned.
                    if (IsProcedureKeyword(r))
                        return false;
                    if (string.IsNullOrEmpty(ab.Text)) { ReportParseError("PD-33", "変数名、助詞または補語が指定されていません。", q, r.GetToken()); return false; }
                    s = new Torbetix.Ast.ユーザ形式補語定義(new Torbetix.Ast.IPhrase[] { new Torbetix.Ast.名前句(ab) }); return true;
                }
            }
            // The bracketed part is opener, name or pronoun, optional ": type", closer, then the
            // particle. Getting here without an opener ends in the final else with false.
            if (r.IsSymbolRefKind(ParseStage.Pending) || r.IsSymbolRefKind(ParseStage.Fail))
            {
                var ah = r.GetToken(); t.Add(ah); r.MoveNext(); TryCollectTrivia(r, t);
                Torbetix.Ast.IdentName ai; bool aj;
                // aj records that the bracketed name is a pronoun, which later selects a receiver
                // complement instead of a real complement.
                if (MatchPhraseTypeFollowed(r, PhraseTypes.自分代名詞字句) || MatchPhraseTypeFollowed(r, PhraseTypes.これ代名詞字句))
                { aj = true; ai = new Torbetix.Ast.IdentName(r.GetToken().Text, r.GetToken().Range); r.MoveNext(); }
                else if (ParseIdentifierName(r, out ai, ScopeKind.Shared))
                    aj = false;
                else
                { ReportParseError("PD-34", "変数名として解釈できませんでした。", q, r.GetToken()); return false; }
                // A Prefix arrow sets IsByRef and a Partial arrow sets IsForOut, as in
                // ParseSingleParameter.
                var ak = new Torbetix.Ast.PArgVariable(ai.Name, x, null); if (v) ak.IsByRef = v; if (u) ak.IsForOut = u;
                t.Add(new Torbetix.Ast.変数字句(ak, ai.Text, ai.Range));
                // A type after a colon overrides any type given before である, and SetStaticType
                // fixes it on the variable.
                if (r.IsPhrase(PhraseTypes.コロン字句))
                {
                    t.Add(r.GetToken()); r.MoveNext(); TryCollectTrivia(r, t);
                    if (!ParseTypeReference(r, q, true, out y))
                        return false;
                    t.Add(y); x = y.ProduireType; ak.SetStaticType(x);
                }
                // The closer is checked with IsSymbolKind, unlike the opener's IsSymbolRefKind; a
                // missing closer gives PD-35.
                if (!r.IsSymbolKind(ParseStage.Pending) && !r.IsSymbolKind(ParseStage.Fail))
                {
                    ReportParseError("PD-35", "]または】が不足しています。", q, r.GetToken()); return false;
                }
                var al = r.GetToken(); t.Add(al);
                // A type written in the source but not yet resolvable is queued with its text, so
                // the variable can be typed once all types are known.
                if (y != null && y.ProduireType == null)
                    pendingFieldTypes.Add(new DeferredTypeBinding(ak, y.ActualText, q));
                r.MoveNext();
                // A statement end right after the closer means no particle was written, reported
                // as PD-36.
                if (IsStatementEnd(r.GetLookahead()))
                {
                    ReportParseError("PD-36", "助詞が指定されていません。", q, r.GetToken()); return false;
                }
                Torbetix.Ast.助詞字句 am; IPParticle an;
                // Particles come in three forms: a single の that LookAheadGenitive confirms is
                // followed by a name and a procedure keyword, a run of particle-like tokens, or
                // any identifier, where a quoted one becomes an enclosed particle 囲い助詞字句.
                if (LookAheadGenitive(r))                                                           /* 助詞認識 */
                {
                    am = r.GetToken() as Torbetix.Ast.助詞字句;
                    if (am == null)
                        am = new Torbetix.Ast.助詞字句(r.GetToken().Text, r.GetToken().Range);
                    r.MoveNext();
                }
                else if (r.HasToken<Torbetix.Ast.助詞字句>() || r.IsPhrase(PhraseTypes.連体詞の字句))
                {
                    var ao = new Torbetix.Ast.PhraseCollection();
                    // Hiragana and 連体詞の pieces are read as identifiers; if a procedure keyword
                    // follows such a piece, the cursor is restored and the piece is left to the
                    // procedure name. が is accepted only as the first piece.
                    while (r.IsPhrase(PhraseTypes.ひらがな字句) || r.IsPhrase(PhraseTypes.連体詞の字句) || r.IsPhrase(PhraseTypes.助詞字句) || r.IsPhrase(PhraseTypes.と助詞) || ((ao.Count == 0 && r.IsPhrase(PhraseTypes.が助詞)) || r.IsKeyword(Keywords.は助詞)) && !LookAheadGenitive(r))
                    {
                        if (r.IsPhrase(PhraseTypes.連体詞の字句) || r.IsPhrase(PhraseTypes.ひらがな字句))
                        {
                            var ap = r.Clone(); Torbetix.Ast.IdentName aq;
                            if (ParseIdentifierName(r, out aq, ScopeKind.Global, new Keywords[] { Keywords.手順宣言, Keywords.時の手順 }))
                            {
                                if (IsProcedureKeyword(r))
                                {
                                    r.CopyFrom(ap); break;
                                }
                            }
                            ao.Add(new Torbetix.Ast.助詞字句(aq.Text, aq.Range));
                        }
                        else
                        {
                            ao.Add(r.GetToken()); r.MoveNext();
                        }
                    }
                    // An empty run means nothing particle-like could be taken, so the parameter
                    // fails; otherwise the pieces are joined into one 助詞字句.
                    if (ao.Count == 0)
                        return false;
                    am = new Torbetix.Ast.助詞字句(ao.ToArray());
                }
                else if (ParseIdentifierName(r, out ai, ScopeKind.Global, new Keywords[] { Keywords.手順宣言, Keywords.時の手順 }))        /* 囲い助詞 */
                {
                    if (ai is Torbetix.Ast.QuotedIdentName)
                        am = new Torbetix.Ast.囲い助詞字句(ai.Name, ai.Text, ai.Range);
                    else
                        am = new Torbetix.Ast.助詞字句(ai.Text, ai.Range);
                }
                else
                {
                    return false;
                }
                // A particle must be followed by more header text; a procedure keyword or
                // statement end right after it makes the whole parameter fail.
                if (IsProcedureKeyword(r))
                    return false;
                if (IsStatementEnd(r.GetLookahead()))
                    return false;
                t.Add(am);
                // Only a parameter opened with a Done-kind symbol takes a closing Done-kind symbol
                // here, and that closer is optional.
                if (!w)
                {
                    if (r.IsSymbolKind(ParseStage.Done))
                    {
                        t.Add(r.GetToken()); r.MoveNext();
                    }
                }
                an = am.ToParticle();
                // The node depends on the pronoun flag and the particle text: pronouns give
                // receiver complements named after the pronoun, "の" on a plain name gives
                // UserDefaultComplement, and other particles go through ユーザ実補語定義.CreateComplement.
                // IsEssential is set on every result except UserDefaultComplement.
                if (aj)
                {
                    Torbetix.Ast.UserParticleParameter ar;
                    if (am.Text == "の")
                        ar = new Torbetix.Ast.UserDefaultReceiverComplement(ak.Name, q.Construct(), an, t.ToArray());
                    else
                        ar = new Torbetix.Ast.ユーザ主補語定義(ak.Name, q.Construct(), an, t.ToArray());
                    ar.IsEssential = w; s = ar;
                }
                else if (am.Text == "の")
                    s = new Torbetix.Ast.UserDefaultComplement(ak, t.ToArray());
                else
                {
                    var @as = Torbetix.Ast.ユーザ実補語定義.CreateComplement(ak, an, t.ToArray());
                    @as.IsEssential = w; s = @as;
                }
            }
            else
                return false;
            return true;
        }
        /// <summary>
        /// Reports whether the current 連体詞の token is the particle itself: a name must parse right
        /// after it and a procedure keyword must follow that name. All reading happens on a clone,
        /// so the caller's cursor never moves.
        /// </summary>
        private bool LookAheadGenitive(TokenCursor q)
        {
            if (!q.IsPhrase(PhraseTypes.連体詞の字句))
                return false;
            var r = q.Clone();
            r.MoveNext();
            Torbetix.Ast.IdentName s;
            if (!ParseIdentifierName(r, out s, ScopeKind.Global, new Keywords[] { Keywords.手順宣言, Keywords.時の手順 }))
                return false;
            return IsProcedureKeyword(r);
        }
        /// <summary>
        /// ユーザ定義実補語を探索する。r.C()はあらかじめ作っておく
        /// </summary>
        private bool ParseSingleParameter(App.Invocation.ParseScope q, TokenCursor r, int s, out Torbetix.Ast.IUserParameter t)
        {
            // v is the out flag and w the by-reference flag, set by a Partial or Prefix arrow as
            // in ParseParticleParameter.
            var u = new Torbetix.Ast.PhraseCollection(); bool v = false, w = false; if (r.IsPhrase(PhraseTypes.矢印字句))
            {
                var ae = r.GetToken() as Fragments.ArrowToken;
                if (ae.GetDirection() == LookupMode.Partial)
                    v = true;
                else if (ae.GetDirection() == LookupMode.Prefix)
                    w = true;
                u.Add(r.GetToken()); r.MoveNext();
            }
            // y marks the start of the name so the fallback branch below can rewind and re-read it
            // in Shared scope.
            var y = r.Clone();
            Torbetix.Ast.IdentName x;
            // A type reference is tried first and a Local name only if that fails; if both fail, t
            // is null and false is returned.
            if (ParseTypeReference(r, q, false, out Torbetix.Ast.IPTypeToken z))
                x = null;
            else if (!ParseIdentifierName(r, out x, ScopeKind.Local, new Keywords[] { Keywords.である }))
            {
                t = null; return false;
            }
            Torbetix.TypeModel.PType aa = null;
            var ab = new Torbetix.Ast.PhraseCollection();
            // "type である name": the text read first becomes a type token, then the variable name
            // follows. An unresolved type is queued with the variable name for later binding.
            if (r.IsKeyword(Keywords.である))
            {
                var ac = ResolveTypeToken(x, q); u.Add(ac); aa = ac.ProduireType;
                u.Add(r.GetToken()); r.MoveNext();
                if (!ParseIdentifierName(r, out x, ScopeKind.Local, new Keywords[] { Keywords.である }))
                {
                    t = null; return false;
                }
                if (ac != null && ac.ProduireType == null)
                    pendingFieldTypes.Add(new DeferredTypeBinding(ac, x.Name, q));
            }
            else if (r.IsPhrase(PhraseTypes.コロン字句))
            {
                // "name : type": the colon and type go into the separate collection ab so they can
                // be appended after the variable token and keep source order. If the type does not
                // parse, the variable stays untyped.
                ab.Add(r.GetToken()); r.MoveNext(); TryCollectTrivia(r, ab);
                Torbetix.Ast.IPTypeToken ad;
                if (ParseTypeReference(r, q, true, out ad))
                {
                    aa = ad.ProduireType; ab.Add(ad);
                }
            }
            else
            {
                // With neither form, the name is read again from y in Shared scope, so the earlier
                // Local-scope read served only to look ahead.
                r.CopyFrom(y); ParseIdentifierName(r, out x, ScopeKind.Shared, new Keywords[] { Keywords.である });
            }
            // aa stays null when no type was written or the type is unresolved, which leaves the
            // variable to later inference by the Apply methods.
            var ag = new Torbetix.Ast.PArgVariable(x.Name, aa, null);
            if (w) ag.IsByRef = w;
            if (v) ag.IsForOut = v;
            u.Add(new Torbetix.Ast.変数字句(ag, x.Text, x.Range));
            if (ab.Count > 0)
                u.AddRange(ab);
            // s is passed unchanged to UserSingleParameter, and Variable is assigned again on the
            // result after construction.
            var ah = new Torbetix.Ast.UserSingleParameter(ag, s, u.ToArray());
            ah.Variable = ag;
            t = ah;
            return true;
        }
        /// <summary>
        /// ステートメントの集合を構文解析し、構文木に追加する。
        /// </summary>
        private bool ParseCodeElements(Torbetix.Ast.ICodeElementCollection q, TokenCursor r, Bindings.IDeclarationScope s)
        {
            // The first statement is parsed before the loop, and its failure fails the whole list.
            // Parsing then continues on the same line; a newline or an else keyword ahead ends the
            // list without being consumed.
            if (!ParseStatement(q, r, s))
                return false;
            while (!r.IsEnd())
            {
                // CopyInlineTokens returns true after consuming whitespace, so the loop re-checks
                // from the next real token.
                if (!CopyInlineTokens(r, q))
                {
                    if (r.IsNewLineToken() || IsElseKeyword(r.GetLookahead()))
                        break;
                    // Sentence-end tokens are stored unless NotGenerateCode is set, but they are
                    // consumed either way.
                    if (IsSentenceEnd(r))
                    {
                        if (!NotGenerateCode)
                            q.Add(r.GetToken());
                        r.MoveNext();
                    }
                    else
                    {
                        // A TerminalToken, an end verb phrase or a Middle-kind symbol closes the
                        // enclosing construct and is left for the caller.
                        if (r.HasToken<TerminalToken>() || IsEndVerbPhrase(r) || r.IsSymbolKind(ParseStage.Middle))
                            break;
                        if (!ParseStatement(q, r, s))
                            return false;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// ステートメントの集合を構文解析し、構文木に追加する。
        /// </summary>
        private void ParseStatements(Torbetix.Ast.StatementCollection q, TokenCursor r, Bindings.IDeclarationScope s)
        {
            // Unlike ParseCodeElements this crosses lines: CopyIndentedLines consumes blank lines
            // and indentation, and only a Middle-kind symbol or the end of input stops the loop.
            // The result of ParseStatement is not checked here.
            while (!r.IsEnd())
            {
                if (CopyIndentedLines(r, q) == -1)
                {
                    if (IsSentenceEnd(r))
                    {
                        if (!NotGenerateCode)
                            q.Add(r.GetToken());
                        r.MoveNext();
                    }
                    else
                    {
                        if (r.IsSymbolKind(ParseStage.Middle))
                            break;
                        ParseStatement(q, r, s);
                    }
                }
            }
        }
        private bool ParseStatement(Torbetix.Ast.ICodeElementCollection q, TokenCursor r, Bindings.IDeclarationScope s)
        {
            // Blank positions succeed without adding anything. t keeps the start position for
            // MarkIncompleteStatement.
            if (r.IsNewLineToken() || IsSentenceEnd(r))
                return true; int t = r.GetPosition(); Torbetix.Ast.IStatement u;
            // If and exception-watch blocks get their own parsers; a closing or continuation
            // keyword with no opener becomes a PS-01 error covering the rest, and everything else
            // goes to the general ParseStatement(r, s).
            if (r.TryKeyword(Keywords.もし))
                u = ParseIfStatement(r, s);
            else if (MatchKeywordSequence(r, Keywords.例外監視))
                u = ParseWatchStatement(r, s);
            else if (MatchesVerb(r, ReservedVerbs.もし終わり) || MatchKeywordSequence(r, Keywords.他なら) || MatchKeywordSequence(r, Keywords.でなければ) || MatchKeywordSequence(r, Keywords.そして) || MatchesVerb(r, ReservedVerbs.繰り返し終わり) || MatchesVerb(r, ReservedVerbs.監視終わり))
                u = ParseErrorToEnd(r, r, "PS-01", r.GetToken().Text + "に対応する始まりがありません。", (App.Invocation.IVariableTable)s);
            else
                u = null;
            if (u == null)
                u = ParseStatement(r, s);
            if (u == null)
                return false;
            // The node is added only after MarkIncompleteStatement, which may replace it with a
            // wrapper.
            MarkIncompleteStatement(r, t, ref u); q.Add(u);
            return true;
        }
        /// <summary>
        /// Compares the raw source slice from start position r to the cursor with the statement's
        /// own Text; when the hash codes differ, the statement is wrapped in
        /// GenerateIncompleteStatement holding that slice. Equal hash codes count as equal text.
        /// Nothing happens when NotGenerateCode is set.
        /// </summary>
        private void MarkIncompleteStatement(TokenCursor q, int r, ref Torbetix.Ast.IStatement s)
        {
            if (NotGenerateCode)
                return;
            var t = q.sourceText.Substring(r, q.GetPosition() - r);
            if (t.GetHashCode() != s.Text.GetHashCode())
                s = new Torbetix.Ast.GenerateIncompleteStatement(t, s);
        }
        /// <summary>
        /// Consumes a run of whitespace tokens and returns true, or returns false without moving
        /// when the cursor is not on whitespace. Tokens are stored in r only when code is
        /// generated, and the run also ends when MoveNext reports the end of input.
        /// </summary>
        private bool CopyInlineTokens(TokenCursor q, Torbetix.Ast.ICodeElementCollection r)
        {
            if (!q.IsWhiteSpaceToken())
                return false;
            if (NotGenerateCode)
            {
                do
                {
                    if (!q.MoveNext())
                        break;
                }
                while (q.IsWhiteSpaceToken());
            }
            else
            {
                do
                {
                    if (q.IsPhrase(PhraseTypes.空白字句))
                    {
                        r.Add(q.GetToken());
                        if (!q.MoveNext())
                            break;
                    }
                    else
                    {
                        r.Add(q.GetToken()); if (!q.MoveNext())
                            break;
                    }
                }
                while (q.IsWhiteSpaceToken());
            }
            return true;
        }
        /// <summary>
        /// Consumes mixed whitespace and newline tokens and returns how many newlines it passed, or
        /// -1 without moving when the cursor is on neither. Example: newline, spaces, newline, then
        /// a statement yields 2 and stores newline, indent, newline. A run of whitespace only
        /// yields 0.
        /// </summary>
        private int CopyIndentedLines(TokenCursor q, Torbetix.Ast.ICodeElementCollection r)
        {
            if (!q.IsWhiteSpaceToken() && !q.IsNewLineToken())
                return -1; int s = 0;
            if (NotGenerateCode)
            {
                do
                {
                    if (q.IsNewLineToken())
                        ++s;
                    if (!q.MoveNext()) break;
                }
                while (q.IsWhiteSpaceToken() || q.IsNewLineToken());
            }
            else
            {
                do
                {
                    if (q.IsNewLineToken())
                    {
                        ++s;
                        r.Add(q.GetToken());
                        if (!q.MoveNext())
                            break;
                        // Whitespace right after a newline is indentation, so it is wrapped as
                        // インデント空白 rather than stored as plain 空白字句.
                        if (q.IsPhrase(PhraseTypes.空白字句))
                        {
                            r.Add(new Torbetix.Ast.インデント空白(q.GetToken() as Torbetix.Ast.空白字句));
                            q.MoveNext();
                        }
                    }
                    else
                    {
                        if (q.IsPhrase(PhraseTypes.空白字句))
                        {
                            r.Add(q.GetToken());
                            if (!q.MoveNext())
                                break;
                        }
                        else
                        {
                            r.Add(q.GetToken()); if (!q.MoveNext())
                                break;
                        }
                    }
                }
                while (q.IsWhiteSpaceToken() || q.IsNewLineToken());
            }
            return s;
        }
        /// <summary>
        /// 代入文の初期形を作る。
        /// </summary>
        /// <returns>変数宣言文、代入文、再代入文</returns>
        private Torbetix.Ast.IStatement ParseAssignmentStatement(PhraseStack q, TokenCursor r, App.Invocation.IVariableTable s)
        {
            // The left side comes from the phrase stack; every consumed token is gathered in t in
            // source order, and a missing left side returns null.
            Torbetix.Ast.PhraseCollection t = NewPhraseCollection();
            Torbetix.Ast.IPhrase u = TakeLeadingPhrase(q, t);
            if (u == null)
                return null;
            // y keeps the unwrapped original so that, if ResolveReferencedPhrase substitutes u,
            // the old phrase can be swapped out of t.
            var y = Torbetix.Ast.PPhrase.GetActual(u);
            ResolveReferencedPhrase(s, ref u);
            if (y != u) t.ReplacePhrase(y, u);
            TryCollectTrivia(r, t);
            // The operator token is added whatever TryParseOperator returns.
            TryParseOperator(r, out Torbetix.Ast.Token aa); t.Add(aa);
            CollectPhrasesUntilSeparator(r, t);
            Torbetix.Ast.IStatement z;
            // An end verb phrase right after the operator gives a 代入文 with no value.
            if (IsEndVerbPhrase(r))
            {
                z = new Torbetix.Ast.代入文(u, null, t.ToArray());
                return z;
            }
            // ab marks the start of the right side so error phrases cover the text from there to
            // the end.
            TokenCursor ab = r.Clone();
            Torbetix.Ast.IPhrase ac;
            if (IsStatementEnd(r))
                ac = null;
            else if (!ParseCallPhrase(r, out ac, s, false))
                ac = ParseErrorToEnd(r, ab, "PS-02", "式として解釈できませんでした。", s);
            // The statement kind is chosen in order: a constant left side gives PE-18; a right
            // side ending in the copula で declares a variable; a following とする gives a
            // process-and-assign statement; leftover tokens before the end become a PS-03 error
            // inside a process-and-assign statement; otherwise a plain 代入文.
            if (u is Torbetix.Ast.IConstantPhrase)
            {
                t.Add(ac);
                z = CreateParseError("PE-18", Torbetix.Ast.ParseErrorPhrase.ConstAssignmentError, s, t.ToArray());
            }
            else if (ac is Torbetix.Ast.実補語句 && (ac as Torbetix.Ast.実補語句).Particle is Fragments.CopulaDeToken)
            {
                // In the で form the inner expression is the value. An existing declaration or
                // local variable is reused; otherwise ResolveVariableTarget declares one typed
                // from that expression, and its phrase, possibly an error phrase, replaces u in t.
                var ad = (ac as Torbetix.Ast.実補語句).Expression;
                t.Add(ac);
                Torbetix.Ast.PVariable ae;
                if (u is Torbetix.Ast.変数宣言句)
                    ae = (u as Torbetix.Ast.変数宣言句).Variable;
                else if (u is Torbetix.Ast.変数字句 && (u as Torbetix.Ast.変数字句).Variable.Kind == Torbetix.Ast.VariableKind.Local)
                    ae = (u as Torbetix.Ast.変数字句).Variable;
                else
                {
                    var af = ResolveVariableTarget(u, ad, true, out Torbetix.Ast.IPhrase ag, s);
                    t.ReplacePhrase(u, ag);
                    ae = af;
                }
                if (ae != null)
                    z = new Torbetix.Ast.変数宣言句(ae, t.ToArray());
                else
                    z = new Torbetix.Ast.代入文(u, ad, t.ToArray());
            }
            else if (r.IsKeyword(Keywords.とする))
            {
                t.Add(ac);
                Torbetix.Ast.IPhrase ah = null;
                var ai = ac;
                // A phrase container is regrouped as a Sentence; its "であり" phrase, when present,
                // becomes the type source for declaring the target, and the sentence replaces the
                // value.
                if (ac is Torbetix.Ast.IPhraseContainer)
                {
                    var aj = Torbetix.Ast.Sentence.CreateFromPhrases((ac as Torbetix.Ast.IPhraseContainer).Phrases, s);
                    if (aj != null)
                    {
                        aj?.TryGetPhrase("であり", out ah);
                        ai = aj;
                    }
                }
                t.Add(r.GetToken()); r.MoveNext();
                // A target that is not yet a variable token is declared here; u itself stays in
                // the statement while t receives the resolved phrase.
                if (!(u is Torbetix.Ast.IVariableToken))
                {
                    ResolveVariableTarget(u, ah, true, out Torbetix.Ast.IPhrase ag, s);
                    t.ReplacePhrase(u, ag);
                }
                z = new Torbetix.Ast.ProcessAndAssignStatement(u, ai, t.ToArray());
                if (u is Torbetix.Ast.IItReferedPhrase)
                    MarkPhraseReferred(s, u as Torbetix.Ast.IItReferedPhrase);
            }
            else if (!IsStatementEnd(r.GetLookahead()))
            {
                var ak = ParseErrorToEnd(r, ab, "PS-03", "式として解釈できませんでした。", s);
                t.Add(ak);
                z = new Torbetix.Ast.ProcessAndAssignStatement(u, ak, t.ToArray());
            }
            else
            {
                t.Add(ac);
                z = new Torbetix.Ast.代入文(u, ac, t.ToArray());
            }
            // Type propagation uses ac even when a PS-03 error phrase was built, and the value's
            // type is registered with the current file's references.
            if (ac != null)
            {
                ApplyAssignedValue(u, ac);
                var al = ac.GetPType();
                if (al != null)
                    s.CurrentFile().References.AddVerbs(al);
                var am = u as Torbetix.Ast.IAssignablePhrase;
                if (am != null)
                    CheckAssignablePhrase(am, ac, s);
            }
            return z;
        }
        /// <summary>
        /// A type member name is kept when it matches the current construct, or when its declaring
        /// type is not the global class and the scope contains the member; anything else becomes a
        /// variable phrase or error phrase via ResolveVariableTarget with no type hint.
        /// </summary>
        private Torbetix.Ast.IPhrase ResolveMemberPhrase(Torbetix.Ast.IPhrase q, App.Invocation.IVariableTable r)
        {
            Torbetix.Ast.IPhrase s;
            if (q is Torbetix.Ast.種類メンバ名字句)
            {
                var t = q as Torbetix.Ast.種類メンバ名字句;
                if (t.MatchesConstruct(r.Construct()))
                    return t;
                else if (!t.MemberInfo.DeclaringType.IsGlobalClass && r.ContainsMember(t.MemberInfo))
                    return t;
            }
            ResolveVariableTarget(q, null, false, out s, r);
            return s;
        }
        private Torbetix.Ast.PVariable ResolveVariableTarget(Torbetix.Ast.IPhrase q, Torbetix.Ast.IPhrase r, bool s, out Torbetix.Ast.IPhrase t, App.Invocation.IVariableTable u)
        {
            // Expressions (PD-37) and constants (PD-38) cannot be targets; 実補語句, literals and
            // object access phrases skip this check.
            if (!(q is Torbetix.Ast.実補語句) && !(q is Torbetix.Ast.ILiteralPhrase) && q.PhraseType != PhraseTypes.ObjectAccess)
            {
                if (q is Torbetix.Ast.IExpressionPhrase || q is Torbetix.Ast.二項演算式)
                {
                    string x = "変数名を書くべき所に、式が書かれています。";
                    t = CreateParseError("PD-37", x, u, new Torbetix.Ast.IPhrase[] { q });
                    return null;
                }
                else if (q is Torbetix.Ast.IConstantPhrase && !(q is Torbetix.Ast.実補語句))
                {
                    string x = "変数名を書くべき所に、定数が書かれています。";
                    t = CreateParseError("PD-38", x, u, new Torbetix.Ast.IPhrase[] { q });
                    return null;
                }
            }
            // The type comes from the hint phrase r, which may be null; s is passed through to
            // AddVariable.
            var y = ResolvePType(r, u.CurrentFile());
            var w = u.AddVariable(q.ActualText.Trim(), y, s);
            // AddVariable returns null when the name cannot be added; an unknown word may then
            // reuse a variable found by TryGetVariable3, and any other phrase gets PD-39. On an
            // error t is the error phrase and null is returned.
            if (w == null)
            {
                if (!(q is Torbetix.Ast.未知語字句) || !u.TryGetVariable3(q.ActualText, out w))
                {
                    string x = "変数『" + q.ActualText + "』は、すでに宣言されているか、宣言する前に代入文されています。";
                    t = CreateParseError("PD-39", x, u, new Torbetix.Ast.IPhrase[] { q });
                    return null;
                }
            }
            t = new Torbetix.Ast.変数字句(w, q.ActualText, q.Range);
            // A double-quoted phrase records the variable through IsEnclosure and stays the
            // result, so t is not a 変数字句 in that case.
            if (q is Torbetix.Ast.DoubleQuotedPhrase)
            {
                (q as Torbetix.Ast.DoubleQuotedPhrase).IsEnclosure(t as Torbetix.Ast.変数字句);
                t = q;
            }
            return w;
        }
        /// <summary>
        /// Finds the variable that r refers to, declaring it when needed, and may replace r.
        /// Variables are created here only for unknown function names, members after 自分 that the
        /// construct lacks, and unknown object-access receivers.
        /// </summary>
        private void ResolveReferencedPhrase(App.Invocation.IVariableTable q, ref Torbetix.Ast.IPhrase r)
        {
            Torbetix.Ast.PVariable s = null;
            var t = Torbetix.Ast.PPhrase.GetActual(r);
            if (t is Torbetix.Ast.IVariableToken)
                s = (t as Torbetix.Ast.IVariableToken).Variable;
            else if (r is Torbetix.Ast.主序数詞句)
            {
                Torbetix.Ast.IPhrase u = (r as Torbetix.Ast.主序数詞句).ReceiverPhrase;
                if (u is Torbetix.Ast.IVariableToken)
                    s = (u as Torbetix.Ast.IVariableToken).Variable;
            }
            else if (r is Torbetix.Ast.FunctionStyleBasePhrase)
            {
                var v = r as Torbetix.Ast.FunctionStyleBasePhrase;
                if (v.FunctionName is Torbetix.Ast.IUnknownToken)
                {
                    s = ResolveVariableTarget(v.FunctionName, null, false, out Torbetix.Ast.IPhrase w, q);
                    Torbetix.Ast.IPhrase x = v.FunctionName;
                    v.FunctionName = w;
                    Torbetix.Ast.PPhrase.Replace(v.Phrases, x, v.FunctionName);
                }
            }
            else if (r is Torbetix.Ast.ObjectAccessPhrase)
            {
                var y = r as Torbetix.Ast.ObjectAccessPhrase;
                if (y.ReceiverPhrase is Torbetix.Ast.自分代名詞字句)
                {
                    Torbetix.TypeModel.IPMemberInfo z;
                    if (!q.Construct().TryGetMemberInfo(y.MemberPhrase.ActualText, out z))
                        s = ResolveVariableTarget(y.MemberPhrase, null, false, out Torbetix.Ast.IPhrase aa, q);
                }
                else if (y.ReceiverPhrase is Torbetix.Ast.IUnknownToken)
                    q.AddVariable(y.ReceiverPhrase.ActualText, null, false);
            }
            else if (r is Torbetix.Ast.IPhraseContainer)
            {
                // A container with exactly one phrase is unwrapped; r becomes that phrase and
                // resolution restarts on it.
                var ab = r as Torbetix.Ast.IPhraseContainer;
                if (ab.Phrases.Length == 1)
                {
                    r = ab.Phrases[0];
                    ResolveReferencedPhrase(q, ref r);
                    return;
                }
            }
            // With no variable found, non-expressions, 実補語句 and literals are resolved as member or
            // variable names, and r is replaced by the result for the unwrapped phrase t.
            if (s == null && t != null)
            {
                if (!(t is Torbetix.Ast.IExpressionPhrase) || t is Torbetix.Ast.実補語句)
                    r = ResolveMemberPhrase(t, q);
                else if (t is Torbetix.Ast.ILiteralPhrase)
                    r = ResolveMemberPhrase(t, q);
            }
        }
        /// <summary>
        /// 変数を含むステートメントを作成する
        /// </summary>
        private Torbetix.Ast.IStatement ParseSimpleAssignment(PhraseStack q, TokenCursor r, App.Invocation.IVariableTable s)
        {
            // Same shape as ParseAssignmentStatement with one fixed form: left side, one operator
            // token taken as is, then a right side that must reach the statement end, otherwise
            // PS-04 covers the text from y.
            Torbetix.Ast.PhraseCollection t = NewPhraseCollection();
            Torbetix.Ast.IPhrase u = TakeLeadingPhrase(q, t);
            if (u == null)
                return null;
            Torbetix.Ast.IPhrase v = u;
            ResolveReferencedPhrase(s, ref u);
            if (v != u) t.ReplacePhrase(v, u);
            TryCollectTrivia(r, t);
            var w = r.GetToken(); t.Add(w); r.MoveNext();
            TryCollectTrivia(r, t);
            Torbetix.Ast.IPhrase x;
            if (IsStatementEnd(r))
                x = null;
            else
            {
                var y = r.Clone(); if (!ParseCallPhrase(r, out x, s, false) || !IsStatementEnd(r.GetLookahead()))
                    x = ParseErrorToEnd(r, y, "PS-04", "式として解釈できませんでした。", s);
                t.Add(x);
            }
            // A constant target makes the whole statement the PE-19 error; type propagation runs
            // only for a non-null value.
            if (u is Torbetix.Ast.IConstantPhrase)
                return CreateParseError("PE-19", Torbetix.Ast.ParseErrorPhrase.ConstAssignmentError, s, t.ToArray());
            var z = new Torbetix.Ast.代入文(u, x, t.ToArray());
            if (x != null)
            {
                ApplyAssignedValue(u, x);
                var aa = x.GetPType();
                if (aa != null)
                    s.CurrentFile().References.AddVerbs(aa);
                var ab = u as Torbetix.Ast.IAssignablePhrase;
                if (ab != null)
                    CheckAssignablePhrase(ab, x, s);
            }
            return z;
        }
        /// <summary>
        /// 右辺を用いて変数宣言する
        /// </summary>
        private void ApplyInitialValueType(Torbetix.Ast.PVariable q, Torbetix.Ast.IPhrase r)
        {
            // An empty 無字句 value leaves the variable untouched. For an array literal, the
            // variable's resulting array type is copied onto the literal.
            r = Torbetix.Ast.PPhrase.GetActual(r);
            if (r.PhraseType == PhraseTypes.無字句) return;
            ApplyValueType(q, r.GetPType());
            if (q is Torbetix.Ast.フィールド変数定義)
                (q as Torbetix.Ast.フィールド変数定義).HasInitialValue = true;
            if (r is Torbetix.Ast.配列句)
            {
                var s = r as Torbetix.Ast.配列句;
                var t = q.ValueType;
                if (t is Torbetix.TypeModel.PTypeArray)
                    s.SetArrayType(t as Torbetix.TypeModel.PTypeArray);
            }
            if (q is Torbetix.Ast.フィールド変数定義)
                (q as Torbetix.Ast.フィールド変数定義).HasInitialValue = true;
        }
        private void ApplyValueType(Torbetix.Ast.PVariable q, Torbetix.TypeModel.PType r)
        {
            // Only Dynamic variables are inferred. One with no type and no assigned type takes r
            // as is, even null; a null r sets the inferred type of a type-assigned variable to
            // null; otherwise r is merged with the current ValueType through MergeType.
            if (q != null && q.GetTypingMode() == Torbetix.Ast.TypingMode.Dynamic)
                if (null == q.ValueType && !q.IsTypeAssigned())
                    q.SetInferredType(r);
                else
                {
                    if (r == null)
                    {
                        if (q.IsTypeAssigned())
                            q.SetInferredType(null);
                    }
                    else
                        q.SetInferredType(Torbetix.TypeModel.PType.MergeType(r, q.ValueType));
                }
        }
        /// <summary>
        /// 右辺を用いて変数宣言する
        /// </summary>
        private void ApplyAssignedValue(Torbetix.Ast.IPhrase q, Torbetix.Ast.IPhrase r)
        {
            // The left side takes the value's type first. When the value is a parameter variable
            // (PArgVariable), types also flow backward: the left side's type after that step is
            // offered to the parameter through ApplyArgumentType.
            r = Torbetix.Ast.PPhrase.GetActual(r);
            if (r == null)
                return;
            if (r.PhraseType == PhraseTypes.無字句) return;
            ApplyTypeToPhrase(q, r.GetPType());
            if (r is Torbetix.Ast.IVariableToken)
            {
                var s = (r as Torbetix.Ast.IVariableToken).Variable;
                if (s is Torbetix.Ast.PArgVariable)
                {
                    var t = q.GetPType();
                    if (t != null)
                        ApplyArgumentType(s, t);
                }
            }
            else if (q is Torbetix.Ast.変数宣言句)
            {
                // A field declaration receiving a value that is not a variable is marked as having
                // an initial value.
                var s = (q as Torbetix.Ast.変数宣言句).Variable as Torbetix.Ast.フィールド変数定義;
                if (s != null)
                    s.HasInitialValue = true;
            }
        }
        private void ApplyTypeToPhrase(Torbetix.Ast.IPhrase q, Torbetix.TypeModel.PType r)
        {
            // Four target shapes get a type: plain variables directly; indexer and ordinal access
            // by inferring the container variable from index and value; and a function-style
            // access whose name is a variable and whose parameter has the 文字列 type, which makes
            // that variable a 辞書.
            if (q is Torbetix.Ast.IVariableToken)
            {
                ApplyValueType((q as Torbetix.Ast.IVariableToken).Variable, r);
                return;
            }
            else if (q is Torbetix.Ast.MathIndexerAccessPhrase)
            {
                Torbetix.Ast.MathIndexerAccessPhrase s = q as Torbetix.Ast.MathIndexerAccessPhrase;
                InferVariableTypeFromValue(s.FunctionName, s.ParameterPhrase, r);
                return;
            }
            else if (q is Torbetix.Ast.主序数詞句)
            {
                var t = q as Torbetix.Ast.主序数詞句;
                InferVariableTypeFromValue(t.ReceiverPhrase, t.Index, r);
                return;
            }
            else if (q is Torbetix.Ast.FunctionStyleBasePhrase)
            {
                var t = q as Torbetix.Ast.FunctionStyleBasePhrase;
                if (t.FunctionName is Torbetix.Ast.IVariableToken && t.ParameterPhrase != null && t.ParameterPhrase.GetPType() == Torbetix.TypeModel.PluginManager.GetProduireType(typeof(Torbetix.CoreLibrary.文字列)))
                    ApplyValueType((t.FunctionName as Torbetix.Ast.IVariableToken).Variable, Torbetix.TypeModel.PluginManager.GetProduireType(typeof(Torbetix.CoreLibrary.辞書)));
            }
        }
        /// <summary>
        /// 型を補うようにする
        /// </summary>
        private void ApplyArgumentType(Torbetix.Ast.PVariable q, Torbetix.TypeModel.PType r)
        {
            // Static or hand-typed parameters are left alone; an untyped one takes r, and a typed
            // one merges with a non-null r. Unlike ApplyValueType, a null r never resets a set
            // type.
            if (q == null || q.GetTypingMode() == Torbetix.Ast.TypingMode.Static || q.IsTypeAssigned())
                return;
            if (q.ValueType == null)
                q.UpdateType(r);
            else
            {
                if (r != null)
                    q.UpdateType(Torbetix.TypeModel.PType.MergeType(r, q.ValueType));
            }
        }
        private void ApplyTypeToTarget(Torbetix.Ast.IPhrase q, Torbetix.TypeModel.PType r)
        {
            // Variables go through ApplyArgumentType; an object access instead infers its receiver
            // from the member without using r, and other phrases are ignored.
            if (q is Torbetix.Ast.IVariableToken)
                ApplyArgumentType((q as Torbetix.Ast.IVariableToken).Variable, r);
            else
            {
                if (q is Torbetix.Ast.ObjectAccessPhrase)
                {
                    var s = q as Torbetix.Ast.ObjectAccessPhrase;
                    InferReceiverTypeFromMember(s);
                }
            }
        }
    }
}
