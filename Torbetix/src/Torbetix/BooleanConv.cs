/*
 * Converts between host values and the interpreter's 真偽値 boolean value. TryConvertTo first turns
 * the value into an int through PConverter, then builds a 真偽値 with CreatePValue, and finally asks
 * that value for the requested managed type. CreatePValue accepts bool, strings that bool.TryParse
 * understands, and the listed numeric types. String parsing through TryFromString, Cast and
 * CanConvertTo all report failure, so a conversion into this type has to go through TryConvertTo
 * or CreatePValue.
 */
using Torbetix.CoreLibrary;
using System;

namespace Torbetix
{
    public class 真偽値変換器 : IPStringConverter
    {
        #region IPConverter メンバ

        public Type[] OutputTypes
        {
            get
            {
                return new Type[] { typeof(真偽値), WKTypes.Boolean };
            }
        }

        public object Default
        {
            get
            {
                // A null default means a failed conversion yields null, not false.
                return null;
            }
        }

        public bool CanConvert(Type type, Type toType)
        {
            // toType is ignored, so the answer depends only on whether the source type is 数値 or
            // 文字列, or derives from one of them.
            return typeof(数値).IsAssignableFrom(type) || typeof(文字列).IsAssignableFrom(type);
        }

        public bool CanConvertTo(Type managedType)
        {
            return false;
        }

        public bool Cast(IProduireValue pValue, Torbetix.TypeModel.PType ptype, out IProduireValue result)
        {
            // Cast never converts, whatever ptype is, so callers always get null and false here.
            result = null;
            return false;
        }

        public bool TryConvertTo(IProduireValue pValue, Type outputType, out object result)
        {
            int i;
            // Converts through int first, so only values that map to 0 or 1 succeed.
            if (PConverter.TryConvertTo(pValue, out i))
            {
                IProduireValue v = CreatePValue(i);
                if (v != null)
                {
                    // Success now depends on whether the 真偽値 can supply outputType; its
                    // ToManagedValue result and out value are passed back unchanged.
                    return v.ToManagedValue(outputType, out result);
                }
                // Reached when the int was neither 0 nor 1. For example, 2 makes CreatePValue
                // return null.
                result = null;
                return false;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Numbers give a result only when they are exactly 0 or 1. Any other number, or an
        /// unparsable string, gives null.
        /// </summary>
        public IProduireValue CreatePValue(object value)
        {
            if (value is bool)
            {
                return new 真偽値((bool)value);
            }
            else if (value is string)
            {
                bool b;
                // bool.TryParse ignores case and surrounding whitespace, so " TRUE " parses.
                // Numeric text such as "1" does not parse and gives null.
                if (bool.TryParse((string)value, out b))
                {
                    return new 真偽値(b);
                }
                else
                {
                    return null;
                }
            }
            else if (value is int)
            {
                int i = (int)value;
                if (i == 0 || i == 1)
                {
                    // Worked example: 1 gives true and 0 gives false. This mapping is repeated for
                    // each numeric type below.
                    return new 真偽値(i == 1);
                }
                else
                {
                    return null;
                }
            }
            else if (value is long)
            {
                long l = (long)value;
                if (l == 0 || l == 1)
                {
                    return new 真偽値(l == 1);
                }
                else
                {
                    return null;
                }
            }
            else if (value is short)
            {
                short s = (short)value;
                if (s == 0 || s == 1)
                {
                    return new 真偽値(s == 1);
                }
                else
                {
                    return null;
                }
            }
            else if (value is float)
            {
                float f = (float)value;
                // Exact comparison, so a float such as 0.9999 gives null.
                if (f == 0 || f == 1)
                {
                    return new 真偽値(f == 1);
                }
                else
                {
                    return null;
                }
            }
            else if (value is double)
            {
                double d = (double)value;
                if (d == 0 || d == 1)
                {
                    return new 真偽値(d == 1);
                }
                else
                {
                    return null;
                }
            }
            else if (value is decimal)
            {
                decimal m = (decimal)value;
                if (m == 0 || m == 1)
                {
                    // Decimal equality ignores scale, so 1.00m also counts as 1 and gives true.
                    return new 真偽値(m == 1m);
                }
                else
                {
                    return null;
                }
            }
            else
            {
                // Boxed types not listed above give null even when they hold 0 or 1, because a
                // boxed byte or uint does not match the int check, for example.
                return null;
            }
        }

        public bool TryFromString(string value, Type outputType, out object result)
        {
            // Always reports failure, so this converter never parses strings.
            result = null;
            return false;
        }

        public string ToString(object value)
        {
            // Any other value, including a plain bool, gives null rather than text.
            if (value is 真偽値)
            {
                return ((真偽値)value).内容;
            }
            return null;
        }

        #endregion
    }
}
