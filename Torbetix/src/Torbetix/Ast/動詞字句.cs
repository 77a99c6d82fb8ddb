/*
 * Token for a verb in the source that carries its 動詞語 and, once set, the sentence it belongs to.
 * The display text and help link prefer the procedure resolved for that sentence's call. Without
 * one they fall back to the verb: reserved verbs map to fixed syntax pages and other verbs to a
 * page named from their romanised reading.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 動詞字句
    /// </summary>
    [TokenKind(PhraseTypes.動詞字句)]
    public class 動詞字句 : TerminalToken, IVerbTokenOwner, IHintProvider
    {
        /// <summary>
        /// この字句の動詞
        /// </summary>
        public readonly 動詞語 Verb;

        /// <summary>
        /// Set from outside through ParentSentence; while it is null, DisplayText and GetHintUrl
        /// use only the verb.
        /// </summary>
        private Sentence _ParentSentence;

        internal 動詞字句(string value, 動詞語 verb) : base(value)
        {
            Verb = verb;
        }

        internal 動詞字句(IPhrase phrase, 動詞語 verb) : base(phrase.Text, phrase.Range)
        {
            Verb = verb;
        }

        internal 動詞字句(string value, 動詞語 verb, CodeRange range) : base(value, range)
        {
            Verb = verb;
        }

        public Sentence ParentSentence
        {
            get => _ParentSentence;
            set => _ParentSentence = value;
        }

        /// <summary>
        /// 否定形かどうかを取得する。
        /// </summary>
        public virtual bool IsNegative => false;

        /// <summary>
        /// エディターに表示するこのトークンの説明を取得する。
        /// </summary>
        public override string DisplayText
        {
            get
            {
                // Example: a call resolved to procedure 表示 with no return type shows 「表示」手順 [動詞];
                // with return type 文字列 it shows 「表示」手順:文字列 [動詞].
                if (_ParentSentence != null && _ParentSentence.CallExpression != null)
                {
                    手順定義 method = _ParentSentence.CallExpression.MethodInfo;
                    if (method != null)
                    {
                        string procedureText = $"「{method.Name}」手順";
                        if (method.ReturnValueType == null)
                            return procedureText + " [動詞]";
                        return procedureText + ":" + method.ReturnValueType.Name + " [動詞]";
                    }
                }
                // Used when no sentence, call or resolved method is present.
                return Verb.Name + " [動詞]";
            }
        }

        public override PhraseTypes PhraseType => PhraseTypes.動詞字句;

        public 動詞語 PVerb => Verb;

        /// <summary>
        /// Explicit IVerbTokenOwner member that returns this token.
        /// </summary>
        動詞字句 IVerbTokenOwner.動詞字句 => this;

        public string GetHintUrl()
        {
            if (_ParentSentence != null && _ParentSentence.CallExpression != null)
                return _ParentSentence.CallExpression.GetHintUrl();
            return ResolveVerbDocUrl();
        }

        internal string ResolveVerbDocUrl()
        {
            // Reserved verbs not listed in the table fall through to the reading-based link below.
            if (Verb is 予約動詞語 reservedVerb)
            {
                string url = reservedVerb.VerbType switch
                {
                    ReservedVerbs.繰り返す or ReservedVerbs.それぞれ繰り返す or ReservedVerbs.抜ける
                        or ReservedVerbs.抜け出す or ReservedVerbs.続ける or ReservedVerbs.出る => "/syntax/forloop.html",
                    ReservedVerbs.作る => "/syntax/create.htm",
                    ReservedVerbs.利用 => "/syntax/import.htm",
                    ReservedVerbs.参照 => "/syntax/refer.htm",
                    ReservedVerbs.持つ => "/syntax/construct.html#construct_field",
                    ReservedVerbs.継承 => "/syntax/construct.html#construct_inherit",
                    ReservedVerbs.発生 => "/syntax/trycatch.html",
                    ReservedVerbs.実装 => "/syntax/construct.html#construct_abstract",
                    ReservedVerbs.返す => "/syntax/construct.html#construct_abstract",
                    ReservedVerbs.分岐 => "/syntax/switch.html",
                    ReservedVerbs.代入 or ReservedVerbs.入れる => "/syntax/variable.html",
                    _ => null
                };
                if (url != null)
                    return url;
            }

            // A verb without a reading gets no link; otherwise the reading is romanised by
            // NamingComparer.ToRoman and lower-cased to form the page name.
            string yomigana = Verb.Yomigana;
            if (yomigana == null)
                return null;
            return "/verbs/" + NamingComparer.ToRoman(yomigana).ToLower() + ".html";
        }
    }
}
