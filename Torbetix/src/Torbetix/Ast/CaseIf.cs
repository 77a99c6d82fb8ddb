/*
 * Models the branches of a もし文. CaseIfBase holds a branch's statement collection and builds its
 * range by combining a header range with the statements' range. CaseIf adds a condition phrase,
 * the words before and after it, and a negation flag. CaseIfElse covers the branch taken when no
 * condition matches, and its header is only its leading words. Position lookups in CaseIf try the
 * condition first and then fall back to the branch's statements.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    public abstract class CaseIfBase
    {
        /// <summary>
        /// Created with the object, so Statements is never null for a new branch; callers fill this
        /// collection rather than replace it.
        /// </summary>
        protected StatementCollection statements = new StatementCollection();
        internal VariableList variableList;

        /// <summary>
        /// 文の配列のコレクションを参照します。
        /// </summary>
        ///<returns>文の配列のコレクション</returns>
		public StatementCollection Statements
        {
            get
            {
                return statements;
            }
        }

        public abstract CodeRange PrefixRange { get; }

        /// <summary>
        /// By default the range runs from the header to the end of the statements, so it grows as
        /// statements are added; CaseIf overrides this.
        /// </summary>
        public virtual CodeRange Range
        {
            get
            {
                return CodeRange.Combine(this.HeaderRange, statements.GetRange());
            }
        }

        public abstract CodeRange HeaderRange { get; }
    }
    /// <summary>
    /// 条件句がある場合の分岐です。「もし文.CaseList」で使われます。
    /// </summary>
    public class CaseIf : Torbetix.Ast.CaseIfBase, Torbetix.Ast.IStatementContainer, Torbetix.Ast.ICodeElementContainer, Torbetix.Ast.ICodeElement{

        /// <summary>
        /// 条件文句を参照します。
        /// </summary>
		public readonly IPhrase Condition;

        /// <summary>
        /// 条件句の前にあることばを格納します。
        /// </summary>
		internal readonly IPhrase[] prefixPhrases;

        /// <summary>
        /// 条件句の後にあることばへの参照を格納します。
        /// </summary>
		internal readonly IPhrase[] suffixPhrases;

        /// <summary>
        /// 否定の条件であるときにtrueとなります。
        /// </summary>
        public readonly bool NotCondition;

        /// <summary>
        /// インスタンスを初期化して、内部を利用可能にします。
        /// </summary>
		internal CaseIf(IPhrase[] prefixPhrases, IPhrase condition, IPhrase[] suffixPhrases, bool notCond)
        {
            this.prefixPhrases = prefixPhrases;
            this.suffixPhrases = suffixPhrases;
            this.NotCondition = notCond;
            this.Condition = condition;
        }

        /// <summary>
        /// 指定した位置に存在するICodeElementを返します。
        /// </summary>
        ///<returns>ICodeElement</returns>
		public ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            // When the condition is itself a container, only its inner elements are searched and
            // the condition as a whole is not hit-tested. A null result from it falls through to
            // the branch statements.
            ICodeElement result = null;
            if (Condition is ICodeElementContainer) {
                result = (Condition as ICodeElementContainer).GetElementFromPosition(comp);
            }else if (comp.HitTest(Condition)) {
                return Condition;
            }

            // Reached only when the condition produced nothing, so the branch body is searched
            // second.
            if (result == null)
            {
                result = this.statements.FindElementAt(comp);
            }

            return result;

        }

        public IStatement GetStatementFromPosition(IPositionComparer position)
        {
            IStatement result = null;
            // Follows the same order as GetElementFromPosition: the condition first, then the
            // statements of the branch.
            if (Condition is IStatementContainer)
            {
                result = (Condition as IStatementContainer).GetStatementFromPosition(position);
            }
            else if (position.HitTest(Condition))
            {
                result = Condition;
            }

            if (result == null)
            {
                result = this.statements.FindStatementAt(position);
            }

            return result;
        }

        public override CodeRange PrefixRange
        {
            get { return PPhrase.GetRange(this.prefixPhrases); }
        }

        public CodeRange SuffixRange
        {
            get { return PPhrase.GetRange(this.suffixPhrases); }
        }

        /// <summary>
        /// Covers only the condition, not the prefix words, suffix words or statements that the
        /// base Range would combine.
        /// </summary>
        public override CodeRange Range
        {
            get
            {
                return Condition.Range;
            }
        }

        public override CodeRange HeaderRange
        {
            get { return this.Condition.Range;  }
        }

        /// <summary>
        /// Length of the condition text only; もし文 adds the prefix, suffix and statement lengths
        /// itself.
        /// </summary>
        public int TextLength
        {
            get { return this.Condition.TextLength;  }
        }

        public PhraseTypes PhraseType
        {
            get { return PhraseTypes.CaseIf; }
        }
    }

    /// <summary>
    /// いずれの条件にも当てはまらない場合の分岐を提供する「Torbetix.Ast.CaseIfElse」クラスです。
    /// </summary>
	public class CaseIfElse : Torbetix.Ast.CaseIfBase
    {
        /// <summary>
        /// 分岐の前にあることばを格納します。
        /// </summary>
		internal readonly IPhrase[] elsePhrases;

        /// <summary>
        /// 『n:Torbetix.Ast.CaseIfElse』クラスの初期化メソッドです。
        /// </summary>
		public CaseIfElse(IPhrase[] elsePhrases)
        {
            this.elsePhrases = elsePhrases;
        }

        public override CodeRange PrefixRange
        {
            get { return PPhrase.GetRange(this.elsePhrases); ; }
        }

        /// <summary>
        /// An else branch has no condition, so its header is the range of the else words.
        /// </summary>
        public override CodeRange HeaderRange
        {
            get { return this.PrefixRange;  }
        }
    }

}
