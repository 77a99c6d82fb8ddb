/*
 * Core object value contract adding removal state, reference equality, type-based object
 * selection, a debug name and child lookup by phrase within a scope.
 */
namespace Torbetix
{
    using Torbetix.Ast;
    using Torbetix.TypeModel;

    public interface IPObject : IProduireValue, IPConvertable, IPManagedValue
    {
        /// <summary>
        /// 削除済みか否か
        /// </summary>
        bool IsRemoved { get; }

        bool EqualReference(IPObject pobject);

        bool SelectPObject(PType searchType, out IPObject result);

        string GetDebugName();
        
        IPObject GetChild(IPhrase phrase, bool recursive, IScope scope);
    }
}
