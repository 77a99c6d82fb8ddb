/*
 * Links one managed type to one PType, so that managed instances can be turned into interpreter
 * objects of that PType. The PType's constructor that takes a single managedType argument is
 * looked up once and cached. CreatePValue falls back to Activator when no such constructor exists.
 * Conversion back to managed form relies on the value's own ToManagedValue. Strings always convert
 * to null.
 */
using Torbetix;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;
using System.Reflection;

namespace Parsing;

// クラス
class TypeConstructorConverter : IPConverter
{
	readonly Type ManagedType;
	readonly PType ProduireType;
	/// <summary>
	/// Null when produireType.ManagedType has no public constructor taking exactly one managedType
	/// parameter.
	/// </summary>
	readonly private ConstructorInfo? _construct;

	public TypeConstructorConverter(Type managedType, PType produireType)
	{
		ManagedType = managedType;
		ProduireType = produireType;
		_construct = produireType.ManagedType.GetConstructor([managedType]);
	}

	public IProduireValue? CreatePValue(object? value)
	{
		object? obj;
		if (value is IProduireValue)
		{
			var produireValue = value as IProduireValue;
			// A value whose type is not assignable to ProduireType is not returned here; it falls
			// through and is passed to a constructor.
			if (produireValue!.ProduireType.IsAssignable(ProduireType))
				return produireValue;
		}
		else if (value is IProduireClass && ManagedType.IsAssignableFrom(value.GetType()))
		{
			return PObjectPlugin.CreateFrom(value as IProduireClass);
		}

		if (_construct != null)
			obj = _construct.Invoke([value]);
		else
			obj = Activator.CreateInstance(ProduireType.ManagedType, [value]);

		if (obj == null)
			return null;
		else
			return PObjectPlugin.CreateFrom(obj as IProduireClass);
	}

	public bool TryConvertTo(IProduireValue? value, Type outputType, out object? result)
	{
		if (value == null)
		{
			result = null;
		}
		else if (value is 文字列 istr)
		{
			// ConvertFromString yields null for every input, so a 文字列 always gives a null result
			// with true.
			result = ConvertFromString(istr.内容, outputType);
		}
		else
		{
			if (value.ToManagedValue(outputType, out result) == false)
				return false;
		}

		return true;
	}

	public object? ConvertFromString(string value, Type outputType)
	{
		return null;
	}

	public string ToText(object item) => item.ToString()!;

	public bool CanConvert(Type fromType, Type toType)
	{
		// Only managed types assignable to ManagedType are accepted, and the target type is not
		// checked.
		return ManagedType.IsAssignableFrom(fromType);
	}

	public Type[] OutputTypes => [ManagedType];
	public object? Default => null;

	public bool Cast(IProduireValue value, PType ptype, out IProduireValue? result)
	{
		result = null;
		return false;
	}
}
