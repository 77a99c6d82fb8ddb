/*
 * Parses the bodies of namespace, type, procedure and property definitions, and single statements,
 * for the script parser. Each body parser first skips its heading, then loops on
 * CopyIndentedLines. A zero result means the loop simply continues, a positive one is treated as a
 * line start where a reserved 「終わり」 block end or a ※ annotation is checked, and anything else is
 * parsed as body content. ParseTypeBody registers the type's members, including inherited ones, in
 * the lexicon before its loop and removes them afterwards, so that body code can resolve those
 * names. ParseStatement collects the non-verb phrases of a sentence on a stack and picks the
 * statement kind from the next keyword, the verb form or the particle on top of the stack, falling
 * back to a PS-05 parse error.
 */
using Parsing;
using Bindings;
using App.Invocation;
using Fragments;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;
using System.Text;

namespace Torbetix;

/// <summary>
/// スクリプト用のパーサーです。
/// </summary>
public sealed partial class ScriptParser
{
    #region 逐次構文言語の解析
    // 注釈文を解析します。
    private Ast.アノテーション文 ParseAnnotation(TokenCursor cursor)
    {
        // The cursor starts on the annotation's head token. text gathers the raw source of the
        // head, name, separator and content so the node keeps the original text.
        var text = new StringBuilder();
        Ast.Token head = cursor.GetToken();
        text.Append(head.Text);
        cursor.MoveNext();
        // The annotation name is the single word after the head token.
        string name = cursor.ReadWord();
        text.Append(name);
        cursor.MoveNext();
        string content;
        Ast.CodeRange range;
        // 内容は無しです。
        if (IsStatementEnd(cursor))
        {
            content = null;
            range = new Ast.CodeRange(head.Range.Start, text.Length);
        }
        else
        {
            // The token between the name and the content is copied into the raw text without being
            // checked.
            text.Append(cursor.GetToken().Text);
            cursor.MoveNext();
            // コメント型なら
            if (cursor.IsPhrase(PhraseTypes.コメント字句))
            {
                var comment = cursor.GetToken() as Ast.コメント字句;
                text.Append(comment.Text);
                content = comment.RemarkText;
                range = comment.Range;
                cursor.MoveNext();
            }
            else
            {
                // Any other content is read by ReadWhiteSpace. The range then ends at the end of
                // the following token or, when no token follows, at a position built from the
                // current line, the column plus the content length, and the source length.
                content = cursor.ReadWhiteSpace();
                text.Append(content);
                cursor.MoveNext();
                var next = cursor.GetToken();
                Ast.CodePosition end;
                if (next == null)
                {
                    end = new Ast.CodePosition(cursor.GetLineNo(), cursor.GetColumn() + content.Length, cursor.sourceText.Length);
                }
                else
                {
                    end = next.Range.End;
                }
                range = new Ast.CodeRange(head.Range.Start, end);
            }
        }
        var annotation = new Ast.アノテーション文(text.ToString(), name, content, range);
        return annotation;
    }

    // 行末までをコメントとして読み取ります。
    private void ParseCommentText(TokenCursor cursor, Ast.StatementCollection statements)
    {
        // Nothing is read unless the cursor holds a SharpToken, so callers can call this on any
        // token.
        if (!cursor.HasToken<SharpToken>())
        {
            return;
        }
        var text = new StringBuilder();
        // Tokens are joined up to and including the first newline token, which is consumed. At the
        // end of input the loop stops without a newline.
        while (!cursor.IsEnd())
        {
            if (cursor.IsNewLineToken())
            {
                text.Append(cursor.GetToken().Text);
                cursor.MoveNext();
                break;
            }
            text.Append(cursor.GetToken().Text);
            cursor.MoveNext();
        }
        // A null collection means the line is consumed but not kept as a comment.
        if (statements != null)
        {
            var comment = new Torbetix.Ast.コメント字句(text.ToString());
            statements.Add(comment);
        }
    }

    // 主に名前空間の中を解析します。
    private void ParseNamespaceBody(Ast.NamespacePart part, ParseScope scope, TokenCursor cursor)
    {
        // 「名前空間」等の見出しは解析しない。
        while (cursor.MoveNext())
        {
            // MoveNext runs before the check, so the heading token itself is always skipped.
            // Skipping stops at the first statement end or whitespace phrase.
            if (IsStatementEnd(cursor) || cursor.IsPhrase(PhraseTypes.空白字句))
            {
                break;
            }
        }
        var codeList = part.CodeList;
        while (!cursor.IsEnd())
        {
            // A zero result needs no further work on this pass, so the loop starts again.
            int result = CopyIndentedLines(cursor, codeList);
            if (result == 0)
            {
                continue;
            }
            // ブロック 終了文
            if (result > 0)
            {
                // The block end is consumed and stored in the code list. Returning here leaves the
                // cursor just after 「終わり」 for the caller.
                if (TryParseBlockEnd(cursor, ReservedVerbs.終わり, Ast.BlockTypes.名前空間, part, out Ast.ブロック終了文 blockEnd))
                {
                    codeList.Add(blockEnd);
                    return;
                }
                continue;
            }
            // A lone full stop is kept in the code list so the source can be reproduced.
            if (cursor.IsPhrase(PhraseTypes.句点字句))
            {
                codeList.Add(cursor.GetToken());
                cursor.MoveNext();
                continue;
            }
            // エラー
            {
                // Any other token is wrapped in a PE-12 error and skipped one token at a time, so
                // the loop always makes progress.
                codeList.Add(CreateParseError("PE-12", ParseErrorPhrase.DefinitionFollowError, scope, new IPhrase[] { cursor.GetToken() }));
                cursor.MoveNext();
                continue;
            }
        }
    }

