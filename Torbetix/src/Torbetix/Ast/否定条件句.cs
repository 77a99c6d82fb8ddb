/*
 * Represents a negated condition: an expression followed by a negating phrase, valued as Boolean.
 * The phrase list is either just these two phrases or a list supplied by the caller. Formula and
 * Phrases both return that same array.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 式と否定の句からなる条件句です。
    /// </summary>
    public class 否定条件句 : PhraseContainer, IConditionPhrase, IProduireClass
    {
        /// <summary>
        /// The first phrase.
        /// </summary>
        public readonly IPhrase 式句;

        /// <summary>
        /// The negative phrase.
        /// </summary>
        internal readonly IPhrase tailPhrase;

        private readonly IPhrase[] phrases;

        /// <summary>
        /// Initialize with the expression and the negative phrase.
        /// </summary>
		internal 否定条件句(IPhrase expr, IPhrase negative)
        {
            this.式句 = expr;
            this.tailPhrase = negative;
            // Builds the list from the two parts, with the expression first.
            this.phrases = new IPhrase[] { 式句, tailPhrase };
        }

        internal 否定条件句(IPhrase expr, IPhrase negative, IPhrase[] phrases)
        {
            this.式句 = expr;
            this.tailPhrase = negative;
            // Uses the caller's list as given, so it may hold more than the two parts.
            this.phrases = phrases;
        }

        public IPhrase[] Formula
        {
            get
            {
                return this.phrases;
            }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.否定条件句; }
        }

        public override IPhrase[] Phrases
        {
            get
            {
                return this.phrases;
            }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // Boolean, converted into the language's type model through PluginManager.
            return Torbetix.TypeModel.PluginManager.ConvertType(WKTypes.Boolean);
        }

        /// <summary>
        /// 末尾を取得します。
        /// </summary>
        ///<returns>末尾</returns>
		[設定項目()]
        public IPhrase 末尾
        {
            get { return this.tailPhrase; }
        }

        /// <summary>
        /// 式を取得します。
        /// </summary>
        ///<returns>式</returns>
		[設定項目()]
        public IPhrase 式
        {
            get { return 式句; }
        }
    }
}
