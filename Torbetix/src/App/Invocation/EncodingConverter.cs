/*
 * Maps encoding names to System.Text.Encoding objects and wraps those objects as 文字エンコーディング plugin
 * values. Each TryConvertTo branch either hands back an existing Encoding or ends in
 * TryFromString. TryFromString ignores the requested output type. Casting is not supported.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;

namespace App.Invocation;

// 文字エンコーディング型
internal class EncodingConverter : IPStringConverter, IPConverter
{
	public bool TryFromString(string value, Type outputType, out object? result)
	{
		// Empty text gives UTF-8 without calling FileUtils.GetEncoding.
		var enc = System.Text.Encoding.UTF8;
		if (value.Length != 0)
		{
			try
			{
				enc = FileUtils.GetEncoding(value);
			}
			catch (Exception ex)
			{
				// Any lookup failure is rethrown as ProduireException, so callers see one
				// exception type.
				throw new ProduireException(ex);
			}
		}

		result = enc;
		return true;
	}

	public IProduireValue? CreatePValue(object? value)
	{
		// A value that is not an Encoding is passed on as null to the 文字エンコーディング constructor.
		return PObjectPlugin.CreateFrom(new 文字エンコーディング(value as System.Text.Encoding));
	}

	public bool TryConvertTo(IProduireValue? value, Type outputType, out object? result)
	{
		if (value == null)
		{
			result = System.Text.Encoding.UTF8;
		}
		else if (value is IPManagedValue val && outputType.IsAssignableFrom(val.ManagedObject!.GetType()))
		{
			result = val.ManagedObject;
		}
		else if (value is 文字列 str)
			return TryFromString(str.内容, outputType, out result);
		else
			return value.ToManagedValue(WKTypes.String, out result) && TryFromString((string)result!, outputType, out result);

		return true;
	}

	public string ToString(object? item)
	{
		// Gives the encoding's web name, for example "utf-8" for UTF-8.
		return (item as System.Text.Encoding)!.WebName;
	}

	public bool CanConvert(Type fromType, Type toType)
	{
		return fromType == WKTypes.String || typeof(System.Text.Encoding).IsAssignableFrom(fromType);
	}

	public Type[] OutputTypes => [typeof(System.Text.Encoding), typeof(文字エンコーディング)];
	public object? Default => System.Text.Encoding.UTF8;

	public bool Cast(IProduireValue value, PType ptype, out IProduireValue result)
	{
		result = null!;
		return false;
	}
}
