/*
 * Conjugated verb word: from its full form and short name it derives inflected forms (connective,
 * stem, negative, conditional, past, nominalised, imperative, causative and more). Each form tests
 * suffixes in a fixed order and splices a new ending onto the string. pw, the number of characters
 * the full form has beyond the short name, decides between endings such as って and て where the
 * suffix alone cannot; so do the reading and its romanised form. A property returns null when the
 * code has no form for that verb. The lazy factory properties each create one factory bound to
 * this word on first use and reuse it afterwards.
 */
using System;
using Torbetix;
using Parsing;

namespace Torbetix.TypeModel
{
    public class 活用動詞語 : 動詞語
    {
        /// <summary>
        /// Short name, the part shared with other words through the overload collection and
        /// compared by lookups.
        /// </summary>
        protected readonly string verbShortString;
        /// <summary>
        /// Trailing characters beyond the short name. 書く with short name 書 gives 2 - 1 = 1, and 入れる
        /// with short name 入 gives 3 - 1 = 2. Many forms test pw == 1 to pick an ending.
        /// </summary>
        private readonly int pw;
        private ContinuativeVerbFactory continuativeFactory;
        private ShortContinuativeVerbFactory shortContinuativeFactory;
        private NegatedVerbFactory negatedFactory;
        private ConditionalVerbFactory conditionalFactory;
        private NegatedConditionalVerbFactory negatedConditionalFactory;
        private NominalizedVerbFactory nominalizedFactory;
        private PastVerbFactory pastFactory;
        private AdverbialVerbFactory adverbialFactory;

        internal 活用動詞語(string verb, string verbShort, string yomi, OverloadCollection overloads) : base(verb, yomi, overloads)
        {
            this.pw = this.verbString.Length - verbShort.Length;
            this.verbShortString = verbShort;
        }

        public override string ShortName
        {
            get { return this.verbShortString; }
        }

        /// <summary>
        /// Connective て form. Tests run in order and the first hit wins, so する and である are handled
        /// before the general る rule. For example, 変換する gives 変換して, 書く with pw 1 gives 書いて, 読む
        /// gives 読んで, and 話す gives 話して.
        /// </summary>
        public string ConnectForm
        {
            get
            {
                if( this.verbString.EndsWith("である") )    return null;

                if( this.verbString.EndsWith("する") )    return this.CutTail(2) + "して";

                if( this.verbString.EndsWith("る") ) {
                    // A vowel kana just before る drops る and adds て (考える gives 考えて). For a
                    // two-character verb, a reading that starts with a vowel kana also gives て (得る
                    // read える gives 得て), and any other reading gives って (走る read はしる gives 走って).
                    // Longer verbs use pw: 1 gives って, anything else gives て.
                    if( this.verbString.Length > 1 && "あいうえお".IndexOf(this.verbString.Substring(this.verbString.Length - 2, 1)) != -1 )    return this.CutTail(1) + "て";
                    if( this.verbString.Length == 2 ) {
                        if( this.Yomigana != null && "あいうえお".IndexOf(this.Yomigana[0]) != -1 )    return this.CutTail(1) + "て";
                        return this.CutTail(1) + "って";
                    }
                    if( this.pw == 1 )    return this.CutTail(1) + "って";
                    return this.CutTail(1) + "て";
                }

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "して";

                if( this.pw == 1 ) {
                    if( this.verbString.EndsWith("く") )    return this.CutTail(1) + "いて";
                    if( this.verbString.EndsWith("ぐ") )    return this.CutTail(1) + "いで";
                    if( this.verbString.EndsWith("む") )    return this.CutTail(1) + "んで";
                    return this.CutTail(1) + "って";
                }

                if( this.verbString.EndsWith("たもの") )    return null;

                // Remaining words, such as one equal to its short name, take して after the short
                // name: 変換 gives 変換して.
                return this.verbShortString + "して";
            }
        }

