/*
 * The base for phrases made of child phrases. Subclasses supply only Phrases. Text, Range,
 * position hit testing, renaming and replacement are all derived from that array through PPhrase,
 * and they are recomputed on every call.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 抽象句コンテナ。
    /// </summary>
    public abstract class PhraseContainer : PhraseBase, IPhraseContainer, ICodeElementContainer, IRefactorableElement
    {
        /// <summary>
        /// 句要素。
        /// </summary>
        public abstract IPhrase[] Phrases { get; }

        /// <summary>
        /// 表示中の値。
        /// </summary>
        public override string Text
        {
            // Text is rebuilt from the children on each access and is never stored.
            get => PPhrase.JoinText(Phrases);
        }

        /// <summary>
        /// 字句の範囲。
        /// </summary>
        public override CodeRange Range
        {
            get => PPhrase.GetRange(Phrases);
        }

        /// <summary>
        /// デバッグ用テキスト。
        /// </summary>
        public override string ToString()
        {
            return $"{Text}({GetType().Name})@{Range}";
        }

        /// <summary>
        /// 指定された座標上にある要素を返す。
        /// </summary>
        /// <param name="comp"></param>
        /// <returns></returns>
        public virtual ICodeElement GetElementFromPosition(IPositionComparer comp)
        {
            // This returns the hit child, or a deeper element when that child is itself a
            // container.
            return PPhrase.HitTestPhrase(comp, Phrases);
        }

        /// <summary>
        /// リネームできるなら対処する。
        /// </summary>
        public virtual bool Rename(INamedElement namedElement)
        {
            // The result is true when at least one child is refactorable. The children's own
            // Rename results are ignored.
            bool succeed = false;
            foreach (IPhrase wk in Phrases)
            {
                if (wk is IRefactorableElement)
                {
                    (wk as IRefactorableElement).Rename(namedElement);
                    succeed = true;
                }
            }
            return succeed;
        }

        /// <summary>
        /// 置き換え操作ができるなら対処する。
        /// </summary>
        public virtual void Replace(IPhrase oldPhrase, IPhrase newPhrase)
        {
            // This delegates to PPhrase.Replace, which writes into whatever array Phrases returns.
            PPhrase.Replace(Phrases, oldPhrase, newPhrase);
        }
    }
}
