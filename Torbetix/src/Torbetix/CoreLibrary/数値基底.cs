/*
 * Converts numeric values between the 数値 wrapper family, CLR types and PPrimitiveType kinds.
 * Cast(数値, Type) unwraps a value into a requested CLR type and reports failure instead of throwing
 * for unsupported targets. The two 数値へ overloads and プリミティブへ go the other way, wrapping boxed CLR
 * values into matching subclasses and falling back to a double conversion through PConverter.
 * Cast(数値, PPrimitiveType) rebuilds a value as another kind. NeedCast decides from a fixed
 * precision ranking whether a value needs widening.
 */
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using System;

namespace Torbetix.CoreLibrary
{
    public class 数値基底
    {
        /// <summary>
        /// 指定した型にキャストする
        /// </summary>
        /// <param name="value">キャストする値</param>
        /// <param name="type">目的となる型。PNumberなどCLRのVMでは使用できない型を指定することもできる。</param>
        /// <param name="newValue">キャスト後の値</param>
        /// <returns>キャストに成功した場合trueを返す</returns>
        internal static bool Cast(数値 value, Type type, out object newValue)
        {
            // Checked first so that asking for IProduireValue returns the wrapper itself rather
            // than its managed object.
            if (type == WKTypes.IProduireValue)
            {
                newValue = value;
            }
            else if (type == null || type == WKTypes.Object || type == value.ManagedType)
            {
                newValue = value.ManagedObject;
            }
            else if (type == WKTypes.Int)
            {
                newValue = value.ToInt();
            }
            else if (type == WKTypes.Short)
            {
                // Short and Float go through Convert on the managed object instead of a To helper
                // on the wrapper.
                newValue = Convert.ToInt16(value.ManagedObject);
            }
            else if (type == WKTypes.Float)
            {
                newValue = Convert.ToSingle(value.ManagedObject);
            }
            else if (type == WKTypes.Long)
            {
                newValue = value.ToLong();
            }
            else if (type == WKTypes.Double)
            {
                newValue = value.ToDouble();
            }
            else if (type == WKTypes.Decimal)
            {
                newValue = value.ToDecimal();
            }
            else if (type == WKTypes.String)
            {
                newValue = value.内容;
            }
            else if (type == typeof(byte))
            {
                // Narrowing casts from the int result; in an unchecked context 300 becomes 44 as a
                // byte.
                newValue = (byte)value.ToInt();
            }
            else if (type == typeof(sbyte))
            {
                newValue = (sbyte)value.ToInt();
            }
            else if (type == typeof(char))
            {
                newValue = (char)value.ToInt();
            }
            else if (type == WKTypes.Boolean)
            {
                // Only 0 and 1 map to a bool; 2 makes the cast fail with newValue null.
                int n = value.ToInt();
                if (n == 0)
                {
                    newValue = false;
                }
                else if (n == 1)
                {
                    newValue = true;
                }
                else
                {
                    //キャストに失敗
                    newValue = null;
                    return false;
                }
            }
            else if (type.IsEnum)
            {
                // Enum.ToObject accepts the int whatever the enum's underlying type is.
                newValue = Enum.ToObject(type, value.ToInt());
            }
            else
            {
                // Any other target type is reported as a failed cast.
                newValue = null;
                return false;
            }
            return true;
        }
        internal static 数値 数値へ(object value)
        {
            // A null input becomes 0.0 and so ends up as a 倍浮動小数 of 0.
            if (value == null)
            {
                value = 0.0;
            }
            if (value is 数値 num)
            {
                return num;
            }
            // Exact runtime type matches only; a boxed byte matches none of these and reaches the
            // double fallback.
            if (value is int t32)
            {
                return new 整数(t32);
            }
            if (value is long t64)
            {
                return new 長整数(t64);
            }
            if (value is float f32)
            {
                return new 浮動小数(f32);
            }
            if (value is short t16)
            {
                return new 短整数(t16);
            }
            if (value is decimal td)
            {
                return new 固定小数(td);
            }
            if (value is double f64)
            {
                return new 倍浮動小数(f64);
            }
            return new 倍浮動小数((double)PConverter.CastTo(value, WKTypes.Double));
        }
        internal static 数値 数値へ(object value, Type type)
        {
            数値 num;
            // Unboxing casts need the boxed value to be exactly the named type, so a boxed int
            // passed with type Long throws InvalidCastException.
            if (type == WKTypes.Int)
            {
                num = new 整数((int)value);
            }
            else if (type == WKTypes.Long)
            {
                num = new 長整数((long)value);
            }
            else if (type == WKTypes.Short)
            {
                num = new 短整数((short)value);
            }
            else if (type == WKTypes.Float)
            {
                num = new 浮動小数((float)value);
            }
            else if (type == WKTypes.Double)
            {
                num = new 倍浮動小数((double)value);
            }
            else if (type == WKTypes.Decimal)
            {
                num = new 固定小数((decimal)value);
            }
            else if (value is 数値)
            {
                num = (数値)value;
            }
            else
            {
                //その他
                num = new 倍浮動小数((double)PConverter.CastTo(value, WKTypes.Double));
            }
            return num;
        }


