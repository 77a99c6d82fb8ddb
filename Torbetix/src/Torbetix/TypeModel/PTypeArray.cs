/*
 * Describes array types as an element type plus a kind. Each pair maps to a closed managed generic
 * type, and the cache holds one instance per pair, so the same array type always compares equal by
 * reference. GetInstance is the single factory that all the alias methods call. GetPArrayType goes
 * the other way, from a CLR array or managed array type back to an element and a kind.
 * Assignability compares kinds first and then element types, and CreateInstance passes the parsed
 * lengths to 配列形.Create.
 */
using System;
using System.Collections.Generic;

using Torbetix.CoreLibrary;

namespace Torbetix.TypeModel
{
	/// <summary>
	/// 要素の型を持つ配列の型情報。配列、固定長配列、多次元配列を表します。
	/// </summary>
	public class PTypeArray : PTypePlugin
	{
		/// <summary>
		/// 配列の種類。後ろの名前は、同じ種類の別名です。
		/// </summary>
		public enum ArrayKind
		{
			/// <summary>可変長の配列(配列)</summary>
			Flex,
			/// <summary>固定長配列</summary>
			Fixed,
			/// <summary>多次元配列</summary>
			Multi,
			/// <summary>配列形(抽象)</summary>
			Abstract,
			/// <summary>要素の型を問わない配列</summary>
			Variant,
			/// <summary>
			/// Each alias shares the value of the member it names, so switches and dictionary keys
			/// treat it exactly as that member.
			/// </summary>
			可変配列 = Flex,
			Dynamic = Flex,
			Array = Flex,
			Regular = Flex,
			FixedArray = Fixed,
			FlexArray = Fixed,
			MultipleArray = Multi,
			ProduireArray = Multi,
		}

		/// <summary>
		/// Cache keyed by element and kind, where a null element means any element. It is accessed
		/// only under a lock on itself.
		/// </summary>
		private static readonly Dictionary<(PType, ArrayKind), PTypeArray> instances = new Dictionary<(PType, ArrayKind), PTypeArray>();

		private readonly PType elementPType;
		private readonly ArrayKind kind;

		private PTypeArray(Type managedType, PType elementPType, ArrayKind kind)
			: base(managedType, null, true)
		{
			this.elementPType = elementPType;
			this.kind = kind;
			GetTypeConverter();
			// Abstract arrays inherit 配列形, Fixed arrays inherit 固定長配列, and all others inherit 配列.
			// If the lookup returns this very instance, the base is cleared so a type never
			// inherits from itself.
			this.inheritType = PluginManager.GetProduireType(GenericsTemplate == WKTypes.配列形T ? WKTypes.配列形 : (kind == ArrayKind.Fixed ? WKTypes.固定長配列 : WKTypes.配列));
			if (this.inheritType == this) this.inheritType = null;
			// Example: an element named 整数 gives "整数の" followed by the base name. A null element
			// uses the base name alone.
			this.name = (elementPType == null ? "" : elementPType.Name + "の") + base.Name;
		}

		public PType ElementPType => elementPType;

		public ArrayKind Kind => kind;

		public override bool IsArray => true;

		/// <summary>
		/// 配列の種類ごとのジェネリック型定義です。
		/// </summary>
		public Type GenericsTemplate
		{
			get
			{
				// Mirrors the template switch in GetInstance, so both must change together when a
				// kind is added.
				switch (kind)
				{
					case ArrayKind.Fixed: return WKTypes.固定長配列T;
					case ArrayKind.Multi: return WKTypes.多次元配列T;
					case ArrayKind.Abstract: return WKTypes.配列形T;
					default: return typeof(配列<>);
				}
			}
		}

		/// <summary>
		/// 指定した位置の数で取り出す要素の型を返します。
		/// </summary>
		public PType GetElementPType(int indexCount)
		{
			return elementPType;
		}

		/// <summary>
		/// 同じ要素の型の、可変長の配列の型情報を返します。
		/// </summary>
		public PTypeArray GetFlexType()
		{
			return GetInstance(elementPType, ArrayKind.Flex);
		}

		public static PTypeArray GetFlexType(PTypeArray array)
		{
			return array.GetFlexType();
		}

		public static PTypeArray GetInstance(PType elementPType, ArrayKind kind)
		{
			// Variant is normalized to Flex with a null element, so both requests share one cached
			// instance.
			if (kind == ArrayKind.Variant)
			{
				elementPType = null;
				kind = ArrayKind.Flex;
			}

			lock (instances)
			{
				PTypeArray result;
				if (!instances.TryGetValue((elementPType, kind), out result))
				{
					// A null or variant element closes the template over IProduireValue.
					Type element = elementPType == null || PType.IsVariant(elementPType) ? WKTypes.IProduireValue : elementPType.ManagedType;
					Type template = kind switch
					{
						ArrayKind.Fixed => WKTypes.固定長配列T,
						ArrayKind.Multi => WKTypes.多次元配列T,
						ArrayKind.Abstract => WKTypes.配列形T,
						_ => typeof(配列<>),
					};
					// The instance is cached only after its constructor returns, so a constructor
					// that throws leaves nothing behind.
					result = new PTypeArray(template.MakeGenericType(element), elementPType, kind);
					instances.Add((elementPType, kind), result);
				}
				return result;
			}
		}

