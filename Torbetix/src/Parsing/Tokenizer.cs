/*
 * Splits source text into tokens through a TokenCursor. The constructor builds an ordered matcher
 * list and a bracket-only list for ScanBracket. The main list holds single-character sets, line
 * break, whitespace, comment and operator matchers, and a PhraseLexicon of phrases and keywords.
 * Scan walks forward until a matcher claims a position, then builds a literal, the matched token
 * or a fallback token for the skipped run, and sets its source range. MatchAll instead lists every
 * matcher that can start at the cursor, picks the longest, and measures any noise before a later
 * match.
 */
using System;
using System.Collections.Generic;
using App.Invocation;
using Bindings;
using Fragments;
using Torbetix;
using Torbetix.Ast;

namespace Parsing
{
  // トークナイザ
  internal class Tokenizer
  {
    internal Tokenizer()
    {
      // Order matters, because FindLongestMatch keeps the earlier matcher when lengths tie. '×' is
      // in both the バツ字句 and 乗算演算子 sets, both report length 1, and バツ字句 wins.
      _Strings = new List<ITokenMatcher>();
      _Strings.Add(new CharSetMatcher<カンマ字句>("、，,"));
      _Strings.Add(new CharSetMatcher<OpenBracketToken>("「｢（(［[｛{『【“”\"〈"));                                       // 括弧始字句
      _Strings.Add(new CharSetMatcher<CloseBracketToken>("」｣）)］]｝}』】””\"〉"));                                       // 括弧終字句
      _Strings.Add(LineBreakMatcher.Instance);
      _Strings.Add(WhitespaceMatcher.Instance);
      _Strings.Add(new CharSetMatcher<PeriodToken>(".．"));
      _Strings.Add(new CharSetMatcher<句点字句>("。"));
      _Strings.Add(new CharSetMatcher<AtToken>("＠@"));
      _Strings.Add(new CharSetMatcher<アンパサンド字句>("＆&"));                                       // &
      _Strings.Add(new CharSetMatcher<SharpToken>("＃#"));
      _Strings.Add(new CharSetMatcher<TildeToken>("～~"));
      _Strings.Add(new CharSetMatcher<ColonToken>("：:"));
      _Strings.Add(new CharSetMatcher<ReferenceMarkToken>("※"));
      _Strings.Add(new CharSetMatcher<MiddleDotToken>("・"));
      _Strings.Add(new CharSetMatcher<ExclamationToken>("！!"));
      _Strings.Add(new CharSetMatcher<ArrowToken>("←↑→↓"));
      _Strings.Add(new CharSetMatcher<バツ字句>("×"));
      _Strings.Add(CommentMatcher.Instance);
      _Strings.Add(new CharSetMatcher<加算演算子>("＋+"));
      _Strings.Add(new CharSetMatcher<減算演算子>("－-−–—"));
      _Strings.Add(new CharSetMatcher<乗算演算子>("＊*×"));
      _Strings.Add(new CharSetMatcher<除算演算子>("／/÷"));
      _Strings.Add(new CharSetMatcher<除余算演算子>("￥\\"));
      _Strings.Add(new CharSetMatcher<剰余算演算子>("％%"));
      _Strings.Add(new CharSetMatcher<冪乗算演算子>("＾^"));
      _Strings.Add(new CharSetMatcher<否定論理演算子>("￢"));
      _Strings.Add(new CharSetMatcher<論理積演算子>("∧"));
      _Strings.Add(new CharSetMatcher<論理和演算子>("∨∥"));
      _Strings.Add(new CharSetMatcher<排他的論理和演算子>("⊕⊻"));
      _Strings.Add(new CharSetMatcher<左シフト演算子>("≪"));
      _Strings.Add(new CharSetMatcher<右シフト演算子>("≫"));
      _Strings.Add(OperatorMatcher.Instance);

      // The lexicon is kept in a field as well as in the list, so phrases added later through
      // Lexicon() take part in scanning.
      あ識別名 = new PhraseLexicon();
      _Strings.Add(あ識別名);

      あ識別名.AddValueList(ConjunctionTokenFactory.Instance);
      あ識別名.AddValueList(ConditionEndTokenFactory.Instance);
      あ識別名.AddTokenPhrase<NegatedConditionEndToken>("でない");

      あ識別名.AddValueList(BooleanTokenFactory.Instance);
      あ識別名.AddTokenPhrase<連体詞の字句>("の");

      あ識別名.AddTokenPhrase<GaParticleToken>("が");
      あ識別名.AddTokenPhrase<ToParticleToken>("と");
      あ識別名.AddNamedMatcher(ThingTokenFactory.Instance);
      あ識別名.AddValueList(AboutParticleFactory.Instance);
      あ識別名.AddTokenPhrase<CopulaDeToken>("である");
      あ識別名.AddTokenPhrase<CopulaAriToken>("であり");
      あ識別名.AddValueList(PronounTokenFactory.Instance);
      あ識別名.AddValueList(SpecialVariableFactory.Instance);

      あ識別名.AddTokenPhrase<無字句>("無");
      あ識別名.AddTokenPhrase<変数型字句>("変数");

      // Every surface form listed for one keyword maps to the same cached KeywordMatcher.
      あ識別名.AddKeywordPhrases(Keywords.手順宣言, "手順", "かどうかを判定する手順", "を求める手順", "を取得する手順", "を設定する手順", "を作る手順", "の手順");
      あ識別名.AddKeywordPhrases(Keywords.時の手順, "時の手順");
      あ識別名.AddKeywordPhrase(Keywords.とは, "とは");
      あ識別名.AddKeywordPhrase(Keywords.である, "である");
      あ識別名.AddKeywordPhrase(Keywords.とする, "とする");
      あ識別名.AddKeywordPhrase(Keywords.にする, "にする");
      あ識別名.AddKeywordPhrase(Keywords.すべて, "すべて");
      あ識別名.AddKeywordPhrases(Keywords.その他の場合, "その他の場合", "他の場合");
      あ識別名.AddKeywordPhrase(Keywords.の場合, "の場合");

      あ識別名.AddKeywordPhrase(Keywords.もし, "もし");
      あ識別名.AddKeywordPhrases(Keywords.他でもし, "他でもし", "その他でもし", "他で");

      あ識別名.AddKeywordPhrases(Keywords.他なら, "その他なら", "他なら", "そうでなければ", "そうでないなら", "違うなら", "違えば");

      あ識別名.AddKeywordPhrases(Keywords.なら, "ならば", "なら", "でしたら", "のなら", "のならば");

      あ識別名.AddKeywordPhrase(Keywords.でなければ, "でなければ");

      あ識別名.AddKeywordPhrase(Keywords.そして, "そして");
      あ識別名.AddKeywordPhrases(Keywords.のいずれか, "のいずれか", "のどちらか", "のどれか");

      あ識別名.AddKeywordPhrases(Keywords.修飾子, "非公開の", "公開の", "保護された", "内輪の", "プライベートな", "パブリックな", "プロテクテッドな", "インターナルな");

      あ識別名.AddKeywordPhrase(Keywords.例外監視, "例外監視");
      あ識別名.AddKeywordPhrase(Keywords.発生した場合, "発生した場合");

      あ識別名.AddKeywordPhrase(Keywords.実装なし, "実装なし");

      あ識別名.AddKeywordPhrase(Keywords.抽象的, "抽象的");

      あ識別名.AddKeywordPhrase(Keywords.単一種類, "単一種類");
      あ識別名.AddKeywordPhrase(Keywords.構造体, "構造体");

      あ識別名.AddKeywordPhrase(Keywords.配列, "配列");
      あ識別名.AddKeywordPhrase(Keywords.配列形, "配列形");
      あ識別名.AddKeywordPhrase(Keywords.ネット型, "ネット型");
      あ識別名.AddKeywordPhrase(Keywords.固定長配列, "固定配列");
      あ識別名.AddKeywordPhrase(Keywords.固定長配列, "固定長配列");
      あ識別名.AddKeywordPhrase(Keywords.多次元配列, "多次元配列");
      あ識別名.AddKeywordPhrase(Keywords.可変長配列, "可変長配列");

      // If any of these keys already exists, its entry is kept, and the particle factory is only
      // added when that entry is a MemberCandidates.
      あ識別名.AddMatcherPhrases(ParticleTokenFactory.Instance, "を", "へ", "に", "から", "という", "によって", "まで", "のすべての", "について", "になるまで", "となるまで", "限り", "ことを", "ずつ");

      あ識別名.AddMatcherPhrases(ConjunctiveParticleFactory.Instance, "って", "して");
      あ識別名.AddKeywordPhrase(Keywords.は助詞, "は");

      あ識別名.AddPhrase(OkuriganaFactory.Alias, "する");
      あ識別名.AddPhrase(OkuriganaFactory.Alias, "をする");
      あ識別名.AddPhrase(OkuriganaFactory.Alias, "です");

      一連の名前s = new List<ITokenMatcher>();
      一連の名前s.Add(new CharSetMatcher<OpenBracketToken>("「｢（(［[｛{『【“”\"〈"));                                       // 括弧始字句
      一連の名前s.Add(new CharSetMatcher<CloseBracketToken>("」｣）)］]｝}』】””\"〉"));                                       // 括弧終字句
    }