        /// <summary>
        /// Continuative stem, used by ProgressForm; null for である and する. 走る with pw 1 gives 走り, 入れる
        /// with pw 2 gives 入れ, 話す gives 話し, 読む gives 読み, the adjective 高い gives 高く, and 変換 gives
        /// 変換し.
        /// </summary>
        public string ConnectShortForm
        {
            get
            {
                if( this.verbString.EndsWith("である") )    return null;

                if( this.verbString.EndsWith("する") )    return null;

                if( this.verbString.EndsWith("る") ) {
                    if( this.pw == 1 )    return this.CutTail(1) + "り";
                    return this.CutTail(1);
                }

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "し";
                if( this.verbString.EndsWith("む") )    return this.CutTail(1) + "み";

                if( this.IsAdjective(this.verbString) )    return this.CutTail(1) + "く";

                return this.verbShortString + "し";
            }
        }

        /// <summary>
        /// Negative form, where the order of suffix tests matters: げる is tested before ける, える and
        /// the general る rule. For example, 開始する gives 開始しない, 話す gives 話せない, 待つ gives 待てない, 高い
        /// gives 高くない, 読む with pw 1 gives 読まない, and 変換 with pw 0 gives 変換しない.
        /// </summary>
        public string NegativeForm
        {
            get
            {
                if( this.verbString.EndsWith("ない") )    return null;

                if( this.verbString.EndsWith("する") )    return this.CutTail(2) + "しない";

                if( this.verbString.EndsWith("するか") )    return this.CutTail(3) + "しない";

                if( this.verbString.EndsWith("である") )    return this.CutTail(2) + "ない";

                if( this.verbString.EndsWith("じる") )    return this.CutTail(1) + "ない";

                if( this.verbString.EndsWith("げる") )    return this.CutTail(2) + "がらない";

                if( this.verbString.EndsWith("ける") || this.verbString.EndsWith("える") )    return this.CutTail(1) + "られない";

                if( this.verbString.EndsWith("れる") )    return this.CutTail(1) + "ない";

                if( this.verbString.EndsWith("る") || this.verbString.EndsWith("り") ) {
                    // When the romanised reading before the last character ends in 'E', る is
                    // replaced by ない. できる also only drops る, and other る and り endings get らない.
                    if( this.LastRomanChar(1) == 'E' )    return this.CutTail(1) + "ない";
                    if( this.verbString.EndsWith("できる") )    return this.CutTail(1) + "ない";
                    return this.CutTail(1) + "らない";
                }

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "せない";

                if( this.verbString.EndsWith("つ") )    return this.CutTail(1) + "てない";

                if( this.IsAdjective(this.verbString) )    return this.CutTail(1) + "くない";

                if( this.pw == 1 ) {
                    if( this.verbString.EndsWith("く") && this.pw == 1 )    return this.CutTail(1) + "けない";
                    if( this.verbString.EndsWith("む") && this.pw == 1 )    return this.CutTail(1) + "まない";
                    return this.CutTail(1) + "てない";
                }

                if( this.verbString.EndsWith("ぐ") )    return this.CutTail(1) + "がない";

                if( this.verbString.EndsWith("中") || this.pw == 1 )    return this.verbString + "でない";

                if( this.verbString.EndsWith("可能") )    return this.verbString + "でない";

                if( this.verbString.EndsWith("たもの") )    return null;

                return this.verbString + "しない";
            }
        }

        /// <summary>
        /// Conditional ば form. 開始する gives 開始すれば, 入れる with pw 2 gives 入れれば, 話す gives 話せれば, 高い gives
        /// 高ければ, 書く with pw 1 gives 書ければ, 読む gives 読むならば, and 変換 gives 変換できれば. る or り verbs with pw
        /// 1 return null.
        /// </summary>
        public string SuppositionForm
        {
            get
            {
                if( this.verbString.EndsWith("れば") )    return null;

                if( this.verbString.EndsWith("する") )    return this.CutTail(1) + "れば";

                if( this.verbString.EndsWith("するか") )    return this.CutTail(2) + "れば";

                if( this.verbString.EndsWith("である") )    return null;

                if( this.verbString.EndsWith("げられる") )    return this.CutTail(1) + "れば";

                if( this.verbString.EndsWith("ける") )    return this.CutTail(1) + "られれば";

                if( this.verbString.EndsWith("る") || this.verbString.EndsWith("り") ) {
                    if( this.pw == 1 )    return null;
                    return this.CutTail(1) + "れば";
                }

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "せれば";

                if( this.IsAdjective(this.verbString) )    return this.CutTail(1) + "ければ";
                
                if( this.pw == 1 ) {
                    if( this.verbString.EndsWith("く") )    return this.CutTail(1) + "ければ";
                    if( this.verbString.EndsWith("む") )    return this.CutTail(1) + "むならば";
                    if( this.verbString.EndsWith("つ") )    return this.CutTail(1) + "てるならば";
                    return this.verbShortString + "てるなら";
                }
                return this.verbShortString + "できれば";
            }
        }

