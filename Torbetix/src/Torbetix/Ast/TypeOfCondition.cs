/*
 * Represents a condition that checks the type of a value. It is built from exactly four phrases:
 * left, middle, right and last. Its value type is always Boolean.
 */
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    /// <summary>
    /// 左辺と右辺を含む4つの句からなる、型を調べる条件句です。
    /// </summary>
    public class TypeOfCondition : PhraseContainer, IConditionPhrase
    {
        private readonly IPhrase leftPhrase;
        private readonly IPhrase middlePhrase;
        private readonly IPhrase rightPhrase;
        private readonly IPhrase lastPhrase;

        internal TypeOfCondition(IPhrase left, IPhrase middle, IPhrase right, IPhrase last)
        {
            this.leftPhrase = left;
            this.rightPhrase = right;
            this.middlePhrase = middle;
            this.lastPhrase = last;
        }

        public override IPhrase[] Phrases
        {
            // Builds a new array on each call, always in the order left, middle, right, last,
            // whatever order the constructor assigns them in. Formula returns this same freshly
            // built array.
            get { return new IPhrase[] { leftPhrase, middlePhrase, rightPhrase, lastPhrase }; }
        }

        public IPhrase LeftPhrase
        {
            get { return this.leftPhrase; }
        }

        /// <summary>
        /// The middle and last phrases are reachable only inside the assembly, through these
        /// methods.
        /// </summary>
        internal IPhrase GetMiddlePhrase()
        {
            return this.middlePhrase;
        }

        public IPhrase RightPhrase
        {
            get { return this.rightPhrase; }
        }

        internal IPhrase GetLastPhrase()
        {
            return this.lastPhrase;
        }

        public IPhrase[] Formula
        {
            get { return this.Phrases; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.TypeOfCondition; }
        }

        public override PType GetPType()
        {
            // Boolean, converted into the language's type model through PluginManager.
            return Torbetix.TypeModel.PluginManager.ConvertType(WKTypes.Boolean);
        }
    }
}
