/*
 * Wraps a 16-bit short as a script-visible numeric value. 短整数 shares the lowest rank with 真偽値, so
 * Calc hands most mixed operations to the other operand's type. Its own arithmetic runs in int and
 * is cast back to short at the end. Comparisons with other wrappers are done in int through their
 * ToInt.
 */
using System;
using Parsing;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary;

/// <summary>
/// Int16 は 16 ビットの符号付き整数であり、値の範囲は –32,768 から 32,767 までです。
/// </summary>
[種類(ClassLoadMode.Explicit, DocUrl = "/primitive/short.htm")]
[対応型(typeof(short))]
public struct 短整数 : 数値, IProduireValue, IPConvertable, IPPrimitive, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IComparable, IPManagedValue
{
    internal short shortValue;

    internal static readonly PType TypeDescriptor = PluginManager.GetProduireType(typeof(短整数));

    /// <summary>
    /// 指定された値を使用して、Int16 構造体の新しいインスタンスを初期化します。
    /// </summary>
    /// <param name="value">Int16 構造体に格納できる値の範囲に含まれる整数。</param>
    public 短整数(short value)
    {
        shortValue = value;
    }

    [設定項目]
    public short 値 => shortValue;

    /// <summary>
    /// G50 gives every digit in plain form.
    /// </summary>
    [設定項目]
    public string 内容 => shortValue.ToString("G50");

    [動詞("整える", "書式化")]
    public string 整える([へ] string 書式)
    {
        try
        {
            return shortValue.ToString(書式);
        }
        catch (System.FormatException ex)
        {
            throw new ProduireException(ex);
        }
    }

    /// <summary>
    /// Two bytes in the machine's byte order.
    /// </summary>
    [動詞("バイナリ化")]
    [説明("バイナリ配列を返します")]
    [自分を]
    public byte[] バイナリ化() => BitConverter.GetBytes(shortValue);

    /// <summary>
    /// 数値データの数値に加算を行います。
    /// </summary>
    public 数値 Add(int step) => new 短整数((short)(shortValue + step));

    /// <summary>
    /// short 値を使用して数学演算を行います。
    /// </summary>
    /// <exception cref="System.DivideByZeroException">0で除算しました。</exception>
    public 数値 Calc(OperatorTypes oper, 数値 number)
    {
        var b = number.PrimitiveType;
        // 短整数 ranks 1, so 整数, 単一文字, 列挙値 and every wider kind take over. For example, 短整数 3 plus 整数
        // 4 is redone as 整数 and returns 整数 7. Only another 短整数, a 真偽値 or an unranked kind stays
        // here.
        if (NumberConverter.IsLowerPrecision(PrimitiveType, b))
        {
            if (b == PPrimitiveType.浮動小数)
            {
                b = PPrimitiveType.倍浮動小数;
            }

            return NumberConverter.ConvertToPrimitive(this, b).Calc(oper, number);
        }

        // Arithmetic runs in int, so division truncates (7 / 2 gives 3) and a zero divisor throws
        // DivideByZeroException.
        int aa = shortValue;
        switch (oper)
        {
            case OperatorTypes.Plus:
                aa += number.ToInt();
                break;
            case OperatorTypes.Minus:
                aa -= number.ToInt();
                break;
            case OperatorTypes.Multiply:
                aa *= number.ToInt();
                break;
            case OperatorTypes.Divide:
                aa /= number.ToInt();
                break;
            case OperatorTypes.Remainder:
                aa %= number.ToInt();
                break;
        }

        // The cast keeps the low 16 bits in an unchecked context; for example, 200 * 200 = 40000
        // becomes -25536. An operator not in the switch leaves aa unchanged, so the method returns
        // this value.
        return new 短整数((short)aa);
    }

    /// <summary>
    /// 数値構造体の数値を、別の整数値と比較します。
    /// </summary>
    public int Compare(数値 number)
    {
        // Widens to int to match the other side's ToInt.
        return ((int)shortValue).CompareTo(number.ToInt());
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
        return shortValue;
    }

    public long ToLong()
    {
        return shortValue;
    }

    public float ToFloat()
    {
        return shortValue;
    }

    public double ToDouble()
    {
        return shortValue;
    }

    public decimal ToDecimal()
    {
        return shortValue;
    }

    /// <summary>
    /// この整数と指定した正比較します。この整数より小さい場合は負の値、この符号付き整数の回と等しい場合はゼロ、この符号付き整数より大きい場合は正の値を返します。
    /// </summary>
    public int CompareTo(object obj)
    {
        // Same-type values compare as shorts and other wrappers compare in int via ToInt. Anything
        // else goes to short.CompareTo(object), which throws ArgumentException unless given a
        // boxed short or null.
        if (obj is 短整数)
        {
            return shortValue.CompareTo(((短整数)obj).shortValue);
        }

        if (obj is 数値)
        {
            return ((int)shortValue).CompareTo(((数値)obj).ToInt());
        }

        return shortValue.CompareTo(obj);
    }

    /// <summary>
    /// 数値の値を、値のプリミティブの型変換を行い、オペレーターを使って比較を行います。
    /// </summary>
    public bool Compare(IPValueType value, OperatorTypes compareType)
    {
        int dd;
        // value must be a 数値, or the cast in the else branch throws InvalidCastException.
        if (value is 短整数)
        {
            dd = ((短整数)(object)value).shortValue;
        }
        else
        {
            // Compared in int, as CompareTo does, so 70000 stays out of the short range.
            dd = ((数値)(object)value).ToInt();
        }

        return PConverter._Compare((int)shortValue, dd, compareType);
    }

    public PPrimitiveType PrimitiveType => PPrimitiveType.短整数;

    public PType ProduireType => TypeDescriptor;

    public Type ManagedType => typeof(short);

    public object ManagedObject => shortValue;

    public bool ToManagedValue(Type managedType, out object? result)
    {
        return NumberConverter.TryConvertToManaged(this, managedType, out result);
    }

    public override int GetHashCode()
    {
        return shortValue.GetHashCode();
    }

    public override bool Equals(object? obj)
    {
        // Accepts wrappers and boxed shorts only, so a boxed int returns false even when its value
        // matches.
        return (obj is 数値 || obj is short) && CompareTo(obj) == 0;
    }

    public override string ToString()
    {
        return 内容 + "(" + GetType().Name + ")";
    }
}