        /// <summary>
        /// 否定形におけるifをとったような活用
        /// 「追えない」の場合「追わなければ」
        /// <see cref="NegativeForm"/>」を参照しているので、否定形の変更は注意が必要
        /// </summary>
        public string NotSuppositionForm
        {
            get {
                // Replaces the last character of NegativeForm with ければ, so 読まない becomes 読まなければ.
                // Returns null whenever NegativeForm does.
                string notForm = this.NegativeForm;
                if( notForm == null )    return null;

                return notForm.Substring(0, notForm.Length - 1) + "ければ";
            }
        }

        /// <summary>
        /// PastForm plus もの, so 書く gives 書いたもの. The である and adjective checks match the only cases
        /// where PastForm returns null, so the concatenation never starts from null.
        /// </summary>
        public string NominalizedForm
        {
            get
            {
                if( this.verbString.EndsWith("である") )    return null;

                if( this.IsAdjective(this.verbString) )    return null;

                return this.PastForm + "もの";
            }
        }

        /// <summary>
        /// Past form. 開始する gives 開始した, 書く with pw 1 gives 書いた, 泳ぐ gives 泳いだ, 読む gives 読んだ, 話す gives
        /// 話した, and 変換 gives 変換した.
        /// </summary>
        public string PastForm
        {
            get
            {
                if( this.verbString.EndsWith("である") )    return null;

                if( this.IsAdjective(this.verbString) )    return null;

                if( this.verbString.EndsWith("する") )    return this.CutTail(2) + "した";

                if( this.verbString.EndsWith("る") ) {
                    // Two-character る verbs decide by the first character of the reading: a vowel
                    // kana gives た, and anything else or a null reading gives った.
                    if( this.verbString.Length == 2 ) {
                        if( this.Yomigana != null && "あいうえお".IndexOf(this.Yomigana[0]) != -1 )    return this.CutTail(1) + "た";
                        return this.CutTail(1) + "った";
                    } else {
                        if( this.pw == 1 )    return this.CutTail(1) + "った";
                        return this.CutTail(1) + "た";
                    }
                }

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "した";

                if( this.pw == 1 ) {
                    if( this.verbString.EndsWith("く") )    return this.CutTail(1) + "いた";
                    if( this.verbString.EndsWith("ぐ") )    return this.CutTail(1) + "いだ";
                    if( this.verbString.EndsWith("む") )    return this.CutTail(1) + "んだ";
                    return this.CutTail(1) + "った";
                }

                return this.verbShortString + "した";
            }
        }

        /// <summary>
        /// Dictionary form. Endings する, つ, す, 中 and る are returned unchanged, and させる is turned
        /// back into する (実行させる gives 実行する). り becomes る, and a word equal to its short name gets する
        /// (変換 gives 変換する).
        /// </summary>
        public string EndForm
        {
            get
            {
                if( this.verbString.EndsWith("する") )    return this.verbString;
                if( this.verbString.EndsWith("させる") )    return this.CutTail(3) + "する";
                if( this.verbString.EndsWith("つ") )    return this.verbString;
                if( this.verbString.EndsWith("す") || this.verbString.EndsWith("中") )    return this.verbString;
                if( this.verbString.EndsWith("る") )    return this.verbString;
                if( this.verbString.EndsWith("り") )    return this.CutTail(1) + "る";
                if( this.verbString == this.verbShortString )    return this.verbString + "する";
                return this.verbString;
            }
        }


