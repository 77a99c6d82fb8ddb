/*
 * Wraps a double as a script-visible numeric value, exposed through the runtime's numeric,
 * comparison and conversion interfaces. Calc first asks NumberConverter whether the other operand
 * ranks higher. If it does, this value is wrapped again in that type, which then computes the
 * result; otherwise both sides are read as double. Text output uses the round-trip format, which
 * ToDecimal parses back. The operator-based Compare rounds to 15 decimal places for equality but
 * uses raw values for ordering.
 */
using System;
using Parsing;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary;

/// <summary>
/// IPPrimitiveのdouble型
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/double.htm")]
[対応型(typeof(double))]
public struct 倍浮動小数 : 数値, IProduireValue, IPConvertable, IPPrimitive, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IComparable, IPManagedValue
{
    internal double doubleValue;
    /// <summary>
    /// Looked up once at type initialization and returned as ProduireType by every instance.
    /// </summary>
    internal static readonly PType TypeDescriptor = PluginManager.GetProduireType(typeof(倍浮動小数));

    public 倍浮動小数(double value)
    {
        doubleValue = value;
    }

    [設定項目]
    public double 値 => doubleValue;

    [設定項目]
    public string 内容 => doubleValue.ToString("R");

    [動詞("整える", "書式化")]
    public string 整える([へ] string 書式)
    {
        // An invalid format string surfaces as a ProduireException that wraps the original
        // FormatException.
        try
        {
            return doubleValue.ToString(書式);
        }
        catch (System.FormatException ex)
        {
            throw new ProduireException(ex);
        }
    }

    /// <summary>
    /// Returns the 8 bytes of the IEEE 754 value in the machine's byte order, as BitConverter gives
    /// them.
    /// </summary>
    [動詞("バイナリ化")]
    [説明("バイナリ配列を返します")]
    [自分を]
    public byte[] バイナリ化() => BitConverter.GetBytes(doubleValue);

    /// <summary>
    /// The int step widens to double, so 1.5 Add 2 gives 3.5.
    /// </summary>
    public 数値 Add(int step) => new 倍浮動小数(doubleValue + step);

    public 数値 Calc(OperatorTypes oper, 数値 number)
    {
        var b = number.PrimitiveType;
        // Only 固定小数 (rank 6) outranks 倍浮動小数 (rank 5). A double combined with a decimal is
        // therefore converted to 固定小数 and handed to that value's Calc.
        if (NumberConverter.IsLowerPrecision(PrimitiveType, b))
        {
            if (b == PPrimitiveType.浮動小数)
            {
                b = PPrimitiveType.倍浮動小数;
            }

            return NumberConverter.ConvertToPrimitive(this, b).Calc(oper, number);
        }

        switch (oper)
        {
            case OperatorTypes.Plus:
                return new 倍浮動小数(doubleValue + number.ToDouble());
            case OperatorTypes.Minus:
                return new 倍浮動小数(doubleValue - number.ToDouble());
            case OperatorTypes.Multiply:
                return new 倍浮動小数(doubleValue * number.ToDouble());
            case OperatorTypes.Divide:
                return new 倍浮動小数(doubleValue / number.ToDouble());
            case OperatorTypes.Remainder:
                return new 倍浮動小数(doubleValue % number.ToDouble());
            default:
                return null;
        }
    }

    public int Compare(数値 number)
    {
        return doubleValue.CompareTo(number.ToDouble());
    }

    public int Compare([と] IPPrimitive value)
    {
        return Compare(value.ToNumber());
    }

    public 数値 ToNumber()
    {
        return this;
    }

    /// <summary>
    /// 浮動小数点値を 32 ビットの符号付き整数に変換します。
    /// </summary>
    public int ToInt()
    {
        // The cast truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
        return (int)doubleValue;
    }

    public long ToLong()
    {
        return (long)doubleValue;
    }

    public float ToFloat()
    {
        return (float)doubleValue;
    }

    public double ToDouble()
    {
        return doubleValue;
    }

    public decimal ToDecimal()
    {
        // Going through the round-trip text keeps the short digits, so 0.1 becomes 0.1m rather
        // than its binary expansion, and NumberStyles.Float accepts exponent forms such as 1E-05.
        // NaN or infinity text throws FormatException, and magnitudes beyond decimal's range throw
        // OverflowException.
        return decimal.Parse(doubleValue.ToString("R"), System.Globalization.NumberStyles.Float);
    }

    /// <summary>
    /// このdoubleと指定した正比較します。このdoubleより小さい場合は負の値、このdoubleのと等しい場合はゼロ、このdoubleより大きい場合は正の値を戻します。
    /// </summary>
    /// <exception cref="System.ArgumentException">objは浮動小数点数値ではありませんでした。</exception>
    public int CompareTo(object obj)
    {
        if (obj is 倍浮動小数)
        {
            return doubleValue.CompareTo(((倍浮動小数)obj).doubleValue);
        }

        if (obj is 数値)
        {
            return doubleValue.CompareTo(((数値)obj).ToDouble());
        }

        return doubleValue.CompareTo(obj);
    }

    public bool Compare(IPValueType value, OperatorTypes compareType)
    {
        double dd;
        // value must be a 数値, or the cast in the else branch throws InvalidCastException.
        if (value is 倍浮動小数)
        {
            dd = ((倍浮動小数)(object)value).doubleValue;
        }
        else
        {
            dd = ((数値)(object)value).ToDouble();
        }

        switch (compareType)
        {
            case OperatorTypes.Equal:
                // Equality rounds both sides to 15 decimal places, so 0.1 + 0.2
                // (0.30000000000000004) equals 0.3. The ordering cases use raw values, so
                // LargerThan also holds for that pair.
                return Math.Round(doubleValue, 15) == Math.Round(dd, 15);
            case OperatorTypes.NotEqual:
                return Math.Round(doubleValue, 15) != Math.Round(dd, 15);
            case OperatorTypes.LargerThan:
                return doubleValue > dd;
            case OperatorTypes.LargerEqual:
                return doubleValue >= dd;
            case OperatorTypes.SmallerThan:
                return doubleValue < dd;
            case OperatorTypes.SmallEqual:
                return doubleValue <= dd;
            default:
                throw new ProduireException("倍浮動小数では比較できません。");
        }
    }

    public PPrimitiveType PrimitiveType => PPrimitiveType.倍浮動小数;

    public PType ProduireType => TypeDescriptor;

    /// <summary>
    /// Each read boxes the double into a new object.
    /// </summary>
    public object ManagedObject => doubleValue;

    public Type ManagedType => typeof(double);

    public bool ToManagedValue(Type managedType, out object? result)
    {
        return NumberConverter.TryConvertToManaged(this, managedType, out result);
    }

    public override int GetHashCode()
    {
        return doubleValue.GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        // Accepts any wrapper or boxed double and defers to CompareTo, so 倍浮動小数 2.0 equals 整数 2.
        return (obj is 数値 || obj is double) && CompareTo(obj) == 0;
    }

    public override string ToString()
    {
        // Appends the runtime type name, giving for example 1.5(倍浮動小数).
        return 内容 + "(" + GetType().Name + ")";
    }
}