    public TokenCursor Begin(string query)
    {
      return new TokenCursor(this, query);
    }
    /// <summary>
    /// Swaps _Strings so Scan and FindLongestMatch see only the bracket matchers, then restores the
    /// full list.
    /// </summary>
    public bool ScanBracket(TokenCursor t, bool q, out ITokenMatcher token)
    {
      var org = _Strings;
      _Strings = 一連の名前s;
      var result = Scan(t, q, out token);
      _Strings = org;

      return result;
    }
    private bool Scan(TokenCursor t, bool q, out ITokenMatcher token)
    {
      var str = t.sourceText;
      token = null;
      // At exactly the end of the text the loop is skipped, no token is set, and true is still
      // returned.
      if (t.GetPosition()>str.Length)
      {
        return false;
      }

      var start = t.GetPosition();
      CodePosition headPosition = new CodePosition(t);
      // Scanning moves a clone, so t stays at the run start, where the chosen matcher's Matches
      // reads.
      var x = t.Clone();
      for (; x.GetPosition() < str.Length; )
      {
        var c = str[x.GetPosition()];

        // A digit at the run start picks a literal rule by prefix, while a later digit is absorbed
        // into the run. In "ab12+", if no matcher claims a or b, then '+' ends the run and the
        // fallback covers "ab12".
        if (char.IsDigit(c))
        {
          if (start == x.GetPosition())
          {
            if (HexLiteralRule.IsHexPrefix(str, x.GetPosition()))
            {
              token = HexLiteralRule.Instance;
            }
            else
            if (BinaryLiteralRule.IsBinaryPrefix(str, x.GetPosition()))
            {
              token = BinaryLiteralRule.Instance;
            }
            else
            {
              token = DecimalLiteralRule.Instance;
            }
            token.FindIndex(str, x.GetPosition(), (Type)null);
            break;
          }

          x.Advance();
          continue;
        }
        token = FindLongestMatch(x);

        if (token != null)
        {
          // A match at the run start becomes the token. A match further on ends the run just
          // before it and leaves token null, so the fallback covers the text in front.
          if (start == x.GetPosition())
          {
            break;
          }
          else
          {
            token = null;
            break;
          }
        }
        x.Advance();
        // Line counters are updated on the clone, so the end position accounts for newlines inside
        // the run.
        if (c == '\n')
        {
          x.NewLine();
        }
        continue;
      }

      if (token == null && start < x.GetPosition())
      {
        // q selects the string-segment fallback instead of the unknown-word one; both read the run
        // length from the match index.
        if (q)
        {
          token = StringSegmentMatcher.Instance;
        }
        else
        {
          token = UnknownWordMatcher.Instance;
        }

        t.SetMatchIndex(x.GetPosition()-start);
      }

      if (token != null)
      {
        // The end line is GetLineNo()+1 and the column is the offset from the current line start.
        // Matches runs on t, which is still at the run start, before t is moved.
        var endPosition = new CodePosition(x.GetLineNo() + 1, x.GetPosition() - x.GetLineStart(), x.GetPosition());
        token.Matches(t);
        t.GetToken().Range = new CodeRange(headPosition, endPosition);
        t.SetPosition(x.GetLineNo(), x.GetLineStart());
      }
      return true;
    }

