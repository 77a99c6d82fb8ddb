/*
 * Exposes a last-in, first-out stack to scripts, with the non-generic スタック fixing the element type
 * to IProduireValue.
 */
using Parsing;
using Torbetix.TypeModel;

namespace Torbetix.CoreLibrary
{
	[種類(DocUrl = "/core/stack.htm")]
	[説明("スタックのデータ構造を持ったオブジェクトです。")]
	public class スタック : スタック<IProduireValue>
	{

	}

	public class スタック<T> : IProduireClass
	{
		public スタック()
		{

		}

		private System.Collections.Generic.Stack<T> items = new System.Collections.Generic.Stack<T>();

		[自分へ]
		public void 積む([を] T 内容)
		{
			items.Push(内容);
		}

		/// <summary>
		/// Throws InvalidOperationException on an empty stack, as 先頭 does; 全要素 lists items from top
		/// to bottom.
		/// </summary>
		[自分から]
		public T 取り出す()
		{
			return items.Pop();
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
