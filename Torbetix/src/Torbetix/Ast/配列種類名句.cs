/*
 * Two type-name phrases that are resolved from their element token's type. One builds an array
 * type of a stored kind; the other builds a generic type over the element and registers its verbs
 * with the current file.
 */
using System;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

#nullable enable
namespace Torbetix.Ast
{
    public class 配列種類名句 : 補助種類名句
    {
        private readonly PTypeArray.ArrayKind m_kind;

        internal 配列種類名句(IPTypeToken elementTypeToken, IPhrase baseTypeToken, IPhrase[] phrases, PTypeArray.ArrayKind kind)
            : base(elementTypeToken, baseTypeToken, phrases)
        {
            m_kind = kind;
        }

        internal override void ResolveType(App.Invocation.IVariableTable context)
        {
            PType produireType = produireTypeToken!.ProduireType;
            base.produireType = PTypeArray.GetInstance(produireType, m_kind);
        }
    }
    public class 汎用種類名句 : 補助種類名句
    {
        private readonly Type 汎用種類;

        internal 汎用種類名句(IPTypeToken elementTypeToken, IPhrase baseTypeToken, IPhrase[] phrases, Type 汎用種類)
            : base(elementTypeToken, baseTypeToken, phrases)
        {
            this.汎用種類 = 汎用種類;
        }

        internal override void ResolveType(App.Invocation.IVariableTable context)
        {
            PType produireType = produireTypeToken!.ProduireType;
            // The generic type is created through the plugin of the array type's namespace. This
            // method only makes the type's verbs available to the current file and does not assign
            // produireType.
            PTypeGenerics pTypeGenerics = ((PNamespacePlugin)配列形.ArrayPType.Namespace!).CreateGenericType(produireType, this.汎用種類);
            context.CurrentFile().References.AddVerbs(pTypeGenerics);
        }
    }
}
