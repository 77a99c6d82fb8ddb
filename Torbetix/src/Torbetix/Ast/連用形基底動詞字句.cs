/*
 * Verb token subclasses, one per conjugated form. Each keeps the verb and text handling of 動詞字句
 * and only adds a form tag to the display text, marks negation, or changes the phrase type. The
 * three continuative forms share a base that adds (連用形).
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 連用形の動詞字句の基底
    /// </summary>
    public abstract class 連用形基底動詞字句 : 動詞字句
    {
        public 連用形基底動詞字句(string value, 動詞語 verb) : base(value, verb) { }

        internal 連用形基底動詞字句(string value, 動詞語 verb, CodeRange range) : base(value, verb, range) { }

        public override string DisplayText => base.DisplayText + " (連用形)";
    }

    /// <summary>
    /// 連用形動詞字句
    /// </summary>
    public class 連用形動詞字句 : 連用形基底動詞字句
    {
        public 連用形動詞字句(string value, 動詞語 verb) : base(value, verb) { }

        internal 連用形動詞字句(string value, 動詞語 verb, CodeRange range) : base(value, verb, range) { }
    }

    /// <summary>
    /// 短縮連用形動詞字句
    /// </summary>
    public class 短縮連用形動詞字句 : 連用形基底動詞字句
    {
        public 短縮連用形動詞字句(string value, 動詞語 verb) : base(value, verb) { }

        internal 短縮連用形動詞字句(string value, 動詞語 verb, CodeRange range) : base(value, verb, range) { }
    }

    /// <summary>
    /// 動詞否定形字句
    /// </summary>
    public class 動詞否定形字句 : 動詞字句
    {
        public 動詞否定形字句(string value, 動詞語 verb) : base(value, verb) { }

        /// <summary>
        /// Negation is signalled through IsNegative; the phrase type stays that of 動詞字句.
        /// </summary>
        public override bool IsNegative => true;

        public override string DisplayText => base.DisplayText + " (否定形)";
    }

    /// <summary>
    /// 仮定形動詞字句
    /// </summary>
    public class 仮定形動詞字句 : 動詞字句
    {
        public 仮定形動詞字句(string value, 動詞語 verb) : base(value, verb) { }

        public 仮定形動詞字句(string value, 動詞語 verb, CodeRange range) : base(value, verb, range) { }

        public override string DisplayText => base.DisplayText + " (仮定形)";
    }

    /// <summary>
    /// 動詞否定仮定形字句
    /// </summary>
    public class 動詞否定仮定形字句 : 仮定形動詞字句
    {
        /// <summary>
        /// Derives from 仮定形動詞字句, so the display text stacks both tags, for example 走る [動詞] (仮定形)
        /// (否定仮定形).
        /// </summary>
        public 動詞否定仮定形字句(string value, 動詞語 verb) : base(value, verb) { }

        public 動詞否定仮定形字句(string value, 動詞語 verb, CodeRange range) : base(value, verb, range) { }

        public override bool IsNegative => true;

        public override string DisplayText => base.DisplayText + " (否定仮定形)";
    }

    /// <summary>
    /// 動詞過去形字句
    /// </summary>
    public class 動詞過去形字句 : 動詞字句
    {
        public 動詞過去形字句(string value, 動詞語 verb) : base(value, verb) { }

        public override string DisplayText => base.DisplayText + " (過去形)";
    }

    /// <summary>
    /// 動詞名詞化字句
    /// </summary>
    public class 動詞名詞化字句 : 動詞字句
    {
        public 動詞名詞化字句(string value, 動詞語 verb) : base(value, verb) { }

        public override string DisplayText => base.DisplayText + " (名詞形)";

        /// <summary>
        /// Among these forms, only this one changes the phrase type, to 動詞名詞化; the others keep that
        /// of 動詞字句.
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.動詞名詞化;
    }

    /// <summary>
    /// 付帯連用形動詞字句
    /// </summary>
    public class 付帯連用形動詞字句 : 連用形基底動詞字句
    {
        public 付帯連用形動詞字句(string value, 動詞語 verb) : base(value, verb) { }

        internal 付帯連用形動詞字句(string value, 動詞語 verb, CodeRange range) : base(value, verb, range) { }

        public override string DisplayText => base.DisplayText + " (連用形)";
    }
}