    // 主に種類の中を解析します。
    private void ParseTypeBody(ConstructScope scope, TokenCursor cursor)
    {
        var construct = scope.Construct();
        var codeList = construct.CodeList;
        // The indent is reset before the body is read.
        codeList.Indent = null;

        // 「とは」の次の文末まで読み飛ばします。
        while (!cursor.IsEnd())
        {
            // Skipping stops only at a 「とは」 that is directly followed by a statement end. A 「とは」
            // followed by other text is passed over and the search goes on. On a stop the cursor
            // rests on the token after 「とは」.
            if (cursor.IsKeyword(Keywords.とは))
            {
                cursor.MoveNext();
                if (!IsStatementEnd(cursor.GetLookahead()))
                {
                    continue;
                }
                break;
            }
            cursor.MoveNext();
        }
        // Members, including inherited ones, go into the lexicon before the body is parsed so that
        // body code can refer to them. The matching RemoveTypeMembers call after the loop is
        // always reached, because the loop only ever breaks.
        AddTypeMembers(construct, scope.GetSymbols().Lexicon(), scope);

        while (!cursor.IsEnd())
        {
            int result = CopyIndentedLines(cursor, codeList);
            if (result == 0)
            {
                continue;
            }
            // ブロック 終了文
            if (result > 0)
            {
                if (TryParseBlockEnd(cursor, ReservedVerbs.終わり, Ast.BlockTypes.種類, construct, out Ast.ブロック終了文 blockEnd))
                {
                    // The end statement is stored on the construct, not in the code list as
                    // namespace and property bodies do.
                    construct.BlockEnd = blockEnd;
                    break;
                }
                // At a line start, a ※ token begins an annotation. A 「よみがな」 annotation sets the
                // type's reading from its trimmed content.
                if (cursor.IsPhrase(PhraseTypes.米印字句))
                {
                    var annotation = AddAnnotation(cursor, construct);
                    codeList.Add(annotation);
                    if (annotation.名前 == "よみがな")
                    {
                        construct.SetYomigana(annotation.内容.Trim());
                    }
                }
                continue;
            }
            // The source decides from the cursor what kind of member starts here.
            var member = scope.GetSource().GetScope(cursor);
            if (member is ProcedureScope2)
            {
                // 処理を解析
                var procedureScope = member as ProcedureScope2;
                var procedure = procedureScope.CurrentProcedure2;
                // この文とすでに存在する種類メンバが等しい場合は、エラー
                if (construct.FindVariableDeclaration(procedure.VerbName) != null)
                {
                    RaiseScriptError("PD-10", procedure.VerbName + "という名前を持つ変数または手順がすでに存在します。", procedure.HeaderRange, scope);
                }
                codeList.Add(procedure);
                ParseProcedure(procedureScope, cursor);
                continue;
            }
            if (member is PropertyScope)
            {
                var propertyScope = member as PropertyScope;
                ParsePropertyBody(propertyScope, cursor);
                codeList.Add(propertyScope.PropertyBody);
                continue;
            }
            // 句点やピリオドだけの文
            if (IsSentenceEnd(cursor))
            {
                if (!NotGenerateCode)
                {
                    codeList.Add(cursor.GetToken());
                }
                cursor.MoveNext();
                continue;
            }
            // Anything else is tried as a declaration on the construct.
            TryParseDeclaration(construct, scope, cursor);
        }

        RemoveTypeMembers(construct, scope.GetSymbols().Lexicon(), scope);
    }

    // 句点またはピリオドによる文の終わり
    private bool IsSentenceEnd(TokenCursor cursor)
        => cursor.IsPhrase(PhraseTypes.句点字句) || cursor.IsPhrase(PhraseTypes.ピリオド字句);

    // 「終わり」の場合だけ解析
    private bool IsEndVerbPhrase(TokenCursor cursor)
        => TryParseVerbPhrase(cursor, ReservedVerbs.終わり, false, out Torbetix.Ast.動詞字句 verbToken) && verbToken.Verb.IsReservedVerb(ReservedVerbs.終わり);

    /// <summary>
    /// Like IsEndVerbPhrase but for any reserved verb. It does not consume the cursor position.
    /// </summary>
    private bool MatchesVerb(TokenCursor cursor, ReservedVerbs verb)
     => TryParseVerbPhrase(cursor, verb, false, out Ast.動詞字句 verbToken) && verbToken.Verb.IsReservedVerb(verb);

