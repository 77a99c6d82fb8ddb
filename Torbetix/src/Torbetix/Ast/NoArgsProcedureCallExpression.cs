/*
 * Models a call to a procedure that takes no arguments as a phrase node holding the call's source
 * text, the target procedure and its code range, all given at construction. Its text properties
 * return that stored text unchanged, and its type is the procedure's return value type. Only the
 * range can be replaced afterwards.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 引数の無い手続きを呼び出す「Torbetix.Ast.IPhrase」パースツリーです。
    /// </summary>
    public sealed class NoArgsProcedureCallExpression : Torbetix.Ast.IStatement, Torbetix.Ast.ILiteralPhrase
    {
        /// <summary>
        /// The called procedure, exposed through Procedure and read by GetPType for the node's
        /// type.
        /// </summary>
        private Procedure rt;
        /// <summary>
        /// Source position; the only field with a setter, through Range.
        /// </summary>
        private CodeRange _Position;
        private string _Text;

        /// <summary>
        /// 「Torbetix.Ast.NoArgsProcedureCallExpression」クラスを初期化して、内部を利用可能にします。
        /// </summary>
		internal NoArgsProcedureCallExpression(string text, Procedure procedure, CodeRange range)
        {
            this._Text = text;
            this.rt = procedure;
            _Position = range;
        }

        /// <summary>
        /// 呼び出す手続きを参照します。
        /// </summary>
        public Procedure Procedure
        {
            get { return this.rt; }
        }

        /// <summary>
        /// 表示及び利用するための文字列表現です。
        /// </summary>
        ///<returns>文字列表記のことば</returns>
		public string ActualText
        {
            get
            {
                // ActualText, DisplayText and Text all return the text given at construction.
                return Text;
            }
        }

        public string DisplayText
        {
            get
            {
                return Text;
            }
        }

        /// <summary>
        /// 「文句」が持つ文字列を取得します。
        /// </summary>
        public string Text
        {
            get
            {
                return this._Text;
            }
        }

        /// <summary>
        /// Counts the stored text's characters, so a null text given at construction would throw
        /// here.
        /// </summary>
        public int TextLength
        {
            get
            {
                return Text.Length;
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

        public PType GetPType()
        {
            // Throws if the procedure is null.
            return this.rt.ReturnValueType;
        }

        public PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.NoArgsProcedureCallExpression;
            }
        }
    }
}
