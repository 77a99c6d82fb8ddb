using System;
using Parsing;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary;

/// <summary>
/// Int64 は 64 ビットの符号付き整数であり、値の範囲は –9,223,372,036,854,775,808 から 9,223,372,036,854,775,807 までです。
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/long.htm")]
[対応型(typeof(long))]
public struct 長整数 : 数値, IProduireValue, IPConvertable, IPPrimitive, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IComparable, IPManagedValue
{
    internal long longValue;

    internal static readonly PType TypeDescriptor = PluginManager.GetProduireType(typeof(長整数));

    /// <summary>
    /// 指定された値を使用して、長整数 構造体の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="value">長整数 構造体に格納できる値の範囲に含まれる整数。</param>
    public 長整数(long value)
    {
        longValue = value;
    }

    [設定項目]
    public long 値 => longValue;

    /// <summary>
    /// G50 writes all digits, up to 19, in plain form.
    /// </summary>
    [設定項目]
    public string 内容 => longValue.ToString("G50");

    [動詞("整える", "書式化")]
    public string 整える([へ] string 書式)
    {
        try
        {
            return longValue.ToString(書式);
        }
        catch (System.FormatException ex)
        {
            throw new ProduireException(ex);
        }
    }

    /// <summary>
    /// Eight bytes in the machine's byte order.
    /// </summary>
    [動詞("バイナリ化")]
    [説明("バイナリ配列を返します")]
    [自分を]
    public byte[] バイナリ化() => BitConverter.GetBytes(longValue);

    /// <summary>
    /// 数値データの数値に加算を行います。
    /// </summary>
    public 数値 Add(int step) => new 長整数(longValue + step);

    /// <summary>
    /// long 値を使用して数学演算を行います。
    /// </summary>
    /// <exception cref="System.DivideByZeroException">0で除算しました。</exception>
    public 数値 Calc(OperatorTypes oper, 数値 number)
    {
        var b = number.PrimitiveType;
        // Only ranks 5 and 6 (倍浮動小数, 数値, 固定小数) take over. 浮動小数 shares rank 4 with 長整数, so it is
        // not promoted and is read below through its ToLong.
        if (NumberConverter.IsLowerPrecision(PrimitiveType, b))
        {
            if (b == PPrimitiveType.浮動小数)
            {
                b = PPrimitiveType.倍浮動小数;
            }

            return NumberConverter.ConvertToPrimitive(this, b).Calc(oper, number);
        }

        // Division truncates toward zero, and a zero divisor throws DivideByZeroException. An
        // unknown operator returns null.
        switch (oper)
        {
            case OperatorTypes.Plus:
                return new 長整数(longValue + number.ToLong());
            case OperatorTypes.Minus:
                return new 長整数(longValue - number.ToLong());
            case OperatorTypes.Multiply:
                return new 長整数(longValue * number.ToLong());
            case OperatorTypes.Divide:
                return new 長整数(longValue / number.ToLong());
            case OperatorTypes.Remainder:
                return new 長整数(longValue % number.ToLong());
            default:
                return null;
        }
    }

    /// <summary>
    /// 数値構造体の数値を、別の整数値と比較します。
    /// </summary>
    public int Compare(数値 number)
    {
        return longValue.CompareTo(number.ToLong());
    }

    /// <summary>
    /// 数値構造体の数値の中での、プリミティブ値を比較します。
    /// </summary>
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
        // The cast keeps the low 32 bits in an unchecked context; for example, 4294967297 gives 1.
        return (int)longValue;
    }

    public long ToLong()
    {
        return longValue;
    }

    public float ToFloat()
    {
        // Rounds to float's 24-bit significand, so values above 16777216 can lose their last
        // digits.
        return longValue;
    }

    public double ToDouble()
    {
        // Exact up to 2^53 (9007199254740992); larger values round to the nearest double.
        return longValue;
    }

    public decimal ToDecimal()
    {
        return longValue;
    }

    /// <summary>
    /// この整数と指定した正比較します。この整数より小さい場合は負の値、この符号付き整数の回と等しい場合はゼロ、この符号付き整数より大きい場合は正の値を返します。
    /// </summary>
    public int CompareTo(object obj)
    {
        // Same-type values compare directly and other wrappers go through ToLong. Anything else
        // goes to long.CompareTo(object), which accepts a boxed long or null and throws
        // ArgumentException otherwise.
        if (obj is 長整数)
        {
            return longValue.CompareTo(((長整数)obj).longValue);
        }

        if (obj is 数値)
        {
            return longValue.CompareTo(((数値)obj).ToLong());
        }

        return longValue.CompareTo(obj);
    }

    /// <summary>
    /// 数値の値を、値のプリミティブの型変換を行い、オペレーターを使って比較を行います。
    /// </summary>
    public bool Compare(IPValueType value, OperatorTypes compareType)
    {
        long dd;
        // value must be a 数値, or the cast in the else branch throws InvalidCastException.
        if (value is 長整数)
        {
            dd = ((長整数)(object)value).longValue;
        }
        else
        {
            dd = ((数値)(object)value).ToLong();
        }

        return PConverter._Compare(longValue, dd, compareType);
    }

    public PPrimitiveType PrimitiveType => PPrimitiveType.長整数;

    public PType ProduireType => TypeDescriptor;

    public Type ManagedType => typeof(long);

    public object ManagedObject => longValue;

    public bool ToManagedValue(Type managedType, out object? result)
    {
        return NumberConverter.TryConvertToManaged(this, managedType, out result);
    }

    public override int GetHashCode()
    {
        return longValue.GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        // True when the other side is a wrapper or boxed long whose value matches through
        // CompareTo, so 長整数 5 equals 整数 5.
        return (obj is 数値 || obj is long) && CompareTo(obj) == 0;
    }

    public override string ToString()
    {
        return 内容 + "(" + GetType().Name + ")";
    }
}
