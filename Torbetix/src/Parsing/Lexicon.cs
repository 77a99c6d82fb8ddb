/*
 * Holds the fixed symbols and words the parser recognises, all as compile-time constants or static
 * arrays. In each ...Marks string, every character is a separate variant of one symbol, usually a
 * full-width form next to an ASCII form. The single-string constants hold Japanese particles,
 * pronouns and keywords, and the arrays group alternative words. Many longer words contain shorter
 * ones as a prefix or suffix, which matters wherever text is tested against several of them.
 */
namespace Parsing
{
    internal static class Lexicon
    {
        #region 記号など

        /// <summary>
        /// 読み点記号の文字。
        /// </summary>
        internal const string CommaMarks = "、，,";

        /// <summary>
        /// 小数点記号。
        /// </summary>
        internal const string PeriodMarks = ".．";

        /// <summary>
        /// 句点記号。
        /// </summary>
        internal const string FullStop = "。";

        /// <summary>
        /// タプル用記号。
        /// </summary>
        internal const string AtMarks = "＠@";

        /// <summary>
        /// 文字列結合用記号。
        /// </summary>
        internal const string AmpersandMarks = "＆&";

        /// <summary>
        /// Full-width ＃ comes first and ASCII # second. Like the other ...Marks strings, this is a
        /// set of characters, not a word to be matched as a whole.
        /// </summary>
        internal const string HashMarks = "＃#";

        internal const string TildeMarks = "～~";

        internal const string ExclamationMarks = "！!";

        /// <summary>
        /// Left, up, right and down arrows sit at indexes 0 to 3, so membership alone does not say
        /// which direction was written.
        /// </summary>
        internal const string ArrowMarks = "←↑→↓";

        internal const string ColonMarks = "：:";

        internal const string ReferenceMark = "※";

        /// <summary>
        /// The same × character also belongs to AsteriskMarks and to BooleanWords. Editing any one
        /// of these leaves the others unchanged.
        /// </summary>
        internal const string TimesSign = "×";

        internal const string MiddleDot = "・";

        /// <summary>
        /// 演算および単項記号。
        /// </summary>
        internal const string PlusMarks = "＋+";

        /// <summary>
        /// 演算および単項記号。
        /// </summary>
        internal const string MinusMarks = "－-−–—";

        /// <summary>
        /// 演算記号。
        /// </summary>
        internal const string AsteriskMarks = "＊*×";

        /// <summary>
        /// 演算記号。
        /// </summary>
        internal const string SlashMarks = "／/÷";

        /// <summary>
        /// 演算記号。
        /// </summary>
        internal const string YenMarks = "￥\\";

        /// <summary>
        /// 演算記号。
        /// </summary>
        internal const string PercentMarks = "％%";

        /// <summary>
        /// 演算記号。
        /// </summary>
        internal const string CaretMarks = "＾^";

        /// <summary>
        /// 単項記号。
        /// </summary>
        internal const string NotMark = "￢";

        /// <summary>
        /// 演算および単項記号。
        /// </summary>
        internal const string AndMark = "∧";