        /// <summary>
        /// Like 数値へ with a type, plus String producing 文字列. An existing IPPrimitive is reused
        /// unless PType.IsVariant(type) is true, in which case it goes to the double fallback.
        /// </summary>
        internal static IPPrimitive プリミティブへ(object value, Type type)
        {
            IPPrimitive num;
            if (type == WKTypes.Int)
            {
                num = new 整数((int)value);
            }
            else if (type == WKTypes.Long)
            {
                num = new 長整数((long)value);
            }
            else if (type == WKTypes.Short)
            {
                num = new 短整数((short)value);
            }
            else if (type == WKTypes.Float)
            {
                num = new 浮動小数((float)value);
            }
            else if (type == WKTypes.Double)
            {
                num = new 倍浮動小数((double)value);
            }
            else if (type == WKTypes.Decimal)
            {
                num = new 固定小数((decimal)value);
            }
            else if (type == WKTypes.String)
            {
                num = new 文字列((string)value);
            }
            else if (!PType.IsVariant(type) && value is IPPrimitive)
            {
                num = (IPPrimitive)value;
            }
            else
            {
                //その他
                num = new 倍浮動小数((double)PConverter.CastTo(value, WKTypes.Double));
            }
            return num;

        }


        /// <summary>
        /// Always builds a new object, even when the value is already of the requested kind.
        /// </summary>
        internal static 数値 Cast(数値 value, PPrimitiveType primitiveType)
        {
            switch (primitiveType)
            {
                case PPrimitiveType.整数:
                    return new 整数(value.ToInt());
                case PPrimitiveType.長整数:
                    return new 長整数(value.ToLong());
                case PPrimitiveType.短整数:
                    // The int result is narrowed to short, so values outside the short range wrap
                    // in an unchecked context.
                    return new 短整数((short)value.ToInt());
                case PPrimitiveType.固定小数:
                    return new 固定小数(value.ToDecimal());
                case PPrimitiveType.浮動小数:
                    return new 浮動小数(value.ToFloat());
                case PPrimitiveType.倍浮動小数:
                // 数値 and any kind not listed here produce a 倍浮動小数.
                case PPrimitiveType.数値:
                default:
                    return new 倍浮動小数(value.ToDouble());
            }
        }

        /// <summary>
        /// True only when away ranks strictly higher. For example, home 整数 (3) with away 倍浮動小数 (5)
        /// gives true, the reverse gives false, and 長整数 with 浮動小数 (both 4) gives false.
        /// </summary>
        public static bool NeedCast(PPrimitiveType home, PPrimitiveType away)
        {
            var h = GetTempPrecision(home);
            var a = GetTempPrecision(away);
            return h < a;
        }
        /// <summary>
        /// Ranks used only for comparison. Unlisted kinds get 0, so as away they never need a cast,
        /// and as home any listed away does.
        /// </summary>
        private static int GetTempPrecision(PPrimitiveType primitiveType)
        {
            switch (primitiveType)
            {
                case PPrimitiveType.単一文字:
                case PPrimitiveType.列挙値:
                    return 2;
                case PPrimitiveType.整数:
                    return 3;
                case PPrimitiveType.長整数:
                    return 4;
                case PPrimitiveType.浮動小数:
                    return 4;
                case PPrimitiveType.倍浮動小数:
                case PPrimitiveType.数値:
                    return 5;
                case PPrimitiveType.固定小数:
                    return 6;
                case PPrimitiveType.真偽値:
                case PPrimitiveType.短整数:
                    return 1;
                default:
                    return 0;
            }
        }

    }
}
