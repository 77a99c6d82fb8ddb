/*
 * Token whose text comes from the subclass indexer at a stored index. An index of -1, which
 * IndexOf returns for no match, is rejected at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Torbetix.Ast;

namespace Torbetix
{
	/// <summary>
	/// 文字列字句的
	/// </summary>
	public abstract class StringsToken : Token
  {
    protected readonly int index;

    protected StringsToken(int index) : base()
		{
      if(index==-1)
			{
        throw new ArgumentException(nameof(index));
      }
      this.index= index;
		}

    public abstract string this[int index] { get; }
    
		public override string Text
		{
      get { return this[index]; }
    }
	}
}
