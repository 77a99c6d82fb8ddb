/*
 * Designer host service told of property value changes and asked to create components by Type.
 */
namespace Torbetix
{
    using Torbetix.TypeModel;
    using System;

    public interface IPDesignerSite : IIreHostService
    {
        void NotifySetPropertyValue(IPObject pobject, PPropertyInfoPlugin propertyInfo, IProduireValue value);

        object CreateComponent(Type type);
    }
}
