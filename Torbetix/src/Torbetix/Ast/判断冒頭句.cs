/*
 * Wraps another phrase and marks it as the opening phrase of a judgement, under its own phrase
 * type. Text, range, length, type and child lookup are all taken from the wrapped phrase. The
 * wrapper only changes PhraseType.
 */
using System;
using Torbetix.TypeModel;
namespace Torbetix.Ast
{
	public class 判断冒頭句 : IExpressionPhrase, IPhrase, IStatement, ICodeElement, IPhraseContainer, ICodeElementContainer
	{
		/// <summary>
		/// Every member except PhraseType reads from this phrase, so it is expected to be set.
		/// </summary>
		public readonly	IPhrase	ActualPhrase;
		internal 判断冒頭句( IPhrase actualPhrase )
		{
			this.ActualPhrase	= actualPhrase;
		}
		
	#region IExpressionPhrase Members
		public string ActualText{ get{ return this.ActualPhrase.ActualText; } }
		public string DisplayText{ get{ return this.ActualPhrase.DisplayText; } }
		public PhraseTypes PhraseType	{ get{ return PhraseTypes.判断冒頭句; } }
		public string Text{ get{ return this.ActualPhrase.Text; } }
	#endregion
		
		public CodeRange Range		{ get{ return this.ActualPhrase.Range; } }
		public int TextLength		{ get{ return this.ActualPhrase.TextLength; } }
		/// <summary>
		/// Uses an `as` cast to IPhraseContainer, so the child phrases and position lookup depend
		/// on the wrapped phrase implementing that interface.
		/// </summary>
		public IPhrase[] Phrases	{ get{ return (this.ActualPhrase as IPhraseContainer).Phrases; } }
		public ICodeElement GetElementFromPosition( IPositionComparer position ){ return	(this.ActualPhrase as IPhraseContainer).GetElementFromPosition( position ); }
		public PType GetPType()		{ return this.ActualPhrase.GetPType(); }
		public override string ToString()	{ return this.Text; }
	}
}
