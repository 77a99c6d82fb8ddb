/*
 * Converts between managed dictionaries and 辞書 interpreter values. Any IDictionary, Hashtable
 * included, becomes a 辞書. Text becomes a 辞書 built from that text. Conversion to managed form is
 * left to PConverter.ConvertTo, and casting is not supported.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using Torbetix.TypeModel;

namespace Torbetix;

/// <summary>
/// 辞書プラグインの変換器
/// </summary>
public class 辞書変換器 : IPStringConverter, IPConverter
{
	public Type[] OutputTypes
		=> [typeof(System.Collections.Hashtable), typeof(IDictionary)];
	public object? Default => null;

	public bool CanConvert(Type fromType, Type toType)
	{
		// Only generic targets that also implement the non-generic IDictionary are accepted; the
		// source type is ignored.
		if (typeof(IDictionary).IsAssignableFrom(toType) && toType.IsGenericType)
			return true;
		else
			return false;
	}

	public bool Cast(IProduireValue value, PType ptype, out IProduireValue? result)
	{
		result = null;
		return false;
	}

	public bool TryConvertTo(IProduireValue? value, Type outputType, out object? result)
	{
		// Always reports success, whatever ConvertTo produced.
		result = PConverter.ConvertTo(value, outputType);
		return true;
	}

	public IProduireValue? CreatePValue(object? value)
	{
		var type = value!.GetType();

		if (type == typeof(System.Collections.Hashtable))
		{
			return new 辞書((IDictionary?)(value as System.Collections.Hashtable));
		}
		else if (typeof(IDictionary).IsAssignableFrom(type))
		{
			return new 辞書((IDictionary?)value);
		}

		// Values that are not dictionaries give null.
		return null;
	}

	public bool TryFromString(string value, Type outputType, out object? result)
	{
		// The text builds a 辞書 for every requested output type.
		result = new 辞書(value);
		return true;
	}

	public string? ToString(object? value)
	{
		// Only 辞書 instances give text; anything else gives null.
		if (value is 辞書)
			return (value as 辞書)!.内容;
		else
			return null;
	}
}
