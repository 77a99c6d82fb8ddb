/*
 * Holds Type objects for frequently compared types: CLR primitives, a few array and delegate
 * types, and the core library's value, collection and generic types. Each field is static readonly
 * and is set once by the type initializer, so callers can compare against these instances instead
 * of repeating typeof.
 */
using System;
using Torbetix.CoreLibrary;

namespace Torbetix
{
    /// <summary>
    /// よく使われる型を表します。
    /// </summary>
    public static class WKTypes
    {
        /// <summary>
        /// These are interfaces from Torbetix.CoreLibrary, so a concrete class never equals them;
        /// test implementation with IsAssignableFrom.
        /// </summary>
        public static readonly Type IPObject = typeof(IPObject);
        public static readonly Type IProduireValue = typeof(IProduireValue);
        public static readonly Type IProduireClass = typeof(IProduireClass);
        /// <summary>
        /// Holds System.Type itself, which is also the type of the value every field here stores.
        /// </summary>
        public static readonly Type Type = typeof(System.Type);
        public static readonly Type Int = typeof(int);
        public static readonly Type Byte = typeof(byte);
        public static readonly Type Short = typeof(short);
        public static readonly Type String = typeof(string);
        public static readonly Type Char = typeof(char);
        public static readonly Type Float = typeof(float);
        public static readonly Type Long = typeof(long);
        public static readonly Type Double = typeof(double);
        public static readonly Type Decimal = typeof(decimal);
        public static readonly Type Boolean = typeof(bool);
        public static readonly Type Object = typeof(object);
        /// <summary>
        /// These match exact array types only: a string[] does not equal ArrayObject, even though
        /// array covariance lets it be assigned to object[].
        /// </summary>
        public static readonly Type ArrayObject = typeof(object[]);
        public static readonly Type ArrayString = typeof(string[]);
        public static readonly Type ArrayInt = typeof(int[]);
        public static readonly Type ArrayFloat = typeof(float[]);
        public static readonly Type EventHandler = typeof(System.EventHandler);
        public static readonly Type ProduireEventHandler = typeof(Torbetix.ProduireEventHandler);
        public static readonly Type 数値 = typeof(Torbetix.CoreLibrary.数値);
        public static readonly Type 文字列 = typeof(Torbetix.CoreLibrary.文字列);
        public static readonly Type 単一文字 = typeof(Torbetix.CoreLibrary.単一文字);
        public static readonly Type 配列形 = typeof(Torbetix.CoreLibrary.配列形);
        /// <summary>
        /// The T entries are open generic definitions; compare them with GetGenericTypeDefinition
        /// results, not with closed types.
        /// </summary>
        public static readonly Type 配列形T = typeof(Torbetix.CoreLibrary.配列形<>);
        public static readonly Type 配列 = typeof(Torbetix.CoreLibrary.配列);
        /// <summary>
        /// This is the open generic definition that pairs with the non-generic 配列 above; a closed
        /// instance matches only after GetGenericTypeDefinition.
        /// </summary>
        public static readonly Type 配列T = typeof(Torbetix.CoreLibrary.配列<>);
        public static readonly Type 固定長配列 = typeof(Torbetix.CoreLibrary.固定長配列);
        public static readonly Type 固定長配列T = typeof(Torbetix.CoreLibrary.固定長配列<>);
        public static readonly Type 多次元配列 = typeof(Torbetix.CoreLibrary.多次元配列);
        public static readonly Type 多次元配列T = typeof(Torbetix.CoreLibrary.多次元配列<>);
        public static readonly Type 辞書 = typeof(Torbetix.CoreLibrary.辞書);
        public static readonly Type 辞書T = typeof(Torbetix.CoreLibrary.辞書<>);
        /// <summary>
        /// These are open generic definitions that have no non-generic counterpart listed here.
        /// </summary>
        public static readonly Type キューT = typeof(キュー<>);
        public static readonly Type スタックT = typeof(スタック<>);
        public static readonly Type 優先度キューT = typeof(優先度キュー<>);
        /// <summary>
        /// This type comes from the Torbetix namespace itself rather than from
        /// Torbetix.CoreLibrary.
        /// </summary>
        public static readonly Type 文構造定義 = typeof(Torbetix.文構造定義);
        /// <summary>
        /// Used to compare return types against void.
        /// </summary>
        public static readonly Type Void = typeof(void);
    }
}