    /// <summary>
    /// Asks each matcher for its length at the cursor and keeps the greatest. The strict comparison
    /// keeps the earliest matcher on ties, and null comes back when every length is 0.
    /// </summary>
    private ITokenMatcher FindLongestMatch(TokenCursor t)
    {
      ITokenMatcher token = null;
      var start = t.GetPosition();
      int max = 0;
      for (int i = 0; i < _Strings.Count; i++)
      {
        var s = _Strings[i];
        int count = s.FindIndex(t.sourceText, start, (Type)null);
        if (count > 0 && count > max)
        {
          max = count;
          token = s;
        }
      }
      return token;
    }

    /// <summary>
    /// 文末までトークンテーブルにマッチする最長の文字列から始まるトークンを探す。<br />
    /// 
    /// mostMatchToken - 最長マッチトークン<br />
    /// discardAlignment - もしtokenの前にノイズがあった場合、その長さ<br />
    /// 
    /// </summary>
    /// <param name="t"></param>
    /// <param name="tokens"></param>
    /// <param name="mostMatchToken"></param>
    /// <param name="discardAlignment"></param>
    /// <returns></returns>
    internal bool MatchAll(TokenCursor t, List<ITokenMatcher> tokens, out ITokenMatcher mostMatchToken, out int discardAlignment)
    {
      var str = t.sourceText;

      discardAlignment = 0;
      mostMatchToken = null;
      // At or past the end it returns false, and the caller's list is not cleared.
      if (t.GetPosition() >= str.Length)
      {
        tokens = null;
        return false;
      }

      tokens.Clear();
      // The column is one-based.
      t.column = t.GetPosition() - t.GetLineStart() + 1;
      var head = t.GetPosition();
      var x = t.Clone();
      int matchNum = 0;
      int max = 0;
      bool stopped = false;
      for (; x.GetPosition() < str.Length; )
      {
        var c = str[x.GetPosition()];

        // A line break ends the search and is listed only when it sits at the head.
        var numC = LineBreakMatcher.Instance.FindIndex(str, x.GetPosition(), (Type)null);
        var atHead = head == x.GetPosition();
        if (numC > 0)
        {
          if (atHead)
          {
            tokens.Add(LineBreakMatcher.Instance);
          }
          break;
        }

        if (char.IsDigit(c))
        {
          // At the head, a digit selects a literal rule by prefix, and that rule's length becomes
          // matchNum.
          if (atHead)
          {
            var z = t.Clone();
            ITokenMatcher token;
            if (HexLiteralRule.IsHexPrefix(str, z.GetPosition()))
            {
              token = HexLiteralRule.Instance;
            }
            else
            if (BinaryLiteralRule.IsBinaryPrefix(str, z.GetPosition()))
            {
              token = BinaryLiteralRule.Instance;
            }
            else
            {
              token = DecimalLiteralRule.Instance;
            }
            matchNum = token.FindIndex(str, z.GetPosition(), (Type)null);

            tokens.Add(token);
            break;
          }
          // Past the head, a digit beyond the head match records the noise length and adds an
          // unknown-word entry without stopping the search.
          if (head + matchNum < x.GetPosition())
          {
            discardAlignment = x.GetPosition() - head;

            tokens.Add(UnknownWordMatcher.Instance);
          }
        }
        else
        {
          for (int i = 0; i < _Strings.Count; i++)
          {
            var s = _Strings[i];
            numC = s.FindIndex(str, x.GetPosition(), (Type)null);
            if (numC >= 1)
            {
              // At the head, every matcher with a match is listed. A longer one than any before
              // goes to the front and becomes mostMatchToken. matchNum tracks the shortest length,
              // seeded with the text length on the first hit so the minimum works.
              if (atHead)
              {
                if (matchNum == 0)
                {
                  matchNum = str.Length;
                }
                if (numC < matchNum)
                {
                  matchNum = numC;
                }
                if (numC > max)
                {
                  max = numC;
                  mostMatchToken = s;
                  tokens.Insert(0, s);
                }
                else
                {
                  tokens.Add(s);
                }
              }
              else
              if (head + matchNum <= x.GetPosition())
              {
                discardAlignment = x.GetPosition() - head;
                tokens.Add(UnknownWordMatcher.Instance);
                stopped = true;
              }

              // A single-character matcher hit ends the search, whether at the head or not.
              if (s is CharTokenMatcher)
              {
                stopped = true;
                break;
              }
            }
          }
          if (stopped)
          {
            break;
          }
        }
        x.Advance();
      }

      // If the search reached a line break or the end without stopping, everything from the head
      // to there counts as noise.
      if (!stopped && head < x.GetPosition())
      {
        discardAlignment = x.GetPosition() - head;

        tokens.Add(UnknownWordMatcher.Instance);
      }

      // When nothing matched, tokens[0] is the UnknownWordMatcher added above; a cursor at the
      // very end has already returned false.
      if (mostMatchToken == null)
      {
        mostMatchToken = tokens[0];
      }

      return true;
    }

    /// <summary>
    /// Adds one clone of t, all at the same position, for each matcher reporting a nonzero length
    /// there. When none does, it returns false with a null list.
    /// </summary>
    private bool CollectMatchingCursors(TokenCursor t, out List<TokenCursor> r)
    {
      r = new List<TokenCursor>();
      for (int i = 0; i < _Strings.Count; i++)
      {
        if (_Strings[i].FindIndex(t.sourceText, t.GetPosition(), (Type)null) > 0)
        {
          var x = t.Clone();
          r.Add(x);
        }
      }
      if (r.Count == 0)
      {
        r = null;
        return false;
      }
      return true;
    }

    private List<ITokenMatcher> _Strings;

    /// <summary>
    /// Exposes the lexicon so callers can add or remove phrases after construction.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal PhraseLexicon Lexicon()
    {
      return あ識別名;
    }

    private PhraseLexicon あ識別名;
    /// <summary>
    /// The field is static, so each Tokenizer constructor replaces the list shared by all
    /// instances.
    /// </summary>
    private static List<ITokenMatcher> 一連の名前s;
  }
}
