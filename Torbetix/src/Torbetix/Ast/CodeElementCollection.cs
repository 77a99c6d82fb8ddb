/*
 * Holds an ordered list of code elements and answers position queries over it. FindElementAt and
 * FindStatementAt pick the last element placed at or before a position, then descend into
 * containers. GetRange and GetTextLength summarise the whole list. RemoveElement also drops a
 * directly following line break, and Find searches nested CodeElementBlock lists recursively. The
 * position searches depend on the elements being stored in text order.
 */
using System.Collections.Generic;

namespace Torbetix.Ast
{
	/// <summary>
	/// コード要素のコレクションを表すクラス
	/// </summary>
	public class CodeElementCollection : List<ICodeElement>, ICodeElementCollection
	{
		/// <summary>
		/// Indent string stored for callers; nothing in this class reads it.
		/// </summary>
		string indent;

		#region ICodeElementCollection メンバ

		/// <summary>
		/// 指定した位置に存在するコード要素を取得する。
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		internal ICodeElement FindElementAt(IPositionComparer position)
		{
			ICodeElement foundElement = null;

			// The scan keeps the last element before the first one for which Compare is negative,
			// and stops there, which relies on text order. Elements whose start char position is
			// -1 are skipped and can never be chosen.
			for (int i = 0; i < this.Count; i++)
			{
				ICodeElement c = this[i];
				if (c.Range.Start.CharPosition == -1)
				{
					continue;
				}
				if (position.Compare(c) < 0)
				{
					break;
				}
				else
				{
					foundElement = c;
				}
			}
			ICodeElement ret = null;
			// Only containers are searched further; a plain element counts only if the position hits it.
			if (foundElement is ICodeElementContainer)
			{
				ret = (foundElement as ICodeElementContainer).GetElementFromPosition(position);
			}
			else if (foundElement != null && position.HitTest(foundElement))
			{
				ret = foundElement;
			}
			return ret;
		}

		/// <summary>
		/// 指定した位置に存在する文を取得する。
		/// </summary>
		/// <param name="position"></param>
		/// <returns></returns>
		internal IStatement FindStatementAt(IPositionComparer position)
		{
			ICodeElement foundElement = null;
			for (int i = 0; i < this.Count; i++)
			{
				ICodeElement c = this[i];
				if (c.Range.Start.CharPosition == -1)
				{
					continue;
				}
				if (position.Compare(c) < 0)
				{
					break; //ハズレ
				}
				else
				{
					foundElement = c;
				}
			}

			IStatement ret = null;

			// A container found this way answers for itself and may return null. A non-container
			// counts only when it is an IStatement that the position actually hits, so any other
			// element kind yields null.
			if (foundElement is IStatementContainer)
			{
				ret = (foundElement as IStatementContainer).GetStatementFromPosition(position);
			}
			else if (foundElement is IStatement)
			{
				if (position.HitTest(foundElement))
				{
					ret = foundElement as IStatement;
				}
				else
				{
					ret = null;
				}
			}
			return ret;
		}

		internal int GetTextLength()
		{
			int n = 0;
			foreach (ICodeElement ele in this)
			{
				n += ele.TextLength;
			}
			return n;
		}

		/// <summary>
		/// コード要素を含める範囲（≒先頭位置と終端位置）を表す CodeRange オブジェクトを取得
		/// </summary>
		public CodeRange GetRange()
		{
			// Start comes from the first element with a non-empty range and end from the last one,
			// skipping null entries. If no element has a range, both halves come from
			// CodeRange.Empty.
			CodeRange first = CodeRange.Empty;
			foreach (ICodeElement c in this)
			{
				if (c == null) { continue; }
				CodeRange ext = c.Range;
				if (ext != CodeRange.Empty)
				{
					first = ext;
					break;
				}
			}
			CodeRange last = CodeRange.Empty;
			for (int i = this.Count - 1; i > -1; i--)
			{
				ICodeElement c = this[i];
				if (c == null) { continue; }
				CodeRange ext = c.Range;
				if (ext != CodeRange.Empty)
				{
					last = ext;
					break;
				}
			}
			CodePosition start = first.Start;
			CodePosition end = last.End;
			CodeRange ext2 = new CodeRange(start, end);
			return ext2;
		}

		/// <summary>
		/// 指定したコード要素を集合から削除する。
		/// </summary>
		/// <param name="c"></param>
		internal void RemoveElement(ICodeElement c)
		{
			int i = this.IndexOf(c);
			if (i != -1)
			{
				// After removal the next element has shifted into index i; if it is a line break
				// it is removed too, so deleting an element also deletes its trailing newline.
				this.Remove(c);
				if (i < this.Count)
				{
					if (this[i].PhraseType == PhraseTypes.改行字句)
					{
						this.Remove(this[i]);
					}
				}
			}
		}

		/// <summary>
		/// 指定した要素を持っているかどうか調べる
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public bool Find(ICodeElement target)
		{
			return Find(this, target);
		}

		/// <summary>
		/// 指定した要素を持っているかどうか調べる
		/// </summary>
		/// <param name="list"></param>
		/// <param name="target"></param>
		/// <returns></returns>
		static bool Find(CodeElementCollection list, ICodeElement target)
		{
			// Matches by ==, and descends into each CodeElementBlock's CodeList, so elements
			// nested at any depth are found.
			foreach (ICodeElement e in list)
			{
				if (e == target)
				{
					return true;
				}
				if (e is CodeElementBlock)
				{
					if (Find((e as CodeElementBlock).CodeList, target) == true)
					{
						return true;
					}
				}
			}
			return false;
		}

		public string Indent
		{
			get { return indent; }
			set { indent = value; }
		}
		#endregion

		#region ICodeElementCollection メンバ

		void ICodeElementCollection.AddRange(IEnumerable<ICodeElement> c) { AddRange(c); }

		#endregion
	}
}
