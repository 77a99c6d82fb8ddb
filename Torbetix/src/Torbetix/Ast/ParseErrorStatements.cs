/*
 * Stands in the syntax tree for a statement that could not be parsed correctly. It keeps the
 * statements that were parsed, together with a range for the failed region. It reports no text, so
 * it adds nothing to text lengths.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 構文木の文を提供する「Torbetix.Ast.ICodeElement」クラスを継承するクラスです。文が正しく解析できなかったとき、解析できた部分の文を保持します。
    /// </summary>
    public class ParseErrorStatements : Torbetix.Ast.IStatement
    {
        /// <summary>
        /// できた文を格納します。
        /// </summary>
		private readonly StatementCollection _Statements;

        /// <summary>
        /// 位置情報を格納します。
        /// </summary>
        private CodeRange _位置;

        public ParseErrorStatements(StatementCollection statements, CodeRange range)
        {
            this._Statements = statements;
            _位置 = range;
        }

        /// <summary>
        /// 正しく解析できた部分の文の構文木を格納するコレクションを取得します。
        /// </summary>
        ///<returns>文の構文木を格納するコレクション</returns>
        public StatementCollection Statements
		{
            get { return this._Statements; }
        }

        public string Text
        {
            get
            {
                // Always empty, so TextLength is always zero for this statement.
                return "";
            }
        }

        public int TextLength
        {
            get { return Text.Length; }
        }

        public CodeRange Range
        {
            get
            {
                return _位置;
            }
            // The range can be replaced after construction; Range and ToString read the current
            // value.
            set
            {
                _位置 = value;
            }
        }

        public PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.ParseErrorStatements;
            }
        }

        public override string ToString()
        {
            // Shows only the type name and starting line, since there is no text to show.
            return String.Format("({0}):{1}", this.GetType().Name, this._位置.Start.LineNo);
        }
    }
};
