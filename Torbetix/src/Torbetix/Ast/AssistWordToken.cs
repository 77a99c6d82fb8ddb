/*
 * Represents an assist word as either two sub-phrases (start and end) or three (start, inner,
 * end). Text and Range come from passing every stored phrase to PPhrase.JoinText and
 * PPhrase.GetRange, while ActualText uses only the inner phrase.
 */
using System;

#nullable enable
namespace Torbetix.Ast
{
    public class AssistWordToken : PhraseBase
    {
        private readonly IPhrase[] m_phrases;

        /// <summary>
        /// Null when the two-phrase constructor is used; ActualText checks it to pick its result.
        /// </summary>
        private readonly IPhrase? m_innerPhrase;

        public AssistWordToken(IPhrase start, IPhrase end)
        {
            m_phrases = new IPhrase[2] { start, end };
        }

        public AssistWordToken(IPhrase start, IPhrase innerPhrase, IPhrase end)
        {
            m_phrases = new IPhrase[3] { start, innerPhrase, end };
            m_innerPhrase = innerPhrase;
        }

        public override string Text => PPhrase.JoinText(m_phrases!);

        public override CodeRange Range => PPhrase.GetRange(m_phrases!);

        public override string ActualText
        {
            get
            {
                if (m_innerPhrase != null)
                {
                    return m_innerPhrase.Text;
                }
                // Without an inner phrase, the actual text is a fixed string from qo.rw, not the
                // start or end text.
                return qo.rw.ai();
            }
        }

        public override PhraseTypes PhraseType => PhraseTypes.AssistWordToken;
    }
}
