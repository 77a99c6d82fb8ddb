/*
 * Models a block that runs its body against one target expression. It holds the header phrases,
 * the target expression, a variable list for the block and the body statements. Text, range and
 * lookups combine the header phrases with the body, checking the header before the body.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    public class 対象限定文 : PhraseContainer, IStatementContainer, IControlStatement, IHintProvider
    {
        IPhrase expression;
        IPhrase[] phrases;
        /// <summary>
        /// Variables scoped to this block, stored exactly as given.
        /// </summary>
        internal readonly VariableList innerVariables;
        StatementCollection statements = new StatementCollection();
        public 対象限定文(IPhrase expression, IPhrase[] phrases, VariableList innerVariables)
        {
            this.expression = expression;
            this.phrases = phrases;
            this.innerVariables = innerVariables;
        }

        internal IPhrase GetTargetExpression()
        {
            return expression;
        }

        public override IPhrase[] Phrases
        {
            get
            {
                return phrases;
            }
        }
        
        public StatementCollection Statements
        {
            get { return statements; }
        }
        
        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.対象限定文;
            }
        }

        public override string Text
        {
            get
            {
                return PPhrase.JoinText(phrases) + statements.ToString();
            }
        }

        public override CodeRange Range
        {
            get
            {
                // Spans from the header phrases through the end of the body.
                return CodeRange.Combine(PPhrase.GetRange(Phrases), statements.GetRange());
            }
        }

        public bool Treat<T>(ICodeModelWalker<T> walker, T namedElement) where T : class
        {
            bool changed = false;
            // Walks the header phrases and then the body, and both are visited whatever the first
            // walk returns.
            if (walker.Walk(phrases, namedElement))
                changed = true;
            if (statements.WalkElements(walker, namedElement))
                changed = true;
            return changed;
        }

        public string GetHintUrl()
        {
            return null;
        }

        public override ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            // The base class hit-tests the header phrases first. The body is searched only if they
            // miss, and the result can still be null.
            ICodeElement result = base.GetElementFromPosition(comp);
            if (result == null)
                result = statements.FindElementAt(comp);
            return result;
        }
        public IStatement GetStatementFromPosition(IPositionComparer position)
        {
            // Never returns null, because the block itself is the fallback.
            IStatement result = statements.FindStatementAt(position);
            if (result == null)
                result = this;
            return result;
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", GetType().Name, Range.Start.LineNo);
        }
    }
}
