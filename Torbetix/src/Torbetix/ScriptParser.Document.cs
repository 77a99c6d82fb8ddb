/*
 * Builds the syntax tree for a script document from its token stream. ParseDocument walks one
 * shared TokenCursor through the top level and gathers each line's phrases in a PhraseCollection.
 * At every line break it hands that collection to ApplyReservedVerb, which loads plugins,
 * assemblies or referenced library sources. When a line is followed by a procedure keyword, an
 * attribute marker or a namespace marker, ParseDocument hands the cursor to ParseProcedure,
 * ParsePropertyProcedure or ParseNamespaceBlock. Each of these registers a new scope on the source
 * through SetScope and moves the same cursor forward, so callers go on from wherever the cursor is
 * left. TryParseDeclaration turns one declaration statement inside a construct into entries of
 * tree.CodeList, and annotations change parser state as they are met.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System.IO.Pipes;
using Parsing;
using App.Invocation;
using Bindings;
using Fragments;

namespace Torbetix
{
    /// <summary>
    /// Produireの字句情報からAST(抽象構文木)を生成する
    /// </summary>
    public sealed partial class ScriptParser
    {
        #region 構文解析

        /// <summary>
        /// 構文解析を行う
        /// </summary>
        /// <param name="tree">構文木</param>
        /// <param name="scope">スコープ</param>
        /// <param name="blocks">文ブロックのリスト</param>
        /// <returns>構文解析に成功した場合はTrue</returns>
        bool TryParseDeclaration(Construct tree, ParseScope scope, TokenCursor blocks)
        {
            // Each of the four single-word keywords (抽象的, 実装なし, 単一種類, 構造体) is recorded as one
            // token and the cursor is moved by one. The method then returns at once, so each call
            // takes at most one such keyword.
            if (MatchKeywordSequence(blocks, Keywords.抽象的))
            {
                tree.CodeList.Add(blocks.GetToken());
                blocks.MoveNext();
                return true;
            }

            if (MatchKeywordSequence(blocks, Keywords.実装なし))
            {
                tree.CodeList.Add(blocks.GetToken());
                blocks.MoveNext();
                return true;
            }

            if (MatchKeywordSequence(blocks, Keywords.単一種類))
            {
                tree.CodeList.Add(blocks.GetToken());
                blocks.MoveNext();
                return true;
            }

            if (MatchKeywordSequence(blocks, Keywords.構造体))
            {
                tree.CodeList.Add(blocks.GetToken());
                blocks.MoveNext();
                return true;
            }

            // Saved start of the declaration, so error nodes such as PD-16 and PD-19 cover the
            // text from here to the boundary.
            var first_word_index = blocks.Clone();

            // Holds every token consumed for this declaration; it later becomes the phrase list of
            // the statement or sentence built from it.
            PhraseStack body = NewPhraseStack();

            // アクセス修飾子を判定する
            AccessModifiers modifier;
            ArrowToken declare_arrow;
            // An optional leading arrow token is kept in body before the access modifier is
            // checked, so it stays part of the statement's phrases.
            if (blocks.IsPhrase(PhraseTypes.矢印字句))
            {
                declare_arrow = blocks.GetToken() as ArrowToken;
                body.Push(declare_arrow);
                blocks.MoveNext();
            }
            // TryReadAccessModifier does not move the cursor, so the modifier token is pushed and
            // skipped here.
            if (TryReadAccessModifier(blocks, out modifier))
            {
                // アクセス修飾子がある場合は、宣言がないと駄目である！
                body.Push(blocks.GetToken());
                blocks.MoveNext();
                // A modifier with nothing after it on the line is an error: PD-16 is added to
                // CodeList and the method reports failure.
                if (IsStatementEnd(blocks.GetLookahead()))
                {
                    var code = ParseErrorToEnd(blocks, first_word_index, "PD-16", "変数名または手順名を指定してください。", scope);
                    body.Push(code);
                    tree.CodeList.Add(code);
                    return false;
                }

                // Trivia between the modifier and the name goes into body, so the statement keeps
                // those tokens.
                CollectTriviaToStack(blocks, body);

                PVariable variable;
                // 変数宣言としてみる
                if (blocks.IsSymbolRefKind(ParseStage.Fail))
                {
                    // The start is moved to the field name, so PD-17 covers only the failed field
                    // text. On failure the tokens already in body are flushed to CodeList before
                    // the error node. On success variable is null, which skips the
                    // typed-declaration block and falls through to the generic loop below.
                    first_word_index = blocks.Clone();
                    if (!ParseFieldDeclarationStatement(blocks, tree.CodeList, scope))
                    {
                        tree.CodeList.AddRange(body.ToArray());

                        var code = ParseErrorToEnd(blocks, first_word_index, "PD-17", "】" + ParseErrorPhrase.MissingError, scope);

                        tree.CodeList.Add(code);
                        return false;
                    }

                    variable = null;
                }
                else if (blocks.IsSymbolRefKind(ParseStage.Recover))
                {
                    // Marks the opening quote, so PD-18 spans from it to the boundary when the
                    // quote is never closed.
                    var name_quote = blocks.Clone();
                    DoubleQuotedPhrase dq;
                    if (ParseDoubleQuoted(blocks, out dq))
                    {
                        body.Push(dq);
                        // A quoted name resolves either directly from a 変数字句 inside the quotes or
                        // by looking its text up in scope. A null result skips the
                        // typed-declaration block.
                        if (dq.ActualPhrase is 変数字句)
                        {
                            variable = (dq.ActualPhrase as 変数字句).Variable;
                        }
                        else
                        {
                            scope.TryGetVariable3(dq.ActualPhrase.Text, out variable);
                        }
                    }
                    else
                    {
                        // 閉じられていない
                        {
                            body.Push(
                                ParseErrorToBoundary(blocks, name_quote, "PD-18", "「\"」で閉じられていません。", scope));
                            variable = null;
                        }
                    }
                }
                else if (blocks.TryToken<変数字句>())
                {
                    // 再宣言 「〜変数」
                    var x = blocks.GetToken() as 変数字句;
                    {
                        // A 変数字句 token re-declares an existing variable, which is taken from the
                        // token as it is.
                        variable = x.Variable;
                        body.Push(x);
                        blocks.MoveNext();
                    }
                }
                else
                {
                    // Any other token leaves variable null, so the generic phrase loop below
                    // handles the rest of the line.
                    variable = null;
                }

                if (variable != null)
                {
                    // An exclamation mark right after the name marks a noun array. It is passed on
                    // as the last argument of DeclareFieldStatement.
                    bool is_noun_array = blocks.TryToken<ExclamationToken>();
                    {
                        if (is_noun_array)
                        {
                            body.Push(blocks.GetToken());
                            blocks.MoveNext();
                        }

                        CollectTriviaToStack(blocks, body);

                        // An optional ": type" part. The parsed type becomes the variable's static
                        // type before any initial value is applied.
                        if (blocks.IsPhrase(PhraseTypes.コロン字句))
                        {
                            body.Push(blocks.GetToken());
                            blocks.MoveNext();
                            CollectTriviaToStack(blocks, body);

                            IPTypeToken type_token;
                            if (!ParseTypeReference(blocks, scope, true, out type_token))
                            {
                                // On a type parse failure only the PD-19 node is added to
                                // CodeList. The tokens gathered in body are not added.
                                var error = ParseErrorToBoundary(blocks, first_word_index, "PD-19", "種類名として解釈できませんでした。", scope);
                                tree.CodeList.Add(error);
                                return false;
                            }
                            body.Push((IPhrase)type_token);
                            variable.SetStaticType(type_token.ProduireType);
                        }

                        CollectTriviaToStack(blocks, body);

                        IPhrase value;
                        Token assign_operator;
                        // An operator after the name introduces an initial value. If the statement
                        // ends right after the operator, value stays null and the declaration has
                        // no initializer.
                        if (TryParseOperator(blocks, out assign_operator))
                        {
                            body.Push(assign_operator);
                            CollectTriviaToStack(blocks, body);

                            // 値パース
                            if (IsStatementEnd(blocks))
                            {
                                value = null;
                            }
                            else if (ParseCallPhrase(blocks, out value, scope, false))
                            {
                                body.Push(value);
                            }
                        }
                        else
                        {
                            value = null;
                        }

                        // The statement keeps all consumed tokens from body, plus the optional
                        // value and the noun-array flag.
                        var statement = new DeclareFieldStatement(variable, value, body.ToArray(), is_noun_array);

                        if (value != null)
                        {
                            // The variable's type is taken from the initial value only when one
                            // was parsed.
                            this.ApplyInitialValueType(variable, value);
                        }

                        IPMemberInfo member;
                        // If the inherited type already has a member with this name, PD-20 is
                        // reported against the statement. The statement is still added to
                        // CodeList.
                        if (tree.InheritType != null && tree.InheritType.TryGetMemberInfo(variable.Name, out member))
                        {
                            ReportParseError("PD-20", variable.Name + "は、継承する種類ですでに宣言されています。", scope, statement);
                        }

                        tree.CodeList.Add(statement);

                        // An annotation at the end of the same statement is parsed and added right
                        // after the statement.
                        if (blocks.IsPhrase(PhraseTypes.米印字句))
                        {
                            tree.CodeList.Add(ParseAnnotation(blocks));
                        }
                        return true;
                    }
                }
            }
            else if (TryParseAccessModifier(blocks, out modifier))
            {
                // A modifier matched by the other reader is only kept as a token. Parsing then
                // goes on in the generic loop.
                body.Push(blocks.GetToken());
                blocks.MoveNext();
            }
            else
            {
                // With no modifier at all, the declaration defaults to Public.
                modifier = AccessModifiers.Public;
            }

            // Generic loop: it reads phrases until the lookahead ends the statement. Each
            // recognised statement shape adds its node and returns at once.
            while (!IsStatementEnd(blocks.GetLookahead()))
            {
                CollectTriviaToStack(blocks, body);

                IPhrase statement;
                if (ParsePhraseSequence(blocks, body, out statement, scope, false, true, true))
                {
                    // 宣言
                    if (IsEqualityComparison(blocks) && statement != null)
                    {
                        // A declaration followed by an equality comparison becomes an assignment
                        // statement. It is marked incomplete, measured from the declaration start,
                        // when it does not finish properly.
                        body.Push(statement);
                        IStatement ifstate = ParseAssignmentStatement(body, blocks, scope);
                        MarkIncompleteStatement(blocks, first_word_index.GetPosition(), ref ifstate);
                        tree.CodeList.Add(ifstate);
                        if (blocks.IsPhrase(PhraseTypes.米印字句))
                        {
                            var doc = ParseAnnotation(blocks);
                            tree.CodeList.Add(doc);
                        }
                        return true;
                    }
                    else if (body.Count != 0 && blocks.GetLookahead().IsKeyword(Keywords.とする))
                    {
                        // With body non-empty and the keyword とする next, the reversed body, the
                        // statement, trivia, the とする token and its okurigana are joined into one
                        // process statement.
                        var coll = this.ToReversedPhraseCollection(body);
                        if (statement != null)
                        {
                            coll.Add(statement);
                        }
                        this.TryCollectTrivia(blocks, coll);

                        coll.Add(blocks.GetToken());
                        blocks.MoveNext();
                        this.AddOkurigana(coll, blocks);

                        var var_decl_statement = ParseProcessStatement(body, statement, coll, scope);
                        tree.CodeList.Add(var_decl_statement);
                        return true;
                    }
                    else if (IsStatementEnd(blocks.GetLookahead())
                        && statement is 変数宣言句)
                    {
                        // A lone 変数宣言句 at the end of the statement becomes a field declaration
                        // with no value and no noun-array flag. Only the phrase itself is kept as
                        // its source.
                        var var_statement = new DeclareFieldStatement((statement as 変数宣言句).Variable, null, new IPhrase[] { statement }, false);
                        tree.CodeList.Add(var_statement);
                        return true;
                    }
                    else
                    {
                        if (statement == null && body.Count == 1)
                        {
                            // With no phrase parsed and exactly one token in body, that token is
                            // used as the statement. Peek leaves it on the stack.
                            statement = body.Peek();
                        }
                    }

                    IStatement inner_statement;
                    Sentence sentence;
                    if (statement != null)
                    {
                        // 文を生成してしまう
                        if (body.Count > 0)
                        {
                            // The statement goes on top of everything in body, and PopAll empties
                            // body into a single Sentence.
                            body.Push(statement);
                            sentence = Sentence.CreateFromPhrases(body.PopAll(), scope);
                        }
                        else if (statement is ProcedureCallExpression)
                        {
                            // A procedure call is unwrapped to its inner expression. The `as`
                            // gives null when that expression is not a Sentence, which sends it to
                            // the else branch below.
                            sentence = (statement as ProcedureCallExpression).Expression as Sentence;
                        }
                        else if (statement is Sentence)
                        {
                            sentence = statement as Sentence;
                        }
                        else
                        {
                            sentence = null;
                        }
                    }
                    else
                    {
                        sentence = null;
                    }

                    // Sentences built on a reserved verb are sorted by verb. 継承, 必要とする and 利用 stay
                    // plain sentences, 持つ becomes a read-write field declaration and 対応 a
                    // CorrespondStatement. Any other reserved verb becomes a PE-16 error over the
                    // sentence's phrases.
                    if (sentence != null && sentence.PVerb is 予約動詞語)
                    {
                        var verb = (sentence.PVerb as 予約動詞語).VerbType;
                        switch (verb)
                        {
                            case ReservedVerbs.継承:
                            case ReservedVerbs.必要とする:
                            case ReservedVerbs.利用:
                            {
                                inner_statement = sentence;
                            }
                            break;
                            case ReservedVerbs.持つ:
                            {
                                inner_statement = ParseFieldDeclaration(FieldAccessTypes.ReadAndWrite, sentence, scope);

                            }
                            break;
                            case ReservedVerbs.対応:
                            {
                                inner_statement = new CorrespondStatement(sentence);
                            }
                            break;
                            default:
                            {   // エラー
                                inner_statement = CreateParseError("PE-16", ParseErrorPhrase.StatementError, scope, sentence.Phrases);
                            }
                            break;
                        }
                        tree.CodeList.Add(inner_statement);
                    }
                    else
                    {
                        // A non-reserved statement is pushed back onto body, and the combined
                        // phrase of the whole stack is added to CodeList.
                        PushPhrase(body, statement, scope);
                        tree.CodeList.Add(body.GetCombinedPhrase());
                    }

                }
                else if (!IsStatementEnd(blocks))
                {
                    // When no phrase sequence could be parsed, the current token is kept in body
                    // and skipped, so the loop still moves forward.
                    body.Push(blocks.GetToken());
                    blocks.MoveNext();
                }
            }

            // A trailing annotation is consumed so the cursor ends past it. Its result is not
            // added to CodeList here.
            if (blocks.IsPhrase(PhraseTypes.米印字句))
            {
                this.ParseAnnotation(blocks);
            }

            // Reaching the end of the loop counts as success, even if no statement was added.
            return true;
        }


        /// <summary>
        /// アクセス修飾子を取得する
        /// </summary>
        /// <param name="blocks"></param>
        /// <param name="modifier">修飾子</param>
        /// <returns></returns>
        bool TryReadAccessModifier(TokenCursor blocks, out AccessModifiers modifier)
        {
            // Returns false and None when the current token is not an AccessMarker. Otherwise the
            // marker's token type is mapped: + to Public, - to Private, ~ to Internal and # to
            // Protected. Any other marker gives None but still returns true, and the cursor is not
            // moved.
            if (!blocks.TryToken<AccessMarker>()) {
                modifier = AccessModifiers.None;
                return false;
            }

            if (blocks.TryToken<Ast.加算演算子>()) {
                modifier = AccessModifiers.Public;
            }
            else if (blocks.TryToken<Ast.減算演算子>()) {
                modifier = AccessModifiers.Private;
            }
            else if (blocks.TryToken<TildeToken>()) {
                modifier = AccessModifiers.Internal;
            }
            else if (blocks.TryToken<SharpToken>()) {
                modifier = AccessModifiers.Protected;
            }
            else {
                modifier = AccessModifiers.None;
            }

            return true;
        }

        #region アノテーション命令

        /// <summary>
        /// 文書の最上位を解析する
        /// </summary>
        /// <param name="scope"></param>
        void ParseDocument(ParseScope scope)
        {
            // The cursor runs over the whole source text of the current file through its symbol
            // table.
            TokenCursor blocks = scope.GetSymbols().Begin(scope.GetSource().GetSourceText());
            // The flag is reset at the start of each parse. The 宣言必須 annotation sets it again in
            // ApplyAnnotation.
            scope.CurrentFile().isModified = false;

            // Tracks the indentation shared by lines: null until the first indented line, then
            // shrunk to a shorter matching prefix, otherwise empty. Example: "\t\t" then "\t"
            // gives "\t". A later "\t" of the same length gives string.Empty, because the length
            // test is strict.
            string prev_blank = null;

            // Phrases of the current top-level line. It is interpreted and cleared at each line
            // break.
            PhraseCollection code = new PhraseCollection();

            // `last` marks where the current line's content starts. It is passed as line_first to
            // the procedure and attribute parsers, and both cursors step onto the first token
            // here.
            TokenCursor last = blocks.Clone();
            last.MoveNext();
            blocks.MoveNext();

            // Comment text at the very start of the document is read before the main loop.
            this.ParseCommentText(blocks, null);
            
            while (!blocks.IsEnd())
            {
                if (blocks.IsNewLineToken())
                {
                    // Only the first line break decides the file's newline mode: "\r" gives Cr,
                    // "\n" gives Lf and any other break text gives CrLf. Later breaks do not
                    // change it.
                    if (scope.CurrentFile().NewLine == default(NewLineMode))
                    {
                        switch (blocks.GetToken().Text)
                        {
                        case "\r":
                            scope.CurrentFile().NewLine = NewLineMode.Cr;
                            break;
                        case "\n":
                            scope.CurrentFile().NewLine = NewLineMode.Lf;
                            break;
                        default:
                            scope.CurrentFile().NewLine = NewLineMode.CrLf;
                            break;
                        }
                    }
                    // The finished line is checked for a reserved-verb declaration such as 利用 or
                    // 参照 before its phrases are dropped.
                    if (code.Count != 0)
                    {
                        this.ApplyReservedVerb(code, scope);
                    }
                    code.Clear();

                    // Indentation after a line break is read into prev_blank and skipped, so
                    // `last` points at the first real token of the line.
                    if (blocks.MoveNext() && blocks.IsPhrase(PhraseTypes.空白字句))
                    {
                        string now = blocks.GetToken().Text;
                        if (prev_blank == null)
                        {
                            prev_blank = now;
                        }
                        else if (now.Length < prev_blank.Length && prev_blank.Substring(0, now.Length) == now)
                        {
                            prev_blank = now;
                        }
                        else
                        {
                            prev_blank = string.Empty;
                        }
                        blocks.MoveNext();
                    }

                    last = blocks.Clone();
                }
                else if (blocks.IsPhrase(PhraseTypes.空白字句))
                {
                    blocks.MoveNext();
                }
                else if (blocks.TryToken<Ast.コメント字句>())
                {
                    blocks.MoveNext();
                }
                else if (blocks.IsPhrase(PhraseTypes.米印字句))
                {
                    // An annotation is applied at once, so later lines are parsed with its effect
                    // already in place.
                    this.ApplyAnnotation(scope, blocks);
                }
                else if (this.ParseVerbPhrase(blocks, scope, out var propname, out var pname))
                {
                    // A verb phrase is kept for the line, and continue skips the token handling
                    // below.
                    code.Add(propname);
                    continue;
                }
                else
                {
                    if (code.Count != 0)
                    {
                        // A line of more than one keyword followed by とは opens a construct
                        // declaration. A line made of one keyword only is excluded by
                        // IsSingleKeywordPhrase.
                        if (MatchKeywordSequence(blocks, Keywords.とは) && !this.IsSingleKeywordPhrase(code))
                        {
                            this.ParseConstructDeclaration(blocks, scope, code, last);

                            blocks.MoveNext();
                            
                            continue;
                        }
                        else if (blocks.IsKeyword(Keywords.とは) && !IsSingleKeywordPhrase(code))
                        {
                            // A single とは keyword declares an indexed constant from the line's
                            // single phrase. The line is cleared only on success; on failure the
                            // phrases stay.
                            if (!this.ParseIndexedConstant(blocks, code.GetSinglePhrase(), scope, out var d, true))
                            {
                                continue;
                            }
                            code.Clear();

                            continue;
                        }
                        else if (IsProcedureKeyword(blocks))
                        {
                            // The token after the procedure keyword is looked at. A colon or a
                            // statement end confirms a procedure header; otherwise the cursor is
                            // restored and the keyword is read as an ordinary token. No token
                            // after it ends the document loop.
                            var new_start = blocks.Clone();
                            if (!blocks.MoveNext())
                            {
                                break;
                            }
                            if (blocks.IsPhrase(PhraseTypes.コロン字句) || IsStatementEnd(blocks.GetLookahead()))
                            {
                                blocks.CopyFrom(new_start);

                                // ParseProcedure rewinds to `last`, so the header is parsed from
                                // the start of the line, and the procedure is added to the file's
                                // global construct.
                                Ast.Procedure proc = ParseProcedure(blocks, scope, scope.CurrentFile().Global, last);
                                code.Clear();
                                if (proc != null)
                                {
                                    scope.CurrentFile().Global.Procedures.Add(proc);
                                }

                                continue;
                            }
                            else
                            {
                                blocks.CopyFrom(new_start);
                            }
                        }
                    }


                    if (code.Count == 0)
                    {
                        // Only the first token of a line resets `last`, so whitespace and comments
                        // before it are not part of the line.
                        last = blocks.Clone();
                    }

                    IPhrase phrase;

                    if (blocks.IsSymbolRefKind(ParseStage.Resume))
                    {
                        // The changed flag is set only while a Resume-stage quoted string is
                        // parsed, then cleared.
                        scope.SetChanged(true);
                        ParseQuotedString(blocks, out phrase, scope);
                        scope.SetChanged(false);
                    }
                    else if (blocks.IsSymbolRefKind(ParseStage.Recover))
                    {
                        var first = blocks.Clone();
                        DoubleQuotedPhrase dq;
                        if (ParseDoubleQuoted(blocks, out dq))
                        {
                            phrase = dq;
                        }
                        else
                        {
                            // An unclosed double quote becomes a PD-21 error phrase that stands in
                            // the line in place of the quoted text.
                            phrase = this.ParseErrorToBoundary(
                                blocks, first, 
                                "PD-21", "「\"」で閉じられていません。", scope);
                        }
                    }
                    else
                    {
                        phrase = blocks.GetToken();
                        if (phrase is Ast.種類字句)
                        {
                            // Each type token met at top level adds its type to the file's
                            // references.
                            scope.CurrentFile().References.CollectReferences((phrase as Ast.種類字句).ProduireType);
                        }
                        blocks.MoveNext();
                    }

                    // "という属性" after a phrase declares an attribute on the global construct. The
                    // phrase is added first, because ParsePropertyProcedure builds the name from
                    // the collected phrases.
                    if (this.MatchWordSequence(blocks, "という属性"))
                    {   // 属性
                        code.Add(phrase);
                        ParsePropertyProcedure(blocks, scope, scope.CurrentFile().Global, code, last);
                        blocks.MoveNext();
                    }
                    else if (this.MatchWordSequence(blocks, "という名前空間"))
                    {   // 名前空間
                        // "という名前空間" makes the collected phrases the namespace name, and the block
                        // is scanned until its end verb.
                        code.Add(phrase);
                        this.ParseNamespaceBlock(scope.CurrentFile(), blocks, scope, code);
                        blocks.MoveNext();
                    }
                    else if (blocks.HasToken<助詞字句>())
                    {
                        // A phrase followed by a particle is wrapped with that particle in one
                        // 実補語句, and the particle token is consumed.
                        code.Add(new 実補語句(phrase, blocks.GetToken() as 助詞字句));
                        blocks.MoveNext();
                    }
                    else
                    {
                        code.Add(phrase);
                    }
                }
            }
        }

        /// <summary>
        /// アノテーションを適用する
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="blocks"></param>
        void ApplyAnnotation(ParseScope scope, TokenCursor blocks)
        {
            // The annotation is recorded on the current construct and then dispatched by its name.
            // Names with no case here are only recorded.
            Construct c = scope.Construct();

            アノテーション文 annotation = AddAnnotation(blocks, c);
            var searchword = annotation.名前;

            switch (searchword)
            {
            // Sets the file's isModified flag that ParseDocument resets at its start.
            case "宣言必須":
                scope.CurrentFile().isModified = true;
                break;
            case "ウェブアプリ":
                PNamespacePlugin p;

                try
                {
                    // Any exception while loading the web server plugin is swallowed and leaves
                    // the file unchanged.
                    p = scope.Plugins().Load("Produire.WebServer.dll", true);
                }
                catch (Exception)
                {
                    p = null;
                }

                if (p != null)
                {
                    // On success the plugin's types are loaded and referenced. Two fields with
                    // empty names are added to the construct, typed by the resolved ページ応答 and
                    // ページ要求 types.
                    p.LoadTypes(false);
                    scope.CurrentFile().References.Add(p);
                    var x = this.ResolveTypeName("ページ応答", scope.CurrentFile());
                    c.AddFieldVariable("", x);

                    var y = this.ResolveTypeName("ページ要求", scope.CurrentFile());
                    c.AddFieldVariable("", y);
                }
                break;

            case "WPF":
                // Both framework assemblies are requested by full name, and the results of
                // TryLoadAssembly are ignored.
                scope.Plugins().TryLoadAssembly("PresentationFramework, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                scope.Plugins().TryLoadAssembly("PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35");
                break;

            case "語尾":
                var role = scope.GetSymbols().Lexicon();
                // Each content item of the annotation is added to the lexicon as an okurigana
                // alias.
                foreach (var item in annotation.SplitContentItems())
                {
                    role.AddPhrase(OkuriganaFactory.Alias, item);
                }
                break;

            case "お上品":
                // PoliteStyle follows whether the global construct holds the お上品 annotation,
                // rather than being set to true outright.
                PoliteStyle = scope.CurrentFile().Global.ContainsAnnotation("お上品");
                break;

            case "プロデル":
                // The content is split on dots, and only a third part that parses as an int is
                // used. For example, "1.2.3" sets revision 3 on both the file and the parser.
                // Fewer than three parts, or a non-numeric third part, change nothing.
                var version = annotation.内容.Split('.');
                int irever;
                if (version.Length > 2 && int.TryParse(version[2], out irever))
                {
                    // リビジョンを指定するぜ
                    scope.CurrentFile().IreRevision = irever;
                    ProdelRevision = irever;
                }
                break;
            }
        }

        /// <summary>
        /// キーワード一語だけからなるかを判定する
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        bool IsSingleKeywordPhrase(PhraseCollection code)
        {
            // Whitespace is ignored: one keyword with surrounding blanks counts as a single
            // keyword phrase. Two words of any kind do not.
            if (code.CountNonWhiteSpace != 1)
            {
                return false;
            }
            return code.GetSinglePhrase() is KeywordToken;
        }

        /// <summary>
        /// 予約動詞による宣言文を処理する
        /// </summary>
        /// <param name="declared_blocks">宣言ブロック</param>
        /// <param name="scope"></param>
        void ApplyReservedVerb(PhraseCollection declared_blocks, ParseScope scope)
        {
            // A line that forms no sentence, or whose verb is not reserved, is ignored without
            // error.
            var statement = Sentence.CreateFromPhrases(declared_blocks, scope);
            if (statement == null) {
                return;
            }

            var verb_type = statement.PVerb as 予約動詞語;
            if (verb_type == null) {
                return;
            }

            IPhrase phrase;
            string filename;

            switch (verb_type.VerbType)
            {
            case ReservedVerbs.利用:
                // 利用 needs a "を" object, and its actual text is taken as the file or assembly
                // name.
                if (!statement.TryGetPhrase("を", out phrase))
                {
                    break;
                }
                var filename2 = statement.GetPhrase("を").ActualText;

                if (!statement.TryGetPhrase("として", out phrase))
                {
                    // ネイティブプラグイン
                    PluginReference plugin = new PluginReference(filename2);
                    scope.CurrentFile().Plugins.Add(plugin);

                    PNamespacePlugin np;

                    try
                    {
                        np = scope.Plugins().Load(filename2, true);
                    }
                    catch (System.IO.FileLoadException ex)
                    {
                        // For a FileLoadException, PG-02 shows the inner exception's message when
                        // there is one. These catches come before the general Exception catch
                        // because both exception types are more specific.
                        string message;
                        if(ex.InnerException != null)
                        {
                            message = ex.InnerException.Message;
                        }
                        else
                        {
                            message = ex.Message;
                        }
                        ReportParseError("PG-02", "次のプラグインが利用できません。\n" 
                            + filename2 + "\n理由:"+message, scope, statement);
                        break;
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        ReportParseError("PG-03", "次のプラグインが見つかりません。\n" + filename2, scope, statement);
                        break;
                    }
                    catch (Exception ex)
                    {
                        ReportParseError("PG-04", "次のプラグインが利用できません。\n" 
                            + filename2 + "\n"+ex.Message, scope, statement);
                        np = null;
                    }

                    if (np == null)
                    {
                        break;
                    }

                    // A loaded plugin has its types loaded, is added to the file's references, and
                    // its type names become symbols in the lexicon.
                    np.LoadTypes(false);
                    scope.CurrentFile().References.Add(np);
                    this.AddTypeSymbols(scope.GetSymbols().Lexicon(), np);
                }
                else
                {
                    // With "として", only the ネット型 forms load a platform assembly. A false result
                    // gives PG-05 and an exception gives PG-06, and any other として form does
                    // nothing.
                    if (statement.ContainsFormal("ネット型として")
                        || phrase.ActualText == "ネット型")
                    {
                        try
                        {
                            if (!scope.Plugins().TryLoadAssembly(filename2))
                            {
                                ReportParseError("PG-05", "アセンブリが見つかりません。\n" + filename2, scope, statement);
                            }
                        }
                        catch (Exception ex)
                        {
                            ReportParseError("PG-06", ex.Message, scope, statement);
                        }
                    }
                }
                break;

            case ReservedVerbs.参照:
                // 参照 takes its library name from the "を" object. A null or empty name skips the
                // statement.
                filename = statement["を"];
                if (string.IsNullOrEmpty(filename))
                {
                    break;
                }
                bool rep = false;

                var dll_path = scope.Plugins().FindLibrary(filename);
                var file_name = System.IO.Path.GetFileName(filename);
                // The index name is derived from the absolute path of the located library and is
                // compared with files already referenced.
                string dll_index = ProduireFile.GetIndexName(scope.CurrentFile().GetAbstrutePath(dll_path));

                foreach(var item in scope.CurrentFile().References.Namespaces.Values)
                {
                    if(item is ProduireFile)
                    {
                        var p = item as ProduireFile;

                        // A file already referenced with the same index name, or with a location
                        // equal to the bare file name, is not loaded again. Both comparisons
                        // ignore case under the current culture.
                        if(p.IndexName.Equals(dll_index, StringComparison.CurrentCultureIgnoreCase))
                        {
                            rep = true;
                            break;
                        }
                        else if(p.Location.Equals(file_name, StringComparison.CurrentCultureIgnoreCase))
                        {
                            rep = true;
                            break;
                        }
                    }
                }

                if(rep)
                {
                    break;
                }

                // プラグインフォルダを巡回して探す
                if (!string.IsNullOrEmpty(PluginManager.PluginsPath) && !File.Exists(dll_path))
                {
                    // When the located path does not exist and a plugins folder is set, the file
                    // is looked up in that folder, and the path is replaced only if the file
                    // exists there.
                    string plugin_path = Path.GetFullPath(Path.Combine(PluginManager.PluginsPath, filename));
                    if (File.Exists(plugin_path))
                    {
                        dll_path = plugin_path;
                    }
                }

                ParseSource file;
                {
                    try
                    {
                        // The library is opened with this file's references and symbol table. A
                        // non-null result gets the index name and is pushed onto LoadedLibraries,
                        // and any exception becomes PG-07.
                        file = global::Parsing.ParseSource.OpenWithReferences(dll_path, scope.CurrentFile().References, scope.GetSymbols());
                        if (file != null)
                        {
                            file.SourceFile.IndexName = dll_index;
                            LoadedLibraries.Push(file);
                        }
                    }
                    catch (Exception ex)
                    {
                        ReportParseError("PG-07", ex.Message, scope, statement);
                        file = null;
                    }
                }
                break;
            }
        }

        /// <summary>
        /// 名前空間名の宣言を解析する
        /// </summary>
        /// <param name="file"></param>
        /// <param name="blocks"></param>
        /// <param name="scope"></param>
        /// <param name="declared_blocks"></param>
        void ParseNamespaceBlock(ProduireFile file, TokenCursor blocks, ParseScope scope, PhraseCollection declared_blocks)
        {
            // Indentation shared inside the block. Unlike ParseDocument, the test is <=, so "  "
            // followed by "  " keeps "  ". A line whose first token is not whitespace resets it to
            // empty.
            string indent = null;
            // The whole collected line becomes the namespace name, and the collection is cleared
            // for the caller.
            var name = declared_blocks.ToString();
            declared_blocks.Clear();
            Ast.NamespacePart ref0 = new Ast.NamespacePart(file, name);

            // A new global scope for the namespace is registered on the source at the cursor's
            // current position.
            GlobalScope doc = new GlobalScope(this, ref0, scope.GetSource(), scope.Plugins());
            scope.GetSource().SetScope(blocks, doc);

            // One token is skipped here and the loop's MoveNext skips another, so scanning starts
            // two tokens past the marker.
            blocks.MoveNext();
            while (blocks.MoveNext())
            {
                if (blocks.IsNewLineToken())
                {
                    if (!blocks.MoveNext())
                    {
                        break;
                    }
                    if (blocks.IsPhrase(PhraseTypes.空白字句))
                    {
                        string now = blocks.GetToken().Text;
                        if (indent == null)
                        {
                            indent = now;
                        }
                        else if (now.Length <= indent.Length && indent.Substring(0, now.Length) == now)
                        {
                            indent = now;
                        }
                        else
                        {
                            indent = string.Empty;
                        }
                    }
                    else
                    {
                        indent = string.Empty;
                    }
                }
                else if (blocks.IsPhrase(PhraseTypes.空白字句))
                {
                    continue;
                }

                // The block ends at the first end-verb phrase, whose position fixes the stored
                // indentation.
                if (ref0 != null && this.IsEndVerbPhrase(blocks))
                {
                    ref0.Indent = indent;
                    ref0 = null;
                    break;
                }
            }
        }

        /// <summary>
        /// 手順命令を解析する
        /// </summary>
        /// <param name="blocks_"></param>
        /// <param name="scope"></param>
        /// <param name="construct"></param>
        /// <param name="line_first"></param>
        /// <returns></returns>
        Ast.Procedure ParseProcedure(TokenCursor blocks_, ParseScope scope, Construct construct, TokenCursor line_first)
        {
            // A header that cannot be parsed yields null, and the caller then adds no procedure.
            var doc = ParseProcedureHeader(construct, scope, line_first);

            if (doc == null)
            {
                return null;
            }

            var proc = doc.CurrentProcedure2;
            // The procedure scope is registered first, then the cursor is rewound to the start of
            // the header line, so the scan covers the whole procedure.
            scope.GetSource().SetScope(blocks_, doc);
            blocks_.CopyFrom(line_first);

            // This scan builds no statements of its own. It only finds the 終わり verb and, along the
            // way, collects annotations, namespace strings and type references.
            while (!blocks_.IsEnd())
            {
                if (blocks_.IsNewLineToken())
                {
                    if (!blocks_.MoveNext())
                    {
                        break;
                    }

                    // 行先頭要素は読み飛ばす
                    if (blocks_.IsPhrase(PhraseTypes.空白字句))
                    {
                        // Leading whitespace after a line break is skipped through the normal
                        // loop, since it matches none of the branches below.
                        continue;
                    }
                }

                動詞字句 end_tag;
                if (TryParseVerb(blocks_, ReservedVerbs.終わり, out end_tag))
                {
                    break;
                }

                if (blocks_.TryToken<Ast.コメント字句>())
                {
                    blocks_.MoveNext();
                    continue;
                }
                else if (blocks_.IsPhrase(PhraseTypes.米印字句))
                {
                    // ドキュメントコード
                    var code = this.ParseAnnotation(blocks_);
                    // Annotations inside the body are attached to the procedure rather than to the
                    // document.
                    proc.AnnotationList.Add(code);
                    continue;
                }
                else if (blocks_.IsSymbolRefKind(ParseStage.Resume))
                {   // ネームスペース
                    scope.SetChanged(true);

                    IPhrase ins;
                    this.ParseQuotedString(blocks_, out ins, scope);
                    scope.SetChanged(false);
                    continue;
                }
                else if (blocks_.TryToken<種類字句>())
                {
                    // 参照リストに登録
                    var t = blocks_.GetToken() as Ast.種類字句;
                    // Each type used in the body is added to the file's references.
                    scope.CurrentFile().References.CollectReferences(t.ProduireType);
                }

                blocks_.MoveNext();
            }

            return proc;
        }

        /// <summary>
        /// 属性宣言の解析を行う
        /// </summary>
        /// <param name="blocks_"></param>
        /// <param name="scope"></param>
        /// <param name="construct"></param>
        /// <param name="temp"></param>
        /// <param name="line_first"></param>
        Ast.PropertyProcedure ParsePropertyProcedure(TokenCursor blocks_, ParseScope scope, Construct construct, PhraseCollection temp, TokenCursor line_first)
        {
            string indent = null;
            IPhrase name;
            // A single phrase names the attribute directly, and an unknown word is turned into a
            // 名前句 with the same text and range. Several phrases are joined into one 名前句.
            if (temp.Count == 1)
            {
                name = temp[0];
                if (name is Ast.未知語字句)
                {
                    name = new Ast.名前句(name.Text, name.Range);
                }
            }
            else
            {
                name = new Ast.名前句(temp);
            }
            temp.Clear();
            Ast.PropertyProcedure ref0 = new Ast.PropertyProcedure(construct, name);

            // The attribute gets its own scope wrapping the caller's, and accessor procedures are
            // parsed in it.
            ParseScope doc = new PropertyScope(ref0, scope);
            doc.GetSource().SetScope(blocks_, doc);

            var code_list = new List<Token>();
            blocks_.TryMatchText("という属性");

            // parsed_head marks the start of the current line's content. It is the line_first
            // given to ParseProcedure for accessor headers.
            TokenCursor parsed_head = blocks_.Clone();
            blocks_.MoveNext();

            while (!blocks_.IsEnd())
            {
                動詞字句 end_tag;

                if (blocks_.IsNewLineToken())
                {
                    // At each line break the head moves to the next line and the tokens of the
                    // previous line are dropped.
                    parsed_head = blocks_.Clone();
                    parsed_head.MoveNext();
                    code_list.Clear();
                    if (!blocks_.MoveNext())
                    {
                        break;
                    }
                    // Indentation follows the same prefix rule as in ParseNamespaceBlock. The
                    // whitespace token itself is skipped through continue.
                    if (blocks_.IsPhrase(PhraseTypes.空白字句))
                    {
                        string now = blocks_.GetToken().Text;
                        if (indent == null)
                        {
                            indent = now;
                        }
                        else if (now.Length <= indent.Length && indent.Substring(0, now.Length) == now)
                        {
                            indent = now;
                        }
                        else
                        {
                            indent = string.Empty;
                        }
                        continue;
                    }
                    else
                    {
                        indent = string.Empty;
                        if (blocks_.IsNewLineToken())
                        {
                            continue;
                        }
                    }
                }

                SkipTrivia(blocks_);


                // 終わり closes the attribute and fixes its indentation.
                if (TryParseVerb(blocks_, ReservedVerbs.終わり, out end_tag))
                {
                    ref0.Indent = indent;
                    break;
                }

                // A procedure keyword after at least one token on the line starts an accessor,
                // parsed from the line head in the attribute scope.
                if (code_list.Count != 0 && IsProcedureKeyword(blocks_))
                {
                    Ast.Procedure proc = ParseProcedure(blocks_, doc, construct, parsed_head);
                    code_list.Clear();

                    if (proc != null)
                    {
                        // A procedure named 設定する becomes the setter. Its 設定値 variable is typed
                        // from the procedure's return value type when one is declared.
                        if (proc.VerbName == "設定する")
                        {
                            // 手順は設定する手順だぜ
                            proc.Kind = Ast.Procedure.ProcedureKinds.Setter;

                            var svar = proc.GetSpecialVariable("設定値", true);
                            if (proc.ReturnValueType != null)
                            {
                                svar.SetStaticType(proc.ReturnValueType);
                            }
                            ref0.setterProcedure = proc;
                        }
                        else if (proc.VerbName == "取得する")
                        {
                            // 手順は取得する手順だぜ
                            proc.Kind = Ast.Procedure.ProcedureKinds.Getter;

                            ref0.getterProcedure = proc;
                            proc.SetReturnRequestType(Ast.Procedure.ReturnRequestType.Required);
                        }
                    }
                }
                else
                {
                    if (code_list.Count == 0)
                    {
                        // The first token of a line's content sets parsed_head, so a later
                        // procedure keyword on that line rewinds to it.
                        parsed_head = blocks_.Clone();
                    }
                    code_list.Add(blocks_.GetToken());
                    blocks_.MoveNext();
                }
            }

            // The attribute is added to the construct after the loop, even when the source ends
            // before 終わり.
            construct.PropertyProcedures.Add(ref0);

            return ref0;
        }

        #endregion

        #endregion

    }
}
