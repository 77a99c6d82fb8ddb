using System;
using Torbetix.TypeModel;

namespace Torbetix.Ast;

public abstract class 数値字句 : Token,IConstantPhrase
{
    private readonly string numberText;
    public abstract double ToDouble();
    internal 数値字句(string c)
	{
        numberText = c;

	}
	public override string Text => numberText;

	/// <summary>
	/// Handles int, long, short, float, double and decimal, and any other value type gives null.
	/// </summary>
	internal static 数値字句? CreateNumberToken(ValueType c, string d)
	{
		if (c is int)
		{
			return new 数値字句<int>((int)c, d);
		}
		if (c is long)
		{
			return new 数値字句<long>((long)c, d);
		}
		if (c is short)
		{
			return new 数値字句<short>((short)c, d);
		}
		if (c is float)
		{
			return new 数値字句<float>((float)c, d);
		}
		if (c is double)
		{
			return new 数値字句<double>((double)c, d);
		}
		if (c is decimal)
		{
			return new 数値字句<decimal>((decimal)c, d);
		}
		return null;
	}

	/// <summary>
	/// Keeps the value's type and takes d as the new text. The short product is computed as an int
	/// and cast back, and a token of any other type gives null.
	/// </summary>
	internal static IPhrase? Negate(数値字句 c, string d)
	{
		if (c is 数値字句<int>)
		{
			return new 数値字句<int>(-1 * (c as 数値字句<int>).NumberValue, d);
		}
		if (c is 数値字句<long>)
		{
			return new 数値字句<long>(-1 * (c as 数値字句<long>).NumberValue, d);
		}
		if (c is 数値字句<short>)
		{
			return new 数値字句<short>((short)(-1 * (c as 数値字句<short>).NumberValue), d);
		}
		if (c is 数値字句<float>)
		{
			return new 数値字句<float>((float)(-1f * (c as 数値字句<float>).NumberValue), d);
		}
		if (c is 数値字句<double>)
		{
			return new 数値字句<double>((double)(-1.0 * (c as 数値字句<double>).NumberValue), d);
		}
		if (c is 数値字句<decimal>)
		{
			return new 数値字句<decimal>(-1m * (c as 数値字句<decimal>).NumberValue, d);
		}
		return null;
	}

	internal static bool TryGetInt(IPhrase c, out int d)
	{
		if (c is 数値字句)
		{
			// The cast truncates toward zero, so 3.9 gives 3 and -2.5 gives -2.
			d = (int)(c as 数値字句).ToDouble();
			return true;
		}
		d = 0;
		return false;
	}
}
public class 数値字句<T> : 数値字句
{
    private readonly T value;

    private readonly PhraseTypes phraseType;

    public override PType GetPType() => PluginManager.ConvertType(typeof(T));

    public override double ToDouble()
    {
        T val = value;
        return Convert.ToDouble(val.ToString());
    }

    public T NumberValue => value;

    public override PhraseTypes PhraseType => phraseType;

    internal 数値字句(T c, string d)
        : base(d) 
        {
	        this.value = c;
            // Tests the value's runtime type, and the first matching branch fixes phraseType.
            if (c is int)
            {
                phraseType = PhraseTypes.NumberTokenInt;
                return;
            }
            if (c is long)
            {
                phraseType = PhraseTypes.NumberTokenLong;
                return;
            }
            if (c is float)
            {
                phraseType = PhraseTypes.NumberTokenFloat;
                return;
            }
            if (c is double)
            {
                phraseType = PhraseTypes.NumberTokenDouble;
                return;
            }
            if (c is decimal)
            {
                phraseType = PhraseTypes.NumberTokenDecimal;
            }
        }
}
