/*
 * Models a loop statement: a header sentence, public fields that describe the loop's counter,
 * bounds, step, array, condition and kind, and a body collection. The header may be a compound
 * sentence whose former part is a procedure call. ComplementCount, ContainsVerb and TryFindPhrase
 * look into that former part as well as into the header. Text and TextLength leave out the body
 * for single-line loops.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    public class 繰り返し文 : IStatement, ICodeElement, IStatementContainer, ICodeElementContainer, IControlStatement, ITreatElement, IHintProvider
    {
        public IComplementsExpression Sentence;
        internal bool IsSingleLine;
        public IPhrase CountVariable;
        public IPhrase LoopCount;
        public IPhrase InitValue;
        public IPhrase EndValue;
        public IPhrase Steps;
        public IPhrase IterateArray;
        public IPhrase Condition;
        public int CountBound;
        StatementCollection statements = new StatementCollection();
        public PType CounterPType;
        internal bool IsCounterFixed;

        public enum ForTypes
        {
            Count,
            ToNumber,
            While,
            Until,
            Infinity,
            Each
        }
        public ForTypes ForLoopType;
        internal VariableList InnerVariables;

        internal 繰り返し文(IComplementsExpression c)
        {
            Sentence = c;
        }

        public StatementCollection Statements
        {
            get
            {
                return statements;
            }
        }

        public IComplementsExpression Header
        {
            get { return Sentence; }
        }
        public bool InLine
        {
            get { return IsSingleLine; }
        }
        public string Text
        {
            get
            {
                // A single-line loop's text is just its header.
                if (IsSingleLine)
                    return Sentence.Text;
                return Sentence.Text + Statements.ToString();
            }
        }
        public int TextLength
        {
            get
            {
                int v = Sentence.TextLength;
                if (!IsSingleLine)
                    v += Statements.GetTextLength();
                return v;
            }
        }
        public CodeRange Range
        {
            get
            {
                // Runs from the header start to the body end, and is not shortened when
                // IsSingleLine is set.
                CodeRange s = Sentence.Range;
                CodeRange m = statements.GetRange();
                return new CodeRange(s.Start, m.End);
            }
        }
        
        public ICodeElement GetElementFromPosition(IPositionComparer position)
        {
            // The header is tried first, then the body. The loop itself is returned when neither
            // matched but the position is inside Range.
            var phraseResult = PPhrase.HitTestPhrase(position, new IPhrase[] { Sentence });
            if (phraseResult == null)
                phraseResult = statements.FindElementAt(position);
            if (phraseResult == null && position.Contains(Range))
                return this;
            return phraseResult;
        }
        public IStatement GetStatementFromPosition(IPositionComparer position)
        {
            // A hit on the header returns the header sentence. Otherwise the body is searched,
            // then the loop itself is returned, so this method never returns null.
            if (position.HitTest(Sentence))
                return Sentence;
            var phraseResult = statements.FindStatementAt(position);
            if(phraseResult == null)
                phraseResult = this;
            return phraseResult;
        }

        public bool Treat<T>(ICodeModelWalker<T> walker, T namedElement) where T : class
        {
            bool changed = false;
            if (walker.Walk((IPhrase)Sentence, namedElement))
                changed = true;
            if (statements.WalkElements(walker, namedElement))
                changed = true;
            return changed;
        }

        public PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.繰り返し文;
            }
        }

        public int ComplementCount
        {
            get
            {
                if(Sentence is Sentence)
                {
                    Sentence sen = Sentence as Sentence;
                    // For a compound header whose former expression is a call, the call's
                    // complements are added. For example, 2 in the header and 1 in the former call
                    // give 3.
                    if (sen.Former != null && sen.Former.Expression is ProcedureCallExpression)
                    {
                        ProcedureCallExpression pcall = sen.Former.Expression as ProcedureCallExpression;
                        return Sentence.ComplementCount + pcall.Expression.ComplementCount;
                    }
                }
                return Sentence.ComplementCount;
            }
        }
        public string GetHintUrl()
        {
            return "/syntax/forloop.html";
        }
        public override string ToString()
        {
            return string.Format("{0}:{1}", GetType().Name, Range.Start.LineNo);
        }

        internal PType GetElementPType()
        {
            // Requires IterateArray to be set. Returns the element type only when the array's type
            // is a PTypeArray with a known element type, and null otherwise.
            PTypeArray pe = IterateArray.GetPType() as PTypeArray;
            if (pe != null)
            {
                if (pe.ElementPType != null)
                    return pe.ElementPType;
            }
            return null;
        }

        public bool ContainsVerb(ReservedVerbs verbType)
        {
            // The header's own verb is checked first, then the verb of the former part of a
            // compound sentence.
            if (Sentence is IVerbTokenOwner)
            {
                var verb = (Sentence as IVerbTokenOwner).PVerb;
                if (verb != null && verb.IsReservedVerb(verbType))
                    return true;
            }
            if (Sentence is Sentence)
            {
                var sen = Sentence as Sentence;
                if (sen.Former != null && sen.Former.PVerb.IsReservedVerb(verbType))
                    return true;
            }
            return false;
        }

        internal bool TryFindPhrase(IPParticle key, out IPhrase phrase)
        {
            // The header is searched first. For a compound sentence the former part's call
            // expression is searched next, but only when the former expression is a
            // ProcedureCallExpression.
            if (((IComplementOwner)Sentence).TryGetPhrase(key, out phrase))
                return true;
            if (Sentence is Sentence)
            {
                var sen = Sentence as Sentence;
                if(sen.Former != null && sen.Former.Expression is ProcedureCallExpression)
                    return ((IComplementOwner)(sen.Former.Expression as ProcedureCallExpression).Expression).TryGetPhrase(key, out phrase);
            }
            return false;
        }

        internal bool HasPhrase(IPParticle key)
        {
            // The found phrase is discarded; only whether the search succeeded is returned.
            return TryFindPhrase(key, out _);

        }
    }
}
