/*
 * Holds two assignment-like statements. 代入文 keeps the target phrase, the value phrase and the full
 * phrase list it came from, and exposes the target and value again through properties marked 設定項目.
 * AssignEventStatement binds a procedure to an event of a target phrase, and derives its text,
 * range and hit testing from its phrase array.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// Assignment node. Left is required and Right may be null.
    /// </summary>
    public class 代入文 : PhraseContainer, IStatement, IHintProvider
    {
        public readonly IPhrase Left;
        public readonly IPhrase Right;
        private IPhrase[] phrases;

        public 代入文(IPhrase left, IPhrase right, IPhrase[] phrases)
        {
            // Only left is checked. The phrases array is stored unchecked, and it is what the
            // inherited container members read.
            if (left == null)
                throw new ArgumentNullException(nameof(left));
            Left = left;
            Right = right;
            this.phrases = phrases;
        }
        
        /// <summary>
        /// Returns the stored array itself, so the base class works on exactly the phrases passed
        /// to the constructor.
        /// </summary>
        public override IPhrase[] Phrases
        {
            get { return phrases; }
        }

        [設定項目]
        public IPhrase 対象
        {
            get
            {
                return Left;
            }
        }
        [設定項目]
        public IPhrase 式
        {
            get
            {
                return Right;
            }
        }

        public override PhraseTypes PhraseType { get { return PhraseTypes.代入文; } }
        public string GetHintUrl()
        {
            return "/syntax/variable.html";
        }

        public override string ToString()
        {
            return string.Format("{0}→{1} ({2}):{3}", Right?.Text, Left.Text, GetType().Name, Range.Start.LineNo);
        }
    }
    public class AssignEventStatement : IStatement
    {
        public readonly IPhrase ActionPhrase;
        private readonly IPhrase[] phrases;
        private Procedure assignProcedure;
        private IPhrase target;
        private string eventName;
        private IPEvent eventInfo;
        /// <summary>
        /// Every argument is stored as given, with no checks.
        /// </summary>
        internal AssignEventStatement(IPhrase[] phrases, IPhrase target, string eventName, IPEvent eventInfo, IPhrase actionPhrase, Procedure proc)
        {
            this.target = target;
            this.eventInfo = eventInfo;
            this.eventName = eventName;
            ActionPhrase = actionPhrase;
            this.phrases = phrases;
            assignProcedure = proc;
        }

        public string Text
        {
            get
            {
                return PPhrase.JoinText(phrases);
            }
        }

        public int TextLength
        {
            get
            {
                // The length comes from the combined range of the phrases rather than from the
                // joined Text.
                return Range.Length;
            }
        }

        public CodeRange Range
        {
            get
            {
                return PPhrase.GetRange(phrases);
            }
        }
        public PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.AssignEventStatement;
            }
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}", GetType().Name, Range.Start.LineNo);
        }

        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            // Hit testing covers only the phrase array; the assigned procedure is not searched.
            return PPhrase.HitTestPhrase(position, phrases);
        }

        public IPhrase[] Phrases
        {
            get
            {
                return phrases;
            }
        }
        public Procedure AssignProcedure
        {
            get
            {
                return assignProcedure;
            }
        }
        public IPhrase Target
        {
            get
            {
                return target;
            }
        }
        public string EventName
        {
            get
            {
                return eventName;
            }
        }
        public IPEvent EventInfo
        {
            get
            {
                return eventInfo;
            }
        }
    }
}
