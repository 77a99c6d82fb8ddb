/*
 * Represents a call to a method of a .NET object written in the form Aの手順名(引数). It adds one slot
 * for the overload chosen during analysis, and it takes its type from that choice.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「Aの手順名(引数)」のうち、.NETの型のオブジェクトのメソッドを呼び出す句です。
    /// </summary>
    public class DotNetClassicStylePhrase : Torbetix.Ast.TypicalReceiverFunctionStylePhrase
    {
        internal DotNetClassicStylePhrase(Torbetix.Ast.IPhrase receiver, Torbetix.Ast.IPhrase functionName, Torbetix.Ast.IPhrase parameter, Torbetix.Ast.IPhrase[] phrases)
            : base(receiver, functionName, parameter, phrases)
        {
        }

        /// <summary>
        /// 解析時に引数から選ばれた手順を参照・設定します。選べなかったときはnullです。
        /// </summary>
        public Torbetix.TypeModel.手順定義 Selected { get; set; }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.DotNetClassicStyle; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // Until analysis sets Selected this is null, so an unresolved call reports no type.
            return this.Selected?.ReturnValueType;
        }
    }
}
