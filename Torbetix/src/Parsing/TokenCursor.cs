/*
 * Walks a source string one token at a time for the tokenizer held in parser, keeping the read
 * position, a 0-based line number, the line start offset and the column. MoveNext first consumes
 * the current token with AdvancePosition, then asks MatchAll for the rules that fit at the new
 * position and applies the chosen one. The matching rules are kept, so Try and Peek members can
 * later apply one of them to the same text as a keyword or another token type. Clone and CopyFrom
 * copy the whole state, which allows looking ahead and backtracking.
 */
using System;
using System.Collections.Generic;
using App.Invocation;
using Torbetix;
using Torbetix.Ast;
namespace Parsing;

/// <summary>
/// 原文を解析します。
/// </summary>
internal class TokenCursor
{
    /// <summary>
    /// 原文を取得します。
    /// </summary>
    internal readonly string sourceText;

    /// <summary>
    /// Null before the first read, after a failed read, and after ReadNext, ReadWhiteSpace or
    /// ReadWord clear it. MoveNext only advances past a token that is not null.
    /// </summary>
    private Token? token;
    /// <summary>
    /// Offset in sourceText of the current token's first character. It moves only when a token is
    /// consumed, on Advance, on raw reads and on CopyFrom.
    /// </summary>
    private int position;
    /// <summary>
    /// 0-based line of the current position; ToString and SetToken add 1.
    /// </summary>
    private int lineNo;
    /// <summary>
    /// Offset in sourceText where the current line starts.
    /// </summary>
    private int lineStart;

    /// <summary>
    /// 列位置。
    /// </summary>
    internal int column;
    /// <summary>
    /// Set to true when a read reaches the end of the text. Within this class only CopyFrom can
    /// turn it back to false.
    /// </summary>
    private bool isEnd;
    /// <summary>
    /// The rule that produced the current token. TryKeywordOnRule, TryPhraseOnRule and PeekToken
    /// consult only this rule.
    /// </summary>
    private ITokenMatcher? lastRule;
    private int ruleIndex;
    /// <summary>
    /// All rules that matched at the current position. They are kept after a match so the Try
    /// members can apply one of them, and cleared on every failed or raw read.
    /// </summary>
    private readonly List<ITokenMatcher> rules = new List<ITokenMatcher>();
    internal readonly Tokenizer parser;
    private int matchIndex;
    /// <summary>
    /// The current line's leading whitespace. It is null after a line change, then set by the first
    /// read on the line: the token's text if that token is whitespace, otherwise an empty string.
    /// </summary>
    private string? whiteSpace;
    /// <summary>
    /// A cached copy of this cursor moved past the whitespace tokens that follow the current one;
    /// MoveNext discards it.
    /// </summary>
    private TokenCursor? lookahead;

    /// <summary>
    /// 指定した解析規則、原文を使用し、新しいインスタンスを初期化します。
    /// </summary>
    internal TokenCursor(Tokenizer gs, string source)
    {
        parser = gs;
        sourceText = source;
        // A first character with code 65279 is skipped by moving position to 1 before any read.
        // Clone overwrites position afterwards, so copies are not shifted twice.
        if (source.Length > 0 && source[0] == 65279)
        {
            this.Advance();
        }
    }

    /// <summary>
    /// 現在位置から次の位置を解析します、もし終端に達していたらfalseを返します。
    /// 現在地と次の行の終端記号の区切りの隙間に空白部分があった場合は、そこに空白記号を付与します。
    /// </summary>
    /// <returns>解析できた場合はtrue、解析できなかった場合はfalse。</returns>
    public bool ReadNext()
    {
        // Clearing the token first stops MoveNext from moving past it, so the text at the current
        // position is read again.
        token = null;
        return this.MoveNext();
    }

