/*
 * Represents a phrase made of an expression and a verb token, usable as both a phrase and a
 * statement. On construction it links each unknown-word token among its phrases back to itself.
 * Rename and Replace pass refactoring changes on to its phrases, and its type is the type of the
 * expression.
 */
using Torbetix.TypeModel;
using Torbetix.CoreLibrary;
using System;


namespace Torbetix.Ast
{
    /// <summary>
    /// 「文句」と「述語文」が継承するクラスです。
    /// </summary>
    public class 複文句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase, Torbetix.Ast.IPhrase, Torbetix.Ast.IStatement, Torbetix.Ast.ICodeElement, Torbetix.Ast.IRefactorableElement, Torbetix.TypeModel.IVerbTokenOwner
    {
        /// <summary>
        /// 述語文にある式です。
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Torbetix.Ast.IPhrase 式;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Torbetix.Ast.IPhrase[] _文句;

        /// <summary>
        /// 動詞字句です。
        /// </summary>
        private readonly Torbetix.Ast.動詞字句 _動詞字句;

        /// <summary>
        /// 『_文句』を初期化して、内部を利用可能にします。 
        /// </summary>
		internal 複文句(Torbetix.Ast.IPhrase pSubject, Torbetix.Ast.動詞字句 vt, Torbetix.Ast.IPhrase[] otherPhrases)
        {
            this.式 = pSubject;
            this._動詞字句 = vt;
            this._文句 = otherPhrases;
            // Each 未知語字句 is given this phrase as its refactorable element; other phrase kinds are
            // left unchanged.
            foreach (var phrase in otherPhrases) {
                if(phrase is Torbetix.Ast.未知語字句){
                    (phrase as Torbetix.Ast.未知語字句).SetRefactorableElement(this);
                }
            }
        }

        /// <summary>
        /// 述語文の初期化メソッドです。
        /// </summary>
		internal 複文句(Torbetix.Ast.IPhrase pSubject, Torbetix.Ast.動詞字句 vt) : this(pSubject, vt, new[] { pSubject })
        {

        }

        /// <summary>
        /// 格助詞を引いた文句の配列です。
        /// </summary>
        ///<returns>格助詞を引いた文句の配列</returns>
		public override IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        /// <summary>
        /// 述語文にある式を参照します。
        /// </summary>
        public IPhrase Expression
        {
            get { return this.式; }
        }

        /// <summary>
        /// 動詞字句。
        /// </summary>
        public 動詞字句 動詞字句
        {
            get { return this._動詞字句; }
        }

        /// <summary>
        /// 動詞を参照します。
        /// </summary>
        public Torbetix.TypeModel.動詞語 PVerb
        {
            get
            {
                return this._動詞字句.Verb;
            }
        }

        /// <summary>
        /// 文の種類を取得します。(常に「PhraseTypes.複文句」)
        /// </summary>
        ///<returns>「PhraseTypes.複文句」</returns>
		public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.複文句; }
        }

        public override bool Rename(INamedElement namedElement)
        {
            bool renamed = false;
            // Calls Rename on every refactorable phrase and reports true if at least one exists,
            // ignoring what each Rename call returns.
            foreach (var item in this.Phrases)
            {
                if (item is IRefactorableElement)
                {
                    (item as IRefactorableElement).Rename(namedElement);
                    renamed = true;
                }
            }

            return renamed;
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            // Replaces the phrase in the array first, then swaps the expression too if it was the
            // old phrase. With the one-phrase constructor both point to the same phrase, so both
            // are updated.
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            // The operands are interface-typed, so this compares references.
            if (this.式 == oldPhrase) this.式 = newPhrase;
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // Type of the expression alone; the verb does not affect it.
            return 式.GetPType();
        }
    }
}
