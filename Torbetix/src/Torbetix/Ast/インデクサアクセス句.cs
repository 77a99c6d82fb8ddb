/*
 * Represents element access by a key written after の, as in Aの"キー" or Aの3, and reuses the object
 * access slots with the key as the member. The type comes from the receiver's indexer, not from
 * the key.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aの"キー"」「Aの3」のように、文字列や数値でオブジェクトの要素にアクセスする句です。
    /// </summary>
    public class インデクサアクセス句 : Torbetix.Ast.ObjectAccessPhrase, Torbetix.Ast.IAssignablePhrase
    {
        internal インデクサアクセス句(Torbetix.Ast.IPhrase receiver, Torbetix.Ast.IPhrase indexer, Torbetix.Ast.IPhrase[] phrases)
            : base(receiver, indexer, phrases)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.インデクサアクセス句; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // The element has the type of the receiver's indexer, not of the key.
            Torbetix.TypeModel.PType receiverType = this.ReceiverPhrase.GetPType();
            if (receiverType is Torbetix.TypeModel.PTypeArray)
            {
                // An array gives its element type without looking at the key's type.
                return (receiverType as Torbetix.TypeModel.PTypeArray).ElementPType;
            }
            Torbetix.TypeModel.PType keyType = this.MemberPhrase.GetPType();
            if (receiverType != null && keyType != null && receiverType.TryGetIndexerInfo(new Torbetix.TypeModel.PType[] { keyType }, out Torbetix.TypeModel.IPIndexerInfo indexer))
            {
                return indexer.ValueType;
            }
            // The result is null when either type is unknown or when no single-key indexer accepts
            // the key type.
            return null;
        }
    }
}