        /// <summary>
        /// Plain imperative. 開始する gives 開始しろ, a short name of 得 drops the last character and adds
        /// ろ, and できる gives null. 話す gives 話せ, 待つ gives 待て, 書く with pw 1 gives 書け, 読む gives 読め, and
        /// 変換 gives 変換しろ.
        /// </summary>
        public string ImperativeForm
        {
            get
            {
                if( this.verbString.EndsWith("である") )    return null;

                if( this.IsAdjective(this.verbString) )    return null;

                if( this.verbString.EndsWith("する") )    return this.CutTail(2) + "しろ";
                if( this.verbString.EndsWith("させる") )    return this.CutTail(1) + "ろ";
                if( this.verbShortString == "得" )    return this.CutTail(1) + "ろ";
                if( this.verbString.EndsWith("できる") )    return null;
                if( this.verbString.EndsWith("る") ) {
                    // An 'E' at the end of the romanised reading before る selects ろ. Other る verbs
                    // take れ.
                    if( this.LastRomanChar(1) == 'E' )    return this.CutTail(1) + "ろ";
                    return this.CutTail(1) + "れ";
                }

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "せ";

                if( this.verbString.EndsWith("つ") )    return this.CutTail(1) + "て";

                if( this.pw == 1 ) {
                    if( this.verbString.EndsWith("く") )    return this.CutTail(1) + "け";
                    if( this.verbString.EndsWith("む") )    return this.CutTail(1) + "め";
                    return this.CutTail(1) + "ろ";
                }

                if( this.verbString == this.verbShortString )    return this.verbString + "しろ";

                return this.verbShortString + "ろ";
            }
        }

        /// <summary>
        /// Written imperative. 開始する gives 開始せよ and 実行させる gives 実行させよ. る verbs give れ with pw 1 (走る
        /// gives 走れ) and よ otherwise (入れる gives 入れよ). つ verbs with pw 1 give null, and 変換 gives
        /// 変換せよ.
        /// </summary>
        public string ImperativeForm2
        {
            get
            {
                if( this.verbString.EndsWith("である") )    return null;

                if( this.verbString.EndsWith("する") )    return this.CutTail(2) + "せよ";
                if( this.verbString.EndsWith("させる") )    return this.CutTail(1) + "よ";
                if( this.verbShortString == "得" )    return this.CutTail(1) + "ろ";
                if( this.verbString.EndsWith("できる") )    return null;
                if( this.verbString.EndsWith("る") ) {
                    if( this.pw == 1 )    return this.CutTail(1) + "れ";
                    return this.CutTail(1) + "よ";
                }

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "せ";

                if( this.pw == 1 ) {
                    if( this.verbString.EndsWith("く") )    return this.CutTail(1) + "け";
                    if( this.verbString.EndsWith("む") )    return this.CutTail(1) + "め";
                    if( this.verbString.EndsWith("つ") )    return null;
                    return this.CutTail(1) + "よ";
                }

                if( this.verbString == this.verbShortString )    return this.verbString + "せよ";

                // The adjective test comes after the pw 1 branch and the short-name case, so only
                // adjectives not caught there reach the く form. Anything left after it returns
                // null.
                if( this.IsAdjective(this.verbString) )    return this.CutTail(1) + "く";

                return null;
            }
        }

