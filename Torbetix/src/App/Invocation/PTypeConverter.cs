/*
 * Resolves type names either to PType objects, through PluginManager, or to System.Type objects.
 * It wraps resolved objects back into interpreter values. Strings are resolved by name. Other
 * values are asked to convert themselves to the requested type. Casting is not supported.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;

namespace App.Invocation;

// 型型
internal class PTypeConverter : IPStringConverter, IPConverter
{
	public bool TryFromString(string value, Type outputType, out object? result)
	{
		// A name with no plugin type gives null here.
		var pt = PluginManager.FindTypeByName(value);
		if (outputType == typeof(PType))
		{
			result = pt;
		}
		else if (outputType == WKTypes.Type)
		{
			if (pt == null)
				result = Type.GetType(value);
			else
				result = PTypeManaged.GetCorrespondType(pt);
		}
		else
		{
			// Only PType and Type are supported outputs, so every other type reports failure.
			result = null;
			return false;
		}
		return true;
	}

	public IProduireValue? CreatePValue(object? value)
	{
		// Existing interpreter values pass through, IProduireClass objects go through
		// PObjectPlugin, and anything else is wrapped as PObjectManaged.
		if (value is IProduireValue)
			return value as IProduireValue;
		else if (value is IProduireClass)
			return PObjectPlugin.CreateFrom(value as IProduireClass);
		else
			return new PObjectManaged(value);
	}

	public bool TryConvertTo(IProduireValue? value, Type outputType, out object? result)
	{
		if (value == null)
		{
			result = Default;
		}
		else if (value is 文字列 istr)
		{
			return TryFromString(istr.内容, outputType, out result);
		}
		else
		{
			// Failure of the value's own conversion is reported as false, with no fallback.
			if (value.ToManagedValue(outputType, out result) == false)
				return false;
		}

		return true;
	}

	public string ToString(object? item)
	{
		return item!.ToString()!;
	}

	public bool CanConvert(Type fromType, Type toType)
	{
		return fromType == WKTypes.String || typeof(PType).IsAssignableFrom(fromType);
	}

	public Type[] OutputTypes => [typeof(PType), typeof(Type)];
	public object? Default => null;

	public bool Cast(IProduireValue value, PType ptype, out IProduireValue? result)
	{
		result = null;
		return false;
	}
}
