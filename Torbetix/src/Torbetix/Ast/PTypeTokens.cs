/*
 * Abstract base for type-name phrases built from an element type token and a base type phrase.
 * Subclasses compute the resulting type in ResolveType, and SetPendingType lets other code assign
 * it directly.
 */
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public abstract class 補助種類名句 : PhraseContainer, IPTypeToken, IToken, IPhrase, IStatement, ICodeElement, IPendingType
    {
        /// <summary>
        /// The constructor does not set this; it keeps its default until a subclass's ResolveType
        /// or SetPendingType assigns it, and GetPType returns it as is.
        /// </summary>
        protected PType produireType;

        protected readonly IPhrase[] phrases;

        internal IPTypeToken? produireTypeToken;

        internal IPhrase? baseTypeToken;

        public override IPhrase[] Phrases => phrases;

        public override PhraseTypes PhraseType => PhraseTypes.補助型名句;

        public PType ProduireType => produireType;

        protected 補助種類名句(IPTypeToken elementTypeToken, IPhrase baseTypeToken, IPhrase[] phrases)
        {
            produireTypeToken = elementTypeToken;
            this.baseTypeToken = baseTypeToken;
            this.phrases = phrases;
        }

        public virtual void SetPendingType(PType ptype)
        {
            produireType = ptype;
        }

        public override PType GetPType()
        {
            return produireType;
        }

        internal abstract void ResolveType(App.Invocation.IVariableTable context);
    }
}
