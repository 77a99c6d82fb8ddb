/*
 * Converts between managed numeric values and interpreter number values. It maps each boxed
 * numeric type to its matching wrapper. Conversion to managed form is left to
 * PConverter.ConvertTo, and parsing from text and casting are not supported.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using System;
using Torbetix.TypeModel;

namespace Torbetix;

/// <summary>
/// 数値型プラグインの変換器
/// </summary>
public class 数値変換器 : IPStringConverter, IPConverter
{
	public Type[] OutputTypes
		=> [WKTypes.Int, WKTypes.Long, WKTypes.Short, WKTypes.Float, WKTypes.Double, WKTypes.Decimal, WKTypes.Byte];
	public object? Default => null;

	public bool CanConvert(Type fromType, Type toType)
	{
		// The only direct conversion allowed is from 整数 to Byte.
		if (fromType == typeof(整数) && toType == WKTypes.Byte)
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
		// The exact runtime type is compared, so a boxed int maps only to 整数 and never to 長整数. Any
		// type other than these six gives null.
		var type = value!.GetType();

		if (type == WKTypes.Int)
			return new 整数((int)value);
		else if (type == WKTypes.Long)
			return new 長整数((long)value);
		else if (type == WKTypes.Short)
			return new 短整数((short)value);
		else if (type == WKTypes.Float)
			return new 浮動小数((float)value);
		else if (type == WKTypes.Double)
			return new 倍浮動小数((double)value);
		else if (type == WKTypes.Decimal)
			return new 固定小数((decimal)value);
		else
			return null;
	}

	public bool TryFromString(string value, Type outputType, out object? result)
	{
		result = null;
		return false;
	}

	public string? ToString(object? value)
	{
		// Only 数値 instances give text; anything else gives null.
		if (value is 数値)
			return (value as 数値)!.内容;
		else
			return null;
	}
}