    /// <summary>
    /// 現在位置から次の位置を解析します、もし終端に達していたらfalseを返します。
    /// </summary>
    public bool MoveNext()
    {
        if (token != null)
        {
            // Consuming here, not right after a match, lets Try members replace the current token
            // first. AdvancePosition moves by whichever token is current at this moment.
            this.AdvancePosition();
        }
        
        token = null;
        lookahead = null;
        if (position == sourceText.Length)
        {
            isEnd = true;
        }
        else
        {
            // MatchAll fills rules, lastRule and matchIndex. The method reports success once a
            // rule matched, whatever ApplyRule returns.
            if (parser.MatchAll(this, rules, out lastRule, out matchIndex))
            {
                this.ApplyRule();
                if (whiteSpace == null)
                {
                    // A line starting with four spaces has a 空白字句 as its first token, so
                    // whiteSpace becomes those four spaces; a line starting with a word gives an
                    // empty string.
                    whiteSpace = token!.PhraseType == Torbetix.PhraseTypes.空白字句 ? token.Text : string.Empty;
                }

                return true;
            }
        }

        // After a failure or at the end nothing is left to apply again, so rules and lastRule are
        // cleared. whiteSpace gets a value so that ComparePhrase can run.
        rules.Clear();
        lastRule = null;
        whiteSpace ??= string.Empty;
        return false;
    }

    /// <summary>
    /// 現在位置からGrammarRuleでの判定のみで解析します、もし終端に達していたらfalseを返します。
    /// GrammarRuleが戻り値を要求してきた場合はこちらを使用する。
    /// </summary>
    /// <param name="limitedWhite">Grammarの内部解析中に空白記号の解析を許すかどうか。</param>
    /// <returns>解析できた場合はtrue、解析できなかった場合はfalse。</returns>
    public bool ReadNextFiltered(bool limitedWhite)
    {
        if (token != null)
        {
            this.AdvancePosition();
        }

        if (position == sourceText.Length)
        {
            isEnd = true;
            token = null;
            return false;
        }
        else
        {
            // ScanBracket offers a single matcher, which replaces the whole rule list, so later
            // Try members can only use that one.
            if (parser.ScanBracket(this, limitedWhite, out ITokenMatcher? g))
            {
                rules.Clear();
                rules.Add(g);
                lastRule = g;
                this.ApplyRule();
                whiteSpace ??= token!.PhraseType == PhraseTypes.空白字句 ? token.Text : string.Empty;
                return true;
            }
        }

        whiteSpace ??= string.Empty;
        return false;

    }

    /// <summary>
    /// 次の改行位置までを取得します。
    /// </summary>
    /// <returns>取得した<see cref="string"/>。</returns>
    internal string ReadWhiteSpace()
    {
        // Reads raw text without tokenizing, up to but not including the first offset where
        // LineBreakMatcher matches, or to the end. No token is set and the line counters are
        // untouched. Example: at offset 10 with the next line-break match at 14, it returns the
        // four characters 10 to 13 and leaves position at 14.
        token = null;
        lookahead = null;
        int start = position;
        SkipUntilRule(LineBreakMatcher.Instance, sourceText, ref position);
        if (position == sourceText.Length) isEnd = true;
        //後片付け。
        rules.Clear();
        lastRule = null;
        int count = position - start;
        return sourceText.Substring(start, count);
    }

    internal string ReadWord()
    {
        // Works like ReadWhiteSpace but also stops at a whitespace match. It returns the run of
        // non-blank characters, or an empty string when the position already sits on a blank.
        token = null;
        lookahead = null;
        int start = position;
        SkipUntilBoundary(sourceText, ref position);
        if (position == sourceText.Length) isEnd = true;
        //後片付け。
        rules.Clear();
        lastRule = null;
        int count = position - start;
        return sourceText.Substring(start, count);
    }

    internal static void SkipUntilRule(ITokenMatcher gr, string source, ref int index)
    {
        while (index < source.Length)
        {
            // A match counts only when FindIndex returns a positive length at index; otherwise the
            // scan moves on by one character.
            if (gr.FindIndex(source, index, null) > 0) { break; }
            index++;
        }
    }

    internal static void SkipUntilBoundary(string source, ref int index)
    {
        while (index < source.Length)
        {
            if (LineBreakMatcher.Instance.FindIndex(source, index, null) > 0 || WhitespaceMatcher.Instance.FindIndex(source, index, null) > 0) { break; }
            index++;
        }
    }

