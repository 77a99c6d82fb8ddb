/*
 * A block of code elements that share one indent string, all held in a single
 * CodeElementCollection. Range, TextLength and the position lookups are passed straight to that
 * collection. Treat hands the walker to each child that implements ITreatElement.
 */
using System;
using Torbetix.Ast;
namespace Torbetix.Ast
{
	public class CodeElementBlock : IStatementContainer, ICodeElementContainer, ICodeElement, ITreatElement
	{
		/// <summary>
		/// This collection owns the indent. The constructors and the Indent property read and write
		/// it here, not in a field of the block.
		/// </summary>
		readonly CodeElementCollection	code	= new CodeElementCollection();
		public CodeElementBlock( string indent )
		{
			this.code.Indent	= indent;
		}
		public CodeElementBlock( string indent, ICodeElement element )
		{
			this.code.Indent	= indent;
			this.code.Add( element );
		}
		public CodeRange Range		{ get{ return this.code.GetRange(); } }
		public int TextLength		{ get{ return this.code.GetTextLength(); } }
		public PhraseTypes PhraseType	{ get{ return PhraseTypes.CodeElementIndentSpacer; } }
		public ICodeElement GetElementFromPosition( IPositionComparer position ){ return this.code.FindElementAt( position ); }
		public IStatement GetStatementFromPosition( IPositionComparer position ){ return this.code.FindStatementAt( position ); }
		/// <summary>
		/// Every child is visited, and a true result does not stop the loop. The method returns
		/// true if at least one child returned true, so [false, true, false] gives true. Children
		/// that do not implement ITreatElement are skipped.
		/// </summary>
		public bool Treat<T>( ICodeModelWalker<T> walker, T element ) where T : class
		{
			bool ret	= false;
			for( int i = 0; i < this.code.Count; i++ )
			{
				var child = this.code[ i ];
				if( child is ITreatElement && (child as ITreatElement).Treat( walker, element ) )
					ret	= true;
			}
			return ret;
		}
		public CodeElementCollection CodeList{ get{ return this.code; } }
		public string Indent{ get{ return this.code.Indent; } set{ this.code.Indent = value; } }
		public string Text	{ get{ return ""; } }
	}
}
