/*
 * Represents a phrase that keeps the text and position of the phrase written in source but takes
 * its type from another, linked phrase.
 */
using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 元の句の文字列と位置を持ち、型はリンク先の句から取得する句を表します。
    /// </summary>
    public class 定型句 : PhraseBase
    {
        public readonly Torbetix.Ast.IPhrase LinkedPhrase, BasePhrase;
        private CodeRange _Range;

        internal 定型句(Torbetix.Ast.IPhrase pluginPhrase, Torbetix.Ast.IPhrase primaryPhrase)
        {
            this.LinkedPhrase = pluginPhrase;
            this.BasePhrase = primaryPhrase;
            // The range is read once here, while Text and ActualText are read from BasePhrase on
            // each access.
            this._Range = primaryPhrase.Range;
        }

        public override CodeRange Range
        {
            get
            {
                return this._Range;
            }
        }

        public override string ActualText
        {
            get { return this.BasePhrase.ActualText; }
        }

        public override string DisplayText
        {
            get
            {
                // Shows the actual text of the base phrase.
                return this.ActualText;
            }
        }

        public override string Text
        {
            get { return this.BasePhrase.Text; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.定型句; }
        }

        /// <summary>
        /// このフレーズの型を取得します。
        /// </summary>
        public override PType GetPType()
        {
            // The type comes from the linked phrase, not from the base phrase whose text is shown.
            return this.LinkedPhrase.GetPType();
        }

        public override String ToString()
        {
            return String.Format("{0}({1})", this.Text, this.GetType().Name);
        }
    }
}
