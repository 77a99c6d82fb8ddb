/*
 * Models a try/catch block as two statement collections, the guarded statements and the handler
 * statements, plus an error variable and a range that are assigned from outside. Its text is
 * rebuilt on every read from fixed keywords placed around the two collections. Position lookups go
 * to whichever collection's range contains the position.
 */
using System;
using System.Text;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    public class TryCatchStatement : IStatementContainer, IControlStatement, IHintProvider
    {
        StatementCollection tryStatements;
        StatementCollection catchStatements;

        internal TryCatchStatement(StatementCollection tryStates, StatementCollection catchState)
        {
            tryStatements = tryStates;
            catchStatements = catchState;
        }
        public StatementCollection CatchStatements
        {
            get
            {
                return catchStatements;
            }
        }
        public StatementCollection TryStatements
        {
            get { return tryStatements; }
        }

        public string DisplayText
        {
            get { return Text; }
        }

        public string Text
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // The keyword text is a fixed string here rather than being taken from source
                // phrases.
                sb.Append("例外監視");
                sb.Append(tryStatements.ToString());
                sb.Append("発生した場合");
                sb.Append(catchStatements.ToString());
                return sb.ToString();
            }
        }

        public int TextLength
        {
            get
            {
                // Builds the whole text just to measure it, so each read does a full
                // concatenation.
                return Text.Length;
            }
        }

        /// <summary>
        /// Assigned from outside; ToString reads this field directly.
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

        public bool Treat<T>(ICodeModelWalker<T> walker, T namedElement) where T : class
        {
            bool changed = false;
            // Both bodies are always walked, and the result is true if either walk reported a
            // change.
            if (tryStatements.WalkElements(walker, namedElement))
                changed = true;
            if (catchStatements.WalkElements(walker, namedElement))
                changed = true;
            return changed;
        }

        public PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.TryCatchStatement;
            }
        }

        /// <summary>
        /// Assigned from outside; nothing in this class fills it.
        /// </summary>
        PVariable errorVariable;
        public PVariable ErrorVariable
        {
            get
            {
                return errorVariable;
            }
            set
            {
                errorVariable = value;
            }
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}", GetType().Name, range.Start.LineNo);
        }

        public string GetHintUrl()
        {
            return "/syntax/trycatch.html";
        }

        public IStatement GetStatementFromPosition(IPositionComparer position)
        {
            // The try collection is checked first, so a position inside both ranges resolves to
            // it. A position outside both ranges gives null, never this node.
            if (position.Contains(tryStatements.GetRange()))
                return tryStatements.FindStatementAt(position);
            else if (position.Contains(catchStatements.GetRange()))
                return catchStatements.FindStatementAt(position);
            else
                return null;
        }

        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            // Uses the same order as GetStatementFromPosition: the try body first, and null
            // outside both ranges.
            if (position.Contains(tryStatements.GetRange()))
                return tryStatements.FindElementAt(position);
            else if (position.Contains(catchStatements.GetRange()))
                return catchStatements.FindElementAt(position);
            else
                return null;
        }
    }
}
