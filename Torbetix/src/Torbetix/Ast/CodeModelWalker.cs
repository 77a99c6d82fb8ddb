/*
 * Base for visitors over the phrase tree. Walk(IPhrase) routes each phrase to the abstract
 * refactorable-element callback, recurses into containers, or hands treat elements back through
 * Treat. The array and statement overloads fan out over many items. The bool result reports
 * whether anything was found.
 */
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// コードモデルを走査する抽象クラス。
    /// </summary>
    public abstract class CodeModelWalker<T> : ICodeModelWalker<T> where T : class
    {
        /// <summary>
        /// リファクタリング可能な要素が走査されたときに呼び出されます。
        /// </summary>
        /// <param name="refactorableElement">走査された要素。</param>
        /// <param name="element">走査に渡される値。</param>
        /// <returns>見つかり次第終了するなら true、なるべく走査して見つかった数を数えるなら false。</returns>
        public abstract bool Walk(IRefactorableElement refactorableElement, T element);

        /// <summary>
        /// 字句を走査します。
        /// </summary>
        /// <param name="phrase">走査する字句。</param>
        /// <param name="element">走査に渡される値。</param>
        /// <returns>見つかり次第終了するなら true、なるべく走査して見つかった数を数えるなら false。</returns>
        public virtual bool Walk(IPhrase phrase, T element)
        {
            // Checks run in this order, so a phrase that is both refactorable and a container
            // reaches only the abstract Walk and is not descended into.
            if (phrase is IRefactorableElement)
                return this.Walk(phrase as IRefactorableElement, element);

            if (phrase is IPhraseContainer)
                return this.Walk((phrase as IPhraseContainer).Phrases, element);

            if (phrase is ITreatElement)
                return (phrase as ITreatElement).Treat<T>(this, element);

            return false;
        }

        public bool Walk(IPhrase[] phrases, T element)
        {
            // Every phrase is walked even after a hit, so counting walkers see all of them.
            bool hasFound = false;
            for (int i = 0; i < phrases.Length; i++)
            {
                if (this.Walk(phrases[i], element))
                    hasFound = true;
            }
            return hasFound;
        }

        public bool Walk(StatementCollection statements, T element)
        {
            return statements.WalkElements(this, element);

        }


        public virtual bool Visit(ITreatElement treatElement, T element)
        {
            
            return true;
        }
    }
}