    /// <summary>
    /// The consuming form. On success the cursor has moved past the verb and its continuation, and
    /// the verb token is wrapped in a block end tied to the given block type and container.
    /// </summary>
    private bool TryParseBlockEnd(TokenCursor cursor, ReservedVerbs verb, Ast.BlockTypes blockType, Ast.IStatementContainer container, out Ast.ブロック終了文 blockEnd)
    {
        if (TryParseVerbPhrase(cursor, verb, true, out var verbToken))
        {
            blockEnd = new Ast.ブロック終了文(verbToken, blockType, container);
            return true;
        }
        else
        {
            blockEnd = null;
            return false;
        }
    }

    // 「終わり」などの予約動詞をブロック終了とみなします。
    private bool TryParseVerb(TokenCursor cursor, ReservedVerbs verb, out Ast.動詞字句 verbToken)
        => TryParseVerbPhrase(cursor, verb, true, out verbToken);

    // 「終わり」などの予約動詞をブロック終了とみなします。
    private bool TryParseVerbPhrase(TokenCursor cursor, ReservedVerbs verb, bool consume, out Ast.動詞字句 verbToken)
    {
        // TakeToken gives a sub-cursor positioned on the verb, or null when the current token is
        // not a verb token. The sub-cursor lets the code look ahead without moving the main
        // cursor.
        var verbCursor = cursor.TakeToken<Ast.動詞字句>();
        if (verbCursor == null)
        {
            verbToken = null;
            return false;
        }

        verbToken = verbCursor.GetToken() as Ast.動詞字句;
        // The verb must be the requested reserved verb. Any other verb fails with the cursor
        // untouched.
        if (!verbToken.Verb.IsReservedVerb(verb))
        {
            verbToken = null;
            return false;
        }

        // When nothing follows the verb, it is accepted at once. The cursor's token is replaced in
        // both modes, and the position is copied only when consume is set.
        if (!verbCursor.MoveNext())
        {
            cursor.SetToken(verbToken);
            if (consume)
            {
                cursor.CopyFrom(verbCursor);
            }
            return true;
        }

        // 動詞の後に続く句を動詞字句に含めます。
        if (IsConjunctiveContinuation(verbCursor))
        {
            var phrases = new PhraseCollection();
            phrases.Add(verbToken);
            do
            {
                if (!IsConjunctiveContinuation(verbCursor))
                {
                    break;
                }
                phrases.Add(verbCursor.GetToken());
            } while (verbCursor.MoveNext());
            verbToken = new Ast.動詞字句(phrases.ToString(), verbToken.Verb, phrases.GetRange());
        }

        // The verb, with any continuation, must be followed by a statement end. Otherwise the
        // method fails without touching the main cursor.
        if (IsStatementEnd(verbCursor.GetLookahead()))
        {
            cursor.SetToken(verbToken);
            if (consume)
            {
                cursor.CopyFrom(verbCursor);
            }
        }
        else
        {
            return false;
        }
        // The result also requires the verb to be a 予約動詞語. This check comes after the cursor
        // update above.
        return verbToken.Verb is 予約動詞語;
    }

    // 終了文 (ブロック終了「終わり」を判定するわけではなく、「そして」で始まる文かどうかを判定します。)
    private bool TryParseAndBlockEnd(TokenCursor cursor, Ast.BlockTypes blockType, Ast.IStatementContainer container, out Ast.ブロック終了文 blockEnd)
    {
        // Succeeds whenever the current token is 「そして」, whatever follows. Commas and whitespace
        // right after it are consumed and merged with it.
        if (cursor.IsKeyword(Keywords.そして))
        {
            var head = cursor.GetToken();
            cursor.MoveNext();
            Ast.PhraseCollection phrases = null;
            while (cursor.IsPhrase(PhraseTypes.カンマ字句) || cursor.IsWhiteSpaceToken())
            {
                if (phrases == null)
                {
                    phrases = new Ast.PhraseCollection(new Ast.IPhrase[] { head });
                }
                phrases.Add(cursor.GetToken());
                cursor.MoveNext();
            }
            // Without trailing commas or whitespace the 「そして」 token itself is the end phrase.
            // Otherwise, for example 「そして、」, the head and the comma are combined into a single
            // phrase.
            if (phrases == null)
            {
                blockEnd = new Ast.ブロック終了文(head, blockType, container);
            }
            else
            {
                blockEnd = new Ast.ブロック終了文(phrases.GetSinglePhrase(), blockType, container);
            }
            return true;
        }
        else
        {
            blockEnd = null;
            return false;
        }
    }