    /// <summary>
    /// 現在持っている解析情報をコピーして返します。
    /// </summary>
    public TokenCursor Clone()
    {
        // The copy shares the token and lookahead objects but gets its own rules list, so clearing
        // rules in the copy leaves this cursor alone. ruleIndex and matchIndex are not carried
        // over and start at zero, unlike in CopyFrom.
        TokenCursor node = new TokenCursor(parser, sourceText);
        node.position = position;
        node.lineNo = lineNo;
        node.lineStart = lineStart;
        node.column = column;
        node.token = token;
        node.SetRules(rules);
        node.lastRule = lastRule;
        node.whiteSpace = whiteSpace;
        node.isEnd = isEnd;
        node.lookahead = lookahead;
        return node;
    }
    /// <summary>
    /// 指定した解析を現在の解析に適用します。
    /// <see cref="sourceText"/>には影響しません。
    /// </summary>
    /// <param name="node">同じ原文から作成した解析情報を指定します。</param>
    public void CopyFrom(TokenCursor node)
    {
        // Restores every mutable field from a cursor over the same text. This adopts a speculative
        // clone's progress or returns to a saved state. The rules list is copied, not shared.
        this.position = node.position;
        this.lineNo = node.lineNo;
        this.lineStart = node.lineStart;
        this.column = node.column;
        this.token = node.token;
        this.SetRules(node.rules);
        this.lastRule = node.lastRule;
        this.ruleIndex = node.ruleIndex;
        this.lookahead = node.lookahead;
        this.matchIndex = node.matchIndex;
        this.whiteSpace = node.whiteSpace;
        this.isEnd = node.isEnd;
    }

    /// <summary>
    /// 解析しているトークンが指定した区切り子の種類かどうかを判定します。
    /// </summary>
    /// <param name="ds">判定する区切り子の種類。</param>
    /// <returns>
    /// 判定対象が指定した記号なら<see langword="true"/>、
    /// そうでない場合、終端に達している場合は<see langword="false"/>。
    /// </returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool IsSymbolKind(ParseStage ds) => token is Fragments.CloseBracketToken term && term.GetBracketKind() == ds;

    /// <summary>
    /// 解析しているトークンが指定した区切り子の種類かどうかを判定します。
    /// </summary>
    /// <param name="ds">判定する区切り子の種類。</param>
    /// <returns>
    /// 判定対象が指定した記号なら<see langword="true"/>、
    /// そうでない場合、終端に達している場合は<see langword="false"/>。
    /// </returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool IsSymbolRefKind(ParseStage ds) => token is Fragments.OpenBracketToken term && term.GetBracketKind() == ds;

    /// <summary>
    /// 解析しているトークンが指定した予約語かどうかを判定します。
    /// </summary>
    /// <param name="keyword">判定する予約語。</param>
    /// <returns>
    /// 判定対象が指定した予約語なら<see langword="true"/>、
    /// そうでない場合は<see langword="false"/>。
    /// </returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool IsKeyword(Keywords keyword) => token is IKeywordToken keywordToken && keywordToken.Keyword == keyword;

    /// <summary>
    /// 解析しているトークンが指定した字句かどうかを判定します。
    /// </summary>
    /// <param name="phrasetype">判定する字句の種類。</param>
    /// <returns>
    /// 判定対象が指定した字句なら<see langword="true"/>、
    /// そうでない場合は<see langword="false"/>。
    /// </returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool IsPhrase(PhraseTypes phrasetype) => token?.PhraseType == phrasetype;

    /// <summary>
    /// True only when the current token implements ICompareOperator and its CompareType equals
    /// operatortype.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool IsOperator(OperatorTypes operatortype) => HasToken<ICompareOperator>() && (token as ICompareOperator)!.CompareType == operatortype;
    /// <summary>
    /// 現在の解析情報が指定したトークンかを判定します。
    /// </summary>
    /// <typeparam name="T">判定するトークンの型。</typeparam>
    /// <returns>指定したトークンである場合はtrue,ない場合はfalse。</returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool HasToken<T>() where T : IToken
    {
        return token is T;
    }

