/*
 * Holds a procedure body as ordered statements plus an optional block end statement. Text output
 * and text length both add the indent string for every line break statement and append the block
 * end, so the two stay consistent. Position lookups skip whitespace and line breaks, descend into
 * containers and fall back to a nearby statement or the block end. GetRange spans from the first
 * statement to the block end or the last statement.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Torbetix.Ast
{
	/// <summary>
	/// 文のコレクションを表すクラス
	/// </summary>
	public class StatementCollection : List<IStatement>, ICodeElementCollection
	{
		string indent;
		ブロック終了文 blockEnd;

		public StatementCollection()
		{
		}

		/// <summary>
		/// 改行文をコレクションの末尾に加える
		/// </summary>
		public void AddLine()
		{
			// Appends a line break statement built by ModelBuilder.
			this.Add(ModelBuilder.NewLine());
		}

		/// <summary>
		/// 指定した文をコレクションの末尾に加え、さらに改行文も挿入する
		/// </summary>
		/// <param name="statement"></param>
		public void AddLine(IStatement statement)
		{
			this.Add(statement);
			AddLine();
		}

		internal int GetTextLength()
		{
			int n = 0;
			for (int i = 0; i < this.Count; i++)
			{
				IStatement s = this[i];
				// Each line break also counts the indent length: with indent \t and two line
				// breaks, the total grows by 2 beyond the statements' own lengths.
				if (s.PhraseType == PhraseTypes.改行字句 && this.indent != null)
				{
					n = n + this.indent.Length;
				}
				n += s.TextLength;
			}
			if (this.blockEnd != null)
			{
				n += this.blockEnd.TextLength;
			}
			return n;
		}
		public override string ToString()
		{
			StringBuilder buf = new StringBuilder();
			for (int i = 0; i < this.Count; i++)
			{
				IStatement s = this[i];
				if (s.PhraseType == PhraseTypes.改行字句 && this.indent != null)
				{
					// The indent is written just before each line break statement's text, matching
					// what GetTextLength counts.
					buf.Append(this.indent);
				}
				buf.Append(s.Text);
			}
			if (this.blockEnd != null)
			{
				buf.Append(this.blockEnd.Text);
			}
			return buf.ToString();
		}

		/// <summary>
		/// 文のインデント文字列を取得または設定する
		/// </summary>
		public string Indent
		{
			set { this.indent = value; }
			get { return indent; }
		}

		/// <summary>
		/// 文コレクションの終了文
		/// </summary>
		public ブロック終了文 BlockEnd
		{
			get { return blockEnd; }
			set { blockEnd = value; }
		}

		#region ICodeElementCollection メンバ

		/// <summary>
		/// 指定したコード要素を文としてコレクションの末尾に加える。
		/// </summary>
		/// <param name="value"></param>
		public void Add(ICodeElement value)
		{
			// The element is cast to IStatement, so a non-statement throws InvalidCastException.
			base.Add((IStatement)value);
		}

		/// <summary>
		/// 指定したコード要素を文としてコレクションの末尾にすべて加える。
		/// </summary>
		/// <param name="collection"></param>
		public void AddRange(IEnumerable<ICodeElement> collection)
		{
			// Each item is cast to IStatement while enumerating, with the same failure for
			// non-statements.
			foreach (IStatement item in collection)
			{
				base.Add(item);
			}
		}

		/// <summary>
		/// 指定した文字位置に存在するコード要素を取得する。
		/// </summary>
		/// <param name="comp"></param>
		/// <returns></returns>
		internal ICodeElement FindElementAt(IPositionComparer comp)
		{
			ICodeElement ret = null;

			for (int i = 0; i < this.Count; i++)
			{
				IStatement c = this[i];
				// Whitespace and line break statements are never returned, and the first other
				// statement the comparer hits is used. A container is then asked for the innermost
				// element, which may be null. When nothing hits, the block end is tested.
				if (PPhrase.IsWhiteSpaceNewLine(c))
				{
					continue;
				}
				if (comp.HitTest(c))
				{
					ret = c;
					break;
				}
			}
			if (ret != null)
			{
				if (ret is ICodeElementContainer)
				{
					ret = (ret as ICodeElementContainer).GetElementFromPosition(comp);
				}
			}
			else
			{
				if (this.blockEnd != null)
				{
					if (comp.HitTest(this.blockEnd))
					{
						ret = this.blockEnd;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// 指定した文字位置に存在する文を取得する。
		/// </summary>
		/// <param name="comp"></param>
		/// <returns></returns>
		internal IStatement FindStatementAt(IPositionComparer comp)
		{
			// Last non-whitespace statement seen before the hit, used as a fallback.
			IStatement secondCandidate = null;
			IStatement ret = null;

			for (int i = 0; i < this.Count; i++)
			{
				IStatement c = this[i];

				if (comp.HitTest(c))
				{
					// A position on whitespace or a line break maps to the previous real
					// statement. Example: with [S1, newline, S2] and the position on the newline,
					// S1 is returned.
					if (PPhrase.IsWhiteSpaceNewLine(c))
					{
						ret = secondCandidate;
						break;
					}
					ret = c;
					break;
				}
				else
				{
					if (!PPhrase.IsWhiteSpaceNewLine(c))
					{
						secondCandidate = c;
					}
				}
			}
			// Declarations and statement containers are asked for the innermost statement. A null
			// answer, or no hit at all, falls back to secondCandidate, which after a full scan is
			// the last real statement.
			if (ret is IDeclarationCode)
			{
				ret = (ret as IDeclarationCode).GetStatementFromPosition(comp);
			}
			else if (ret is IStatementContainer)
			{
				ret = (ret as IStatementContainer).GetStatementFromPosition(comp);
			}
			if (ret == null)
			{
				ret = secondCandidate;
			}
			return ret;
		}

		/// <summary>
		/// 指定したウォーキングを使用し、内包するコード要素をウォークする。
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="walker"></param>
		/// <param name="arg"></param>
		/// <returns></returns>
		internal bool WalkElements<T>(ICodeModelWalker<T> walker, T arg) where T:class
		{
			bool ret = false;
			for (int i = 0; i < this.Count; i++)
			{
				ICodeElement ele = this[i];
				// Each element is handled by the first matching kind only, and every element is
				// visited even after a match; the result is true if any walk reported one.
				if (ele is IRefactorableElement)
				{
					if (walker.Walk(ele as IRefactorableElement, arg))
					{
						ret = true;
					}
				}
				else if (ele is IPhraseContainer)
				{
					if (walker.Walk((ele as IPhraseContainer).Phrases, arg))
					{
						ret = true;
					}
				}
				else if (ele is ITreatElement)
				{
					if ((ele as ITreatElement).Treat<T>(walker, arg))
					{
						ret = true;
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// 文のコレクションが含まれる箇所を範囲を求める。
		/// </summary>
		/// <returns></returns>
		internal CodeRange GetRange()
		{
			CodeRange extent = CodeRange.Empty;
			foreach (ICodeElement c in this)
			{
				if (c == null) { continue; }
				CodeRange ext = c.Range;
				if (ext != CodeRange.Empty)
				{
					extent = ext;
					break;
				}
			}

			CodeRange blockEndExt = CodeRange.Empty;
			// The end comes from the block end when present, even if its range is empty; otherwise
			// it comes from the last non-empty statement range.
			if (this.blockEnd != null)
			{
				blockEndExt = this.blockEnd.Range;
			}
			else
			{
				for (int i = this.Count - 1; i > -1; i--)
				{
					ICodeElement c = this[i];
					if (c == null) { continue; }
					CodeRange ext = c.Range;
					if (ext != CodeRange.Empty)
					{
						blockEndExt = ext;
						break;
					}
				}
			}
			CodePosition first = extent.Start;
			CodePosition last = blockEndExt.End;
			CodeRange ext2 = new CodeRange(first, last);
			return ext2;
		}

		/// <summary>
		/// コレクションから指定したコード要素を削除する。
		/// </summary>
		/// <param name="element"></param>
		internal void RemoveStatement(IStatement element)
		{
			int i = this.IndexOf(element);
			if (i != -1)
			{
				// A line break that moves into index i after the removal is removed too.
				this.Remove(element);
				if (i < this.Count)
				{
					if (this[i].PhraseType == PhraseTypes.改行字句)
					{
						this.Remove(this[i]);
					}
				}
			}
		}
		#endregion
	}
}
