/*
 * Wraps a float as a script numeric value that exposes its value, round-trip text, custom
 * formatting and raw bytes, and does arithmetic and comparison against any other 数値. Calc asks
 * NumberConverter.IsLowerPrecision whether the other operand's type is wider. If so, it converts
 * this value to that type and runs Calc again there. Otherwise it computes in float after
 * narrowing the other side with ToFloat. Compare, CompareTo and Equals also narrow the other side
 * to float, but the operator form of Compare rounds equality to 7 decimals. Conversion to managed
 * types is left to NumberConverter.
 */
using System;
using System.Globalization;
using Parsing;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary;

/// <summary>
/// IPPrimitiveのfloat型
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/float.htm")]
[対応型(typeof(float))]
public struct 浮動小数 : 数値, IProduireValue, IPConvertable, IPPrimitive, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IComparable, IPManagedValue
{
    /// <summary>
    /// Single-precision value. Arithmetic with any higher-ranked type is done in that type.
    /// </summary>
    internal float floatValue;
    /// <summary>
    /// Looked up once for the type and shared by every instance through ProduireType.
    /// </summary>
    internal static readonly PType TypeDescriptor = PluginManager.GetProduireType(typeof(浮動小数));

    public 浮動小数(float value)
    {
        floatValue = value;
    }

    [設定項目]
    public float 値 => floatValue;

    /// <summary>
    /// "R" keeps the round-trip digits so the text parses back to the same float.
    /// </summary>
    [設定項目]
    public string 内容 => floatValue.ToString("R");

    [動詞("整える", "書式化")]
    public string 整える([へ] string 書式)
    {
        // An invalid format string raises FormatException, which is rethrown as ProduireException
        // so the script sees a language error.
        try
        {
            return floatValue.ToString(書式);
        }
        catch (System.FormatException ex)
        {
            throw new ProduireException(ex);
        }
    }

    [動詞("バイナリ化")]
    [説明("バイナリ配列を返します")]
    [自分を]
    public byte[] バイナリ化() => BitConverter.GetBytes(floatValue);

    /// <summary>
    /// The int step is converted to float, so large steps round: 0 + 16777217 gives 16777216.
    /// </summary>
    public 数値 Add(int step) => new 浮動小数(floatValue + step);

    public 数値 Calc(OperatorTypes oper, 数値 number)
    {
        var b = number.PrimitiveType;
        // A 長整数 operand ranks equal (4), so it is converted with ToFloat instead of promoting.
        if (NumberConverter.IsLowerPrecision(PrimitiveType, b))
        {
            if (b == PPrimitiveType.浮動小数)
            {
                b = PPrimitiveType.倍浮動小数;
            }

            // The result takes the wider type, so this float is never narrowed into the other
            // operand's type.
            return NumberConverter.ConvertToPrimitive(this, b).Calc(oper, number);
        }

        switch (oper)
        {
            case OperatorTypes.Plus:
                return new 浮動小数(floatValue + number.ToFloat());
            case OperatorTypes.Minus:
                return new 浮動小数(floatValue - number.ToFloat());
            case OperatorTypes.Multiply:
                return new 浮動小数(floatValue * number.ToFloat());
            case OperatorTypes.Divide:
                // Float division by zero gives infinity or NaN instead of throwing, and remainder
                // by zero gives NaN.
                return new 浮動小数(floatValue / number.ToFloat());
            case OperatorTypes.Remainder:
                return new 浮動小数(floatValue % number.ToFloat());
            default:
                // An unsupported operator returns null, so callers must handle a missing result.
                return null;
        }
    }

    public int Compare(数値 number)
    {
        // The other value is narrowed to float first, so 整数 16777217 compares equal to 16777216f.
        return floatValue.CompareTo(number.ToFloat());
    }

    public int Compare([と] IPPrimitive value)
    {
        return Compare(value.ToNumber());
    }

    public 数値 ToNumber()
    {
        return this;
    }

    public int ToInt()
    {
        // The cast truncates toward zero, so -2.7f gives -2; NaN and out-of-range values give an
        // unspecified result.
        return (int)floatValue;
    }

    public long ToLong()
    {
        return (long)floatValue;
    }

    public float ToFloat()
    {
        return floatValue;
    }

    public double ToDouble()
    {
        // Going through decimal turns the float's shortest decimal form into the double, so 0.1f
        // becomes 0.1 instead of 0.100000001490116.
        try
        {
            return Convert.ToDouble(Convert.ToDecimal(floatValue));
        }
        catch (OverflowException)
        {
            // Convert.ToDecimal throws OverflowException beyond the decimal range and for NaN and
            // infinity, so these fall back to a plain widening.
            return floatValue;
        }
    }

    public decimal ToDecimal()
    {
        // Parsing the "R" text keeps the shortest digits. NaN or infinity text throws
        // FormatException.
        return decimal.Parse(floatValue.ToString("R"), NumberStyles.Float);
    }

    /// <summary>
    ///　この浮動小数点数点数と指定した正比較します。この浮動小数点数点数より小さい場合は負の値、この浮動小数点数点数と等しい場合はゼロ、この浮動小数点数点数より大きい場合は正の値を返します。
    /// </summary>
    /// <exception cref="System.ArgumentException">objは浮動小数点数値ではありませんでした。</exception>
    public int CompareTo(object obj)
    {
        if (obj is 浮動小数)
        {
            return floatValue.CompareTo(((浮動小数)obj).floatValue);
        }

        if (obj is 数値)
        {
            return floatValue.CompareTo(((数値)obj).ToFloat());
        }

        // A null obj returns 1, and any other non-float obj makes Single.CompareTo throw
        // ArgumentException.
        return floatValue.CompareTo(obj);
    }

    public bool Compare(IPValueType value, OperatorTypes compareType)
    {
        float dd;
        if (value is 浮動小数)
        {
            dd = ((浮動小数)(object)value).floatValue;
        }
        else
        {
            // A value that is not a 数値 throws InvalidCastException here.
            dd = ((数値)(object)value).ToFloat();
        }

        switch (compareType)
        {
            case OperatorTypes.Equal:
                // Equality rounds both sides to 7 decimals so tiny float noise is ignored.
                // Ordering operators compare exactly.
                return Math.Round(floatValue, 7) == Math.Round(dd, 7);
            case OperatorTypes.NotEqual:
                return Math.Round(floatValue, 7) != Math.Round(dd, 7);
            case OperatorTypes.LargerThan:
                return floatValue > dd;
            case OperatorTypes.LargerEqual:
                return floatValue >= dd;
            case OperatorTypes.SmallerThan:
                return floatValue < dd;
            case OperatorTypes.SmallEqual:
                return floatValue <= dd;
            default:
                // Unsupported operators are rejected instead of returning false.
                throw new ProduireException("浮動小数では比較できません。");
        }
    }

    public PPrimitiveType PrimitiveType => PPrimitiveType.浮動小数;

    public PType ProduireType => TypeDescriptor;

    public object ManagedObject => floatValue;

    public Type ManagedType => typeof(float);

    public bool ToManagedValue(Type managedType, out object? result)
    {
        return NumberConverter.TryConvertToManaged(this, managedType, out result);
    }

    public override int GetHashCode()
    {
        return floatValue.GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        // Equality goes through CompareTo, so 浮動小数 3 equals 整数 3, while hash codes stay per float.
        return (obj is 数値 || obj is float) && CompareTo(obj) == 0;
    }

    public override string ToString()
    {
        // Gives text such as "1.5(浮動小数)", with the round-trip digits followed by the type name.
        return 内容 + "(" + GetType().Name + ")";
    }
}
