/*
 * Converts text into DateTime or TimeSpan values and wraps those values as 日時形式 or 日時期間形式.
 * TryConvertTo and Cast both reduce their input to text first and then hand it to TryFromString.
 * TryFromString throws ProduireException for text it cannot parse instead of returning false.
 * Target types other than DateTime and TimeSpan produce a null result.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;

namespace App.Invocation;

// 日付型
internal class DateTimeConverter : IPStringConverter, IPConverter
{
	/// <summary>
	/// Returns true in every case that does not throw, including the fallback that sets result to
	/// null for any other output type.
	/// </summary>
	public bool TryFromString(string value, Type outputType, out object? result)
	{
		if (outputType == typeof(DateTime))
		{
			// DateTime.TryParse uses the current culture, so the date formats it accepts follow
			// the machine's settings.
			if (!DateTime.TryParse(value, out var time))
				throw new ProduireException("有効な日時形式でないため、変換できません。\n" + value);

			result = time;
		}
		else if (outputType == typeof(TimeSpan))
		{
			if (!TimeSpan.TryParse(value, out var time))
				throw new ProduireException("有効な日時期間形式でないため、変換できません。\n" + value);

			result = time;
		}
		else
			result = null;

		return true;
	}

	public IProduireValue? CreatePValue(object? value)
	{
		if (value == null)
			return null;
		else if (value is DateTime date)
			return new 日時形式(date);
		else if (value is TimeSpan span)
			return new 日時期間形式(span);
		else
			return new 文字列(ToString(value));
	}

	public bool TryConvertTo(IProduireValue? value, Type outputType, out object? result)
	{
		if (value == null)
		{
			result = Default;
		}
		else if (value is 文字列 istr)
		{
			// A 文字列 hands over its 内容 text without an extra conversion step.
			return TryFromString(istr.内容, outputType, out result);
		}
		else if (value.ToManagedValue(WKTypes.String, out result))
		{
			// The cast reads the string in result before TryFromString overwrites result with the
			// parsed value.
			return TryFromString((string)result!, outputType, out result);
		}
		else
		{
			// A value that cannot become a string still returns true, with a null result.
			result = Default;
		}

		return true;
	}

	public string ToString(object? value)
	{
		return value!.ToString()!;
	}

	public bool CanConvert(Type fromType, Type toType)
	{
		return fromType == typeof(文字列);
	}

	public Type[] OutputTypes => [typeof(日時形式), typeof(日時期間形式)];
	public object? Default => null;

	public bool Cast(IProduireValue value, PType ptype, out IProduireValue? result)
	{
		// The value is read as text first, so any type of value is re-parsed from its printed
		// form.
		var str = PConverter.ToString(value);
		object? dest;
		if (ptype is PTypePlugin)
		{
			var p2 = ptype as PTypePlugin;
			TryFromString(str, p2!.CorrespondType, out dest);
		}
		else
			TryFromString(str, ptype.ManagedType, out dest);

		// If the target type was neither DateTime nor TimeSpan, dest is null and the result is
		// null.
		result = CreatePValue(dest);

		return true;
	}
}
