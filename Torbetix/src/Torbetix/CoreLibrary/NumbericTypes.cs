/*
 * Declares 数値, a number contract that joins the value, conversion and comparison interfaces, plus
 * 除外-marked members that compare, calculate with an operator, convert to CLR numeric types and
 * step by an integer.
 */
using Torbetix.Ast;
using Torbetix.TypeModel;
using System;

namespace Torbetix.CoreLibrary
{
    /// <summary>
    /// 数値型
    /// </summary>
    [種類(DocUrl = "/primitive/number.htm")]
    public interface 数値 : IProduireValue, IPConvertable, IPPrimitive, IPValueType, IProduireClass, IPComparable, IPStringConvertable, IComparable, IPManagedValue
    {
        [除外]
        int Compare(数値 number);

        /// <summary>
        /// The result is again a 数値, so calculations can be chained.
        /// </summary>
        [除外]
        数値 Calc(OperatorTypes oper, 数値 number);

        [除外]
        int ToInt();

        [除外]
        long ToLong();

        [除外]
        float ToFloat();

        [除外]
        double ToDouble();

        [除外]
        decimal ToDecimal();

        [除外]
        Type ManagedType { get; }

        [除外]
        数値 Add(int step);
    }
}