        /// <summary>
        /// Both ∨ and ∥ count as the or symbol, and both ⊕ and ⊻ count as the xor symbol.
        /// </summary>
        internal const string OrMarks = "∨∥";
        internal const string XorMarks = "⊕⊻";
        /// <summary>
        /// A single character ≪, distinct from two &lt; characters taken from CompareMarks.
        /// </summary>
        internal const string LessLessMark = "≪";
        internal const string GreaterGreaterMark = "≫";
        #endregion
        #region 格助詞
        /// <summary>
        /// Several particles are prefixes of longer entries. For example, に begins UntilWord になるまで,
        /// and と begins AsParticle として and DefinitionWord とは, so a prefix test for the short form
        /// also succeeds on the longer text.
        /// </summary>
        internal const string GaParticle = "が";
        internal const string WaParticle = "は";
        internal const string NoParticle = "の";
        internal const string ToParticle = "と";
        internal const string WoParticle = "を";
        internal const string DeParticle = "で";
        internal const string NiParticle = "に";
        internal const string HeParticle = "へ";
        internal const string AsParticle = "として";
        internal const string ToIuWords = "という";
        internal const string KaraParticle = "から";
        internal const string MadeParticle = "まで";
        #endregion
        #region よく使う
        internal const string MonoWord = "もの";
        internal const string KotoWoWords = "ことを";
        internal const string CanDoWords = "できる";
        internal const string DearuWords = "である";
        internal const string DeariWords = "であり";
        internal const string AboutWords = "について";
        internal const string TaishiteWords = "に対して";
        internal const string YotteWords = "によって";
        #endregion
        #region 人称代名詞
        internal const string SoreWord = "それ";
        internal const string SoreraWords = "それら";
        internal const string KoreWord = "これ";
        /// <summary>
        /// A single kana that begins それ, それら and その他の場合. KoWord likewise begins これ and こちら.
        /// </summary>
        internal const string SoWord = "そ";
        internal const string KoWord = "こ";
        internal const string KochiraWord = "こちら";
        internal const string SelfWord = "自分";
        internal const string InheritedFromWord = "継承元";
        internal const string RaisedFromWord = "発生元";
        #endregion
        #region 物
        internal const string EventWord = "イベント";
        internal const string ThisTimeWord = "この時";
        internal const string ErrorWord = "エラー";
        #endregion
        #region 動詞
        internal const string VariableWord = "変数";
        internal const string UsageWord = "利用";
        internal const string ReferenceWord = "参照";
        internal const string InheritWords = "受け継ぐ";
        internal const string InheritanceWord = "継承";
        internal const string ImplementWord = "実装";
        internal const string RaiseWord = "発生";
        internal const string CorrespondWord = "対応";
        internal const string HaveWord = "持つ";
        internal const string AddWord = "追加";
        internal const string ReturnWord = "返す";
        internal const string ExitWord = "抜ける";
        internal const string EscapeWord = "抜け出す";
        internal const string ContinueWord = "続ける";
        internal const string DeclareWord = "宣言";
        internal const string BranchWord = "分岐";
        internal const string ProcedureWord = "手順";
        /// <summary>
        /// This and the following procedure phrases all end in ProcedureWord 手順.
        /// ProcedureAtTimeWord 時の手順 and ProcedureWhenWord ときの手順 also end in this の手順.
        /// </summary>
        internal const string ProcedureOfWord = "の手順";
        internal const string ProcedureAtTimeWord = "時の手順";
        internal const string ProcedureWhenWord = "ときの手順";
        internal const string ProcedureJudgeWord = "かどうかを判定する手順";
        internal const string ProcedureWhetherWord = "かどうかの手順";
        internal const string ProcedureGetValueWord = "を求める手順";
        internal const string ProcedureFetchWord = "を取得する手順";
        internal const string ProcedureSetWord = "を設定する手順";
        internal const string ProcedureCreateWord = "を作る手順";
        internal const string EndWord = "終わり";
        internal const string DefinitionWord = "とは";
        internal const string StartWord = "はじめ";
        internal const string AssignWord = "とする";
        internal const string MakeWord = "にする";
        internal const string DoShiteWord = "して";
        internal const string TteWord = "って";
        internal const string NamespaceWord = "という名前空間";
        internal const string AttributeWord = "という属性";
        internal const string SettingItemWord = "設定項目";
        internal const string FetchWord = "取得する";
        internal const string SetWord = "設定する";
        internal const string CreateWord = "作る";
        internal const string PasteWord = "貼る";
        internal const string ChangeWord = "変える";
        internal const string AssignmentWord = "代入";
        internal const string InsertWord = "入れる";
        internal const string SettingValueWord = "設定値";
        internal const string KudasaiWord = "ください";
        internal const string KureWord = "くれ";
        internal const string IruWord = "いる";
        internal const string ShitaMonoWord = "したもの";
        internal const string TaMonoWord = "たもの";
        internal const string SuruWord = "する";
        internal const string SaseruWord = "させる";
        internal const string WoSuruWord = "をする";
        internal const string DesuWord = "です";
        internal const string NaiWord = "ない";
        internal const string OWord = "お";
        internal const string GoWord = "ご";
        /// <summary>
        /// OtherCaseWord ends with this text, and AnotherCaseWord ends with OtherCaseWord: その他の場合
        /// is その + 他の場合, which is その他 + の場合.
        /// </summary>
        internal const string CaseWord = "の場合";
        internal const string OtherCaseWord = "他の場合";
        internal const string AnotherCaseWord = "その他の場合";
        /// <summary>
        /// Spelled out as its own literal, equal to BranchWord followed by EndWord, so changing
        /// either of those does not change it. RepeatEndWord and IfEndWord follow the same pattern.
        /// </summary>
        internal const string BranchEndWord = "分岐終わり";
        /// <summary>
        /// A stem without its ending. It begins 繰り返す, 繰り返せ and 繰り返し in RepeatWords and also begins
        /// RepeatEndWord, whereas それぞれ繰り返す contains it only after EachOneWord.
        /// </summary>
        internal const string RepeatWord = "繰り返";
        internal const string RepeatEndWord = "繰り返し終わり";
        internal const string WhileWord = "ながら";
        internal const string EachWord = "ずつ";
        internal const string AsLongAsWord = "限り";
        internal const string UntilWord = "になるまで";
        internal const string UntilBecomesWord = "となるまで";
        internal const string TimesWord = "回";
        internal const string AllOfWord = "のすべての";
        internal const string DuringWord = "間";
        internal const string AllWord = "すべて";
        internal const string EachOneWord = "それぞれ";
        internal const string IfWord = "もし";
        internal const string NaraWord = "なら";
        /// <summary>
        /// 他で is a prefix of ElseIfWord 他でもし, and OtherElseIfWord puts その in front of that.
        /// </summary>
        internal const string ElseWord = "他で";
        internal const string ElseIfWord = "他でもし";
        internal const string OtherElseIfWord = "その他でもし";
        internal const string IfNotWord = "でなければ";
        internal const string IfEndWord = "もし終わり";
        internal const string AndThenWord = "そして";
        internal const string NotWord = "でない";
        /// <summary>
        /// Both strings have 14 characters and pair up index by index, for example 「 at index 0
        /// with 」 and 〈 at index 13 with 〉. The characters ” and " appear in both strings, so each
        /// one serves as its own closing mark.
        /// </summary>
        internal const string OpenBracketMarks = "「｢（(［[｛{『【“”\"〈";
        internal const string CloseBracketMarks = "」｣）)］]｝}』】””\"〉";
        internal const string EqualMarks = "＝=";
        /// <summary>
        /// Includes both characters of EqualMarks and both of ExclamationMarks, alongside the
        /// full-width and ASCII &lt; and &gt;, ≦, ≧ and ≠.
        /// </summary>
        internal const string CompareMarks = "<＜≦>＞≧=＝≠!！";
        internal const string WatchEndWord = "監視終わり";
        internal const string NoneWord = "無";
        internal const string MaterialAsWord = "素材として";
        internal const string NetTypeWord = "ネット型";
        internal const string ArrayWord = "配列";
        internal const string ArrayShapeWord = "配列形";
        internal const string FixedArrayWord = "固定配列";
        internal const string FixedLengthArrayWord = "固定長配列";
        internal const string MultiDimArrayWord = "多次元配列";
        internal const string VariableArrayWord = "可変長配列";
        internal const string ThingWord = "物";
        internal const string ResultWord = "結果";
        #endregion
        #region 性質
        /// <summary>
        /// CRLF is listed before LF, so a caller that tries entries in order consumes a CRLF pair
        /// as one line break.
        /// </summary>
        internal static readonly string[] NewLineMarks =
        [
            "\r\n",
            "\n"
        ];
        #endregion
        /// <summary>
        /// A char array, unlike the string arrays around it. It holds the ASCII space, the
        /// full-width space U+3000 and a tab.
        /// </summary>
        internal static readonly char[] WhitespaceChars =
        [
            ' ',
            '　',
            '\t'
        ];