    // 継承を含むすべてのメンバを記号表に登録します。
    private void AddTypeMembers(PType type, PhraseLexicon symbols, IVariableTable scope)
    {
        // Incomplete types register nothing, not even their base type's members.
        if (!type.IsComplete)
        {
            return;
        }
        // Temporary types expose their members but not their own type name.
        if (!type.IsTemporary)
        {
            symbols.AddPhrase(this.GetTypeWrapper(type), type.Name);
        }
        var baseType = type.InheritType;
        if (baseType != null)
        {
            // Base members are registered before this type's own methods, properties and fields.
            AddTypeMembers(baseType, symbols, scope);
        }
        var verbs = scope.CurrentFile().References.VerbList;
        // The type's verbs are added to the file references. Only methods that can then be found
        // in the verb list get their verb forms registered, and the rest are skipped.
        scope.CurrentFile().References.AddVerbs(type);
        foreach (var method in type.Methods)
        {
            if (verbs.TryGetVerbShort(method, out var verb))
            {
                this.AddVerbForms(symbols, verb);
            }
        }
        foreach (var property in type.Properties)
        {
            symbols.AddPhrase(this.GetPropertyWrapper(property.Value), property.Key);
        }
        // Fields may be null. PVariable fields use the cached VariableFactory so the same wrapper
        // is shared, and other fields get a new FieldItemFactory each time.
        if (type.Fields != null)
        {
            foreach (var field in type.Fields)
            {
                if (field is Ast.PVariable)
                {
                    symbols.AddPhrase(this.GetVariableWrapper(field as Ast.PVariable), field.Name);
                }
                else
                {
                    symbols.AddPhrase(new FieldItemFactory(field), field.Name);
                }
            }
        }
        if (type is Ast.Construct)
        {
            foreach (var staticVariable in (type as Ast.Construct).StaticVariables)
            {
                symbols.AddPhrase(this.GetVariableWrapper(staticVariable), staticVariable.Name);
            }
        }
    }

    // 継承を含むすべてのメンバを記号表から削除します。
    private void RemoveTypeMembers(PType type, PhraseLexicon symbols, IVariableTable scope)
    {
        // Undoes AddTypeMembers in the reverse order: static variables, fields, properties,
        // methods, then base members, and the type name last. Removal is by name within each
        // factory kind.
        if (type is Ast.Construct)
        {
            foreach (var staticVariable in (type as Ast.Construct).StaticVariables)
            {
                symbols.RemoveTokens<VariableFactory>(staticVariable.Name);
            }
        }
        if (type.Fields != null)
        {
            foreach (var field in type.Fields)
            {
                if (field is Ast.PVariable)
                {
                    symbols.RemoveTokens<VariableFactory>(field.Name);
                }
                else
                {
                    symbols.RemoveTokens<FieldItemFactory>(field.Name);
                }
            }
        }
        foreach (var property in type.Properties)
        {
            symbols.RemoveTokens<SettingItemFactory>(property.Key);
        }
        var verbs = scope.CurrentFile().References.VerbList;
        foreach (var method in type.Methods)
        {
            if (verbs.TryGetVerbShort(method, out var verb))
            {
                AddVerbFormsWithHonorific(symbols, verb, PoliteStyle);
            }
        }
        var baseType = type.InheritType;
        if (baseType != null)
        {
            RemoveTypeMembers(baseType, symbols, scope);
        }
        symbols.RemoveTokens<TypeKindFactory>(type.Name);
    }

    /// <summary>
    /// Keeps one VariableFactory per variable in variableMap. The first request creates and stores
    /// it, and later requests return the same instance.
    /// </summary>
    internal VariableFactory GetVariableWrapper(PVariable variable)
    {
        if (!variableMap.TryGetValue(variable, out var wrapper))
        {
            wrapper = new VariableFactory(variable);
            variableMap.Add(variable, wrapper);
        }
        return wrapper;
    }

