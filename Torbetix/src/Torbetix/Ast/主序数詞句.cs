/*
 * Represents an ordinal phrase that has a receiver. Its type comes from the receiver's ordinal
 * property for the measure word.
 */
using System;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix.Ast
{
    public class 主序数詞句 : Torbetix.Ast.序数詞句, Torbetix.Ast.IAssignablePhrase
    {
        private readonly IPhrase Receiver;

        public 主序数詞句(IPhrase receiver, IPhrase index, IPhrase measureToken, IPhrase[] phrases)
            : base(index, measureToken, phrases)
        {
            // The receiver is stored after passing through PPhrase.GetActual, not as it was
            // passed.
            this.Receiver = PPhrase.GetActual(receiver);
        }

        public IPhrase ReceiverPhrase
        {
            get { return Receiver; }
        }

        public override PhraseTypes PhraseType
        {
            get
            {
                return PhraseTypes.主序数詞句;
            }
        }

        /// <summary>
        /// Returns null when the receiver has no type or no ordinal property for the measure word.
        /// The result is cast explicitly, so a property of another kind throws
        /// InvalidCastException.
        /// </summary>
        public override Torbetix.TypeModel.PType GetPType()
        {
            var rp = this.ReceiverPhrase.GetPType();
            if (rp == null) { return null; }

            var opip = (POrdinalIndexerInfoPlugin)rp
                .GetOrdinalProperty(this.MeasureWord);
            if (opip == null) { return null; }

            return opip.ValueType;
        }
    }

}
