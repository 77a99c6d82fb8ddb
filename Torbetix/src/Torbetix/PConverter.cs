/*
 * Converts values in both directions between the script runtime's value objects (IProduireValue,
 * IPConvertable and types such as 文字列, 整数 and 配列) and ordinary .NET values, and compares script
 * values. The static entry points CastTo, ToManagedValue and CreateValue work through a fixed
 * order of special cases for the source and target types. They then fall back to the value's own
 * ToManagedValue, to converters registered with PluginManager, or to parsing text through
 * TryConvertFrom. Enum text is parsed and printed through a mapping from an enum to its backing
 * enum type (GetEnumType). Comparison first aligns mixed primitive kinds with _ConvertValueTypes:
 * to the wider numeric kind, else to boolean, else to text. The instance members need a namespace
 * collection and a creator injected through SetNamespace and SetCreator before _ToProduireValue or
 * _ToManagedValue is called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using Parsing;
using App.Invocation;

namespace Torbetix
{
    /// <summary>
    /// 変換サービスを提供するクラス。
    /// </summary>
    public class PConverter : IIreHostService
    {

        #region Fields


        /// <summary>
        /// Namespace collection used by the instance conversions to look up a script type or a
        /// converter for a managed type; it is null until SetNamespace is called.
        /// </summary>
        PNamespaceCollection _nsList;

        /// <summary>
        /// Creator used by _ToProduireValue; it is cast to IIreServiceContainer to find the
        /// EngineService, so it must also implement that interface.
        /// </summary>
        ICreator _creator;
        #endregion
        #region Constructors
        /// <summary>
        /// Leaves both fields null; SetNamespace and SetCreator must run before any instance
        /// conversion is used.
        /// </summary>
        public PConverter() { }


        #endregion

        #region Public Methods

        /// <summary>
        /// Stores the collection by reference, so types or converters added to it later are seen by
        /// later conversions.
        /// </summary>
        public void SetNamespace(PNamespaceCollection nsList)
        {
            _nsList = nsList;
        }

        public void SetCreator(ICreator creator)
        {
            this._creator = creator;
        }

        #endregion
        #region Internal Methods

        /// <summary>
        /// 指定したPONetValueをManaged型に変換します。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static T _To<T>(IPConvertable value)
        {
            // A null input yields default(T), so a value type such as int gives 0 here rather than
            // the _GetNull result that ConvertTo would return.
            if (value == null)
            {
                return default(T);
            }
            // ToManagedValue can return the input itself, a converted object or null; a null
            // result again becomes default(T), and the unboxing cast below throws
            // InvalidCastException when the object is not a T.
            object result = ToManagedValue(value, typeof(T));
            if (result == null)
            {
                return default(T);
            }
            return (T)result;
        }

        #endregion

        #region Public Methods

        /// <summary>指定したIProduireValueをManaged型に変換します。</summary>
        /// <param name="value"></param>
        /// <param name="managedType"></param>
        /// <returns></returns>
        public static object ConvertTo(IProduireValue value, Type managedType, bool throws)
        {
            // A null value never reaches the converters; it becomes the type's empty value from
            // _GetNull, for example string.Empty for string or 0 for int.
            if (value == null)
            {
                return _GetNull(managedType);
            }

            // The cast assumes every IProduireValue passed in also implements IPConvertable; if it
            // does not, InvalidCastException is thrown here.
            return _ConvertTo((IPConvertable)value, managedType);
        }

        /// <summary>指定したIProduireValueをManaged型に変換します。</summary>
        /// <param name="value"></param>
        /// <param name="managedType"></param>
        /// <returns></returns>
        public static object ConvertTo(IProduireValue value, Type managedType)
        {
            // Same path as the three-argument overload: null goes to _GetNull and everything else
            // goes through _ConvertTo and then ToManagedValue.
            if (value == null)
            {
                return _GetNull(managedType);
            }

            return _ConvertTo((IPConvertable)value, managedType);
        }

        public static T ConvertTo<T>(string value)
        {

            // The bool returned by TryConvertFrom is not checked; only the result is unboxed, so a
            // plugin string converter that declines leaves the cast to deal with whatever result
            // it wrote.
            object result;
            TryConvertFrom(value, typeof(T), out result);
            return (T)result;
        }

        /// <summary>
        /// .NET型値へ変換します。不明な場合は例外をスローします。
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T ConvertTo<T>(IProduireValue value)
        {
            // Null is routed to ConvertTo so that the target's empty value from _GetNull is cast
            // to T instead of returning default(T).
            if (value == null)
            {
                return (T)ConvertTo(value, typeof(T));
            }

            // When T is itself a script value type, the conversion stays inside the script type
            // system by targeting the matching PType, instead of producing a managed object.
            if (WKTypes.IProduireValue.IsAssignableFrom(typeof(T)))
            {
                var pType = PluginManager.GetProduireType(typeof(T));
                // A generic array value type with no registered script type gets a PTypeArray
                // built from T on demand, so typed arrays still convert element-wise.
                if (pType == null && typeof(配列形).IsAssignableFrom(typeof(T)) && typeof(T).IsGenericType)
                {
                    pType = PTypeArray.Create(typeof(T));
                }
                if (pType != null)
                {
                    IProduireValue tmp;
                    // _ConvertTo dispatches on the PType's primitive kind; for example, when T is
                    // 整数 the value is read through ToInt and wrapped in a new 整数.
                    _ConvertTo(pType, value, out tmp);
                    return (T)(object)tmp;
                }
            }
            // Covers both managed targets and script value types with no PType found; the value
            // must be IPConvertable or the cast throws.
            return _To<T>((IPConvertable)value);
        }

        /// <summary>
        /// .NET型値へ変換します。変換できない場合はfalseを返します。
        /// </summary>
        public static bool TryConvertTo<T>(IProduireValue value, out T result)
        {
            // The `is T` pattern fails for a null result, so a conversion that yields null reports
            // false even when T is a reference type.
            if (value is IPConvertable c && ToManagedValue(c, typeof(T)) is T converted)
            {
                result = converted;
                return true;
            }
            result = default(T);
            return false;
        }


        /// <summary><para>指定したIProduireValueを指定した型へキャストします。変換できない場合は型を返す。</para></summary>
        /// <param name="value"></param>
        /// <param name="outputType"></param>
        /// <returns></returns>
        public static T CastTo<T>(object value)
        {
            // Unboxing cast of the object-returning overload; for example, CastTo<int>(null) gives
            // 0 because that overload maps null to zero for primitives.
            return (T)CastTo(value, typeof(T));
        }

        /// <summary>指定したValueを指定した型へキャストします。</summary>
        /// <param name="value"></param>
        /// <param name="outputType"></param>
        /// <returns></returns>
        public static object CastTo(object value, Type outputType)
        {
            // Null becomes a usable empty value in this order: zero for primitives, string.Empty
            // for string, then whatever _GetNull returns, which may be null for reference types.
            if (value == null)
            {
                if (outputType.IsPrimitive)
                {
                    return System.Convert.ChangeType(0, outputType);
                }

                if (outputType == WKTypes.String)
                {
                    return string.Empty;
                }

                return _GetNull(outputType);
            }

            Type type = value.GetType();
            //objectへのキャストは原則禁止
            if (outputType != WKTypes.Object && outputType.IsAssignableFrom(type))
            {
                return value;
            }


            // Primitive-to-primitive goes through Convert.ChangeType; for example, a boxed int 3
            // cast to long yields 3L, and an out-of-range value makes ChangeType throw
            // OverflowException.
            if (type.IsPrimitive && outputType.IsPrimitive)
            {
                return System.Convert.ChangeType(value, outputType);
            }

            if (value is IPConvertable)
            {
                return ToManagedValue((IPConvertable)value, outputType);
            }

            // Plugin class instances converted to string get their ToString text joined to their
            // hash code with "@", so two distinct instances usually give different text.
            if (outputType == WKTypes.String && value is IProduireClass)
            {
                return value.ToString() + "@" + value.GetHashCode();
            }

            if (outputType == WKTypes.IProduireValue)
            {
                return CreateValue(value);
            }
            if (outputType == typeof(PLiteral))
            {
                return new PLiteral(value.ToString());
            }

            // Managed arrays are first wrapped as script values (配列 or バイナリデータ through
            // CreateValue) and then converted to the requested type; the cast assumes the wrapper
            // is IPConvertable.
            if (value is Array)
            {
                var temp = ToManagedValue((IPConvertable)CreateValue(value), outputType);
                return temp;
            }

            // A single string cast to an array type becomes a one-element string[], whatever the
            // array's element type is.
            if (value is string && outputType.IsArray)
            {
                return new string[] { value.ToString() };
            }

            // Any value cast to an enum is parsed from its ToString text, so an enum target
            // accepts both member names and, for flag enums, "+"-joined names.
            if (outputType.IsEnum)
            {
                return PConverter.EnumFromString(outputType, value.ToString());
            }

            if (value is Enum && outputType == WKTypes.String)
            {
                return PConverter.EnumToString(type, value, true);
            }

            // あらゆる値を文で受け取れるようにする。
            if (outputType != WKTypes.Object && outputType.IsAssignableFrom(typeof(IPhrase)))
            {
                var result = new RuntimeValuePhrase(value);
                return result;
            }

            //prepare for the value that convertable from string.
            if (type == WKTypes.String && TryConvertFrom((string)value, outputType, out object result0))
            {
                return result0;
            }

            // A managed wrapper whose inner object fits the target is unwrapped rather than
            // converted.
            if (value is IPManagedValue mng && outputType.IsAssignableFrom(mng.ManagedObject.GetType()))
            {
                return mng.ManagedObject;
            }

            {
                var pval = CreateValue(value);
                {
                    // A plugin converter registered for the target type wins over the generic
                    // path; its own result is returned even when its TryConvertTo reports failure.
                    if (CanConvert(type, outputType, out IPConverter myConverter))
                    {
                        myConverter.TryConvertTo(pval, outputType, out object? res);
                        return res;
                    }
                }
                // Last resort: the wrapped script value converts itself through ToManagedValue,
                // which may yield null if nothing fits.
                return ToManagedValue(pval, outputType);
            }
        }


        /// <summary>Managed型の値をPONetValueへ変換します。</summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal IProduireValue _ToProduireValue(object value)
        {
            // Null stays null, and values that are already script values are returned unchanged
            // without any lookup.
            if (value == null)
            {
                return null;
            }
            else if (value is IProduireValue result)
            {
                return result;
            }

            Type type = value.GetType();
            EngineService s;
            // Needs _creator and _nsList to be set; without an EngineService only the converter
            // and generic paths below are tried.
            if ((s = ((IIreServiceContainer)_creator).GetSerivce<EngineService>()) != null)
            {
                var eng = s.Engine;
                // A managed object whose type maps to a script-defined construct is wrapped in a
                // new construct instance whose managed backing is this object, initialised in the
                // engine's root executor scope.
                if (_nsList.TryGetType(type, out PType pclass) && pclass is Construct m)
                {
                    var pv = new PObjectConstruct(eng, m, false);
                    var managed = new PObjectManaged(value);
                    pv.InitializeInstance((ScopeBase)eng.rootConstruct.GetExecutor(), null, managed);
                    return pv;
                }
            }

            // Converters registered in this namespace collection take precedence over the static,
            // PluginManager-based creation in _CreateFromObj.
            if (_nsList.TryGetConverter(type, out IPConverter me))
            {
                return me.CreatePValue(value);
            }

            return _CreateFromObj(value);
        }


        /// <summary>
        /// PONetValueをManaged型の値へ変換します。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal object _ToManagedValue(IProduireValue value, Type type)
        {
            // A managed wrapper whose inner object already fits the requested type is unwrapped
            // directly.
            if (value is IPManagedValue mng && type.IsAssignableFrom(mng.ManagedObject.GetType()))
            {
                return mng.ManagedObject;
            }

            // A converter registered in this namespace collection for the target type decides the
            // result, even when its TryConvertTo reports failure.
            if (_nsList.TryGetConverter(type, out var cvt))
            {
                cvt.TryConvertTo(value, type, out object result);
                return result;
            }
            // Otherwise the static ConvertTo handles it, so null maps to _GetNull(type) and other
            // values go through ToManagedValue.
            return ConvertTo(value, type);
        }



        /// <summary>
        /// Differs from ToManagedValue only for null input: this returns the type's empty value
        /// from _GetNull, while ToManagedValue returns null.
        /// </summary>
        internal static object _ConvertTo(IPConvertable value, Type type)
        {
            if (value == null)
            {
                return _GetNull(type);
            }

            return ToManagedValue(value, type);
        }

        /// <summary>
        /// Reached from ToManagedValue only after the value's own ToManagedValue declined and the
        /// value is not string-convertible; the else-if order below decides which rule applies.
        /// </summary>
        private static object _ConvertCore(IPConvertable value, Type outputType)
        {
            object result;
            if (value == null)
            {
                result = _GetNull(outputType);
            }
            else
            if (outputType == WKTypes.IProduireClass && value is PObjectPlugin m)
            {
                // A plugin object requested as IProduireClass yields its underlying managed
                // object.
                result = m.ManagedObject;
            }
            else if (outputType == typeof(Encoding))
            {
                try
                {
                    // An Encoding is resolved from the value's text form by FileUtils.GetEncoding,
                    // and any failure is rethrown wrapped in a ProduireException.
                    result = FileUtils.GetEncoding(ToString(value));
                }
                catch (Exception ex)
                {
                    throw new ProduireException(ex);
                }
            }
            else if (outputType == WKTypes.Object || outputType.IsAssignableFrom(value.GetType()))
            {
                // An object target, or one the script value already satisfies, receives the script
                // value itself, not a managed copy.
                result = value;
            }
            else if (value is POrdinalReceiver ordr)
            {
                // For receivers whose type has a runtime-bound base, the resolved value is
                // returned as is, without conversion to outputType; otherwise only the indexer is
                // converted.
                if (ordr.Receiver.ProduireType.HasRuntimeBoundBase())
                {
                    result = ordr.ResolveValue();
                }
                else
                {
                    result = _ConvertTo((IPConvertable)ordr.Indexer, outputType);
                }
            }
            else if (outputType.IsArray)
            {
                if (value is 配列形 w)
                {
                    // Script arrays and binary data are handed back to ToManagedValue, which asks
                    // the value to produce the managed array itself.
                    result = ToManagedValue(w, outputType);
                }
                else if (value is バイナリデータ bin)
                {
                    result = ToManagedValue(bin, outputType);
                }
                else if (value is 文字列 child)
                {
                    result = new string[] { child.内容 };
                }
                else
                {
                    #region 配列
                    // Any other single value becomes a one-element array of the target element
                    // type; for example, an int target array receives the value converted to int.
                    Type type = outputType.GetElementType();
                    var elements = new ArrayList();
                    elements.Add(ToManagedValue(value, type));
                    result = elements.ToArray(type);
                    #endregion
                }
            }
            else if (value is IPValueType)
            {
                // Primitive script values convert through their text, so 整数 to DateTime parses the
                // number's text with DateTime.Parse.
                var text = ((IPValueType)value).内容;

                TryConvertFrom(text, outputType, out result);
            }

            else if (value is IConvertible)
            {
                // Uses the current culture, so decimal separators and date formats in text depend
                // on the thread's culture settings.
                result = System.Convert.ChangeType(value, outputType, CultureInfo.CurrentCulture);
            }
            else if (!value.ToManagedValue(outputType, out result))
            {
                result = null;
            }
            return result;
        }

        internal static object _GetNull(Type type)
        {

            // 数値型
            if (type == WKTypes.String)
            {
                return string.Empty;
            }
            else if (type.IsPrimitive)
            {
                return System.Convert.ChangeType(0, type);
            }
            else if (type == WKTypes.数値)
            {
                return new 整数(0);
            }
            else if (type.IsValueType && !type.IsEnum)
            {
                return Activator.CreateInstance(type);
            }
            else if (PluginManager.TryGetConverter(type, out var converter))
            {
                return converter.Default;
            }
            //参照型
            return null;
        }


        /// <summary><para></para><para>ProduireValueへキャストします。DependedTypeをサポートしないため、特殊変換らを使わないでください。</para></summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static IProduireValue CreateFromObject(object value)
        {
            // Only DependedType-free mapping is done here: null stays null and script values pass
            // through unchanged.
            if (value == null)
            {
                return null;
            }
            else if (value is IProduireValue)
            {
                return value as IProduireValue;
            }
            string cs = null;
            IProduireValue result;
            Type type = value.GetType();
            if (!type.IsArray)
            {
                // A string leaves result null so that it is wrapped as 文字列 after the branch chain,
                // together with the cs text.
                if (type == WKTypes.String)
                {
                    cs = (string)value;
                    result = null;
                }
                else if (type == WKTypes.Boolean)
                {
                    result = 真偽値.Create((bool)value);
                }
                else if (type == typeof(DateTime))
                {
                    result = new 日時形式((DateTime)value);
                }
                else if (type == typeof(TimeSpan))
                {
                    result = new 日時期間形式((TimeSpan)value);
                }
                else if (type == typeof(char))
                {
                    result = new 単一文字((char)value);
                }
                else if (type.IsEnum)
                {
                    // An enum is wrapped with its mapped backing type from GetEnumType, not
                    // necessarily its own type.
                    result = new 列挙値(GetEnumType(type), value);
                }
                else if (type == WKTypes.IPObject)
                {
                    // A value whose runtime type is exactly IPObject is rejected with an
                    // InvalidOperationException.
                    throw new InvalidOperationException("");
                }
                else if (WKTypes.IProduireClass.IsAssignableFrom(type))
                {
                    result = PObjectPlugin.CreateFrom(value as IProduireClass);
                }
                else
                {
                    // Other managed objects are wrapped by what their mapped PType supports, in
                    // this order: driver types, registered converter, the type's own converter,
                    // managed type, wrapper plugin, else a plain managed object.
                    PType oType = PluginManager.ConvertType(type);

                    if (typeof(IPDriverType).IsAssignableFrom(oType.ManagedType))
                    {
                        result = new PObjectPluginWarpper((PTypePlugin)oType, value);
                    }
                    else if (PluginManager.TryGetConverter(type, out var v))
                    {
                        result = v.CreatePValue(value);
                    }
                    else if (oType.TypeConverterType != null)
                    {
                        result = oType.GetTypeConverter().CreatePValue(value);
                    }
                    else if (oType is PTypeManaged)
                    {
                        // These branches return directly, skipping the string fallback below,
                        // which only ever applies to the string branch.
                        return new PObjectManaged(oType, value);
                    }
                    else if (oType is PTypePlugin pp && pp.IsWarpperType)
                    {
                        return new PObjectPluginWarpper((PTypePlugin)oType, value);
                    }
                    else
                    {
                        return new PObjectManaged(value);
                    }
                }
                if (result == null)
                {
                    result = new 文字列(cs);
                }
            }
            else
            {
                Array array;
                // byte[] maps to a single binary value; every other array, of any rank, becomes
                // nested 配列 values built by _CreateArray.
                if (type == typeof(byte[]))
                {
                    result = new バイナリデータ((byte[])value);
                }
                else
                {
                    array = (Array)value;
                    // One shared index buffer of length Rank is filled in by _CreateArray,
                    // starting from the last dimension.
                    int[] indies = new int[array.Rank];
                    result = _CreateArray((Array)value, indies, array.Rank - 1);
                }
            }
            return result;
        }

        /// <summary>
        /// 指定したオブジェクトをIProduireValueへキャストします。サポートしない型の場合はnullを返します。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IProduireValue CreateValue(object value)
        {
            if (value == null)
            {
                return null;
            }
            // A variable-name reference is replaced by its current value before the type checks,
            // so callers get the value rather than the name.
            if (value is PVariableName varname)
            {
                value = varname.GetValue<object>();
            }

            if (value is IProduireValue)
            {
                return value as IProduireValue;

            }
            // Common CLR types map straight to their script value types; types such as byte or
            // short are not listed here and go through CreateFromObject and the plugin type
            // lookup.
            if (value is string)
            {
                return new 文字列((string)value);
            }

            if (value is bool)
            {
                return new 真偽値((bool)value);
            }

            if (value is int)
            {
                return new 整数((int)value);
            }
            if (value is float)
            {
                return new 浮動小数((float)value);
            }
            if (value is double)
            {
                return new 倍浮動小数((double)value);
            }
            if (value is long)
            {
                return new 長整数((long)value);
            }
            if (value is decimal)
            {
                return new 固定小数((decimal)value);
            }
            if (value is char)
            {
                return new 単一文字((char)value);
            }
            return CreateFromObject(value);
        }

        public static T CreatePValue<T>(object value) where T : IProduireValue
        {
            if (value == null)
            {
                return default;
            }
            // Built-in script value targets are produced by first casting the input to the
            // matching CLR type with CastTo; for example, CreatePValue<整数>("12") casts "12" to int
            // through TryConvertFrom and wraps the result.
            var ty = typeof(T);
            if (ty == WKTypes.文字列)
            {
                return (T)(object)new 文字列(CastTo<string>(value));
            }
            else if (ty == typeof(数値))
            {
                // A 数値 target is parsed from the value's string form, so
                // NumberConverter.ParseNumber chooses the concrete numeric type.
                return (T)(object)NumberConverter.ParseNumber(CastTo<string>(value));
            }
            else if (ty == typeof(真偽値))
            {
                return (T)(object)new 真偽値(CastTo<bool>(value));
            }
            else if (ty == typeof(整数))
            {
                return (T)(object)new 整数(CastTo<int>(value));
            }
            else if (ty == typeof(浮動小数))
            {
                return (T)(object)new 浮動小数(CastTo<float>(value));
            }
            else if (ty == typeof(倍浮動小数))
            {
                return (T)(object)new 倍浮動小数(CastTo<double>(value));
            }
            else if (ty == typeof(長整数))
            {
                return (T)(object)new 長整数(CastTo<long>(value));
            }
            else if (ty == typeof(固定小数))
            {
                return (T)(object)new 固定小数(CastTo<decimal>(value));
            }
            // Any other target falls back to the plain script value for the input; the cast to T
            // throws InvalidCastException when that value is not a T.
            return (T)(object)CreateFromObject(CreateValue(value));
        }
        /// <summary>
        /// 指定した数値型値をlong型値へ変換する。
        /// </summary>
        /// <param name="pvalue"></param>
        /// <returns></returns>
        public static long ToLong(IPConvertable pvalue)
        {
            // Null counts as 0; 長整数 and other 数値 values are read directly, and anything else must
            // convert to long through ToManagedValue or a ProduireException is thrown.
            if (pvalue == null)
            {
                return 0;
            }
            if (pvalue is 長整数 l)
            {
                return l.longValue;
            }
            else if (pvalue is 数値 pn)
            {
                return pn.ToLong();
            }

            var result = ToManagedValue(pvalue, WKTypes.Long);
            if (result == null)
            {
                throw new ProduireException(ToString(pvalue) + "を長整数へ変換できません。");
            }

            return (long)result;
        }

        /// <summary>
        /// 指定した数値型値をlong型値へ変換する。
        /// </summary>
        /// <param name="pvalue"></param>
        /// <returns></returns>
        public static long ToLong(object value)
        {
            // Dispatches on the runtime type, so a string goes through text parsing and other
            // objects through CastTo<long>.
            if (value is long)
            {
                return (long)value;
            }
            else if (value is IPConvertable c)
            {
                return ToLong(c);
            }
            else if (value is string)
            {
                return ToLong((string)value);
            }
            return PConverter.CastTo<long>(value);
        }

        /// <summary>
        /// 指定した文字列をlong型値へ変換する。
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static long ToLong(string text)
        {
            // StringNumber parsing is tried first; if it fails, long.TryParse runs, which sets
            // result to 0 when the text is not a valid number, so for example "abc" yields 0.
            if (!StringNumber.TryToLong(text, out long result))
            {
                long.TryParse(text, out result);
            }
            return result;
        }

        public static int ToInt(string text)
        {
            // Same two-step parse as ToLong(string); text neither parser accepts gives 0.
            if (!StringNumber.TryToInt(text, out int result))
            {
                int.TryParse(text, out result);
            }
            return result;
        }

        public static double ToDouble(string text)
        {
            // Same two-step parse for double; unparsable text gives 0.0.
            if (!StringNumber.TryToDouble(text, out double result))
            {
                double.TryParse(text, out result);
            }
            return result;
        }

        /// <summary>
        /// 列挙体の実体となる型を取得する。
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static Type GetEnumType(Type enumType)
        {
            Type type;
            // Mapping of an enum to the type that backs it: a 列挙体Attribute on the enum names that
            // type, or the enum itself when the attribute gives none; without the attribute
            // PluginManager.EnumTable is consulted, then the enum itself; non-enum types give
            // null.
            if (enumType.IsEnum)
            {
                var at = PTypePlugin.FindAttribute<列挙体Attribute>(enumType);
                if (at != null)
                {
                    // 指定されたタイプを使用
                    type = at.EnumType;
                    // 指定されてない場合、列挙タイプを実体とする
                    if (type == null)
                    {
                        type = enumType;
                    }

                }
                else
                {
                    if (!PluginManager.EnumTable.TryGetValue(enumType, out type))
                    {
                        type = enumType;
                    }
                }
            }
            else
            {
                type = null;
            }

            return type;
        }

        public static bool TryConvertFrom(string value, Type outputType, out object result)
        {
            // String系
            if (outputType == WKTypes.String || outputType == WKTypes.Object)
            {
                result = value;
            }
            // Boolean系
            else if (outputType == WKTypes.Boolean)
            {
                // Text that is not a recognised boolean word yields false instead of failing.
                result = KanaHelper.IsBooleanWord(value) && 真偽値.GetInstance(value).boolValue;
            }
            // DateTime系
            else if (outputType == typeof(DateTime))
            {
                result = DateTime.Parse(value);
            }


            // Int系
            else if (outputType == WKTypes.Byte)
            {
                result = (byte)StringNumber.ToInt(value);
            }
            else if (outputType == WKTypes.Short)
            {
                result = (short)StringNumber.ToInt(value);
            }
            else if (outputType == WKTypes.Int)
            {
                result = StringNumber.ToInt(value);
            }
            else if (outputType == WKTypes.Long)
            {
                result = StringNumber.ToLong(value);
            }
            else if (outputType == WKTypes.Float)
            {
                result = (float)StringNumber.ToDouble(value);
            }
            else if (outputType == WKTypes.Double)
            {
                result = StringNumber.ToDouble(value);
            }
            else if (outputType == WKTypes.Decimal)
            {
                // The success flag from TryToDecimal is not checked, so unparsable text gives
                // whatever StringNumber left in v.
                StringNumber.TryToDecimal(value, out var v);
                result = v;
            }
            else if (outputType == typeof(Hashtable))
            {
                // A Hashtable target ignores the text and returns a new empty table.
                result = new Hashtable();
            }
            else if (outputType.IsEnum)
            {
                result = PConverter.EnumFromString(outputType, value);
            }
            else if (outputType.IsArray || WKTypes.配列形.IsAssignableFrom(outputType))
            {
                // Array-like targets receive the comma-split parts as a string[]; for example,
                // "a,b" gives { "a", "b" }, regardless of element type.
                result = value.Split(',');
            }
            else if (WKTypes.数値.IsAssignableFrom(outputType))
            {
                result = NumberConverter.ParseNumber(value);
            }
            else if (PluginManager.TryGetStringConverter(outputType, out IPStringConverter cv))
            {
                // プラグイン型
                if (!cv.TryFromString(value, outputType, out result))
                {
                    return false;
                }
            }
            else if (WKTypes.IProduireValue.IsAssignableFrom(outputType))
            {
                // Other script value targets are reached by wrapping the text as 文字列 and
                // converting it to the PType registered for outputType; the success flag is not
                // checked.
                _ConvertTo(PluginManager.GetProduireType(outputType), CreateFromObject(value), out var p);
                result = p;
            }
            // 上記以外
            else if (value != null)
            {
                // Everything else goes through Convert.ChangeType, which throws
                // InvalidCastException when the target does not support conversion from string.
                result = System.Convert.ChangeType(value, outputType);
            }
            else
            {
                // A null string with no matching rule stays null.
                result = value;
            }
            return true;
        }

        /// <summary>
        /// 文字列から変換可能なタイプかどうかチェック
        /// </summary>
        /// <param name="managedType"></param>
        /// <returns></returns>
        public static bool CanConvertFromString(Type managedType)
        {
            // Accepts 数値 subtypes and Encoding without a lookup, otherwise only types with a
            // plugin string converter.
            if (WKTypes.数値.IsAssignableFrom(managedType) || managedType == typeof(Encoding))
            {
                return true;
            }
            return PluginManager.TryGetStringConverter(managedType, out var _);
        }
        /// <summary>
        /// 指定した型間のコンバータを取得して返します。
        /// Pluginによってサポートされている型の場合、特殊変換がサポートする値型はすべて上書きされて返される。
        /// </summary>
        /// <param name="fromType"></param>
        /// <param name="toType"></param>
        /// <param name="converter"></param>
        /// <returns></returns>
        public static bool CanConvert(Type fromType, Type toType, out IPConverter converter)
        {
            // Only converters registered for the target type are consulted, and they decide for
            // the given source type; with none registered the answer is false and converter is
            // null.
            if (PluginManager.TryGetConverter(toType, out converter))
            {
                return converter.CanConvert(fromType, toType);
            }
            return false;
        }

        internal static object _EnumFromString(Type managedType, string value)
        {
            object valInt;
            // Flag enums accept names joined by full-width or ASCII plus signs, ORed together; for
            // example, with members A = 1 and C = 4, "A+C" gives 5.
            if (managedType.GetCustomAttributes(typeof(FlagsAttribute), true).Length != 0)
            {
                string[] items = value.Split('＋', '+');
                int flag = 0;
                foreach (var item in items)
                {
                    // Each part is converted through int, so this path assumes the enum's
                    // underlying values fit in int.
                    flag |= (int)_EnumFromString_0(managedType, item);
                }

                valInt = Enum.ToObject(managedType, flag);
            }
            else
            {
                valInt = _EnumFromString_0(managedType, value);
            }
            return valInt;
        }
        private static object _EnumFromString_0(Type managedType, string value)
        {
            // Enum.IsDefined matches names case-sensitively, so the ignoreCase flag on Parse only
            // matters for text already defined exactly.
            if (Enum.IsDefined(managedType, value))
            {
                return Enum.Parse(managedType, value, true);
            }


            // On failure the error lists every literal field name of the enum as allowed choices,
            // joined by commas.
            var list = new List<string>();
            foreach (System.Reflection.FieldInfo f in managedType.GetFields())
            {
                if (f.IsLiteral)
                {
                    list.Add(f.Name);
                }
            }
            throw new ProduireException(308, value, string.Join(",", list.ToArray()));
        }

        /// <summary>
        /// Stringから変換する。
        /// </summary>
        /// <param name="managedType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool ContainsEnumSingleValue(Type managedType, string value)
        {
            // Checks a single exact name against the mapped backing type; flag combinations such
            // as "A+C" are not recognised here.
            return Enum.IsDefined(PConverter.GetEnumType(managedType), value);
        }

        /// <summary>
        /// Stringから変換する。FlagもOK
        /// </summary>
        /// <param name="managedType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object EnumFromString(Type managedType, string value)
        {
            // Parses against the mapped backing type, then maps the result back to the requested
            // enum by numeric value, so both types must share member values.
            var converted = _EnumFromString(PConverter.GetEnumType(managedType), value);
            // 元の値を返す
            return Enum.ToObject(managedType, converted);
        }

        /// <summary>
        /// Stringから変換する。
        /// </summary>
        /// <param name="managedType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static IProduireValue EnumFromPValue(Type managedType, string value)
        {
            // Looks up the script type of the enum itself first, then that of its mapped backing
            // type; if neither is a PTypeEnum the result is null.
            var pclass = PluginManager.GetProduireType(managedType);
            if (pclass == null)
            {
                pclass = PluginManager.GetProduireType(GetEnumType(managedType));
            }

            if (pclass is PTypeEnum pType)
            {
                return _EnumFromString(pType, value);
            }
            return null;
        }

        /// <summary>
        /// Stringから変換する。
        /// </summary>
        /// <param name="enumType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static IProduireValue _EnumFromString(PTypeEnum enumType, string value)
        {
            // Parses against the managed enum of the script type and wraps the typed result in a
            // 列挙値 for that script type.
            var converted = _EnumFromString(enumType.ManagedType, value);
            var result = Enum.ToObject(enumType.ManagedType, converted);
            return new 列挙値(enumType, (Enum)result);
        }

        /// <summary>
        /// Stringから変換する。
        /// </summary>
        /// <param name="managedType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EnumToString(Type enumType, object value, bool isQualetroName)
        {
            // With isQualetroName true, names come from the mapped backing type, so the printed
            // name can differ from the requested enum's own member name.
            Type type = isQualetroName ? GetEnumType(enumType) : enumType;

            if (type.GetCustomAttributes(typeof(FlagsAttribute), true).Length != 0)
            {
                // For a flag value the set bits are matched from the highest defined member
                // downwards and removed once used; for example, with A = 1, B = 2 and C = 4, the
                // value 5 collects C and then A, and after reversing prints "A+C".
                int val = (int)value;
                if (val != 0)
                {
                    List<string> list = new();
                    Array arr = Enum.GetValues(type);
                    for (int i = arr.Length - 1; i > -1; i--)
                    {
                        int enumValue = (int)arr.GetValue(i);
                        if (enumValue != 0 && (val & enumValue) == enumValue)
                        {
                            list.Add(Enum.GetName(type, enumValue)!);
                            val ^= enumValue;
                        }
                    }
                    list.Reverse();

                    return string.Join("+", list.ToArray());
                }
                // A zero flag value falls through to the plain name lookup of 0, which is null if
                // the enum defines no zero member.
                value = 0;

            }
            return Enum.GetName(type, value)!;
        }

        internal static void _ConvertValueTypes(ref IPValueType leftValue, ref IPValueType rightValue)
        {
            bool leftNull = leftValue == null;
            bool rightNull = rightValue == null;
            // Either side being null stops the alignment, so only pairs of non-null values are
            // ever converted here.
            if (leftNull && rightNull || (!leftNull && rightNull) || (leftNull && !rightNull))
            {
                return;
            }

            PPrimitiveType ltype = leftNull ? PPrimitiveType.文字列 : leftValue.PrimitiveType;
            PPrimitiveType rtype = rightNull ? PPrimitiveType.文字列 : rightValue.PrimitiveType;

            // Values of the same primitive kind already compare directly and are left as they are.
            if (!leftNull && !rightNull && ltype == rtype)
            {
                return;
            }
            bool leftIsBool = !leftNull && ltype == PPrimitiveType.真偽値;
            bool rightIsBool = !rightNull && rtype == PPrimitiveType.真偽値;

            bool leftIsNum = leftValue is 数値;
            bool rightIsNum = rightValue is 数値;
            var lvalueStr = leftNull ? "" : leftValue.内容;
            var rvalueStr = rightNull ? "" : rightValue.内容;

            // 数値があれば変換対象にする、Nullも対象
            if ((leftIsNum || leftNull || StringNumber.IsNumeric(lvalueStr)))
            {
                if ((rightIsNum || rightNull || StringNumber.IsNumeric(rvalueStr)) && (_IndexOf(ltype) > 0 || _IndexOf(rtype) > 0))
                {
                    var iltype = _IndexOf(ltype);
                    var irtype = _IndexOf(rtype);
                    // Example: 整数 (rank 2) against 倍浮動小数 (rank 5) picks 倍浮動小数, so only the left
                    // side is rebuilt; 整数 against numeric 文字列 (rank 0) picks 整数 and converts the
                    // text.
                    PPrimitiveType bType = iltype > irtype ? ltype : rtype;

                    if (leftNull || bType != ltype)
                    {
                        leftValue = _GetPVType(bType, leftValue);
                    }
                    if (!rightNull && bType == rtype)
                    {
                        return;
                    }

                    rightValue = _GetPVType(bType, rightValue);
                    return;
                }

            }

            // ブール値があれば
            if (leftIsBool || leftNull || KanaHelper.IsBooleanWord(lvalueStr))
            {
                if (rightIsBool || rightNull || KanaHelper.IsBooleanWord(rvalueStr))
                {
                    if (!leftIsBool)
                    {
                        // 有効な値を優先的に処理
                        leftValue = 真偽値.GetInstance(lvalueStr);
                    }

                    if (rightIsBool)
                    {
                        return;
                    }

                    rightValue = 真偽値.GetInstance(rvalueStr);
                    return;
                }
            }

            // Otherwise both sides are compared as text, and any side not already a string is
            // rebuilt as 文字列 from its content.
            if (leftNull || ltype != PPrimitiveType.文字列)
            {
                leftValue = new 文字列(lvalueStr);
            }
            if (rightNull || rtype != PPrimitiveType.文字列)
            {
                rightValue = new 文字列(rvalueStr);
            }
        }

        /// <summary>
        /// Numeric widening ranks: 短整数 1, 整数 2, 浮動小数 3, 長整数 4, 倍浮動小数 5, 固定小数 6; other kinds get 0
        /// and are never chosen as the promotion target.
        /// </summary>
        private static int _IndexOf(PPrimitiveType primitive)
        {
            switch (primitive)
            {
                case PPrimitiveType.整数:
                    return 2;
                case PPrimitiveType.長整数:
                    return 4;
                case PPrimitiveType.倍浮動小数:
                    return 5;
                case PPrimitiveType.浮動小数:
                    return 3;
                case PPrimitiveType.固定小数:
                    return 6;
                case PPrimitiveType.短整数:
                    return 1;
                default:
                    return 0;
            }
        }

        internal static bool _ConvertValue(PVariable v, ref IProduireValue value)
        {
            // Statically typed variables are converted to their declared type; for other typing
            // modes null is passed as the target type.
            return _ConvertValue(v.GetTypingMode() == TypingMode.Static ? v.ValueType : null, ref value);
        }

        /// <summary>
        /// PNetValueを指定した型に変換する。
        /// </summary>
        /// <param name="vtype"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool _ConvertValue(PType vtype, ref IProduireValue value)
        {
            // A variant target accepts any value without conversion.
            if (PType.IsVariant(vtype))
            {
                return true;
            }
            if (value == null)
            {
                // Null cannot be stored in an enum-typed target; other targets receive the result
                // of _ConvertTo, which maps null to the type's primitive empty value or keeps
                // null.
                if (vtype.IsEnum)
                {
                    return false;
                }

                return _ConvertTo(vtype, value, out value);
            }
            var refType = value.ProduireType;

            // Evaluated as refType == null || assignable || (CanConvertFrom && _ConvertTo); value
            // is replaced only in the last case, and only that path can fail after a converter was
            // found.
            return refType == null || vtype.IsAssignable(refType) || vtype.CanConvertFrom(refType) && _ConvertTo(vtype, value, out value);
        }

        public static bool Compare(IProduireValue leftValue, IProduireValue rightValue, OperatorTypes compareTypes)
        {
            var l = leftValue as IPValueType;
            var r = rightValue as IPValueType;
            // If either side is a primitive value, the other non-null side is turned into 文字列 text
            // so both go through the primitive comparison.
            if (l != null || r != null)
            {
                if (leftValue != null && l == null)
                {
                    l = new 文字列(ToString((IPConvertable)leftValue));
                }
                if (rightValue != null && r == null)
                {
                    r = new 文字列(ToString((IPConvertable)rightValue));
                }
                return Compare(l, r, compareTypes);
            }

            var equal = compareTypes == OperatorTypes.Equal;
            var notEqual = compareTypes == OperatorTypes.NotEqual;
            // Script objects compare by EqualReference; only Equal and NotEqual can be true here,
            // and every ordering operator yields false.
            if (leftValue is IPObject lObj && rightValue is IPObject rObj)
            {
                if (!lObj.EqualReference(rObj))
                {
                    return notEqual;
                }
                else
                {
                    return equal;
                }
            }
            // Other values compare by reference identity, since the operands are typed as an
            // interface.
            if (leftValue != rightValue)
            {
                return notEqual;
            }
            return equal;

        }

        public static bool Compare(object left, object right, OperatorTypes operatorType)
        {
            // Dispatches on the runtime types; mixed or managed inputs are first wrapped by
            // CreateValue and compared as script values.
            if (left is IPPrimitive && right is IPPrimitive)
            {
                return Compare(left as IPValueType, right as IPValueType, operatorType);
            }
            else
            if (left is IProduireValue && right is IProduireValue)
            {
                return Compare(left as IProduireValue, right as IProduireValue, operatorType);
            }
            return Compare(CreateValue(left), CreateValue(right), operatorType);
        }


        /// <summary>
        /// 指定した値を比較方法に従って比較する。
        /// </summary>
        /// <param name="leftObject"></param>
        /// <param name="rightObject"></param>
        /// <param name="compareTypes"></param>
        /// <returns></returns>
        public static bool Compare(IPValueType leftValue, IPValueType rightValue, OperatorTypes compareTypes)
        {
            bool leftNull = leftValue == null;
            bool rightNull = rightValue == null;
            bool equal = compareTypes == OperatorTypes.Equal;
            bool notEqual = compareTypes == OperatorTypes.NotEqual;
            // Null matches null and also matches a value that 文字列.IsEmptyText reports as empty, so
            // Equal of null and "" is true.
            if (leftNull && rightNull)
            {
                return equal;
            }
            else if ((!leftNull) && rightNull)
            {
                if (!文字列.IsEmptyText(leftValue))
                {
                    return notEqual;
                }
                else
                {
                    return equal;
                }
            }
            else if (leftNull && !rightNull)
            {
                if (!文字列.IsEmptyText(rightValue))
                {
                    return notEqual;
                }
                else
                {
                    return equal;
                }
            }

            // Types are aligned when the kinds differ, and also for every ordering operator even
            // on matching kinds, before the comparison.
            if (leftValue.PrimitiveType != rightValue.PrimitiveType || !(equal || notEqual))
            {
                _ConvertValueTypes(ref leftValue, ref rightValue);
            }
            // Same-kind comparable values use CompareTo; anything else, including kinds that
            // stayed apart after alignment, is left to the value's own Compare.
            if (leftValue is IComparable left && rightValue is IComparable right && leftValue.PrimitiveType == rightValue.PrimitiveType)
            {
                return _Compare(left, right, compareTypes);
            }
            return leftValue.Compare(rightValue, compareTypes);
        }

        internal static bool _Compare(IComparable left, IComparable right, OperatorTypes operatorType)
        {
            // Maps the CompareTo sign to the operator; for example, CompareTo returning -1 makes
            // SmallerThan and SmallEqual true; an unknown operator throws.
            var result = left.CompareTo(right);
            switch (operatorType)
            {
                case OperatorTypes.Equal:
                    return result == 0;
                case OperatorTypes.NotEqual:
                    return result != 0;
                case OperatorTypes.LargerThan:
                    return result > 0;
                case OperatorTypes.LargerEqual:
                    return result >= 0;
                case OperatorTypes.SmallerThan:
                    return result < 0;
                case OperatorTypes.SmallEqual:
                    return result <= 0;
                default:
                    throw new ProduireException("比較できません。");
            }
        }

        /// <summary>
        /// PNetValueを指定した型に変換する。
        /// </summary>
        /// <param name="targetType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static bool _ConvertTo(PType targetType, IProduireValue value, out IProduireValue converted)
        {
            // Built-in primitive kinds are rebuilt from the value through the integer, managed and
            // string readers and always return true; conversion errors surface as exceptions.
            PPrimitiveType type = targetType.PrimitiveType;
            switch (type)
            {
                case PPrimitiveType.整数:
                    converted = new 整数(ToInt((IPConvertable)value));
                    break;
                case PPrimitiveType.長整数:
                    converted = new 長整数(_To<long>((IPConvertable)value));
                    break;
                case PPrimitiveType.短整数:
                    converted = new 短整数(_To<short>((IPConvertable)value));
                    break;
                case PPrimitiveType.浮動小数:
                    converted = new 浮動小数(_To<float>((IPConvertable)value));
                    break;
                case PPrimitiveType.倍浮動小数:
                    converted = new 倍浮動小数(_To<double>((IPConvertable)value));
                    break;
                case PPrimitiveType.固定小数:
                    converted = new 固定小数(_To<decimal>((IPConvertable)value));
                    break;
                case PPrimitiveType.文字列:
                    converted = new 文字列(ToString((IPConvertable)value));
                    break;
                case PPrimitiveType.列挙値:
                    // An enum target is built from the value's integer form, so enum text is not
                    // parsed by name here.
                    converted = new 列挙値(targetType, ToInt((IPConvertable)value));
                    break;
                default:
                    {
                        Type mType = targetType.ManagedType;
                        // Non-primitive targets keep null and any value whose script type is
                        // assignable, with success.
                        if (value == null)
                        {
                            converted = null;
                            return true;
                        }

                        if (targetType.IsAssignable(value.ProduireType))
                        {
                            converted = value;
                            return true;
                        }
                        // A plugin converter registered for the target decides next; its Cast
                        // failure makes the whole conversion fail.
                        if (_CanConvertType(value.ProduireType, targetType, out var converter))
                        {
                            IProduireValue result;
                            if (converter.Cast(value, targetType, out result))
                            {
                                converted = result;
                                return true;
                            }
                            converted = null;
                            return false;
                        }
                        if (targetType.IsArray)
                        {
                            // Array targets are rebuilt element-wise from a script array; a
                            // non-array value is passed as null to ConvertFrom.
                            converted = 配列形.ConvertFrom(targetType as PTypeArray, value as 配列形);
                            return true;
                        }
                        converted = null;
                        return false;
                    }
            }
            return true;
        }

        internal static bool _CanConvertType(PType left, PType right, out IPConverter converter)
        {
            // Converter lookup between script types is done on their managed types.
            return CanConvert(left.ManagedType, right.ManagedType, out converter);
        }

        internal static IPValueType _GetPVType(PPrimitiveType target, IPConvertable val)
        {

            // Builds the numeric wrapper for the chosen promotion kind; any non-numeric kind
            // returns null, which _ConvertValueTypes avoids by choosing only ranked kinds.
            switch (target)
            {
                case PPrimitiveType.整数:
                    return new 整数(ToInt(val));
                case PPrimitiveType.長整数:
                    return new 長整数(_To<long>(val));
                case PPrimitiveType.倍浮動小数:
                    return new 倍浮動小数(_To<double>(val));
                case PPrimitiveType.浮動小数:
                    return new 浮動小数(_To<float>(val));
                case PPrimitiveType.固定小数:
                    return new 固定小数(_To<decimal>(val));
                case PPrimitiveType.短整数:
                    return new 短整数(_To<short>(val));
                default:
                    return null;
            }
        }

        /// <summary>
        /// 指定したオブジェクトをint型値へ変換する。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ToInt(object value)
        {
            // Dispatches on the runtime type, mirroring ToLong(object): ints pass, script values
            // and strings use their own overloads, others go through CastTo<int>.
            if (value is int)
            {
                return (int)value;
            }
            else if (value is IPConvertable)
            {
                return ToInt(value as IPConvertable);
            }
            else if (value is string)
            {
                return ToInt((string)value);
            }
            return PConverter.CastTo<int>(value);
        }
        /// <summary>
        /// 指定した数値型値をint型値へ変換する。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        internal static int ToInt(IPConvertable value)
        {
            // Null counts as 0; 整数 and other 数値 values are read directly, and anything else must
            // convert to int through ToManagedValue or a ProduireException is thrown.
            if (value == null)
            {
                return 0;
            }
            else if (value is 整数 i)
            {
                return i.intValue;
            }
            else if (value is 数値 pn)
            {
                return pn.ToInt();
            }

            var result = ToManagedValue(value, WKTypes.Int);
            if (result == null)
            {
                throw new ProduireException(ToString(value) + "を整数へ変換できません。");
            }
            return (int)result;
        }


        /// <summary>
        /// 指定したIPONetValueをビルトイン型であるStringへ変換する。
        /// </summary>
        /// <param name="pvalue"></param>
        /// <returns></returns>
        public static string ToString(IPConvertable value)
        {
            if (value == null)
            {
                return null;
            }
            // The value's own string conversion wins; a string-convertible value falls back to its
            // content, and any other value gives null.
            if (value.ToManagedValue(WKTypes.String, out object result))
            {
                return (string)result;
            }
            else if (value is IPStringConvertable cs)
            {
                return cs.内容;
            }
            return null;
        }

        /// <summary>
        /// 指定したオブジェクトがビルトイン型Stringへサポートしている場合に変換する。それ以外はnull
        /// </summary>
        /// <param name="pvalue"></param>
        /// <returns></returns>
        public static string ToString(object value)
        {
            if (value == null)
            {
                return null;
            }
            // Strings pass through, script values use the overload above, plugin classes print as
            // text plus "_" plus hash code, and enums print by mapped member name.
            if (value is string)
            {
                return (string)value;
            }
            else if (value is IPConvertable)
            {
                return ToString(value as IPConvertable);
            }
            else if (value is IProduireClass)
            {
                return value.ToString() + "_" + value.GetHashCode();
            }
            else if (value is Enum)
            {
                return PConverter.EnumToString(value.GetType(), value, true);
            }
            // Other objects are wrapped by CreateValue and read through their content or their own
            // string conversion; null when neither applies.
            var pval = CreateValue(value);
            if (pval is IPStringConvertable v)
            {
                return v.内容;
            }
            if (pval.ToManagedValue(WKTypes.String, out object result))
            {
                return (string)result;
            }
            return null;
        }

        /// <summary>
        /// 指定した値を所定の型オブジェクトへ変換する。
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object ToManagedValue(IPConvertable value, Type outputType)
        {
            // Null stays null and an IProduireValue target receives the value itself, unconverted.
            if (value == null)
            {
                return null;
            }
            else if (outputType == WKTypes.IProduireValue)
            {
                return value;
            }
            else if (outputType == null)
            {
                // A null target type is treated as object, which skips the assignability shortcut
                // below and asks the value to convert itself.
                outputType = WKTypes.Object;
            }
            //objectへのキャストは原則禁止

            else if (outputType != WKTypes.Object && outputType.IsAssignableFrom(value.GetType()))
            {
                return value;
            }


            object obj;
            // The value converts itself first; if it declines, string-convertible values are
            // parsed from their content and all others go through _ConvertCore.
            if (!value.ToManagedValue(outputType, out obj))
            {
                if (value is IPStringConvertable w)
                {
                    TryConvertFrom((w).内容, outputType, out obj);
                    return obj;
                }
                else
                {
                    return _ConvertCore(value, outputType);
                }
            }
            return obj;
        }

        internal static IProduireValue _CreateFromObj(object value)
        {
            IProduireValue pv;
            if (value != null)
            {
                Type t = value.GetType();
                // Enums are wrapped with the script type of their own type, unlike
                // CreateFromObject, which uses the mapped backing type.
                if (t.IsEnum)
                {
                    return new 列挙値(PluginManager.GetProduireType(t), value as Enum);
                }
            }
            pv = value as IProduireValue;
            if (value != null && pv == null)
            {
                pv = CreateFromObject(value);
            }

            return pv;
        }


        /// <summary>
        /// 多次元配列を計算して値を取得する。
        /// </summary>
        /// <param name="array"></param>
        /// <param name="indices"></param>
        /// <param name="dimension"></param>
        /// <returns></returns>
        private static IProduireValue _CreateArray(Array array, int[] indices, int dimension)
        {
            // Builds one 配列 per slice of the given dimension, recursing from the last dimension
            // down to 0; for an int[2,3], the result holds 3 entries, each a 配列 of 2 items taken
            // at indices [i, j].
            IProduireValue[] items = new IProduireValue[array.GetLength(dimension)];
            int i;
            object o;
            for (i = 0; i < items.Length; i++)
            {
                // The shared index buffer is overwritten at this dimension before each recursion,
                // so the deeper calls read elements at the full index tuple.
                indices[dimension] = i;
                if (dimension == 0)
                {
                    o = array.GetValue(indices);
                    // Elements that are already script objects are stored as they are; all others
                    // are wrapped by CreateFromObject.
                    if (o is IPObject)
                    {
                        items[i] = o as IPObject;
                    }
                    else
                    {
                        items[i] = CreateFromObject(o);
                    }
                }
                else
                {
                    items[i] = _CreateArray(array, indices, dimension - 1);
                }
            }
            return new 配列(items);
        }
        internal static IProduireValue _Negative(IProduireValue value)
        {
            // Only booleans are negated, using the shared 真偽値 instances; any other value is
            // returned unchanged.
            if (value is 真偽値 bval)
            {
                value = bval.boolValue ? 真偽値.False : 真偽値.True;
            }

            return value;
        }

        public static object Negative(object value)
        {
            // Negates both script and CLR booleans; numbers and other values pass through
            // unchanged.
            if (value is 真偽値 w)
            {
                return _Negative(w);
            }
            else if (value is bool)
            {
                value = !(bool)value;
            }
            return value;
        }

        internal IEnumerable<IProduireValue> _ConvertItems(IEnumerable collection)
        {
            // Lazy: each item is converted only when enumerated, so SetNamespace and SetCreator
            // must have run before iteration rather than before this call.
            foreach (object item in collection)
            {
                yield return _ToProduireValue(item);
            }
        }

        #endregion
    }
}
