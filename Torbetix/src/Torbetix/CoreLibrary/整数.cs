/*
 * Wraps a 32-bit int as a script-visible numeric value. Calc promotes to the other operand's type
 * when NumberConverter ranks it higher, turning a 浮動小数 partner into 倍浮動小数 first. Otherwise it
 * computes in int, reading the other side through ToInt. Comparisons also read the other side
 * through ToInt, and managed conversion is handed to NumberConverter.
 */
using System;
using Parsing;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary;

/// <summary>
/// 32 ビットの符号付き整数を表します。
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/int.htm")]
[対応型(typeof(int))]
public struct 整数 : 数値, IProduireValue, IPConvertable, IPPrimitive, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IComparable, IPManagedValue
{
    internal int intValue;

    internal static readonly PType TypeDescriptor = PluginManager.GetProduireType(typeof(整数));

    /// <summary>
    /// 指定された値を使用して、Int 構造体の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="value">Int 構造体に格納できる値の範囲に含まれる整数。</param>
    public 整数(int value)
    {
        intValue = value;
    }

    [設定項目]
    public int 値 => intValue;

    /// <summary>
    /// An int has at most ten digits, so G50 prints every digit in plain form.
    /// </summary>
    [設定項目]
    public string 内容 => intValue.ToString("G50");

    [動詞("整える", "書式化")]
    public string 整える([へ] string 書式)
    {
        try
        {
            return intValue.ToString(書式);
        }
        catch (System.FormatException ex)
        {
            throw new ProduireException(ex);
        }
    }

    /// <summary>
    /// Four bytes in the machine's byte order.
    /// </summary>
    [動詞("バイナリ化")]
    [説明("バイナリ配列を返します")]
    [自分を]
    public byte[] バイナリ化() => BitConverter.GetBytes(intValue);

    /// <summary>
    /// 数値データの数値に加算を行います。
    /// </summary>
    public 数値 Add(int step) => new 整数(intValue + step);

    /// <summary>
    /// int 値を使用して数学演算を行います。
    /// </summary>
    /// <exception cref="System.DivideByZeroException">0で除算しました。</exception>
    public 数値 Calc(OperatorTypes oper, 数値 number)
    {
        var b = number.PrimitiveType;
        // Anything ranked above 整数 (3) takes over: 長整数, 浮動小数, 倍浮動小数, 数値 and 固定小数. 浮動小数 is first
        // raised to 倍浮動小数, so 整数 1 plus 浮動小数 0.5 runs in 倍浮動小数.Calc and yields 倍浮動小数 1.5.
        if (NumberConverter.IsLowerPrecision(PrimitiveType, b))
        {
            if (b == PPrimitiveType.浮動小数)
            {
                b = PPrimitiveType.倍浮動小数;
            }

            return NumberConverter.ConvertToPrimitive(this, b).Calc(oper, number);
        }

        // The remaining operands (整数, 短整数, 単一文字, 列挙値, 真偽値 or unranked) are read with ToInt.
        // Division truncates, so 7 / 2 gives 3 and -7 / 2 gives -3. An unknown operator returns
        // null.
        switch (oper)
        {
            case OperatorTypes.Plus:
                return new 整数(intValue + number.ToInt());
            case OperatorTypes.Minus:
                return new 整数(intValue - number.ToInt());
            case OperatorTypes.Multiply:
                return new 整数(intValue * number.ToInt());
            case OperatorTypes.Divide:
                return new 整数(intValue / number.ToInt());
            case OperatorTypes.Remainder:
                return new 整数(intValue % number.ToInt());
            default:
                return null;
        }
    }

    /// <summary>
    /// 数値構造体の数値を、別の整数値と比較します。
    /// </summary>
    public int Compare(数値 number)
    {
        // The other side is truncated by its own ToInt, so 整数 2 compared with 倍浮動小数 2.5 gives 0.
        return intValue.CompareTo(number.ToInt());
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

    /// <summary>
    /// int 値を int にキャストします。
    /// </summary>
    public int ToInt()
    {
        return intValue;
    }

    public long ToLong()
    {
        return intValue;
    }

    public float ToFloat()
    {
        return intValue;
    }

    public double ToDouble()
    {
        return intValue;
    }

    public decimal ToDecimal()
    {
        return intValue;
    }

    /// <summary>
    /// この整数と指定した正比較します。この整数より小さい場合は負の値、この符号付き整数の回と等しい場合はゼロ、この符号付き整数より大きい場合は正の値を返します。
    /// </summary>
    public int CompareTo(object obj)
    {
        // Same-type values compare directly and other wrappers go through ToInt. Anything else
        // goes to int.CompareTo(object), which accepts a boxed int or null and throws
        // ArgumentException otherwise.
        if (obj is 整数)
        {
            return intValue.CompareTo(((整数)obj).intValue);
        }

        if (obj is 数値)
        {
            return intValue.CompareTo(((数値)obj).ToInt());
        }

        return intValue.CompareTo(obj);
    }

    /// <summary>
    /// 数値の値を、値のプリミティブの型変換を行い、オペレーターを使って比較を行います。
    /// </summary>
    public bool Compare(IPValueType value, OperatorTypes compareType)
    {
        int dd;
        if (value is 整数)
        {
            dd = ((整数)(object)value).intValue;
        }
        else
        {
            // value must be a 数値; otherwise the as-cast yields null and the ToInt call throws
            // NullReferenceException.
            dd = ((object)value as 数値).ToInt();
        }

        return PConverter._Compare(intValue, dd, compareType);
    }

    public PPrimitiveType PrimitiveType => PPrimitiveType.整数;

    public PType ProduireType => TypeDescriptor;

    public Type ManagedType => typeof(int);

    public object ManagedObject => intValue;

    public bool ToManagedValue(Type managedType, out object? result)
    {
        return NumberConverter.TryConvertToManaged(this, managedType, out result);
    }

    public override int GetHashCode()
    {
        return intValue.GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        // Only wrappers and boxed ints can be equal; anything else, including null, returns false
        // before CompareTo runs.
        if (obj is not 数値 && obj is not int)
        {
            return false;
        }

        return CompareTo(obj) == 0;
    }

    public override string ToString()
    {
        return 内容 + "(" + GetType().Name + ")";
    }
}
