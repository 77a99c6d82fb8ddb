/*
 * Converter extension that parses strings into a requested type and formats values as strings.
 */
namespace Torbetix
{
    using System;

    public interface IPStringConverter : IPConverter
    {
        bool TryFromString(string value, Type outputType, out object result);

        string ToString(object value);
    }
}
