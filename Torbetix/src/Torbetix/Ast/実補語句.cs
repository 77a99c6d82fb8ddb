using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 式と、それに続く助詞からなる実補語を表す句です。（例:「Aを」「Bで」）
    /// </summary>
    public class 実補語句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// 助詞の前にある式です。
        /// </summary>
        private Torbetix.Ast.IPhrase 式;

        /// <summary>
        /// 式に続く助詞字句です。
        /// </summary>
        private readonly Torbetix.Ast.助詞字句 _助詞;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal 実補語句(Torbetix.Ast.IPhrase[] phrases, Torbetix.Ast.IPhrase expression, Torbetix.Ast.助詞字句 particle)
        {
            this._文句 = phrases;
            this.式 = expression;
            this._助詞 = particle;
        }

        /// <summary>
        /// 式と助詞だけからなる実補語句を初期化します。
        /// </summary>
        internal 実補語句(Torbetix.Ast.IPhrase expression, Torbetix.Ast.助詞字句 particle)
            : this(new Torbetix.Ast.IPhrase[] { expression, particle }, expression, particle)
        {
        }

        /// <summary>
        /// 助詞の前にある式を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase Expression
        {
            get { return this.式; }
        }

        /// <summary>
        /// 助詞字句を参照します。
        /// </summary>
        public Torbetix.Ast.助詞字句 Particle
        {
            get { return this._助詞; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.実補語句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            // The expression may sit both in the phrase array and in its own field.
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            if (this.式 == oldPhrase) this.式 = newPhrase;
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // The particle adds no type; the complement has the type of its expression.
            return this.式.GetPType();
        }
    }
}
