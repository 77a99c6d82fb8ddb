/*
 * Single-character token that stores an offset and gets its text from the subclass indexer at that
 * offset. Offset 1 yields the indexer's second character as a one-character string.
 */
using System.Diagnostics.CodeAnalysis;
using Torbetix.Ast;

namespace Torbetix
{
	/// <summary>
	/// 句読点字句的
	/// </summary>
	public abstract class 一文字記号字句 : Token, ISymbolToken
  {
    protected readonly int index;

    protected 一文字記号字句(int index)
    {
      this.index = index;
    }
    public abstract char this[int index] { get; }
    
		public override string Text
		{
      get { return this[index].ToString(); }
    }
		public override PhraseTypes PhraseType
		{
			get { return PhraseTypes.一文字記号字句; }
		}
	}
}
