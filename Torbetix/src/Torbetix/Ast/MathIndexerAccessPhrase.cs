/*
 * Represents indexing a variable or setting with bracketed arguments, as in A(1), and works out
 * the element type from the target's type. Arrays answer directly from the argument count. Other
 * types are asked for an indexer that matches the argument types.
 */
using Torbetix.TypeModel;
using System;

namespace Torbetix.Ast
{
    /// <summary>
    /// 「A(1)」のように、インデクサをもつ変数や設定項目の要素に数学の関数の形でアクセスする句です。
    /// </summary>
    public class MathIndexerAccessPhrase : Torbetix.Ast.FunctionStyleBasePhrase, Torbetix.Ast.IAssignablePhrase
    {
        internal MathIndexerAccessPhrase(Torbetix.Ast.IPhrase target, Torbetix.Ast.IPhrase parameter, Torbetix.Ast.IPhrase[] phrases)
            : base(target, parameter, phrases)
        {
        }

        public override PhraseTypes PhraseType
        {
            get { return PhraseTypes.MathIndexerAccessPhrase; }
        }

        public override Torbetix.TypeModel.PType GetPType()
        {
            // The element has the type of the target's indexer for the given arguments.
            Torbetix.TypeModel.PType targetType = this.FunctionName.GetPType();
            if (targetType is Torbetix.TypeModel.PTypeArray)
            {
                // Arrays are resolved from the number of arguments alone, without looking at the
                // argument types.
                return (targetType as Torbetix.TypeModel.PTypeArray).GetElementPType(this.GetElements().Length);
            }
            if (targetType == null)
            {
                return null;
            }
            Torbetix.Ast.IPhrase[] elements = this.GetElements();
            Torbetix.TypeModel.PType[] keyTypes = new Torbetix.TypeModel.PType[elements.Length];
            for (int i = 0; i < elements.Length; i++)
            {
                keyTypes[i] = elements[i].GetPType();
                // If any argument's type is unknown, the whole result is unknown, because no
                // indexer can be matched without it.
                if (keyTypes[i] == null) return null;
            }
            if (targetType.TryGetIndexerInfo(keyTypes, out Torbetix.TypeModel.IPIndexerInfo indexer))
            {
                return indexer.ValueType;
            }
            // The result is also null when the target type has no indexer for these key types.
            return null;
        }
    }
}
