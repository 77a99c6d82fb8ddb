/*
 * Defines two terminal tokens. 形式補語句 keeps an actual text that may differ from its token text.
 * When it is linked to a sentence whose call expression has method info, it displays that method's
 * DisplayVerbString followed by Postpositions.TO, and it takes its hint URL from that call
 * expression. 形式単語字句 stores a particle and displays its text followed by Postpositions.XO.
 */
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    [TokenKind(PhraseTypes.形式補語句)]
    public class 形式補語句 : TerminalToken, IHintProvider
    {
        /// <summary>
        /// Returned as ActualText; the phrase constructor sets it from the inner phrase rather than
        /// from the token text.
        /// </summary>
        private readonly string d_actual;

        internal 形式補語句(string text)
            : base(text)
        {
            d_actual = text;
        }
        /// <summary>
        /// Only this constructor links ParentSentence. The base Text comes from phrase.Text while
        /// ActualText comes from phrase.ActualPhrase.Text, so the two can differ.
        /// </summary>
        internal 形式補語句(DoubleQuotedPhrase phrase, Sentence sentence)
            : base(phrase.Text)
        {
            ParentSentence = sentence;
            d_actual = phrase.ActualPhrase.Text;
        }

        internal 形式補語句(string text, CodeRange range)
            : base(text, range)
        {
            d_actual = text;
        }

        /// <summary>
        /// Settable after construction; the two string constructors leave it null.
        /// </summary>
        public Sentence? ParentSentence { get; set; }

        public override string ActualText => d_actual;

        public override string DisplayText
        {
            get
            {
                // Both the sentence's call expression and its MethodInfo must exist for the
                // method's verb string to be used; otherwise the stored actual text is shown.
                if (ParentSentence?.CallExpression is not null)
                {
                    var info = ParentSentence.CallExpression.MethodInfo;
                    if (info is not null)
                    {
                        return info.DisplayVerbString + Postpositions.TO;
                    }
                }
                return d_actual + Postpositions.TO;
            }
        }

        public override PhraseTypes PhraseType => PhraseTypes.形式補語句;

        /// <summary>
        /// Returns null when there is no parent sentence or it has no call expression.
        /// </summary>
        public string? GetHintUrl()
        {
            if (ParentSentence?.CallExpression is not null)
            {
                return ParentSentence.CallExpression.GetHintUrl();
            }
            return null;
        }
    }

    [TokenKind(PhraseTypes.形式単語字句)]
    public class 形式単語字句 : TerminalToken
    {
        /// <summary>
        /// Exposed through Particle only; DisplayText does not use it.
        /// </summary>
        private readonly string actualParticle;

        internal 形式単語字句(string text, string particle)
            : base(text)
        {
            actualParticle = particle;
        }

        public override string ActualText => Text;
        public string Particle => actualParticle;

        public override string DisplayText => Text + Postpositions.XO;

        public override PhraseTypes PhraseType => PhraseTypes.形式単語字句;
    }
}
