/*
 * Wraps an incomplete statement as a phrase that shows caller-supplied text in place of the
 * statement's own text. The range is copied from the wrapped statement once, when the object is
 * built.
 */
using System;
using System.Xml.Serialization;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 不完全な文から生成される文。
    /// </summary>
    public class GenerateIncompleteStatement : PhraseBase, IStatement
    {
        /// <summary>
        /// The display text passed by the caller. It is returned as Text and is not derived from
        /// the statement.
        /// </summary>
        private readonly string _text;
        private readonly IStatement stmt;
        /// <summary>
        /// A snapshot of stmt.Range taken when the object is built. Later changes to the
        /// statement's range are not seen.
        /// </summary>
        private readonly CodeRange _range;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public GenerateIncompleteStatement(string text, IStatement stmt)
        {
            this._text = text;
            this.stmt = stmt;
            // A null stmt fails here with a NullReferenceException.
            var rnd = stmt.Range;
            this._range = rnd;
        }

        /// <summary>
        /// 不完全な文。
        /// </summary>
        public IStatement Statement => this.stmt;

        /// <summary>
        /// 表示中のテキスト。
        /// </summary>
        public override string Text => this._text;

        /// <summary>
        /// 文節の種類。
        /// </summary>
        public override PhraseTypes PhraseType => PhraseTypes.GenerateIncomplete;

        /// <summary>
        /// 字句の範囲。
        /// </summary>
        public override CodeRange Range => this._range;
    }
}
