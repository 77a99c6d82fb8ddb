/*
 * Turns managed arrays and lists into interpreter values. Byte arrays become バイナリデータ,
 * one-dimensional arrays and lists become 配列, and arrays with more dimensions become 多次元配列.
 * Conversion to managed form is left to PConverter.ConvertTo. CanConvert rejects every pair, and
 * text input builds a 辞書.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using Torbetix.TypeModel;

namespace Torbetix;

/// <summary>
/// 配列プラグインの変換器
/// </summary>
public class 配列変換器 : IPStringConverter, IPConverter
{
	public Type[] OutputTypes 
		=> [typeof(Array), typeof(ArrayList), typeof(IList<IProduireValue>), typeof(List<object>)];
	public object? Default => null;

	public bool CanConvert(Type fromType, Type toType)
	{
		// No type pair is reported as directly convertible.
		return false;
	}

	public bool Cast(IProduireValue value, PType ptype, out IProduireValue? result)
	{
		result = null;
		return false;
	}

	public bool TryConvertTo(IProduireValue? value, Type outputType, out object? result)
	{
		result = PConverter.ConvertTo(value, outputType);
		// Always reports success, whatever ConvertTo produced.
		return true;
	}

	public IProduireValue? CreatePValue(object? value)
	{
		var type = value!.GetType();

		// byte[] is also an Array, so this check must come before the Array branch.
		if (type == typeof(byte[]))
		{
			return new バイナリデータ((byte[])value);
		}
		else if (typeof(IList<IProduireValue>).IsAssignableFrom(type))
		{
			var list = value as IList<IProduireValue>;
			var array = new 配列();
			array.SetList(list!);
			return array;
		}
		else if (typeof(Array).IsAssignableFrom(type))
		{
			var vls = value as Array;
			var vliv = value as IList;
			var rank = vls!.Rank;
			// A one-dimensional array is used through its IList view.
			if (rank == 1)
			{
				var array = new 配列();
				array.SetList(vliv!);
				return array;
			}
			else
			{
				var lengths = new int[rank];
				// Each dimension's length is recorded; for example, int[2,3] gives lengths {2, 3}.
				for (var n = 0; n < rank; n++)
				{
					lengths[n] = vls.GetLength(n);
				}
				var ma = new 多次元配列(lengths);
				ma.SetFromArray(vls);
				return ma;
			}
		}
		else if (typeof(ArrayList).IsAssignableFrom(type) || typeof(IList<object>).IsAssignableFrom(type))
		{
			var list = value as IList;
			var array = new 配列();
			array.SetList(list!);
			return array;
		}

		// Any other value gives null.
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