        /// <summary>
        /// Causative form. させる is returned as it is, 開始する gives 開始させる, 入れる gives 入れさせる, and 話す
        /// gives 話させる. 書く with pw 1 gives 書こさせる, 読む gives 読ませる, and 変換 gives 変換させる. できる and である
        /// give null.
        /// </summary>
        public string CausativeForm
        {
            get
            {
                if( this.verbString.EndsWith("である") )    return null;

                if( this.verbString.EndsWith("させる") )    return this.verbString;
                if( this.verbString.EndsWith("する") )    return this.CutTail(2) + "させる";
                if( this.verbShortString == "得" )    return this.CutTail(1) + "させる";

                if( this.verbString.EndsWith("できる") )    return null;
                if( this.verbString.EndsWith("る") )    return this.CutTail(1) + "させる";

                if( this.verbString.EndsWith("す") )    return this.CutTail(1) + "させる";

                // Adjectives build on their "く" form.
                if( this.IsAdjective(this.verbString) )    return this.CutTail(1) + "くさせる";

                if( this.pw == 1 ) {
                    if( this.verbString.EndsWith("く") )    return this.CutTail(1) + "こさせる";
                    if( this.verbString.EndsWith("む") )    return this.CutTail(1) + "ませる";
                    return this.CutTail(1) + "させる";
                }

                return this.verbShortString + "させる";
            }
        }

        public string ProgressForm
        {
            get
            {
                // Builds on ConnectShortForm, so it is null exactly when that form is null: 読む
                // gives 読みながら.
                string form = this.ConnectShortForm;
                if( form == null )    return null;

                return form + "ながら";
            }
        }



        private string CutTail(int n)
        {
            // Removes the last n characters of the full form, so CutTail(2) on 開始する gives 開始.
            return this.verbString.Substring(0, this.verbString.Length - n);
        }

        private bool IsAdjective(string verb)
        {
            // Treats any word ending in い as an adjective unless it ends in ない, so 高い counts and
            // 読まない does not.
            return !verb.EndsWith("ない") && verb.EndsWith("い");
        }

        private char LastRomanChar(int n)
        {
            // Romanises the reading, or the written form when there is no reading, with its last n
            // characters removed. Returns the final letter, or '\0' when the result is null or
            // empty. NegativeForm and ImperativeForm compare this letter with 'E'.
            string roman = NamingComparer.ToRoman(this.yomi != null ? this.yomi.Substring(0, this.yomi.Length - n) : this.verbString.Substring(0, this.verbString.Length - n));
            if( string.IsNullOrEmpty(roman) )    return '\0';
            return roman[roman.Length - 1];
        }

        internal ContinuativeVerbFactory ContinuativeFactory
        {
            get
            {
                // The factory is created with this word on first access, and the same instance is
                // returned afterwards. The seven factory properties below follow the same pattern.
                if( this.continuativeFactory == null )    this.continuativeFactory = new ContinuativeVerbFactory(this);
                return this.continuativeFactory;
            }
        }

        internal ShortContinuativeVerbFactory ShortContinuativeFactory
        {
            get
            {
                if( this.shortContinuativeFactory == null )    this.shortContinuativeFactory = new ShortContinuativeVerbFactory(this);
                return this.shortContinuativeFactory;
            }
        }

        internal NegatedVerbFactory NegatedFactory
        {
            get
            {
                if( this.negatedFactory == null )    this.negatedFactory = new NegatedVerbFactory(this);
                return this.negatedFactory;
            }
        }

        internal ConditionalVerbFactory ConditionalFactory
        {
            get
            {
                if( this.conditionalFactory == null )    this.conditionalFactory = new ConditionalVerbFactory(this);
                return this.conditionalFactory;
            }
        }

        internal NegatedConditionalVerbFactory NegatedConditionalFactory
        {
            get
            {
                if( this.negatedConditionalFactory == null )    this.negatedConditionalFactory = new NegatedConditionalVerbFactory(this);
                return this.negatedConditionalFactory;
            }
        }

        internal NominalizedVerbFactory NominalizedFactory
        {
            get
            {
                if( this.nominalizedFactory == null )    this.nominalizedFactory = new NominalizedVerbFactory(this);
                return this.nominalizedFactory;
            }
        }

        internal PastVerbFactory PastFactory
        {
            get
            {
                if( this.pastFactory == null )    this.pastFactory = new PastVerbFactory(this);
                return this.pastFactory;
            }
        }

        internal AdverbialVerbFactory AdverbialFactory
        {
            get
            {
                if( this.adverbialFactory == null )    this.adverbialFactory = new AdverbialVerbFactory(this);
                return this.adverbialFactory;
            }
        }
    }
}