    // 主に <c>処理</c> の中を解析します。
    private void ParseProcedure(ProcedureScope2 scope, TokenCursor cursor)
    {
        var procedure = scope.CurrentProcedure2;

        // The signature is compared against every other procedure of the construct. Each match
        // raises one PD-11 against this procedure's header, and parsing continues.
        var signature = procedure.GetSignature(false);

        // 同じ署名を持つ手順の重複を報告する
        foreach (var other in scope.Construct().Procedures)
        {
            if (other != procedure && other.GetSignature(false) == signature)
            {
                RaiseScriptError("PD-11", "手順『" + other.GetSignatureString() + "』は重複して宣言されています。", procedure.HeaderRange, scope);
            }
        }

        // These dictionaries are used as sets. Parameter names and formal complement name parts
        // share one set, so the code reported depends on the order. A parameter X followed by a
        // formal complement X gives PD-14, and the reverse order gives PD-13.
        var particles = new Dictionary<string, bool>();
        var names = new Dictionary<string, bool>();
        foreach (var complement in procedure.Complements)
        {
            // The checks are independent ifs, so a complement that is both a particle parameter
            // and a variable parameter is checked against both sets.
            if (complement is UserParticleParameter)
            {
                var particleParameter = complement as UserParticleParameter;
                if (particles.ContainsKey(particleParameter.Particle.Text))
                {
                    RaiseScriptError("PD-12", "助詞『" + particleParameter.Particle.Text + "』は一つの手順で重複して宣言できません。", procedure.HeaderRange, scope);
                }
                else
                {
                    particles.Add(particleParameter.Particle.Text, true);
                }
            }
            if (complement is IVariableParameter)
            {
                var variableParameter = complement as IVariableParameter;
                if (names.ContainsKey(variableParameter.Variable.Name))
                {
                    RaiseScriptError("PD-13", "仮引数『" + variableParameter.Variable.Name + "』は一つの手順で重複して宣言できません。", procedure.HeaderRange, scope);
                }
                else
                {
                    names.Add(variableParameter.Variable.Name, true);
                }
            }
            // 形式補語も重複判定する
            if (complement is 形式補語定義)
            {
                var formalComplement = complement as 形式補語定義;
                if (names.ContainsKey(formalComplement.NamePart))
                {
                    RaiseScriptError("PD-14", "形式補語『" + formalComplement.NamePart + "』は一つの手順で重複して宣言できません。", procedure.HeaderRange, scope);
                }
                else
                {
                    names.Add(formalComplement.NamePart, true);
                }
            }
        }

        // 「手順」等の見出しは解析しない。
        while (cursor.MoveNext())
        {
            // While skipping the heading, symbol references of the Resume stage are read through
            // the filtered reader. Skipping stops when the next token ends the statement.
            if (cursor.IsSymbolRefKind(ParseStage.Resume))
            {
                cursor.ReadNextFiltered(true);
            }
            else if (IsStatementEnd(cursor.GetLookahead()))
            {
                break;
            }
        }

        scope.GetSymbols();
        var statements = procedure.Statements;
        statements.Indent = null;
        while (!cursor.IsEnd())
        {
            // The loop ends at the block end, at the end of input, or when ParseCodeElements
            // reports failure. In that last case the remaining tokens are left to the caller.
            int result = CopyIndentedLines(cursor, statements);
            if (result == 0)
            {
                continue;
            }

            // ブロック 終了文
            if (result > 0)
            {
                if (TryParseBlockEnd(cursor, ReservedVerbs.終わり, Ast.BlockTypes.手順, procedure, out Ast.ブロック終了文 blockEnd))
                {
                    statements.BlockEnd = blockEnd;
                    break;
                }
                else if (cursor.IsPhrase(PhraseTypes.米印字句))
                {
                    // At a line start a ※ token is parsed as an annotation. 「よみがな」 sets the
                    // procedure's reading, and every annotation is kept among the statements.
                    var annotation = ParseAnnotation(cursor);
                    if (annotation.名前 == "よみがな")
                    {
                        procedure.SetYomigana(annotation.内容.Trim());
                    }
                    procedure.Statements.Add(annotation);
                }
            }
            else if (ParseCodeElements(statements, cursor, scope))
            {
                // After a line of code, the same position is checked once more for a trailing
                // 「終わり」.
                if (TryParseBlockEnd(cursor, ReservedVerbs.終わり, Ast.BlockTypes.手順, procedure, out Torbetix.Ast.ブロック終了文 endStatement))
                {
                    statements.BlockEnd = endStatement;
                    break;
                }
            }
            else
            {
                break;
            }
        }

        // 変数の番号を定義します。
        var index = 0;
        // Only PLocalVariable entries are numbered, consecutively from zero in declaration order.
        // For the locals [a (PLocalVariable), b (other), c (PLocalVariable)], a gets 0 and c gets
        // 1, and b takes no number.
        foreach (var localVariable in procedure.LocalVariables)
        {
            if (localVariable is Ast.PLocalVariable)
            {
                (localVariable as Ast.PLocalVariable).allocationIndex = index++;
            }
        }
        // Locals are removed from the scope after numbering, so they are visible only while the
        // body is parsed.
        scope.RemoveLocalsFromScope();
    }

    // 主に <c>設定項目 定義</c> の中を解析します。
    private void ParsePropertyBody(PropertyScope scope, TokenCursor cursor)
    {
        // 「設定項目」等の見出しは解析しない。
        while (cursor.MoveNext())
        {
            // The heading is skipped up to the token before the statement end.
            if (IsStatementEnd(cursor.GetLookahead()))
            {
                break;
            }
        }

        Ast.PropertyProcedure body = scope.PropertyBody;
        Ast.CodeElementCollection codeList = body.CodeList;

        while (!cursor.IsEnd())
        {
            int result = CopyIndentedLines(cursor, codeList);
            if (result == 0)
            {
                continue;
            }

            // ブロック 終了文
            if (result > 0)
            {
                // As in a namespace body, the property's end statement goes into its code list and
                // ends the parse.
                if (TryParseBlockEnd(cursor, ReservedVerbs.終わり, Ast.BlockTypes.設定項目, body, out Ast.ブロック終了文 blockEnd))
                {
                    codeList.Add(blockEnd);
                    return;
                }
                continue;
            }

            // Procedures nested in a property are added and parsed directly, without the PD-10
            // name check used for type members.
            var member = scope.GetSource().GetScope(cursor);
            // 手順
            if (member is ProcedureScope2)
            {
                var procedureScope = member as ProcedureScope2;
                codeList.Add(procedureScope.CurrentProcedure2);
                ParseProcedure(procedureScope, cursor);
                continue;
            }
            else if (cursor.IsPhrase(PhraseTypes.句点字句))
            {
                codeList.Add(cursor.GetToken());
                cursor.MoveNext();
                continue;
            }
            // その他エラー
            {
                // Other tokens become a PE-13 error and are skipped one at a time.
                codeList.Add(CreateParseError("PE-13", ParseErrorPhrase.DefinitionFollowError, scope, new IPhrase[] { cursor.GetToken() }));
                cursor.MoveNext();
                continue;
            }
        }
    }
    #endregion 逐次構文言語の解析

