/*
 * Represents a type name followed by constructor-style arguments, as in ボタン(1, 2), and reuses the
 * function-style base with the type token in the name slot. Its type is the type being created,
 * read through that token. A pending type can be pushed into the token.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「ボタン(1, 2)」「整数[10]」のように、種類名に作成時の引数を続けた句です。
    /// </summary>
    public class ParameteredTypePhrase : Torbetix.Ast.FunctionStyleBasePhrase, Torbetix.Ast.IPTypeToken
    {
        internal ParameteredTypePhrase(Torbetix.Ast.IPTypeToken typeToken, Torbetix.Ast.IPhrase parameter, Torbetix.Ast.IPhrase[] phrases)
            : base(typeToken, parameter, phrases)
        {
        }

        /// <summary>
        /// 種類名の字句を参照します。
        /// </summary>
        public Torbetix.Ast.IPTypeToken TypeToken
        {
            // This is null if the name slot holds a phrase that is not a type token, which can
            // happen through Replace or the public setter. In that case ProduireType and GetPType
            // are null too.
            get { return this.FunctionName as Torbetix.Ast.IPTypeToken; }
        }

        /// <summary>
        /// 種類名の句を参照します。
        /// </summary>
        public Torbetix.Ast.IPhrase TypePhrase
        {
            get { return this.FunctionName; }
        }

        /// <summary>
        /// 作成する種類です。
        /// </summary>
        public Torbetix.TypeModel.PType ProduireType
        {
            get { return this.TypeToken?.ProduireType; }
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.ParameteredType; }
        }

        /// <summary>
        /// 保留中の型を種類名の字句に設定します。
        /// </summary>
        public void SetPendingType(Torbetix.TypeModel.PType ptype)
        {
            // This does nothing when the name slot holds no type token.
            this.TypeToken?.SetPendingType(ptype);
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            return this.ProduireType;
        }
    }
}
