/*
 * Converter contract between .NET values and IProduireValue: wrapping, checking and attempting
 * conversions, casting to a PType, listing output types and giving a default.
 */
namespace Torbetix
{
    using Torbetix.TypeModel;
    using System;

    public interface IPConverter
    {
        IProduireValue CreatePValue(object value);

        bool CanConvert(Type fromType, Type toType);

        bool TryConvertTo(IProduireValue value, Type outputType, out object result);

        bool Cast(IProduireValue value, PType ptype, out IProduireValue result);

        Type[] OutputTypes { get; }

        object Default { get; }
    }
}
