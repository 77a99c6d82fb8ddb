/*
 * Converts between text, integers, int arrays and System.Drawing.Color values for the
 * interpreter's color type 色情報. A static name-to-color table is seeded from every public static
 * property of PColorTable, and it grows as HTML color names are parsed. Parsing looks in that
 * table first, then reads hex text after RW.COLOR_PREFIX, then tries ColorTranslator.FromHtml.
 * ToString searches the same table by value before falling back to HTML form. The instance members
 * adapt these static routines to the converter interface, and Cast chains TryConvertTo with a
 * string-based retry.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using Torbetix;
using Torbetix.TypeModel;
using Torbetix.CoreLibrary;
using System.Drawing;

namespace Renvanor
{
    /// <summary>
    /// 色情報の変換を担当します
    /// </summary>
    public class ColorPConverter : IPStringConverter
    {
        /// <summary>
        /// Shared instance; the class has no instance fields, so every member behaves the same
        /// through it.
        /// </summary>
        internal static ColorPConverter Instance = new ColorPConverter();

        /// <summary>
        /// Name-to-color table used by both parsing and formatting; keys use the default
        /// case-sensitive string comparison.
        /// </summary>
        static Dictionary<string, Color> dic;
        static ColorPConverter()
        {
            dic = new Dictionary<string, Color>();
            // Each property's name becomes a key and its value becomes the entry, so every such
            // property must return a Color for the cast to succeed.
            foreach (PropertyInfo pi in typeof(PColorTable).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                Color colorvalue = (Color)pi.GetValue(null, null);
                dic[pi.Name] = colorvalue;
            }
        }
        /// <summary>
        /// Ignores outputType and boxes the parsed Color; on failure the result holds Black.
        /// </summary>
        public bool TryFromString(string value, Type outputType, out object result)
        {
            Color c;
            bool b=TryFromString(value, out c);
            result = c;
            return b;
        }
        /// <summary>
        /// Discards the success flag, so text that cannot be parsed yields Black instead of a
        /// failure.
        /// </summary>
        public static Color FromString(string value)
        {
            Color color;
            TryFromString(value, out color);
            return color;
        }
        public static bool TryFromString(string value, out Color color)
        {
            // Null or empty text is accepted as Transparent, which differs from Default
            // (Color.Empty).
            if (string.IsNullOrEmpty(value))
            {
                color = Color.Transparent;
                return true;
            }
            // Drops the final character when the text ends with RW.COLOR_SUFFIX, so the suffixed
            // and bare forms find the same entry.
            if (value.EndsWith(RW.COLOR_SUFFIX))
            {
                value = value.Substring(0, value.Length - 1);
            }
            if (!dic.TryGetValue(value, out color))
            {
                if(value.StartsWith(RW.COLOR_PREFIX))
                {
                    // Skips the first two characters; only six or eight remaining hex digits are
                    // accepted.
                    string s = value.Substring(2);
                    if(s.Length==6)
                    {
                        // Six digits carry RGB only, so RW.COLOR_ALPHA is prepended before the
                        // text is parsed as base 16.
                        color = Color.FromArgb(Convert.ToInt32(RW.COLOR_ALPHA + s, 16));
                    }
                    else if(s.Length==8)
                    {
                        // Eight digits are read as AARRGGBB. For example, 80FF0000 gives alpha
                        // 0x80 and red 0xFF, because base-16 Convert.ToInt32 takes the high bit as
                        // the sign of the packed ARGB int.
                        color = Color.FromArgb(Convert.ToInt32(s, 16));
                    }
                    else
                    {
                        color = Color.Black;
                        return false;
                    }
                }
                else
                {
                    // ColorTranslator.FromHtml throws on text it cannot parse; that case returns
                    // Black and false.
                    try
                    {
                        color = ColorTranslator.FromHtml(value);
                    }
                    catch (Exception)
                    {
                        color = Color.Black;
                        return false;
                    }
                    // Successful parses are cached for later lookups and for ToString, except text
                    // beginning with RW.COLOR_ALPHA.
                    if(!value.StartsWith(RW.COLOR_ALPHA))
                        dic.Add(value, color);
                }
            }
            return true;
        }

        /// <summary>
        /// Wraps a string, an ARGB int, a Color, or another value's string form in 色情報; any other
        /// input returns null.
        /// </summary>
        public IProduireValue CreatePValue(object value)
        {
            if (value is string)
                return new 色情報(ColorPConverter.FromString((string)value));
            if (value is int)
                return new 色情報(Color.FromArgb((int)value));
            if (value is Color)
                return new 色情報((Color)value);
            if (value is IProduireValue)
                return new 色情報(ColorPConverter.FromString(PConverter.ToString((IPConvertable)value)));
            return default(IProduireValue);
        }

        public bool TryConvertTo(IProduireValue pValue, Type outputType, out object result)
        {
            // A missing value converts successfully to Default.
            if (pValue == null)
            {
                result = Default;
                return true;
            }
            Color c;
            // Text that fails to parse is not rejected here; it falls through to the int-array
            // attempt.
            if (pValue is 文字列 && TryFromString(((文字列)pValue).内容, out c))
            {
                result = c;
                return true;
            }

            if (pValue.ToManagedValue(WKTypes.ArrayInt, out result))
            {
                int[] array = result as int[];
                // Three elements are R, G, B with alpha 255, and four are A, R, G, B. Any other
                // length throws instead of returning false.
                if (array.Length == 3)
                {
                    result = Color.FromArgb(array[0], array[1], array[2]);
                }
                else if (array.Length == 4)
                {
                    result = Color.FromArgb(array[0], array[1], array[2], array[3]);
                }
                else
                {
                    throw new ProduireException(RW.ARRAY_ERROR);
                }
                return true;
            }
            result = Default;
            return false;
        }

        public string ToString(object value)
        {
            return ToString((Color)value);
        }
        /// <summary>
        /// Returns the first table name whose entry equals the color, otherwise its
        /// ColorTranslator.ToHtml form. Color.Equals also compares named state, so a color built
        /// from numbers may miss a named entry with the same ARGB. When several names share a
        /// color, whichever one enumerates first wins.
        /// </summary>
        public static string ToString(Color color)
        {
            string result = null;
            foreach (KeyValuePair<string, Color> kv in dic)
            {
                if (kv.Value.Equals(color))
                {
                    result = kv.Key;
                    break;
                }
            }
            if(result==null)
                result = System.Drawing.ColorTranslator.ToHtml(color);

            return result;
        }

        /// <summary>
        /// Reports strings, ints and any type assignable to 配列形 as convertible, regardless of
        /// toType.
        /// </summary>
        public bool CanConvert(Type type, Type toType)
        {
            return type == WKTypes.String
                || type == WKTypes.Int
                || WKTypes.配列形.IsAssignableFrom(type);
        }

        public bool CanConvertTo(Type managedType)
        {
            return false;
        }

        public bool Cast(IProduireValue pValue, PType ptype, out IProduireValue result)
        {
            // Only casts to the 色情報 type are handled. The string retry covers values TryConvertTo
            // rejects that still have a parseable text form.
            if (ptype == 色情報.pType)
            {
                object o;
                if (TryConvertTo(pValue, typeof(Color), out o))
                {
                    result = new 色情報((Color)o);
                    return true;
                }
                else if (TryFromString(PConverter.ToString(pValue), typeof(Color), out o))
                {
                    result = new 色情報((Color)o);
                    return true;
                }
            }
            result = null;
            return false;
        }

        public Type[] OutputTypes
        {
            get
            {
                // A new array is built on each access.
                return new Type[] { typeof(Color), typeof(色情報) };
            }
        }

        public object Default
        {
            get
            {
                return Color.Empty;
            }
        }
    }
}
