/*
 * Exposes a priority queue to scripts over SortedBucketQueue, which keeps one FIFO bucket for each
 * distinct priority in a sorted dictionary. The largest priority under the comparer is served
 * first, and items that share a priority leave in insertion order. A bucket is removed once it
 * empties, so the dictionary holds only non-empty buckets.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/queue.htm")]
	[説明("優先度キューのデータ構造を持ったオブジェクトです。")]
	public class 優先度キュー : 優先度キュー<IProduireValue>
	{

	}

	public class 優先度キュー<T> : IProduireClass
	{
		public T 先頭 => queue.Peek2();
		public int 要素数 => queue.Count();
		public T[] 全要素 => queue.ToArray();

		public 優先度キュー() { }

		private SortedBucketQueue<long, T> queue = new SortedBucketQueue<long, T>();

		[自分へ, 動詞("並ばせる")]
		public void 並ばせる([で] long 優先度, [を] T 内容)
		{
			queue.Enqueue2(優先度, 内容);
		}

		[自分へ, 動詞("入れる")]
		public void 入れる([で] long 優先度, [を] T 内容)
		{
			queue.Enqueue2(優先度, 内容);
		}

		[自分から, 動詞("取り出す")]
		public T 取り出す()
		{
			return queue.Dequeue2();
		}

		[自分を, 動詞("すべて消す", "クリア")]
		public void すべて消す()
		{
			queue.Clear();
		}
	}
}

namespace Parsing
{
	internal class SortedBucketQueue<T0, T1>
	{
		private readonly System.Collections.Generic.SortedDictionary<T0, System.Collections.Generic.Queue<T1>> _dict;
		private readonly System.Collections.Generic.IComparer<T0> _comparer;

		/// <summary>
		/// Sums the bucket sizes on every call, so each call costs one pass over the buckets.
		/// </summary>
		public int Count()
		{
			int count = 0;

			foreach (var kvp in _dict)
			{
				count += kvp.Value.Count;
			}

			return count;
		}

		public SortedBucketQueue(System.Collections.Generic.IComparer<T0> comparer = null)
		{
			_dict = new System.Collections.Generic.SortedDictionary<T0, System.Collections.Generic.Queue<T1>>();
			_comparer = comparer ?? System.Collections.Generic.Comparer<T0>.Default;
		}

		public void Enqueue2(T0 優先度, T1 item)
		{
			if (!_dict.ContainsKey(優先度))
				_dict[優先度] = new System.Collections.Generic.Queue<T1>();

			_dict[優先度].Enqueue(item);
		}

		/// <summary>
		/// Unlike Peek2, which throws on an empty queue, this returns default(T1), which is null
		/// for the script-facing class.
		/// </summary>
		public T1 Dequeue2()
		{
			if (_dict.Count == 0)
				return default(T1);

			T0 最高優先度 = FindHighestPriority(_comparer, _dict);
			T1 item = _dict[最高優先度].Dequeue();

			if (_dict[最高優先度].Count == 0)
				_dict.Remove(最高優先度);

			return item;
		}

		/// <summary>
		/// Scans every key and keeps the greatest one by _comparer; for example, keys 1, 5 and 3
		/// give 5.
		/// </summary>
		private T0 FindHighestPriority(System.Collections.Generic.IComparer<T0> _comparer, System.Collections.Generic.SortedDictionary<T0, System.Collections.Generic.Queue<T1>> _dict)
		{
			bool first = true;
			T0 最高優先度;
			最高優先度 = default(T0);
			foreach (var i in _dict.Keys)
			{
				if (first)
				{
					最高優先度 = i;
					first = false;
				}
				else
				{
					if (_comparer.Compare(i, 最高優先度) > 0)
					{
						最高優先度 = i;
					}
				}
			}

			return 最高優先度;
		}

		public T1 Peek2()
		{
			if (_dict.Count == 0)
				throw new System.InvalidOperationException("The queue is empty.");

			T0 最高優先度 = FindHighestPriority(_comparer, _dict);
			return _dict[最高優先度].Peek();
		}

		internal void Clear()
		{
			_dict.Clear();
		}

		/// <summary>
		/// Buckets are laid out in ascending key order, and each bucket's items are written back to
		/// front within its slot: buckets 1:[a,b] and 5:[c] give [b, a, c].
		/// </summary>
		internal T1[] ToArray()
		{
			T1[] result = new T1[Count()];
			int count = 0;

			foreach (var kvp in _dict)
			{
				count += kvp.Value.Count;

				int i = 0;
				foreach (var item in kvp.Value)
				{
					result[count - i - 1] = item;
					i++;
				}
			}

			return result;
		}
	}
}