    /// <summary>
    /// 逐次構文言語の文を構文解析（パース）します。
    /// </summary>
    private IStatement ParseStatement(TokenCursor cursor, IDeclarationScope scope)
    {
        // 解析途中の文の動詞以外の句をスタックに入れます
        var stack = NewPhraseStack();

        // The stack receives the non-verb phrases and verbPhrase receives the verb. The branch
        // order below matters, because the first matching form decides the statement kind.
        bool hasPhrase = ParsePhraseSequence(cursor, stack, out IPhrase verbPhrase, scope, false, true, true);

        IStatement statement;
        // 「とする」で終わる文
        if (stack.Count != 0 && cursor.GetLookahead().IsKeyword(Keywords.とする))
        {
            var phrases = ToReversedPhraseCollection(stack);
            if (verbPhrase != null)
            {
                phrases.Add(verbPhrase);
            }
            TryCollectTrivia(cursor, phrases);
            phrases.Add(cursor.GetToken()); cursor.MoveNext();
            AddOkurigana(phrases, cursor);
            statement = ParseProcessStatement(stack, verbPhrase, phrases, scope);
        }
        // 「にする」で終わる文
        else if (stack.Count != 0 && cursor.GetLookahead().IsKeyword(Keywords.にする))
        {
            var phrases = ToReversedPhraseCollection(stack);
            if (verbPhrase != null)
            {
                phrases.Add(verbPhrase);
            }
            TryCollectTrivia(cursor, phrases);
            phrases.Add(cursor.GetToken()); cursor.MoveNext();
            AddOkurigana(phrases, cursor);
            statement = ParseSingleProcessStatement(stack, verbPhrase, phrases, scope);
        }
        else if (cursor.GetLookahead().IsKeyword(Keywords.なら) || (cursor.GetLookahead().IsKeyword(Keywords.でなければ) && !IsConditionalChain(scope)))
        {
            // なら、文が終わるまで
            var phrases = new PhraseCollection();
            var caseIf = BuildCaseIf(phrases, verbPhrase, cursor, stack, scope);
            statement = caseIf is null ? null : ParseIfBlock(cursor, scope, caseIf);
        }
        else if (IsHypotheticalVerb(verbPhrase))
        {
            // 仮定形の動詞で始まる条件
            var phrases = new PhraseCollection();
            var caseIf = BuildCaseIf(phrases, verbPhrase, cursor, stack, scope);
            statement = caseIf is null ? null : ParseIfBlock(cursor, scope, caseIf);
        }
        else if (IsVerbOfType<付帯連用形動詞字句>(verbPhrase))
        {
            IComplementsExpression complements;
            if (verbPhrase is ProcedureCallExpression)
            {
                complements = (verbPhrase as ProcedureCallExpression).Expression as IComplementsExpression;
            }
            else
            {
                complements = new ComplementsPhrase(stack.PopAll().ToArray(), null);
            }
            statement = ParseRepeatStatement(complements, false, verbPhrase as ブロック句, cursor, scope);
        }
        else if (PeekIsVerbOfType<付帯連用形動詞字句>(stack))
        {
            var last = stack.Pop();
            IComplementsExpression complements = null;
            if (last is 複文句)
            {
                last = (last as 複文句).Expression;
            }
            if (last is ProcedureCallExpression)
            {
                complements = (last as ProcedureCallExpression).Expression as IComplementsExpression;
            }
            if (complements != null)
            {
                statement = ParseRepeatStatement(complements, false, verbPhrase as ブロック句, cursor, scope);
            }
            else
            {
                if (verbPhrase != null) stack.Push(verbPhrase);
                return BuildIncompleteStatement(stack, scope);
            }
        }
        else
        {
            // 文が構文的に完成してた場合
            if (IsStatementEnd(cursor.GetLookahead()))
            {
                // 回や間に相当するものがある場合、付帯文です
                if (PeekParticleMatches(stack, PParticle.Create("回")) || PeekParticleMatches(stack, PParticle.Create("になるまで")) || PeekParticleMatches(stack, PParticle.Create("となるまで")) || PeekParticleMatches(stack, PParticle.Create("間")))
                {
                    if (verbPhrase != null) stack.Push(verbPhrase);
                    var accompaniment = new ComplementsPhrase(stack.PopAll().ToArray(), null);
                    return ParseRepeatStatement(accompaniment, false, verbPhrase as ブロック句, cursor, scope);
                }
            }

            // With a verb and at least two stacked phrases, 「について」 also counts as a repeat marker,
            // but 「となるまで」 does not. This branch passes true where the previous one passes false.
            if (stack.Count != 1 && verbPhrase != null)
            {
                if (PeekParticleMatches(stack, PParticle.Create("回")) || PeekParticleMatches(stack, PParticle.Create("になるまで")) || PeekParticleMatches(stack, PParticle.Create("間")) || PeekParticleMatches(stack, PParticle.Create("について")))
                {
                    stack.Push(verbPhrase);
                    var accompaniment = new ComplementsPhrase(stack.PopAll().ToArray(), null);
                    return ParseRepeatStatement(accompaniment, true, verbPhrase as ブロック句, cursor, scope);
                }
            }

            // With no verb, a 「について」 or 「に対して」 complement standing alone becomes an object scope
            // statement. With more phrases it becomes a repeat statement with no verb.
            if (verbPhrase == null)
            {
                if (PeekParticleMatches(stack, PParticle.Create("について")) || PeekParticleMatches(stack, PParticle.Create("に対して")))
                {
                    if (stack.Count == 1)
                    {
                        var complement = stack.Pop() as 実補語句;
                        return ParseObjectScopeStatement(complement, cursor, scope);
                    }
                    var accompaniment = new ComplementsPhrase(stack.PopAll().ToArray(), null);
                    return ParseRepeatStatement(accompaniment, true, null, cursor, scope);
                }
            }

            // 通常の文
            if (IsStatementEnd(cursor.GetLookahead()))
            {
                // A verb alone goes to the overload that parses a bare verb. No phrases at all
                // gives null, and phrases without a recognised form become an incomplete
                // statement.
                if (stack.Count == 0)
                {
                    if (verbPhrase != null)
                    {
                        return ParseStatement(cursor, scope, verbPhrase);
                    }
                    return null;
                }
                if (verbPhrase != null)
                {
                    stack.Push(verbPhrase);
                }
                return BuildIncompleteStatement(stack, scope);
            }

            // A colon continues the sentence as a procedure call, with the verb pushed back onto
            // the stack as an argument.
            if (cursor.IsPhrase(PhraseTypes.コロン字句))
            {
                if (verbPhrase != null) stack.Push(verbPhrase);
                this.ParseProcedureCall(cursor, stack, out verbPhrase, false, scope);
                statement = verbPhrase;
            }
            else if (ParseEventHandlerStatement(cursor, verbPhrase, scope, out statement))
            {
            }
            else if (HasComplementStart(cursor) & hasPhrase)
            {
                if (verbPhrase != null) stack.Push(verbPhrase);
                statement = ParseAssignmentStatement(stack, cursor, scope);
            }
            else if (cursor.IsKeyword(Keywords.とは) && hasPhrase)
            {
                if (stack.Count > 0)
                {
                    PhraseCollection subject = CreatePhraseCollection(new IPhrase[] { stack.GetCombinedPhrase() });
                    if (verbPhrase != null)
                    {
                        subject.Add(verbPhrase);
                    }
                    verbPhrase = subject.GetSinglePhrase();
                }
                if (ParseIndexedConstant(cursor, verbPhrase, scope, out IPhrase constant, false))
                {
                    statement = constant;
                }
                else
                {
                    statement = verbPhrase;
                }
            }
            else if (cursor.GetLookahead().HasToken<等価比較演算子字句>() && hasPhrase)
            {
                if (verbPhrase != null) stack.Push(verbPhrase);
                statement = ParseSimpleAssignment(stack, cursor, scope);
            }
            else if (IsElseKeyword(cursor.GetLookahead()))
            {
                if (stack.Count > 0)
                {
                    return stack.GetCombinedPhrase();
                }
                else
                {
                    return verbPhrase;
                }
            }
            else
            {
                // Fallback: the rest of the sentence is gathered, up to a newline or separator, so
                // that the PS-05 error covers it.
                PhraseCollection phrases = stack.PopAll();
                if (verbPhrase != null)
                {
                    phrases.Add(verbPhrase);
                }

                // 一つ一つの句を区切って入れます
                while (!cursor.IsEnd())
                {
                    // 文の中断文字かどうかを比較する
                    if (cursor.IsNewLineToken() || this.IsSeparator(cursor))
                    {
                        break;
                    }

                    // Tokens that start a phrase, colons, keywords and equality operators are
                    // stacked raw and skipped. They are moved into the error phrases after the
                    // next successful sequence parse.
                    if (IsPhraseStart(cursor.GetLookahead()) || cursor.GetLookahead().IsPhrase(PhraseTypes.コロン字句) || cursor.GetLookahead().HasToken<IKeywordToken>() || cursor.GetLookahead().HasToken<等価比較演算子字句>())
                    {
                        stack.Push((IPhrase)cursor.GetToken());
                        cursor.MoveNext();
                    }
                    else if (this.ParsePhraseSequence(cursor, stack, out IPhrase phrase, scope, false, false, true))
                    {
                        if (stack.Count > 0)
                        {
                            phrases.AddRange(stack.PopAll());
                        }
                        if (phrase != null)
                        {
                            phrases.Add(phrase);
                        }
                    }
                    else
                    {
                        stack.Push((IPhrase)cursor.GetToken());
                        cursor.MoveNext();
                        continue;
                    }

                    if (cursor.IsEnd() || cursor.IsNewLineToken() || this.IsSeparator(cursor) || IsStatementEnd(cursor.GetLookahead()))
                    {
                        break;
                    }

                    stack.Push((IPhrase)cursor.GetToken());
                    cursor.MoveNext();
                }

                // A single container phrase is opened so the error lists its parts rather than the
                // wrapper.
                if (phrases.Count == 1)
                {
                    var firstPhrase = phrases[0];
                    if (firstPhrase is IPhraseContainer)
                    {
                        phrases = CreatePhraseCollection(((IPhraseContainer)firstPhrase).Phrases);
                    }
                }
                statement = CreateParseError("PS-05", "文を解釈できませんでした。", scope, phrases.ToArray());
            }
        }
        return statement;
    }
    #region sakuban