    /// <summary>
    /// Checks whether the next non-whitespace token is TFirst and the non-whitespace token after it
    /// is TSecond, without moving this cursor. Example: with tokens space, A, space, B, lookahead
    /// lands on A, the copy steps to the space and then to B, and the result is true.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool MatchTokenSequence<TFirst, TSecond>()
        where TFirst : IToken
        where TSecond : IToken
    {
        TokenCursor _node;
        if (lookahead != null)
        {
            // A cached lookahead already sits past the whitespace, so it is tested directly and
            // then copied.
            if (!lookahead.HasToken<TFirst>()) return false;
            _node = lookahead.Clone();
        }
        else if (HasToken<TFirst>())
        {
            _node = this.Clone();
        }
        else if (IsWhiteSpaceToken())
        {
            // This is the only state the check changes: the lookahead cache is filled when the
            // current token is whitespace.
            lookahead = this.Clone();
            do
            {
                lookahead.MoveNext();
            } while (lookahead.IsWhiteSpaceToken());

            if (!lookahead.HasToken<TFirst>()) return false;
            _node = lookahead.Clone();
        }
        else
        {
            return false;
        }

        // From the TFirst token, step once and skip further whitespace. Reaching the end leaves
        // the token null, which fails the TSecond test.
        if (!_node.MoveNext()) return false;
        while (_node.IsWhiteSpaceToken() && _node.MoveNext())
        {
        }

        return _node.HasToken<TSecond>();
    }

