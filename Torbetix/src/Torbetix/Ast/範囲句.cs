/*
 * Holds a range as a start phrase, the tilde phrase and an end phrase. The child array keeps all
 * three in source order, while Begin and End point only at the operands; Replace keeps the array
 * and both fields in step.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「1～10」のように、始まりと終わりを「～」でつないだ範囲の句です。
    /// </summary>
    public class 範囲句 : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// 範囲の始まりの句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _Begin;

        /// <summary>
        /// 範囲の終わりの句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _End;

        /// <summary>
        /// すべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        internal 範囲句(Torbetix.Ast.IPhrase begin, Torbetix.Ast.IPhrase tilde, Torbetix.Ast.IPhrase end)
        {
            this._Begin = begin;
            this._End = end;
            // The tilde lives only in the child array, so for 1～10 Phrases holds 1, ～ and 10 while
            // no property exposes the separator.
            this._文句 = new Torbetix.Ast.IPhrase[] { begin, tilde, end };
        }

        /// <summary>
        /// 範囲の始まりの句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase Begin
        {
            get { return this._Begin; }
        }

        /// <summary>
        /// 範囲の終わりの句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase End
        {
            get { return this._End; }
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.範囲句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            // Checked separately, so a phrase that is both start and end is replaced in both
            // fields, and replacing the tilde touches only the array.
            if (this._Begin == oldPhrase) this._Begin = newPhrase;
            if (this._End == oldPhrase) this._End = newPhrase;
        }
    }
}
