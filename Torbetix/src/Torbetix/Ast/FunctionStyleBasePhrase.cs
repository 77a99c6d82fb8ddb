/*
 * Shared base for phrases written as a name followed by bracketed arguments. It keeps three
 * things: the name, the raw argument phrase, and the full token list including the brackets.
 * Phrases exposes the full list, while Parameters and GetElements split the argument phrase into
 * separate arguments. Replace updates the token list and the name reference together, so
 * FunctionName and Phrases keep pointing at the same phrase.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「名前(引数)」のように、名前に括弧で引数を続けた関数形式の句の基底クラスです。
    /// </summary>
    public abstract class FunctionStyleBasePhrase : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IExpressionPhrase
    {
        /// <summary>
        /// 関数名の句です。
        /// </summary>
        private Torbetix.Ast.IPhrase _FunctionName;

        /// <summary>
        /// 括弧の中の引数の句です。引数がないときはnullです。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase _Parameter;

        /// <summary>
        /// 括弧を含むすべての文句を格納します。
        /// </summary>
        private readonly Torbetix.Ast.IPhrase[] _文句;

        protected FunctionStyleBasePhrase(Torbetix.Ast.IPhrase functionName, Torbetix.Ast.IPhrase parameter, Torbetix.Ast.IPhrase[] phrases)
        {
            // The name field is not readonly because Replace, or the public setter, may swap it
            // for another phrase.
            this._FunctionName = functionName;
            this._Parameter = parameter;
            this._文句 = phrases;
        }

        /// <summary>
        /// 関数名の句を参照・設定します。
        /// </summary>
        public Torbetix.Ast.IPhrase FunctionName
        {
            get { return this._FunctionName; }
            set { this._FunctionName = value; }
        }

        /// <summary>
        /// 括弧の中の引数の句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase ParameterPhrase
        {
            get { return this._Parameter; }
        }

        /// <summary>
        /// 引数を一つずつの句に分けて参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase[] Parameters
        {
            // This is computed on each access from the current argument phrase, so it returns a
            // new array every time.
            get { return this.GetElements(); }
        }

        /// <summary>
        /// 引数を一つずつの句に分けて返します。
        /// </summary>
        public Torbetix.Ast.IPhrase[] GetElements()
        {
            // A missing argument phrase gives an empty array, never null, so callers can read
            // Length without a null check.
            if (this._Parameter == null)
            {
                return Array.Empty<Torbetix.Ast.IPhrase>();
            }
            // A comma list gives one element per item; any other phrase is a single argument.
            if (this._Parameter is カンマ列挙句)
            {
                return (this._Parameter as カンマ列挙句).GetElements();
            }
            // For example, A(1, 2) gives two elements taken from the comma list, and A(1) gives
            // the single phrase in a one-element array.
            return new Torbetix.Ast.IPhrase[] { this._Parameter };
        }

        public override Torbetix.Ast.IPhrase[] Phrases
        {
            get { return this._文句; }
        }

        public override void Replace(Torbetix.Ast.IPhrase oldPhrase, Torbetix.Ast.IPhrase newPhrase)
        {
            // The token list is updated first, then the name reference if it was the replaced
            // phrase.
            Torbetix.Ast.PPhrase.Replace(this._文句, oldPhrase, newPhrase);

            if (this._FunctionName == oldPhrase) this._FunctionName = newPhrase;
        }
    }
}