        /// <summary>
        /// Mixes multi-character markers, namely two long-vowel marks and a double slash in ASCII
        /// or full-width, with the single-character right quotation mark and ASCII apostrophe.
        /// </summary>
        internal static readonly string[] CommentMarks =
        [
            "ーー",
            "’",
            "'",
            "//",
            "／／"
        ];

        /// <summary>
        /// Repeats the values of SoreWord, KoreWord, SelfWord, InheritedFromWord, SoreraWords and
        /// KochiraWord as literals. それ comes before それら, so a first-prefix match on these entries
        /// stops at それ.
        /// </summary>
        internal static readonly string[] SelfReferenceWords =
        [
            "それ",
            "これ",
            "自分",
            "継承元",
            "それら",
            "こちら"
        ];

        /// <summary>
        /// Repeats the values of EventWord, RaisedFromWord, ThisTimeWord and ErrorWord as literals.
        /// </summary>
        internal static readonly string[] EventWords =
        [
            "イベント",
            "発生元",
            "この時",
            "エラー"
        ];

        internal static readonly string[] RepeatWords =
        [
            "繰り返す",
            "繰り返せ",
            "繰り返し",
            "それぞれ繰り返す"
        ];
        /// <summary>
        /// に precedes になるまで, and まで is the tail of both になるまで and となるまで, so an in-order prefix or
        /// suffix test hits the shorter entry first.
        /// </summary>
        internal static readonly string[] ParticleWords =
        [
            "を",
            "へ",
            "に",
            "から",
            "まで",
            "のすべての",
            "について",
            "になるまで",
            "となるまで",
            "ことを",
            "ずつ",
            "して",
            "限り",
            "間",
            "回"
        ];
        internal static readonly string[] LogicalOperatorWords =
        [
            "かつ",
            "または",
            "あるいは"
        ];
        internal static readonly string[] ComparisonWords =
        [
            "以上",
            "以下",
            "より上",
            "未満",
            "より下",
            "以外"
        ];
        /// <summary>
        /// Holds three distinct circle code points (○, ◯ and 〇) as well as ×, which is shared with
        /// AsteriskMarks and TimesSign.
        /// </summary>
        internal static string[] BooleanWords =
        [
            "○",
            "×",
            "真",
            "偽",
            "オン",
            "オフ",
            "◯",
            "〇"
        ];
    }
}
