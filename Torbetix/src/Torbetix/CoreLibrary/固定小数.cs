using Parsing;
using Torbetix.TypeModel;
using System;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// Script-visible wrapper for a .NET decimal; the second attribute ties it to System.Decimal so
    /// values of that type map onto this struct.
    /// </summary>
    [種類(ClassLoadMode.Explicit, DocUrl = "/primitive/decimal.htm")]
    [対応型(typeof(decimal))]
    public struct 固定小数 : 数値, IProduireValue, IPConvertable, IPPrimitive, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IComparable, IPManagedValue
    {
        internal decimal _value;

        public 固定小数(decimal value) => _value = value;

        [設定項目]
        public decimal 値 => _value;

        [設定項目]
        public string 内容 => _value.ToString();

        [動詞("整える", "書式化")]
        public string 整える([へ] string 書式)
        {
            // A bad format string becomes a ProduireException so the script runtime reports it
            // rather than a raw FormatException.
            try
            {
                return _value.ToString(書式);
            }
            catch (FormatException e)
            {
                throw new ProduireException(e);
            }
        }

        public 数値 Add(int step) => new 固定小数(_value + step);

        /// <summary>
        /// When the other operand has lower precision than decimal, this value is converted to that
        /// type and the operation is rerun there, so mixed arithmetic follows the other operand's
        /// type.
        /// </summary>
        public 数値 Calc(OperatorTypes oper, 数値 number)
        {
            PPrimitiveType t = number.PrimitiveType;
            if (NumberConverter.IsLowerPrecision(PrimitiveType, t))
            {
                // A single-precision operand is widened to double, so decimal mixed with float is
                // computed as double rather than float.
                if (t == PPrimitiveType.浮動小数)
                    t = PPrimitiveType.倍浮動小数;

                return NumberConverter.ConvertToPrimitive(this, t).Calc(oper, number);
            }

            switch (oper)
            {
                case OperatorTypes.Plus: return new 固定小数(_value + number.ToDecimal());
                case OperatorTypes.Minus: return new 固定小数(_value - number.ToDecimal());
                case OperatorTypes.Multiply: return new 固定小数(_value * number.ToDecimal());
                // Division or remainder by zero throws DivideByZeroException from decimal; results
                // beyond the decimal range throw OverflowException.
                case OperatorTypes.Divide: return new 固定小数(_value / number.ToDecimal());
                case OperatorTypes.Remainder: return new 固定小数(_value % number.ToDecimal());
            }
            // Operators not listed here give null, so callers must handle a null result.
            return null;
        }

        public int Compare(数値 number) => _value.CompareTo(number.ToDecimal());
        public int Compare([と] IPPrimitive value) => Compare(value.ToNumber());


        public 数値 ToNumber() => this;
        /// <summary>
        /// Casts toward zero and throws OverflowException when the value lies outside the int or
        /// long range.
        /// </summary>
        public int ToInt() => (int)_value;
        public long ToLong() => (long)_value;
        public float ToFloat() => (float)_value;
        public double ToDouble() => (double)_value;
        public decimal ToDecimal() => _value;

        public int CompareTo(object obj)
        {
            if (obj is 固定小数 other)
                return _value.CompareTo(other._value);
            if (obj is 数値 number)
                return _value.CompareTo(number.ToDecimal());
            // Any other object goes to decimal.CompareTo(object), which throws ArgumentException
            // for non-decimal values and treats null as smaller.
            return _value.CompareTo(obj);
        }

        public bool Compare(IPValueType value, OperatorTypes compareType)
        {
            decimal other;
            if (value is 固定小数 d)
                other = d._value;
            else
                other = ((数値)value).ToDecimal();
            return PConverter.Compare(_value, other, compareType);
        }

        public PPrimitiveType PrimitiveType => PPrimitiveType.固定小数;
        public PType ProduireType => DecimalProduireType;
        public Type ManagedType => typeof(decimal);
        public object ManagedObject => _value;
        public bool ToManagedValue(Type managedType, out object result) => NumberConverter.TryConvertToManaged(this, managedType, out result);

        public override int GetHashCode() => _value.GetHashCode();
        /// <summary>
        /// Equality is defined as CompareTo returning zero for numeric operands, so a 固定小数 can
        /// equal another numeric type holding the same value.
        /// </summary>
        public override bool Equals(object obj) => (obj is 数値 || obj is decimal) && CompareTo(obj) == 0;
        /// <summary>
        /// Debug text such as "1.5(固定小数)"; 内容 alone gives the bare number.
        /// </summary>
        public override string ToString() => 内容 + "(" + GetType().Name + ")";

        internal static readonly PType DecimalProduireType = PluginManager.GetProduireType(typeof(固定小数));
    }
}
