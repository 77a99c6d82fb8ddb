namespace Torbetix
{
    using Torbetix.CoreLibrary;
    using System;

    /// <summary>
    /// Try-pattern conversion to a requested .NET type, returning success and the value through
    /// out.
    /// </summary>
    public interface IPConvertable
    {
        bool ToManagedValue(Type managedType, out object result);
    }
}
