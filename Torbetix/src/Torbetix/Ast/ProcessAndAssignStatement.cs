/*
 * Represents a statement that evaluates an expression and stores the result in a variable. It
 * keeps the variable phrase, the expression phrase and the full phrase list separately. Consumers
 * can reach the two roles directly, while Phrases exposes every phrase of the statement as given.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 式の処理を行って、その結果を変数に代入する文です。
    /// </summary>
    public class ProcessAndAssignStatement : Torbetix.Ast.PhraseContainer, Torbetix.Ast.IControlStatement
    {
        private readonly IPhrase 変数;
        private readonly IPhrase Expression;

        private readonly IPhrase[] _Phrases;

        ///<param name="phrases">文句のコレクション</param>
        ///<param name="varPhrase">変数を表す「Torbetix.Ast.IPhrase」インスタンス</param>
        ///<param name="evalPhrase">評価を行う「Torbetix.Ast.IPhrase」インスタンス</param>
        /// <summary>
        /// 「Torbetix.Ast.ProcessAndAssignStatement」クラスを初期化して、内部を利用可能にします。 
        /// </summary>
		internal ProcessAndAssignStatement(IPhrase varPhrase, IPhrase evalPhrase, IPhrase[] phrases)
        {
            // Stored as given, without checking that the variable and expression phrases appear in
            // phrases.
            this.変数 = varPhrase;
            this.Expression = evalPhrase;
            this._Phrases = phrases;
        }
        /// <summary>
        /// 文句のコレクションを格納したプロパティです。
        /// </summary>
        ///<returns>文句のコレクション</returns>
		public override IPhrase[] Phrases
        {
            get { return this._Phrases; }
        }

        /// <summary>
        /// 変数の参照を取得します。
        /// </summary>
        public IPhrase VariablePhrase
        {
            get { return this.変数; }
        }

        /// <summary>
        /// 計算する式を参照します。
        /// </summary>
        public IPhrase ExprPhrase
        {
            get { return this.Expression; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ProcessAndAssignStatement; }
        }

        public override String ToString()
        {
            // Formats as text(TypeName):line, using the starting line of the inherited Range.
            return String.Format("{2}({0}):{1}", this.GetType().Name, this.Range.Start.LineNo, this.Text);
        }
    }

}
