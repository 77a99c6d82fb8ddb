/*
 * Represents a conditional statement made of an ordered list of condition branches, an optional
 * else branch and an optional block end statement. Text and TextLength are built from these parts
 * in the same order. Position lookups walk the branches first, then the else branch, then the end
 * statement. Treat passes every condition and statement to a walker and reports whether any visit
 * returned true.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Torbetix.Ast
{
    /// <summary>
    /// 条件分岐を制御する「Torbetix.Ast.IStatement」パースツリーです。if文相当の機能を提供します。
    /// </summary>
    public class もし文 : Torbetix.Ast.IStatement, Torbetix.Ast.IStatementContainer, Torbetix.Ast.ICodeElementContainer, Torbetix.Ast.IControlStatement, Torbetix.Ast.ITreatElement, IHintProvider
    {
        /// <summary>
        /// 条件分岐を格納します。
        /// </summary>
		private List<CaseIf> _CaseList;

        /// <summary>
        /// 単純条件の「Torbetix.Ast.CaseIfElse」クラスを参照します。
        /// </summary>
		public Torbetix.Ast.CaseIfElse ElseCase;

        internal bool pendingFlag;

        /// <summary>
        /// 変数のリストです。
        /// </summary>
        internal VariableList variableList;

        /// <summary>
        /// ブロックの終了文を参照します。
        /// </summary>
        private ブロック終了文 _EndStatement;

        private CodeRange _Position;

        /// <summary>
        /// 『Torbetix.Ast.もし文』クラスを初期化して、内部を利用可能にします。 
        /// </summary>
        internal もし文(CodeRange range)
        {
            // Starts with no branches and no else branch. Branches are added through CaseList, and
            // ElseCase and BlockEnd are assigned after construction.
            this._Position = range;
            this._CaseList = new List<CaseIf>();
            this.ElseCase = null;
        }

        /// <summary>
        /// ブロックの終了文を参照します。
        /// </summary>
        public ブロック終了文 BlockEnd
        {
            get { return _EndStatement; }
            set { _EndStatement = value; }
        }

        /// <summary>
        /// Returns the live list, so changes made by callers directly affect Text, TextLength and
        /// the lookups.
        /// </summary>
        public List<CaseIf> CaseList
        {
            get { return this._CaseList; }
        }

        public string Text
        {
            get
            {
                // For each branch this appends the words before the condition, the condition, the
                // words after it, then its statements. It then appends the else words and
                // statements, then the block end text.
                var builder = new StringBuilder();
                foreach (var caseIf in this._CaseList)
                {
                    builder.Append(PPhrase.JoinText(caseIf.prefixPhrases));
                    builder.Append(PPhrase.JoinText(new IPhrase[] { caseIf.Condition }));
                    builder.Append(PPhrase.JoinText(caseIf.suffixPhrases));
                    builder.Append(caseIf.Statements.ToString());
                }
                if (this.ElseCase != null)
                {
                    builder.Append(PPhrase.JoinText(ElseCase.elsePhrases));
                    builder.Append(this.ElseCase.Statements.ToString());
                }
                if (_EndStatement != null)
                {
                    builder.Append(BlockEnd.Text);
                }

                return builder.ToString();
            }
        }

        public int TextLength
        {
            get
            {
                // Adds the lengths of the same pieces, in the same order, that Text joins.
                int result = 0;
                foreach (var caseIf in this._CaseList)
                {
                    result += PPhrase.SumTextLength(caseIf.prefixPhrases);
                    result += PPhrase.SumTextLength(new IPhrase[] { caseIf.Condition });
                    result += PPhrase.SumTextLength(caseIf.suffixPhrases);
                    result += caseIf.Statements.GetTextLength();
                }
                if (this.ElseCase != null)
                {
                    result += PPhrase.SumTextLength(this.ElseCase.elsePhrases);
                    result += this.ElseCase.Statements.GetTextLength();
                }
                if (_EndStatement != null)
                {
                    result += BlockEnd.TextLength;
                }

                return result;
            }
        }

        public CodeRange Range
        {
            get
            {
                return _Position;
            }
            set
            {
                _Position = value;
            }
        }

        public PhraseTypes PhraseType
        {
            get { return PhraseTypes.もし文; }
        }

        public override String ToString()
        {
            return String.Format("({0}):{1}", this.GetType().Name, this._Position.Start.LineNo);
        }

        public ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            ICodeElement result = null;
            
            // Branches are searched in list order and the first non-null hit wins, so an earlier
            // branch shadows a later one at the same position.
            foreach (var c in _CaseList)
            {
                result = c.GetElementFromPosition(comp);
                if (result != null) { break; }
            }

            if (result == null && ElseCase != null)
            {
                result = ElseCase.Statements.FindElementAt(comp);
            }

            // The end statement is hit-tested as a whole rather than searched inside.
            if (result == null && _EndStatement != null && comp.HitTest(_EndStatement))
            {
                result = _EndStatement;
            }

            // The statement itself counts as hit only when nothing inside matched and the position
            // lies within its range; otherwise null is returned.
            if (result == null && comp.Contains(Range))
            {
                return this;
            }

            return result;
        } 

        public IStatement GetStatementFromPosition(IPositionComparer position)
        {
            IStatement result = null;

            foreach (var caseIf in this._CaseList)
            {
                result = caseIf.GetStatementFromPosition(position);
                if (result != null) { break; }
            }

            if (result == null && this.ElseCase != null)
            {
                result = this.ElseCase.Statements.FindStatementAt(position);
            }
            // Unlike GetElementFromPosition, this never returns null. With no inner hit, the whole
            // もし文 is returned without checking its range.
            if (result == null)
            {
                result = this;
            }

            return result;
        }

        public bool Treat<T>(ICodeModelWalker<T> walker, T namedElement) where T : class
        {
            // Every branch is walked even after a success, so the walker sees each condition and
            // statement once; the block end statement is not walked.
            bool renamed = false;
            foreach (var c in this._CaseList)
            {
                if (walker.Walk(c.Condition, namedElement)) { renamed = true; }
                if (c.Statements.WalkElements(walker, namedElement)) { renamed = true; }
            }
            if (this.ElseCase != null)
            {
                if (this.ElseCase.Statements.WalkElements(walker, namedElement)) { renamed = true; }
            }
            
            return renamed;
        }

        public string GetHintUrl()
        {
            // Relative path of the help page for the if syntax.
            return "/syntax/if.html";
        }

    }
}