		public static PTypeArray GetInstance(Type elementType, ArrayKind kind)
		{
			// A managed element type is first turned into a script type by
			// PluginManager.ConvertType.
			return GetInstance(elementType == null ? null : PluginManager.ConvertType(elementType), kind);
		}

		public static PTypeArray GetArrayType(PType elementPType, ArrayKind kind) => GetInstance(elementPType, kind);

		public static PTypeArray GetType(PType elementPType, ArrayKind kind) => GetInstance(elementPType, kind);

		public static PTypeArray Create(PType elementPType, ArrayKind kind) => GetInstance(elementPType, kind);

		/// <summary>
		/// 配列の管理型(配列&lt;T&gt;など、またはT[])から型情報を作ります。
		/// </summary>
		public static PTypeArray Create(Type arrayType) => GetPArrayType(arrayType);

		public static PTypeArray GetPArrayType(Type arrayType)
		{
			// 配列でも配列形でもない型は、配列の型情報を持ちません。
			if (!arrayType.IsArray && !WKTypes.配列形.IsAssignableFrom(arrayType))
				return null;
			// For CLR arrays, rank above one gives Multi and anything else gives Fixed. Example:
			// int[,] gives Multi, and int[] gives Fixed, both with element int.
			if (arrayType.IsArray)
				return GetInstance(arrayType.GetElementType(), arrayType.GetArrayRank() > 1 ? ArrayKind.Multi : ArrayKind.Fixed);

			Type element = GetElementType(arrayType);
			Type definition = arrayType.IsGenericType ? arrayType.GetGenericTypeDefinition() : null;
			// The checks run in order, so a type that matches 固定長配列 is Fixed even if a later check
			// would also match.
			ArrayKind kind = definition == WKTypes.固定長配列T || WKTypes.固定長配列.IsAssignableFrom(arrayType) ? ArrayKind.Fixed
				: definition == WKTypes.多次元配列T ? ArrayKind.Multi
				: definition == WKTypes.配列形T || arrayType == WKTypes.配列形 ? ArrayKind.Abstract
				: ArrayKind.Flex;
			// IProduireValue maps back to a null element, so a round trip through GetInstance
			// returns the same cached instance.
			return GetInstance(element == WKTypes.IProduireValue ? null : element, kind);
		}

		/// <summary>
		/// 配列の管理型の要素の型を返します。
		/// </summary>
		public static Type GetElementType(Type arrayType)
		{
			if (arrayType == null)
				return null;
			if (arrayType.IsArray)
				return arrayType.GetElementType();
			// Looks for a closed 配列形T anywhere in the base chain. Failing that, it uses the first
			// generic argument of the type itself, and for a non-generic type it returns
			// IProduireValue.
			for (Type t = arrayType; t != null; t = t.BaseType)
			{
				if (t.IsGenericType && t.GetGenericTypeDefinition() == WKTypes.配列形T)
					return t.GetGenericArguments()[0];
			}
			if (arrayType.IsGenericType)
				return arrayType.GetGenericArguments()[0];
			return WKTypes.IProduireValue;
		}

		public static PType GetElementType(PType arrayType)
		{
			return (arrayType as PTypeArray)?.ElementPType;
		}

		/// <summary>
		/// 値の配列の型を、配列の型へ入れられるかどうかを返します。
		/// </summary>
		public static bool IsArrayAssignable(PType valueType, PType targetType)
		{
			var value = valueType as PTypeArray;
			var target = targetType as PTypeArray;
			if (value == null || target == null)
				return false;

			// A target with a null or variant element accepts an array of any element type.
			if (target.ElementPType == null || PType.IsVariant(target.ElementPType))
				return true;

			return target.ElementPType.IsAssignable(value.ElementPType);
		}

		/// <summary>
		/// 位置の値を整数の位置にします。isNoneZeroのとき、1から数える位置を0からの位置にします。
		/// </summary>
		public static int[] ToIndexes(IProduireValue[] indexes, bool isNoneZero)
		{
			int[] result = new int[indexes.Length];
			for (int i = 0; i < indexes.Length; i++)
			{
				// Example: with isNoneZero true, the values 1 and 3 become 0 and 2. With it false,
				// the values are kept as they are.
				result[i] = PConverter.ToInt(indexes[i]) - (isNoneZero ? 1 : 0);
			}
			return result;
		}

		public static int[] GetIndex(IProduireValue[] indexes, bool isNoneZero) => ToIndexes(indexes, isNoneZero);

		public override bool IsAssignable(PType pType)
		{
			if (pType == this)
				return true;
			if (pType is PTypeArray array)
			{
				// An array is accepted when the target is Abstract, when the kinds match, or when
				// the target has no element and its managed type is assignable. The element check
				// then decides. Arrays of any other kind are rejected.
				if (kind == ArrayKind.Abstract || kind == array.kind || (ElementPType == null && ManagedType.IsAssignableFrom(array.ManagedType)))
					return IsArrayAssignable(array, this);
				return false;
			}
			return pType != null && ManagedType.IsAssignableFrom(pType.ManagedType);
		}

		public override IProduireValue CreateInstance(ICreator creator, bool asStatic, params IProduireValue[] parameters)
		{
			// The parameters are read as lengths with no offset. No parameters gives null lengths.
			int[] lengths = parameters == null || parameters.Length == 0 ? null : ToIndexes(parameters, false);
			return 配列形.Create(this, lengths);
		}
	}
}