    /// <summary>
    /// True only when the phrase owns a verb token of the given token type.
    /// </summary>
    private bool IsVerbOfType<TToken>(IPhrase phrase)
    {
        return phrase is IVerbTokenOwner && (phrase as IVerbTokenOwner).動詞字句 is TToken;
    }

    private bool IsSeparator(TokenCursor cursor)
    {
        // Separators are full stops and periods, plus symbols and symbol references of the Middle
        // stage.
        return IsSentenceEnd(cursor) || cursor.IsSymbolRefKind(ParseStage.Middle) || cursor.IsSymbolKind(ParseStage.Middle);
    }

    private bool IsConditionalChain(IDeclarationScope scope)
    {
        // A chain is pending only inside a local scope whose current statement is a もし文 with its
        // pending flag set.
        LocalScope localScope = scope as LocalScope;
        if (localScope == null)
        {
            return false;
        }
        var ifStatement = localScope.GetStatement() as もし文;
        if (ifStatement == null)
        {
            return false;
        }
        return ifStatement.pendingFlag;
    }

    private bool IsHypotheticalVerb(IPhrase phrase)
    {
        // Both a hypothetical-form verb and a 判断冒頭句 start a condition.
        if (phrase is IVerbTokenOwner)
        {
            return (phrase as IVerbTokenOwner).動詞字句 is 仮定形動詞字句;
        }
        if (phrase is 判断冒頭句)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// pushした句が<paramref name="particle"/>であるかどうか。
    /// </summary>
    private bool PeekParticleMatches(PhraseStack stack, IPParticle particle)
    {
        if (stack.Count == 0)
        {
            return false;
        }

        // Only a 実補語句 on top can match, and the match is by particle text alone.
        var top = stack.Peek();
        if (stack.Count > 0 && top is 実補語句)
        {
            var complement = top as 実補語句;
            if (particle.Text == complement.Particle.Text)
            {
                return true;
            }
        }
        return false;
    }

    // pushした句が<typeparamref name="TToken"/>の動詞字句を持つかどうか。
    private bool PeekIsVerbOfType<TToken>(PhraseStack stack)
    {
        // An empty stack never matches.
        if (stack.Count == 0)
        {
            return false;
        }

        var top = stack.Peek();
        return IsVerbOfType<TToken>(top);
    }

    // 続く送りがなを句に加えます。
    private void AddOkurigana(Ast.PhraseCollection phrases, TokenCursor cursor)
    {
        // Consecutive okurigana tokens are appended. The cursor stops on the first token of any
        // other kind.
        do
        {
            if (!cursor.IsPhrase(PhraseTypes.送りがな字句))
            {
                break;
            }
            phrases.Add((IPhrase)cursor.GetToken());
        }
        while (cursor.MoveNext());
    }

    private IStatement BuildIncompleteStatement(PhraseStack unknownWords, IVariableTable scope)
    {
        var phrases = new PhraseCollection();
        // Popping and inserting each phrase at the front restores source order. With A pushed
        // before B, B is popped first and the result is [A, B].
        while (unknownWords.Count > 0)
        {
            var phrase = unknownWords.Pop();
            // Error phrases are kept as they are, without being opened.
            if (phrase is Ast.ParseErrorPhrase)
            {
                phrases.Insert(0, phrase);
                continue;
            }
            // Container phrases are opened. Each particle inside becomes a PS-06 error naming that
            // particle, each verb becomes a PE-02 error, and other parts are kept.
            if (phrase is Ast.IPhraseContainer)
            {
                var p = ((Ast.IPhraseContainer)phrase).Phrases;
                List<IPhrase> list = new List<IPhrase>();
                for (int i = 0; i < p.Length; i++)
                {
                    var item = p[i];
                    if (item is 助詞字句)
                    {
                        助詞字句 item2 = item as 助詞字句;
                        list.Add(CreateParseError("PS-06", "助詞『" + item2.Text + "』は、この手順呼出し文で使われません。", scope, new IPhrase[] { p[i] }));
                    }
                    else if (item is 動詞字句)
                    {
                        list.Add(CreateParseError("PE-02", ParseErrorPhrase.UnparsableProgramError, scope, new IPhrase[] { item }));
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                phrases.InsertRange(0, list);
                continue;
            }
            phrases.Insert(0, phrase);
        }
        // The collected phrases are returned as an incomplete statement under code PE-64.
        return new IncompleteStatement("PE-64", phrases.ToArray());
    }
    #endregion
}