    /// <summary>
    /// 現在の解析情報を解析した規則が指定した予約語の判定を含んでいるかどうかを判定するか、戻り値で返す必要のある規則を使用中ならfalse。
    /// </summary>
    /// <returns>含んでいる場合はtrue、ない場合はfalse。</returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool TryKeyword(Keywords keyword)
    {
        //戻り値のある規則を使用した場合は中止してfalseを返します。
        if (this.IsEnd()) return false;
        var result = false;
        // Among the rules that matched at this position, the first PhraseLexicon that accepts the
        // keyword is applied to this cursor with rule index -1, and the search stops. When none
        // accepts it, nothing changes and false is returned.
        for (int i = 0; i < rules.Count; i++)
        {
            if (rules[i] is PhraseLexicon lexicon && lexicon.MatchKeyword(this, keyword, -1))
            {
                lexicon.ApplyKeyword(this, keyword, -1);
                result = true;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// 現在の解析情報を解析した規則が指定したトークンの判定を含んでいるかどうかを判定するか、戻り値で返す必要のある規則を使用中ならfalse。
    /// </summary>
    /// <typeparam name="T">判定するトークンの種類を指定。</typeparam>
    /// <returns>含んでいる場合はtrue、ない場合はfalse。</returns>
    [System.Diagnostics.DebuggerStepThrough]
    internal bool TryToken<T>() where T : IToken
    {
        //戻り値のある規則を使用した場合は中止してfalseを返します。
        if (this.IsEnd()) return false;
        //一致する場合。
        if (token is T) return true;

        //外部解析
        var result = false;
        var type = typeof(T);
        // When the token is not already a T, the first rule whose MatchesType accepts T has
        // IsCompatible called on this cursor. The result is true once such a rule is found,
        // whatever IsCompatible returns.
        for (int i = 0; i < rules.Count; i++)
        {
            if (rules[i].MatchesType(this, type))
            {
                rules[i].IsCompatible(this, type);
                result = true;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Performs the same search as TryToken but leaves this cursor unchanged. IsCompatible runs on
    /// a clone, which is returned. An existing T token yields a plain clone, and null comes back at
    /// the end or when no rule accepts T.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal TokenCursor? TakeToken<T>() where T : IToken
    {
        //戻り値のある規則を使用した場合は中止してfalseを返します。
        if (this.IsEnd()) return null;
        //一致する場合。
        if (token is T) return this.Clone();
        //外部解析
        TokenCursor? _result = null;
        var type = typeof(T);
        for (int i = 0; i < rules.Count; i++)
        {
            if (rules[i].MatchesType(this, type))
            {
                _result = this.Clone();
                rules[i].IsCompatible(_result, type);
                break;
            }
        }

        return _result;
    }

    /// <summary>
    /// 最後の規則での判定の際に、予約語を含む場合に使用します。
    /// </summary>
    internal bool TryKeywordOnRule(Keywords keyword)
    {
        //戻り値のある規則を使用した場合は中止してfalseを返します。
        if (this.IsEnd()) return false;
        //最後の規則適合でない場合は通常通りの処理を行う。
        if (lastRule is PhraseLexicon)
        {
            var _d = lastRule as PhraseLexicon;
            // Only the rule that produced the current token is tried, at ruleIndex. When that rule
            // is not a PhraseLexicon, the plain keyword test is used instead.
            if (_d!.MatchKeyword(this, keyword, ruleIndex))
            {
                _d.ApplyKeyword(this, keyword, ruleIndex);
                return true;
            }

            return false;
        }

        return this.IsKeyword(keyword);
    }

    /// <summary>
    /// 最後の規則での判定の際に、字句を含む場合に使用します。
    /// </summary>
    internal bool TryPhraseOnRule(PhraseTypes phrasetype)
    {
        //戻り値のある規則を使用した場合は中止してfalseを返します。
        if (this.IsEnd()) return false;
        //最後の規則適合でない場合は通常通りの処理を行う。
        if (lastRule is PhraseLexicon)
        {
            var _d = lastRule as PhraseLexicon;
            // This is the phrase-type counterpart of TryKeywordOnRule, with the same fallback to
            // IsPhrase.
            if (_d!.MatchPhraseType(this, phrasetype, ruleIndex))
            {
                _d.ApplyPhraseType(this, phrasetype, ruleIndex);
                return true;
            }

            return false;
        }

        return this.IsPhrase(phrasetype);
    }

    /// <summary>
    /// 最後の規則での判定の際に指定したトークン種類の判定を含む場合に使用します。
    /// 戻り値で返す必要のある規則を使用中ならfalse。
    /// </summary>
    /// <typeparam name="T">判定するトークンの種類を指定。</typeparam>
    /// <returns>含んでいる場合はtrue、ない場合はfalse。</returns>
    internal bool PeekToken<T>() where T : IToken
    {
        //戻り値のある規則を使用した場合は中止してfalseを返します。
        if (this.IsEnd()) return false;
        //一致する場合。
        if (token is T) return true;

        //文法が存在しているかどうかを判定。
        if (lastRule is PhraseLexicon)
        {
            var _d = lastRule as PhraseLexicon;
            var type = typeof(T);
            // Both checks must pass: MatchWithLimit tests T against the last rule at ruleIndex,
            // then that rule's IsCompatible is called with this cursor.
            return _d!.MatchWithLimit(this, type, ruleIndex) && _d.IsCompatible(this, type, ruleIndex);
        }

        return this.HasToken<T>();
    }

    /// <summary>
    /// 新しく作成した<see cref="Token"/>を現在の解析に反映します。
    /// </summary>
    /// <param name="token">解析した字句を表す<see cref="Token"/>。</param>
    /// <exception cref="ArgumentException"><paramref name="token"/>がNullでした。</exception>
    internal void SetToken(Token token)
    {
        if (token == null) throw new ArgumentException("nullは適用できません。", nameof(token));
        this.token = token;
        if (token.Range.IsEmpty)
        {
            token.Range = new CodeRange(new CodePosition(GetLineNo() + 1, GetColumn(), position), token.TextLength);
        }
    }

    /// <summary>
    /// 現在参照しているトークンを消化して次のトークンを参照します。
    /// その後、外部からトークンを追加しても、解析位置先から処理します。
    /// </summary>
    internal void AdvancePosition()
    {
        // position moves by the token's length. Tokens without a range carry no line information,
        // so for them the line counters stay as they are.
        position += token!.TextLength;
        if (token.Range.IsEmpty)
        {
            return;
        }

        // Range lines are 1-based, so subtracting 1 gives the 0-based line where the token ends. A
        // line break ends its line, so what follows belongs to the next line.
        int n = token.Range.End.LineNo - 1;
        if (token.PhraseType == PhraseTypes.改行字句) { n++; }
        if (n != lineNo)
        {
            lineNo = n;
            if (token.PhraseType == PhraseTypes.改行字句)
            {
                lineStart = position;
            }
            else
            {
                lineStart = position - token.Range.End.Row;
            }

            // A new line needs its own leading whitespace, so the next read records it again. In
            // this class, column is derived only in SetPosition, not here.
            whiteSpace = null;
        }
    }

    /// <summary>
    /// 現在の文字を消化し、参照位置を次の位置に置きます。
    /// </summary>
    internal void Advance()
    {
        // Moves one character without touching line data or the current token.
        position++;
    }

    /// <summary>
    /// 改行のみ行い取得のすべてを消化しました。
    /// </summary>
    internal void NewLine()
    {
        // For callers that consumed a line break themselves: the next line starts at the current
        // position.
        lineNo++;
        lineStart = position;
    }

    /// <summary>
    /// 行と行頭の位置を明示的に設定する、原文末尾を利用した再解析のため。
    /// </summary>
    internal void SetPosition(int line, int max)
    {
        lineNo = line;
        lineStart = max;
        // For example, position 57 with max 50 gives column 7.
        column = position - max;
    }

    /// <summary>
    /// 空白文を事前に解析した後のオブジェクトを取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal TokenCursor GetLookahead()
    {
        // Returns this cursor when the current token is not whitespace, including when it is null.
        // Otherwise it returns the cached or newly built copy moved past the run of whitespace
        // tokens, which may stop at the end.
        if (lookahead == null)
        {
            if (!IsWhiteSpaceToken()) return this;
            lookahead = this.Clone();
            do
            {
                lookahead.MoveNext();
            } while (lookahead.IsWhiteSpaceToken());

        }

        return lookahead;
    }

    /// <summary>
    /// 解析しているトークンを取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public Token? GetToken()
    {
        return token;
    }

    /// <summary>
    /// 解析が末尾かどうかを取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool IsEnd()
    {
        return isEnd;
    }

    /// <summary>
    /// 行番号を <see cref="int"/> 型で取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public int GetLineNo()
    {
        return lineNo;
    }

    /// <summary>
    /// 列位置を <see cref="int"/> 型で取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public int GetColumn()
    {
        return column;
    }

    /// <summary>
    /// 行頭の値を <see cref="int"/> 型で取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal int GetLineStart()
    {
        return lineStart;
    }

    /// <summary>
    /// 解析しているトークンが改行ならtrue。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool IsNewLineToken() => HasToken<改行字句>();

    /// <summary>
    /// 原文を解析する位置の設定値を<see cref="int"/>型で取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal int GetPosition()
    {
        return position;
    }

    /// <summary>
    /// 解析した<see cref="ITokenMatcher"/>(正規表現クラスのようなもの)のインデックスを<see cref="int"/>で取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal int GetMatchIndex()
    {
        return matchIndex;
    }

    /// <summary>
    /// 解析した<see cref="ITokenMatcher"/>(正規表現クラスのようなもの)のインデックスを<see cref="int"/>で設定します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal void SetMatchIndex(int value)
    {
        matchIndex = value;
    }

    private void SetRules(List<ITokenMatcher> list)
    {
        rules.Clear();
        rules.AddRange(list);
    }

    /// <summary>
    /// 直前に解析した空白字句の文字列を取得します。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    internal string? GetLastPhrase()
    {
        return whiteSpace;
    }

    /// <summary>
    /// 現在参照しているトークンが空白字句かどうかを取得する。
    /// </summary>
    [System.Runtime.CompilerServices.SpecialName]
    public bool IsWhiteSpaceToken()
    {
        return token != null && PPhrase.IsWhiteSpace(token);
    }

    /// <summary>
    /// 解析位置を文字列で表したものを取得します。
    /// </summary>
    public override string ToString()
    {
        if (isEnd)
        {
            // Lines are shown 1-based here.
            return string.Format("(末尾) @{0}行{1}桁", this.lineNo + 1, this.column);
        }
        else if (IsPhrase(PhraseTypes.改行字句))
        {
            return string.Format("(行末) @{0}行{1}桁", this.lineNo + 1, this.column);
        }
        else
        {
            return string.Format("\"{0}\"@{1}", token!.Text, token.Range);
        }
    }

    internal bool ApplyRule()
    {
        if (this.IsEnd()) return false;
        // lastRule must be set. MoveNext and ReadNextFiltered set it just before calling this.
        return lastRule!.Matches(this);
    }

    /// <summary>
    /// 種類を指定して一番長くトークンを解析出来た場合にそのトークンでの解析規則を使用して解析に成功した場合にその規則を解析規則にセットする。
    /// </summary>
    internal bool MatchRules(Type[] types)
    {
        // Picks the longest match at the position across all rules and requested types. Ties keep
        // the earlier rule, and zero lengths never win. Example: lengths 3 and 5 for two rules
        // select the second. The winner's IsCompatible gives the result, and false comes back when
        // nothing matched.
        ITokenMatcher? tokensrule = null;
        int length = 0;
        Type? tokentype = null;
        foreach (var rule in rules)
        {
            if (rule is PhraseLexicon lexicon)
            {
                // For lexicon rules the type is tested on the rule being looped over.
                if (lexicon.MatchAnyType(this, types, out tokentype))
                {
                    int l = rule.FindIndex(sourceText, position, tokentype);
                    if (l > length)
                    {
                        length = l;
                        tokensrule = rule;
                    }
                }
            }
            else
            {
                foreach (Type tt in types)
                {
                    if (rule.MatchesType(this, tt))
                    {
                        int l = rule.FindIndex(sourceText, position, tt);
                        if (l > length)
                        {
                            length = l;
                            tokensrule = rule;
                            tokentype = tt;
                        }
                    }
                }
            }
        }

        if (tokensrule == null) { return false; }
        return tokensrule.IsCompatible(this, tokentype);
    }

    /// <summary>
    /// 現在参照中のトークンから指定した文字列となる連続したトークンが存在しているかを判定します。
    /// </summary>
    internal bool TryMatchText(string s)
    {
        // Checks whether the current token and the ones after it spell out s exactly. Tokens ab
        // and c match s = abc, while ab and cd do not, because the joined abcd overshoots.
        if (this.IsEnd()) return false;
        if (token!.Text == s) return true;//一致している場合は解析しない。
        // The scan runs on a clone, so this cursor keeps its position. Only the current token is
        // replaced, so the next MoveNext advances by the new token's TextLength.
        TokenCursor node = this.Clone();
        var sb = new System.Text.StringBuilder();
        while (sb.Length < s.Length)
        {
            sb.Append(node.GetToken()!.Text);
            if (!node.MoveNext())
            {
                break;
            }
        }
        var result = sb.ToString() == s;
        if (result)
        {
            token = 未知語字句.CreateUnknownToken(s);
            this.SetToken(token);
        }

        return result;
    }

    /// <summary>
    /// 空白を処理した字句と指定した文字列が一致するかどうか調べます。
    /// </summary>
    /// <param name="s">照合対象の文字列。</param>
    /// <returns>完全に一致する場合は<see cref="ScanFlags.Primary"/>,先行が一致してる場合は<see cref="ScanFlags.Tertiary"/>、
    /// 引数で指定した文字列の先行が一致しているが、空白を解析して字句の区切りがついてしまった場合は<see cref="ScanFlags.Secondary"/>の列挙体の要素を返す。</returns>
    internal ScanFlags ComparePhrase(string s)
    {
        // Requires whiteSpace to have been set by a read. Order matters because equal strings pass
        // both StartsWith tests. With two spaces recorded, two spaces give Primary, four give
        // Tertiary and one gives Secondary. An empty recording makes every non-empty s Tertiary.
        if (this.whiteSpace == s) return ScanFlags.Primary;
        if (s.StartsWith(this.whiteSpace!)) return ScanFlags.Tertiary;
        if (this.whiteSpace!.StartsWith(s)) return ScanFlags.Secondary;
        return ScanFlags.None;
    }
}
