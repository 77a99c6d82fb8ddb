/*
 * Models a switch-style statement. 分岐文 holds the switch expression, its header sentence, a
 * collection of case nodes and a separate else case. Each case is a SwitchCaseBase with a label
 * and its own statement collection, and SwitchCase adds the compared phrase and derives the
 * comparison operator from it. Position lookups descend from the switch into its cases and then
 * into their statements, falling back to the enclosing node. Treat walks the expression, the
 * sentence, each case label and body, and the else body, and reports whether the walker changed
 * anything.
 */
using System;
using System.Collections.Generic;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    public class 分岐文 : IStatement, ICodeElement, IStatementContainer, ICodeElementContainer, IControlStatement, ITreatElement, IHintProvider
    {
        StatementCollection cases;
        /// <summary>
        /// The else case is kept outside cases, so Text, TextLength and the position lookups leave
        /// it out; only Treat visits its statements.
        /// </summary>
        public SwitchCaseBase ElseCase;
        public IPhrase Expression;
        public Sentence Sentence;

        internal 分岐文(IPhrase expression, Sentence sen)
        {
            cases = new StatementCollection();
            Expression = expression;
            ElseCase = null;
            Sentence = sen;
        }

        public void AddCase(SwitchCaseBase codes)
        {
            cases.Add(codes);
        }
        public void RemoveCase(SwitchCaseBase codes)
        {
            cases.Remove(codes);
        }
        public StatementCollection Statements
        {
            get { return cases; }
        }
        
        public string DisplayText
        {
            get { return Text; }
        }

        public string Text
        {
            get
            {
                return Sentence.Text + cases.ToString();
            }
        }

        public int TextLength
        {
            get
            {
                return Sentence.TextLength + cases.GetTextLength();
            }
        }

        /// <summary>
        /// Assigned from outside through the setter and not derived from the sentence or the cases;
        /// ToString reads this field directly.
        /// </summary>
        CodeRange range;
        public CodeRange Range
        {
            get
            {
                return range;
            }
            set
            {
                range = value;
            }
        }

        public PhraseTypes PhraseType
        {
            get { return PhraseTypes.分岐文; }
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}", GetType().Name, range.Start.LineNo);
        }

        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            // The order matters: the header sentence wins, then the switch expression, then the
            // cases. The switch itself is returned only when nothing inside matched but the
            // position lies within Range.
            var result = Sentence.GetElementFromPosition(position);
            if (result != null)
                return result;
            if(position.HitTest(Expression))
                return PPhrase.HitTestPhrase(position, new IPhrase[] { Expression });
            result = cases.FindElementAt(position);
            if (result == null && position.Contains(Range))
                return this;
            return result;
        }
        public IStatement GetStatementFromPosition(IPositionComparer position)
        {
            // Falls back to the switch itself when no case contains the position, so this method
            // never returns null.
            var phraseResult = cases.FindStatementAt(position);
            if (phraseResult == null)
                phraseResult = this;
            return phraseResult;
        }

        public bool Treat<T>(ICodeModelWalker<T> walker, T namedElement) where T : class
        {
            bool changed = false;
            if (walker.Walk(Expression, namedElement))
                changed = true;
            if (walker.Walk((IRefactorableElement)Sentence, namedElement))
                changed = true;
            // Only SwitchCaseBase entries are walked, each label before its body. Every walk runs
            // even after a change has been found.
            foreach (var s in cases)
            {
                if (s is SwitchCaseBase)
                {
                    var sc = s as SwitchCaseBase;
                    if (walker.Walk(sc.CaseLabel, namedElement))
                        changed = true;
                    if (sc.Statements.WalkElements(walker, namedElement))
                        changed = true;
                }
            }
            // Only the else body is walked here; its label is not.
            if (ElseCase != null)
            {
                if (ElseCase.Statements.WalkElements(walker, namedElement))
                    changed = true;
            }
            return changed;
        }

        public string GetHintUrl()
        {
            return "/syntax/switch.html";
        }
    }
    public class SwitchCaseBase : IStatement, ICodeElement, IStatementContainer, ICodeElementContainer
    {
        protected StatementCollection statements = new StatementCollection();
        protected IPhrase caseLabel;
        internal SwitchCaseBase(IPhrase label)
        {
            caseLabel = label;
        }

        public StatementCollection Statements
        {
            get { return statements; }
        }
        public IPhrase CaseLabel
        {
            get { return caseLabel; }
        }

        public virtual string Text
        {
            get
            {

                return caseLabel.Text + statements.ToString();
            }
        }

        public virtual int TextLength
        {
            get
            {
                return caseLabel.TextLength + statements.GetTextLength();
            }
        }

        /// <summary>
        /// For a plain case, both HeaderRange and Range are just the label's range, and the body is
        /// not included.
        /// </summary>
        public virtual CodeRange HeaderRange
        {
            get { return caseLabel.Range; }
        }
        public virtual CodeRange Range
        {
            get { return caseLabel.Range; }
        }
        
        public PhraseTypes PhraseType
        {
            get { return PhraseTypes.SwitchCaseBase; }
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}", GetType().Name, Range.Start.LineNo);
        }

        /// <summary>
        /// Searches only the body; the label is not hit-tested for elements here.
        /// </summary>
        public virtual ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            return statements.FindElementAt(position);
        }
        public virtual IStatement GetStatementFromPosition(IPositionComparer position)
        {
            // A hit on the label returns the label itself. Otherwise the body is searched, which
            // may give null.
            if (position.HitTest(caseLabel))
                return caseLabel;
            return statements.FindStatementAt(position);
        }
    }
    public class SwitchCase : SwitchCaseBase
    {
        IPhrase casePhrase;
        internal readonly OperatorTypes compareOperator;

        /// <summary>
        /// 分岐対象と場合の値を比べる演算子です。
        /// </summary>
        public OperatorTypes CompareOperator { get { return this.compareOperator; } }

        internal SwitchCase(IPhrase c, IPhrase label) : base(label)
        {
            caseLabel = label;
            casePhrase = c;
            // Comma lists and any other phrase compare with Equal. Only a SwitchConditionPhrase
            // supplies its own operator, taken from its suffix token.
            if(c is カンマ列挙句)
                compareOperator = OperatorTypes.Equal;
            else if(c is SwitchConditionPhrase)
                compareOperator = (c as SwitchConditionPhrase).SuffixToken.CompareType;
            else
                compareOperator = OperatorTypes.Equal;
        }
        public IPhrase CasePhrase
        {
            get { return casePhrase; }
        }
        public override CodeRange HeaderRange
        {
            get
            {                
                // The header spans from the compared phrase through the label, while Range covers
                // only the compared phrase.
                return CodeRange.Combine(casePhrase.Range, caseLabel.Range);
            }
        }
        public override string Text
        {
            get
            {
                // The text runs in this order: compared phrase, then label, then body.
                return casePhrase.Text  + base.Text;
            }
        }
        public override int TextLength
        {
            get
            {
                return casePhrase.TextLength + base.TextLength;
            }
        }
        public override CodeRange Range
        {
            get { return casePhrase.Range; }
        }

        public override ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            ICodeElement result;
            // The compared phrase is tested before the body, and the label is not checked for
            // elements.
            if (position.HitTest(casePhrase))
                result = casePhrase;
            else
                result = base.GetElementFromPosition(position);
            return result;
        }
    }
}
