/*
 * Base types for script arrays. The non-generic 配列形 fixes its type information from the runtime
 * class at construction and supplies what works on any array: comma-joined text, 1-based access
 * through script values, descending sort from the ascending one, conversion between array classes,
 * and parsing of comma-separated text. 配列形<T> builds the script-value accessors and enumeration on
 * typed indexers, so subclasses mainly supply the indexers, 個数 and the raw list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	/// <summary>
	/// 配列、固定長配列、多次元配列の基になる種類です。
	/// </summary>
	[種類("配列形")]
	public abstract class 配列形 : IProduireClass, IProduireValue, IPConvertable, IPStringConvertable, IInspectable, ICloneable, IEnumerable<IProduireValue>, IEnumerable
	{
		protected PType produireType;

		/// <summary>
		/// 要素の型を持つ配列には配列の型情報を、種類として登録された配列にはその型情報を持たせます。
		/// </summary>
		protected 配列形()
		{
			// 配列と固定長配列は要素の型を問わない配列で、配列句や変数の型(PTypeArray)と同じ型情報を持ちます。
			produireType = GetType().IsGenericType || GetType() == WKTypes.配列 || GetType() == WKTypes.固定長配列 ? PTypeArray.GetPArrayType(GetType()) : PluginManager.GetProduireType(GetType());
		}

		/// <summary>
		/// 要素の型を問わない配列の型情報です。
		/// </summary>
		internal static PType ArrayPType
		{
			get { return PluginManager.ConvertType(WKTypes.配列); }
		}

		public PType ProduireType
		{
			get { return produireType; }
		}

		#region 要素

		[設定項目]
		public abstract int 個数 { get; }

		/// <summary>
		/// 要素を「,」で区切った内容を取得します。
		/// </summary>
		[設定項目]
		public virtual string 内容
		{
			get
			{
				// Items are converted in enumeration order, so items 1, 2 and 3 give 1,2,3, and an
				// empty array gives an empty string.
				var texts = new List<string>();
				foreach (IProduireValue item in this)
				{
					texts.Add(PConverter.ToString(item));
				}
				return string.Join(",", texts);
			}
			set
			{
				// Always throws; the null-conditional keeps a missing type from turning the error
				// into a NullReferenceException.
				throw new ProduireException(produireType?.Name + "の内容は、設定できません。");
			}
		}

		public abstract IProduireValue GetPItem(int index1);

		public virtual IProduireValue GetPItem(int[] indices)
		{
			// Only one index reaches a one-dimensional array.
			if (indices.Length != 1)
				throw new ProduireException("配列の次元数と位置の数が合いません。");
			return GetPItem(indices[0]);
		}

		public abstract void SetPItem(int index1, IProduireValue value);

		public virtual void SetPItem(int[] indices, IProduireValue value)
		{
			if (indices.Length != 1)
				throw new ProduireException("配列の次元数と位置の数が合いません。");
			SetPItem(indices[0], value);
		}

		/// <summary>
		/// 各次元の要素数を返します。
		/// </summary>
		internal virtual int[] GetLengths()
		{
			return new int[] { 個数 };
		}

		/// <summary>
		/// 1から始まる位置の要素を取り除きます。
		/// </summary>
		internal virtual void RemoveAt(int index1)
		{
			// Positions are 1-based: with 3 items, 3 removes raw index 2, while 0 or 4 throws.
			// Removal goes through AsRawList, so that list must support RemoveAt.
			if (index1 < 1 || 個数 < index1)
				throw new ProduireException(PErrors.要素番号範囲外, index1, 個数);
			AsRawList().RemoveAt(index1 - 1);
		}

		public abstract IEnumerator<IProduireValue> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region 並べ替え

		[自分を()]
		[補語("適当に")]
		[並べ替える動詞()]
		public abstract void 適当に並べ替える();

		[自分を()]
		[補語("小さい順に")]
		[並べ替える動詞()]
		public abstract void 小さい順に並べ替える();

		/// <summary>
		/// 配列を大きい順に並べ替えます。小さい順の逆順です。
		/// </summary>
		[自分を()]
		[補語("大きい順に")]
		[並べ替える動詞()]
		public virtual void 大きい順に並べ替える()
		{
			// Sorting ascending and taking a snapshot before writing back means SetPItem never
			// overwrites a value still to be read; 3,1,2 sorts to 1,2,3 and the reversed snapshot
			// 3,2,1 is written to positions 1 to 3.
			小さい順に並べ替える();
			IProduireValue[] items = new List<IProduireValue>(this).ToArray();
			Array.Reverse(items);
			for (int i = 0; i < items.Length; i++)
			{
				SetPItem(i + 1, items[i]);
			}
		}

		[自分を()]
		[補語("昇順に")]
		[並べ替える動詞()]
		public abstract void 昇順に並べ替える();

		[自分を()]
		[補語("降順に")]
		[並べ替える動詞()]
		public abstract void 降順に並べ替える();

		internal abstract void SortWith<TItem>(IComparer<TItem> comparer);

		#endregion

		#region 変換

		internal abstract TItem[] ToTypedArray<TItem>();

		internal abstract void SetFromTypedArray<TItem>(TItem[] value);

		internal abstract void SetFromArray(Array array);

		internal abstract IList AsRawList();

		public abstract object Clone();

		public abstract bool ToManagedValue(Type managedType, out object result);

		public abstract IInspectData GetInspectData();

		/// <summary>
		/// 配列の値を指定の配列型の配列へ移します。
		/// </summary>
		internal static 配列形 Convert(Type arrayType, 配列形 value)
		{
			if (arrayType.IsInstanceOfType(value))
				return value;

			// Activator needs a public parameterless constructor on the target class; the items
			// pass through as an object array.
			var result = (配列形)Activator.CreateInstance(arrayType);
			result.SetFromArray(value.ToTypedArray<object>());
			return result;
		}

		/// <summary>
		/// 配列の値を指定の配列の型情報の配列へ移します。
		/// </summary>
		internal static 配列形 ConvertFrom(PTypeArray arrayType, 配列形 value)
		{
			if (value == null || arrayType.IsAssignable(value.ProduireType))
				return value;

			// An abstract managed type cannot be instantiated, so the flexible-array counterpart
			// is created instead.
			return Convert(arrayType.ManagedType.IsAbstract ? arrayType.GetFlexType().ManagedType : arrayType.ManagedType, value);
		}

		/// <summary>
		/// 配列の型情報から配列を作成します。lengthsは、固定長配列と多次元配列の要素数です。
		/// 要素の型を持たない型情報からは、配列を作成します。
		/// </summary>
		internal static 配列形 Create(PType pType, int[] lengths)
		{
			// Anything that is not PTypeArray, null included, gives a plain 配列 and lengths is
			// ignored.
			var arrayType = pType as PTypeArray;
			if (arrayType == null)
				return new 配列();

			switch (arrayType.Kind)
			{
				// Missing lengths default to one dimension of 0 for a multi-dimensional array and
				// to length 0 for a fixed one; a fixed array reads only lengths[0].
				case PTypeArray.ArrayKind.Multi:
					return 多次元配列<IProduireValue>.Create(arrayType, lengths ?? new int[] { 0 });
				case PTypeArray.ArrayKind.Fixed:
					return 固定長配列<IProduireValue>.CreateSized(arrayType, lengths == null ? 0 : lengths[0]);
				default:
					return 配列.CreateFor(arrayType);
			}
		}

		/// <summary>
		/// 文字列から「,」で区切られた要素を読み取ります。「{」で始まるときは対応する「}」まで、
		/// それ以外は行の終わり、「}」、文字列の終わりまでを読みます。
		/// </summary>
		internal static void ParseStatement(TextCursor cursor, List<IProduireValue> list)
		{
			// For {a,{b,c}} this reads a, then a nested 配列 of b and c that consumes its own
			// braces, then the closing brace, giving two items; {} gives none. Unbraced input
			// stops at a newline, a closing brace or the end without consuming it.
			bool braced = !cursor.IsAtEnd() && cursor.CurrentChar() == '{';
			if (braced)
				cursor.Advance();

			if (!cursor.IsAtEnd() && !cursor.IsAtNewline() && cursor.CurrentChar() != '}')
			{
				while (true)
				{
					list.Add(ParseItem(cursor));
					// Only a comma continues the list; any other stop ends it after the current
					// item.
					if (cursor.IsAtEnd() || cursor.CurrentChar() != ',')
						break;
					cursor.Advance();
				}
			}

			if (braced && !cursor.IsAtEnd() && cursor.CurrentChar() == '}')
				cursor.Advance();
		}

		/// <summary>
		/// 要素を一つ読み取ります。「{」で始まる要素は配列に、「"」で囲まれた要素は「""」を「"」にした文字列になります。
		/// </summary>
		private static IProduireValue ParseItem(TextCursor cursor)
		{
			if (!cursor.IsAtEnd() && cursor.CurrentChar() == '{')
			{
				var items = new List<IProduireValue>();
				ParseStatement(cursor, items);
				return new 配列(items);
			}

			var builder = new StringBuilder();
			bool quoted = false;
			while (!cursor.IsAtEnd())
			{
				char c = cursor.CurrentChar();
				// A quote toggles quoted mode, and inside it a doubled quote adds one literal
				// quote, so "x,""y""" reads as x,"y"; the quote marks themselves never reach the
				// text.
				if (c == '"')
				{
					cursor.Advance();
					if (quoted && !cursor.IsAtEnd() && cursor.CurrentChar() == '"')
					{
						builder.Append('"');
						cursor.Advance();
					}
					else
					{
						quoted = !quoted;
					}
					continue;
				}
				// Commas, closing braces and newlines end an item only outside quotes; spaces are
				// kept, and the item is always text, never a number.
				if (!quoted && (c == ',' || c == '}' || cursor.IsAtNewline()))
					break;
				builder.Append(c);
				cursor.Advance();
			}
			return new 文字列(builder.ToString());
		}

		#endregion

		#region 値の確認

		/// <summary>
		/// 値を要素の型へ変換できるかどうかを確かめ、できるときは変換します。
		/// </summary>
		protected bool CastPValue(ref IProduireValue value)
		{
			PType elementPType = PTypeArray.GetElementType(produireType);
			// Null values, arrays with no element type and variant elements accept any value
			// unchanged; a failed conversion leaves value as it was.
			if (value == null || elementPType == null || PType.IsVariant(elementPType))
				return true;

			IProduireValue converted;
			if (!PConverter._ConvertTo(elementPType, value, out converted))
				return false;

			value = converted;
			return true;
		}

		/// <summary>
		/// 二つの値が等しいかどうかを返します。
		/// </summary>
		protected static bool ComparePValue(IProduireValue valueA, IProduireValue valueB)
		{
			// Two nulls are equal and one null is unequal, so Compare only ever receives two
			// values.
			if (valueA == null || valueB == null)
				return valueA == valueB;

			return PConverter.Compare(valueA, valueB, OperatorTypes.Equal);
		}

		#endregion
	}

	/// <summary>
	/// 要素の型を持つ配列の基になる種類です。
	/// </summary>
	public abstract class 配列形<T> : 配列形
	{
		public abstract T this[int index] { get; set; }

		public abstract T this[long index] { get; set; }

		/// <summary>
		/// 序数で要素を取得または設定します。
		/// </summary>
		public virtual T this[番目 ordinal]
		{
			// Forwards ordinal.Index to the int indexer, so 番目 access uses the same numbering as
			// the subclass indexer.
			get { return this[ordinal.Index]; }
			set { this[ordinal.Index] = value; }
		}

		/// <summary>
		/// 列目で、各要素の列を取得します。
		/// </summary>
		public virtual T[] this[列目 ordinal]
		{
			get { throw new ProduireException("この配列は、列で取得できません。"); }
		}

		[設定項目]
		public abstract 配列形<T> クローン { get; }

		protected virtual bool CastValue(ref T value)
		{
			return true;
		}

		protected virtual bool CompareValue(T valueA, T valueB)
		{
			return EqualityComparer<T>.Default.Equals(valueA, valueB);
		}

		/// <summary>
		/// 1から始まる位置の要素を、処理系の値として取得します。
		/// </summary>
		public override IProduireValue GetPItem(int index1)
		{
			// The 1-based position goes unchanged to the typed indexer and the item is wrapped as
			// a script value; SetPItem casts back with CastTo<T>.
			return PConverter.CreateFromObject(this[index1]);
		}

		/// <summary>
		/// 1から始まる位置へ、要素の型へ変換した値を設定します。
		/// </summary>
		public override void SetPItem(int index1, IProduireValue value)
		{
			this[index1] = PConverter.CastTo<T>(value);
		}

		internal virtual IList<T> AsIList()
		{
			return (IList<T>)AsRawList();
		}

		public override IEnumerator<IProduireValue> GetEnumerator()
		{
			// Runs from 1 to 個数, re-reading 個数 on each step, and yields every item through
			// GetPItem.
			for (int i = 1; i <= 個数; i++)
			{
				yield return GetPItem(i);
			}
		}
	}
}
