/*
 * Exposes a first-in, first-out queue to scripts; the non-generic キュー fixes the element type to
 * IProduireValue, and 並ばせる and 入れる are two verbs for the same enqueue.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/queue.htm")]
	[説明("キューのデータ構造を持ったオブジェクトです。")]
	public class キュー : キュー<IProduireValue>
	{

	}

	public class キュー<T> : IProduireClass
	{
		public キュー()
		{

		}

		private System.Collections.Generic.Queue<T> items = new System.Collections.Generic.Queue<T>();

		[自分へ, 動詞("並ばせる")]
		public void 並ばせる([を] T 内容)
		{
			items.Enqueue(内容);
		}

		[自分へ, 動詞("入れる")]
		public void 入れる([を] T 内容)
		{
			items.Enqueue(内容);
		}

		/// <summary>
		/// Throws InvalidOperationException when the queue is empty, as 先頭 does.
		/// </summary>
		[自分から, 動詞("取り出す")]
		public T 取り出す()
		{
			return items.Dequeue();
		}

		[自分を, 動詞("すべて消す", "クリア")]
		public void すべて消す()
		{
			items.Clear();
		}

		public T 先頭 => items.Peek();
		public int 要素数 => items.Count;
		public T[] 全要素 => items.ToArray();
	}
}
