/*
 * Wraps a rectangular System.Array of T, built from a list of dimension lengths, and gives the
 * script runtime one-based access to it. The multi-index indexers clone the caller's indices and
 * check each one against 1..length of its dimension. They then shift to zero-based, and throw
 * ProduireException 123 naming the one-based indices and the lengths when any index is out of
 * range. Fill, inspect, flatten, write-back and nesting walk the elements in row-major order with
 * an index counter that carries from the last dimension to the first. That shared order lets
 * ToTypedArray and SetFromTypedArray line up element for element, and sorting relies on this by
 * flattening, sorting and writing back.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary;

/// <summary>
/// 多次元の要素を保持する配列
/// </summary>
public class 多次元配列<T> : 配列形
{
	/// <summary>
	/// Holds the elements; its rank and lengths are fixed at construction, and nothing here resizes
	/// it.
	/// </summary>
	public readonly Array RawArray;
	public 多次元配列(int[] lengths)
	{
		// Array.CreateInstance makes one dimension per entry of lengths, so {2,3} gives a 2x3
		// array of six default T values.
		this.RawArray = Array.CreateInstance(typeof(T), lengths);
	}

	/// <summary>
	/// With no element type the elements are kept as IProduireValue; otherwise c.ManagedType is
	/// instantiated. An int[] is not an object[], so Activator passes e as the single constructor
	/// argument. ManagedType therefore needs a constructor taking int[] and must derive from 配列形.
	/// </summary>
	internal static 配列形 Create(PTypeArray c, int[] e)
	{
		配列形 f;
		if (c.ElementPType == null)
		{
			f = new 多次元配列<IProduireValue>(e);
		}
		else
		{
			f = (配列形)Activator.CreateInstance(c.ManagedType, e);
		}
		return f;
	}

	/// <summary>
	/// A single one-based index is passed through as index1 - 1 with no range check of its own, so
	/// a bad index surfaces as whatever Array.GetValue or SetValue throws.
	/// </summary>
	[設定項目]
	public T this[int index1]
	{
		get => (T)RawArray.GetValue(index1 - 1);
		set => RawArray.SetValue(value, index1 - 1);
	}

	public T this[int[] indices]
	{
		get
		{
			// Every dimension is checked before anything is thrown. The message is built from the
			// already decremented copy and FormatIndices adds 1 back, so indices {3,1} on a 2x2
			// array report (3,1) against lengths (2,2).
			bool hasInvalidIndex = false;
			indices = (int[])indices.Clone();
			for (int i = 0; i < indices.Length; i++)
			{
				if (indices[i] < 1 || indices[i] > this.RawArray.GetLength(i)) hasInvalidIndex = true;
				// This decrements a copy, so the caller's index array can be reused for a second
				// access.
				indices[i]--;
			}
			return hasInvalidIndex ? throw new ProduireException(123, FormatIndices(indices, false), FormatLengths()) : (T)RawArray.GetValue(indices);
		}
		set
		{
			bool hasInvalidIndex = false;
			indices = (int[])indices.Clone();
			for (int i = 0; i < indices.Length; i++)
			{
				// Same decrement of a copy as the getter; the caller's index array is left as it
				// was.
				if (indices[i] < 1 || indices[i] > this.RawArray.GetLength(i)) hasInvalidIndex = true;
				indices[i]--;
			}
			if (hasInvalidIndex) throw new ProduireException(123, FormatIndices(indices, false), FormatLengths());
			RawArray.SetValue(value, indices);
		}
	}

	/// <summary>
	/// Same checks as the int[] indexer; Array.GetValue and SetValue accept long indices directly,
	/// so no narrowing is done.
	/// </summary>
	[設定項目]
	public T this[long[] indices]
	{
		get
		{
			bool hasInvalidIndex = false;
			indices = (long[])indices.Clone();
			for (int i = 0; i < indices.Length; i++)
			{
				if (indices[i] < 1L || indices[i] > RawArray.GetLength(i)) hasInvalidIndex = true;
				indices[i]--;
			}
			return hasInvalidIndex
				? throw new ProduireException(123, FormatIndices(indices, false), FormatLengths())
				: (T)RawArray.GetValue(indices);
		}
		set
		{
			bool hasInvalidIndex = false;
			indices = (long[])indices.Clone();
			for (int i = 0; i < indices.Length; i++)
			{
				if (indices[i] < 1L || indices[i] > RawArray.GetLength(i)) hasInvalidIndex = true;
				indices[i]--;
			}
			if (hasInvalidIndex) throw new ProduireException(123, FormatIndices(indices, false), FormatLengths());
			RawArray.SetValue(value, indices);
		}
	}

	/// <summary>
	/// Total element count over all dimensions, e.g. 6 for a 2x3 array, not the length of the first
	/// dimension.
	/// </summary>
	public override int 個数 => RawArray.Length;

	/// <summary>
	/// Returns Array.Clone's shallow copy of the underlying array, which is a plain Array rather
	/// than a new 多次元配列, and the element objects are shared.
	/// </summary>
	public override object Clone() => RawArray.Clone();
	internal override IList AsRawList() => RawArray;

	[自分を]
	[動詞("埋める")]
	public void 埋める([で] T 値)
	{
		// The counter starts at all zeros. After each write it increments the last dimension and
		// carries into the previous one on wrap, so a 2x3 array is visited (0,0),(0,1),(0,2),(1,0)
		// and so on. After the final element every digit wraps back to zero, and the loop ends by
		// count.
		int numdimensions = this.RawArray.Rank;
		int[] index = new int[numdimensions];
		for (int i = 0, len = this.RawArray.Length; i < len; i++)
		{
			this.RawArray.SetValue(値, index);
			for (int j = numdimensions; j > 0; j--)
			{
				index[j - 1]++;
				if (index[j - 1] >= this.RawArray.GetLength(j - 1)) index[j - 1] = 0;
				else break;
			}
		}
	}

	public override void 適当に並べ替える()
	{
	}

	public override void 小さい順に並べ替える()
	{
	}

	public override void 大きい順に並べ替える()
	{
	}

	public override void 昇順に並べ替える()
	{
	}

	public override void 降順に並べ替える()
	{
	}

	[除外]
	public override IEnumerator<IProduireValue> GetEnumerator()
	{
		// Enumerating a multidimensional Array yields elements in row-major order. They are
		// converted and copied into a list first, so the enumerator is a snapshot.
		List<IProduireValue> values = new();
		foreach (object value in RawArray) values.Add(PConverter._CreateFromObj(value));
		return values.GetEnumerator();
	}
	/// <summary>
	/// Per-instance re-entry guard: if an element leads back to this array while it is being
	/// inspected, the nested call returns a placeholder instead of recursing.
	/// </summary>
	private int inspectDepth = 0;

	[除外]
	public override IInspectData GetInspectData()
	{
		if (inspectDepth == 1) return new StringInspectData($"[循環するため省略]({produireType!.Name})");
		inspectDepth++;
		List<IInspectData> list = new(this.RawArray.Length);
		int numdimensions = this.RawArray.Rank;
		int[] indices = new int[numdimensions];
		for (int t = RawArray.Length, i = 0; i < t; i++)
		{
			IProduireValue? value = this.RawArray.GetValue(indices) as IProduireValue;
			string index = FormatIndices(indices, false);
			// Strings and numbers are shown inline after their one-based label such as (1,2).
			// Inspectable values become expandable entries, and anything else falls back to its
			// string form.
			if (value is 文字列 || value is 数値) list.Add(new StringInspectData(index + PConverter.ToString(value)));
			else if (value is IInspectable)
			{
				IInspectable? inspectable = value as IInspectable;
				list.Add(new VirtualInspectData(index, value.ProduireType.Name, inspectable));
			}
			else list.Add(new StringInspectData(index + PConverter.ToString(value)));

			for (int j = numdimensions; j > 0; j--)
			{
				indices[j - 1]++;
				if (indices[j - 1] >= this.RawArray.GetLength(j - 1)) indices[j - 1] = 0;
				else break;
			}
		}
		// The depth is restored only after the whole walk, so the guard covers exactly the
		// duration of this inspection.
		inspectDepth--;
		return new ListInspectData($"多次元固定長配列 [{RawArray.Length}]", list);
	}

	/// <summary>
	/// Returns the length of each dimension in rank order, e.g. {2,3}; FormatLengths uses it for
	/// error messages.
	/// </summary>
	internal override int[] GetLengths()
	{
		int[] array = new int[RawArray.Rank];
		for (int i = 0; i < array.Length; i++) array[i] = RawArray.GetLength(i);
		return array;
	}

	private string FormatLengths() => FormatIndices(GetLengths(), true);

	/// <summary>
	/// b marks values that are already counts. When b is false, 1 is added to turn zero-based
	/// indices into the one-based form the script sees, so {0,2} becomes (1,3); lengths {2,3} with
	/// b true stay (2,3).
	/// </summary>
	private static string FormatIndices(int[] a, bool b)
	{
		string text = "(";
		for (int i = 0; i < a.Length; i++)
		{
			if (i > 0) text += ",";
			int num2 = a[i];
			if (!b) num2++;
			text += num2;
		}
		text += ")";
		return text;
	}

	/// <summary>
	/// Overload for the long[] indexer, following the same formatting rule.
	/// </summary>
	private static string FormatIndices(long[] a, bool b)
	{
		string text = "(";
		for (int i = 0; i < a.Length; i++)
		{
			if (i > 0) text += ",";
			long num2 = a[i];
			if (!b) num2++;
			text += num2;
		}
		text += ")";
		return text;
	}

	/// <summary>
	/// No managed conversion is offered here, so callers always get false and a null result.
	/// </summary>
	public override bool ToManagedValue(Type managedType, out object? result)
	{
		result = null;
		return false;
	}

	/// <summary>
	/// Flattens into a one-dimensional array in row-major order; the companion
	/// SetFromTypedArray&lt;TItem&gt;(TItem[]) writes back in the same order, so the two round-trip.
	/// </summary>
	internal override TItem[] ToTypedArray<TItem>()
	{
		int count = RawArray.Length;
		TItem[] arr = new TItem[count];
		int numdimensions = RawArray.Rank;
		int[] index = new int[numdimensions];
		for (int i = 0; i < count; i++)
		{
			arr[i] = PConverter._To<TItem>((IPConvertable)(RawArray.GetValue(index) as IProduireValue));
			// Carry from the last dimension: a digit that stays under its length stops the carry,
			// and one that reaches it resets to zero so the next outer digit advances.
			for (int j = numdimensions - 1; j > -1; j--)
			{
				index[j]++;
				if (index[j] < RawArray.GetLength(j)) break;
				else index[j] = 0;
			}
		}
		return arr;
	}

	/// <summary>
	/// Builds nested 配列 lists with one level per dimension. levels[0] is the outermost list and
	/// levels[rank-1] receives the elements, and at the start each level is added to its parent.
	/// For a 2x2 array, e00 and e01 go into the first inner list. Advancing dimension 0 then
	/// creates a fresh inner list under levels[0] for e10 and e11, giving [[e00,e01],[e10,e11]].
	/// </summary>
	internal IProduireValue[] ToProduireValues(int arity)
	{
		int numdimensions = RawArray.Rank;
		int[] index = new int[numdimensions];
		配列[] levels = new 配列[numdimensions];
		配列? current = null;
		for (int i = 0; i < numdimensions; i++)
		{
			levels[i] = new 配列();
			if (current != null) current.追加(levels[i]);
			current = levels[i];
		}
		int num = 0;
		int count = RawArray.Length;
		while (num < count)
		{
			current!.追加(PConverter.CreateValue(RawArray.GetValue(index)!));
			for (int j = numdimensions - 1; j > -1; j--)
			{
				index[j]++;
				if (index[j] < RawArray.GetLength(j))
				{
					// Every dimension inside the one that advanced has rolled over and starts a new
					// sub-list under its fresh parent.
					for (int k = j + 1; k < numdimensions; k++)
					{
						levels[k] = new 配列();
						levels[k - 1].追加(levels[k]);
					}
					current = levels[numdimensions - 1];
					break;
				}
				// On the last element every digit overflows; the reset is skipped there and the
				// outer loop then ends.
				if (num + 1 < count)
				{
					index[j] = 0;
				}
			}
			num++;
		}
		// Only the outermost list is converted, so the result has one entry per slice of the first
		// dimension.
		return ((配列<IProduireValue>)levels[0]).ToTypedArray<IProduireValue>();
	}

	/// <summary>
	/// a is consumed in row-major order and must hold at least 個数 items; each item is wrapped with
	/// PConverter.CreateValue before it is stored.
	/// </summary>
	internal override void SetFromTypedArray<TItem>(TItem[] a)
	{
		int numdimensions = RawArray.Rank;
		int[] index = new int[numdimensions];
		for (int k = 0, num = RawArray.Length; k < num; k++)
		{
			RawArray.SetValue(PConverter.CreateValue(a[k]), index);
			for (int j = numdimensions; j > 0; j--)
			{
				index[j - 1]++;
				if (index[j - 1] >= RawArray.GetLength(j - 1)) index[j - 1] = 0;
				else break;
			}
		}
	}

	/// <summary>
	/// Copies position by position using the same index tuple on both arrays, so a needs the same
	/// rank and no shorter dimension, or Array.GetValue throws.
	/// </summary>
	internal override void SetFromArray(Array a)
	{
		int numdimensions = RawArray.Rank;
		int[] index = new int[numdimensions];
		for (int k = 0, num = RawArray.Length; k < num; k++)
		{
			RawArray.SetValue(PConverter.CreateValue(a.GetValue(index)!), index);
			for (int j = numdimensions; j > 0; j--)
			{
				index[j - 1]++;
				if (index[j - 1] >= RawArray.GetLength(j - 1)) index[j - 1] = 0;
				else break;
			}
		}
	}

	/// <summary>
	/// The GetPItem and SetPItem pairs route through the one-based indexers, so their range checks
	/// and error 123 apply, with conversion between T and IProduireValue on the way.
	/// </summary>
	public override IProduireValue GetPItem(int index1)
	{
		return PConverter.CreateValue(this[index1])!;
	}

	public override IProduireValue GetPItem(int[] indices)
	{
		return PConverter.CreateValue(this[indices])!;
	}

	public override void SetPItem(int index1, IProduireValue value)
	{
		this[index1] = (T)PConverter.ConvertTo(value, typeof(T))!;
	}

	public override void SetPItem(int[] indices, IProduireValue value)
	{
		this[indices] = (T)PConverter.ConvertTo(value, typeof(T))!;
	}

	/// <summary>
	/// Sorts across all dimensions as one row-major sequence: a 2x2 array [[4,3],[2,1]] with an
	/// ascending comparer becomes [[1,2],[3,4]].
	/// </summary>
	internal override void SortWith<TItem>(IComparer<TItem> a)
	{
		TItem[] array = this.ToTypedArray<TItem>();
		Array.Sort(array, a);
		this.SetFromTypedArray<TItem>(array);
	}
}
