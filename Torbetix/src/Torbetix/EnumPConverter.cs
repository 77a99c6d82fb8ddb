/*
 * Converts between managed enum values and 列挙値 interpreter values. Text input is parsed with
 * PConverter.EnumFromString. 列挙値 and 整数 values convert themselves. Any non-enum value is wrapped
 * as its text.
 */
using Torbetix;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;

namespace Torbetix;

/// <summary>
/// 標準の列挙体プロデュース値コンバータ
/// </summary>
public class EnumPConverter : IPStringConverter, IPConverter
{
	public bool TryFromString(string value, Type outputType, out object? result)
	{
		// Only enum output types are handled; for any other type the result is false with null.
		if (outputType.IsEnum)
		{
			result = PConverter.EnumFromString(outputType, value);
			return true;
		}

		result = null;
		return false;
	}

	public IProduireValue? CreatePValue(object? value)
	{
		if (value is Enum temp)
		{
			return new 列挙値(PConverter.GetEnumType(temp.GetType()), temp);
		}

		return new 文字列(ToString(value));
	}

	public bool TryConvertTo(IProduireValue? value, Type outputType, out object? result)
	{
		if (value is 列挙値 et)
			return et.ToManagedValue(outputType, out result);
		else if (value is 整数 i)
			return i.ToManagedValue(outputType, out result);
		else
			return TryFromString(PConverter.ToString(value), outputType, out result);
	}

	public string ToString(object? item)
	{
		return item!.ToString()!;
	}

	public bool CanConvert(Type fromType, Type toType)
	{
		// Accepts strings and 整数 as sources, whatever the target.
		return fromType == WKTypes.String || fromType == typeof(整数);
	}

	public Type[] OutputTypes => [typeof(Enum)];
	public object? Default => null;

	public bool Cast(IProduireValue value, TypeModel.PType ptype, out IProduireValue? result)
	{
		result = null;
		return false;
	}
}
