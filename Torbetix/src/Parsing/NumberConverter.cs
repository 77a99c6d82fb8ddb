/*
 * Converts between the runtime's numeric wrapper structs and plain .NET values. Text is parsed
 * into the narrowest wrapper that accepts it, and boxed objects are wrapped by their runtime type
 * or by a requested type. Wrappers are also turned back into a requested managed type. The
 * wrappers' ToManagedValue methods delegate to TryConvertToManaged. Their Calc methods use
 * IsLowerPrecision and ConvertToPrimitive to promote the left operand before calculating again, so
 * the rank table in GetPrecisionRank decides which type an arithmetic result takes.
 */
using System;
using Torbetix;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;

namespace Parsing;

internal class NumberConverter
{
    /// <summary>
    /// Tests the requested type against a fixed list, in order, and stores the converted value in
    /// ac. When nothing matches it returns false and leaves ac null.
    /// </summary>
    public static bool TryConvertToManaged(数値 aa, Type ab, out object? ac)
    {
        // Asking for the runtime value interface hands back the wrapper itself, unconverted.
        if (WKTypes.IProduireValue == ab)
        {
            ac = aa;
        }
        else if (ab == null || ab == WKTypes.Object || ab == aa.ManagedType)
        {
            // A null type, object, or the wrapper's own managed type yields the boxed underlying
            // value as is. This test must come before ab.IsEnum below, which would throw on a null
            // type.
            ac = aa.ManagedObject;
        }
        else if (ab == WKTypes.Int)
        {
            ac = aa.ToInt();
        }
        else if (ab == WKTypes.Short)
        {
            // Short and float go through Convert on the boxed value. For short, a floating value
            // is rounded rather than truncated, and an out-of-range value such as 70000 throws
            // OverflowException.
            ac = Convert.ToInt16(aa.ManagedObject);
        }
        else if (ab == WKTypes.Float)
        {
            ac = Convert.ToSingle(aa.ManagedObject);
        }
        else if (ab == WKTypes.Long)
        {
            ac = aa.ToLong();
        }
        else if (ab == WKTypes.Double)
        {
            ac = aa.ToDouble();
        }
        else if (ab == WKTypes.Decimal)
        {
            ac = aa.ToDecimal();
        }
        else if (ab == WKTypes.String)
        {
            // Text uses the wrapper's 内容 form, for example the round-trip format for doubles.
            ac = aa.内容;
        }
        else if (ab == typeof(byte))
        {
            // byte, sbyte and char are cast from ToInt, so an out-of-range value keeps only its
            // low bits in an unchecked context; for example, 300 becomes byte 44.
            ac = (byte)aa.ToInt();
        }
        else if (ab == typeof(sbyte))
        {
            ac = (sbyte)aa.ToInt();
        }
        else if (ab == typeof(char))
        {
            ac = (char)aa.ToInt();
        }
        else if (ab.IsEnum)
        {
            // Enum targets are built from the integer value, and Enum.ToObject accepts it even
            // when no member has that value.
            ac = Enum.ToObject(ab, aa.ToInt());
        }
        else
        {
            ac = null;
            return false;
        }
        return true;
    }

    /// <summary>
    /// 文字列から数値化し、数値クラスにラップします。
    /// </summary>
    internal static 数値 ParseNumber(string aa)
    {
        // Each parser runs only after the previous one rejects the text, so text the int parser
        // accepts never becomes a wider wrapper.
        if (StringNumber.TryToInt(aa, out var ab))
        {
            return new 整数(ab);
        }

        if (StringNumber.TryToLong(aa, out var ac))
        {
            return new 長整数(ac);
        }

        if (StringNumber.TryToDouble(aa, out var ad))
        {
            return new 倍浮動小数(ad);
        }

        if (StringNumber.TryToDecimal(aa, out var ae))
        {
            return new 固定小数(ae);
        }

        // Text that none of the four parsers accepts yields integer zero rather than an error.
        return new 整数(0);
    }

    /// <summary>
    /// プリミティブ型に変更する
    /// </summary>
    /// <param name="ab">型部のプリミティブ型</param>
    internal static 数値 ConvertToPrimitive(数値 aa, PPrimitiveType ab)
    {
        // Any kind not listed, including 倍浮動小数 and 数値, falls to double. Calc relies on this after
        // promotion; for example, 整数 3 promoted to 固定小数 becomes 3m. The 短整数 case keeps the low 16
        // bits of ToInt.
        return ab switch
        {
            PPrimitiveType.整数 => new 整数(aa.ToInt()),
            PPrimitiveType.長整数 => new 長整数(aa.ToLong()),
            PPrimitiveType.短整数 => new 短整数((short)aa.ToInt()),
            PPrimitiveType.固定小数 => new 固定小数(aa.ToDecimal()),
            PPrimitiveType.浮動小数 => new 浮動小数(aa.ToFloat()),
            _ => new 倍浮動小数(aa.ToDouble())
        };
    }
    /// <summary>
    /// Existing wrappers are returned as is, the six matching boxed primitives get their own
    /// wrapper, and any other object goes through PConverter.CastTo to double.
    /// </summary>
    internal static 数値 ObjectToNumber(object aa)
    {
        if (aa == null)
        {
            // null counts as double zero, so it comes back as 倍浮動小数 0 instead of failing.
            aa = 0.0;
        }
        if (aa is 数値 primitive)
        {
            return primitive;
        }

        // These checks test exact boxed types, so a boxed byte or uint is not matched and takes
        // the double path.
        if (aa is int)
        {
            return new 整数((int)aa);
        }

        if (aa is long)
        {
            return new 長整数((long)aa);
        }

        if (aa is float)
        {
            return new 浮動小数((float)aa);
        }

        if (aa is short)
        {
            return new 短整数((short)aa);
        }

        if (aa is decimal)
        {
            return new 固定小数((decimal)aa);
        }

        if (aa is double)
        {
            return new 倍浮動小数((double)aa);
        }

        return new 倍浮動小数((double)PConverter.CastTo(aa, WKTypes.Double));
    }


    /// <summary>
    /// objectから、型による変換を行います。
    /// </summary>
    internal static 数値 ObjectToNumberAs(object aa, Type ab)
    {
        // The requested type wins over the object's own type. Each branch unboxes, which requires
        // aa to be boxed as exactly that type: a boxed int with ab long throws
        // InvalidCastException, and null throws NullReferenceException.
        if (ab == WKTypes.Int)
        {
            return new 整数((int)aa);
        }

        if (ab == WKTypes.Long)
        {
            return new 長整数((long)aa);
        }

        if (ab == WKTypes.Short)
        {
            return new 短整数((short)aa);
        }

        if (ab == WKTypes.Float)
        {
            return new 浮動小数((float)aa);
        }

        if (ab == WKTypes.Double)
        {
            return new 倍浮動小数((double)aa);
        }

        if (ab == WKTypes.Decimal)
        {
            return new 固定小数((decimal)aa);
        }

        // An existing wrapper is returned unchanged only when ab is none of the six numeric types.
        if (aa is 数値)
        {
            return (数値)aa;
        }

        return new 倍浮動小数((double)PConverter.CastTo(aa, WKTypes.Double));
    }

    /// <summary>
    /// 数値型だけの結果が、型に当てはまるかどうか
    /// </summary>
    public static bool IsLowerPrecision(PPrimitiveType aa, PPrimitiveType ab)
    {
        // True when aa ranks strictly below ab. For example, 整数 (3) against 倍浮動小数 (5) gives true,
        // while 長整数 against 浮動小数 (both 4) gives false, so neither side is promoted.
        var bb = GetPrecisionRank(aa);
        var cb = GetPrecisionRank(ab);
        return bb < cb;
    }
    /// <summary>
    /// 型の優先度を返す
    /// </summary>
    private static int GetPrecisionRank(PPrimitiveType aa)
    {
        // Unlisted kinds rank 0, so an operand of such a kind never causes the other side to be
        // promoted.
        switch (aa)
        {
            case PPrimitiveType.単一文字 or PPrimitiveType.列挙値:
                return 2;
            case PPrimitiveType.整数:
                return 3;
            case PPrimitiveType.長整数:
            case PPrimitiveType.浮動小数:
                return 4;
            case PPrimitiveType.倍浮動小数 or PPrimitiveType.数値:
                return 5;
            case PPrimitiveType.固定小数:
                return 6;
            case PPrimitiveType.真偽値 or PPrimitiveType.短整数:
                return 1;
            default:
                return 0;
        }
    }
}
