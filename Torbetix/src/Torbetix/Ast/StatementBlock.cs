/*
 * A block of statements with one indent, kept in a StatementCollection. Text and GetTextLength
 * rebuild the block's source by writing the indent in front of each line-break element. Range, the
 * position lookups and walking are passed to the collection. AddLine adds lines through the
 * collection.
 */
using System;
using System.Text;
using Torbetix.Ast;
namespace Torbetix.Ast
{
	public class StatementBlock : IStatement, ICodeElement, IStatementContainer, ICodeElementContainer, ITreatElement
	{
		readonly StatementCollection	code	= new StatementCollection();
		public StatementBlock( string indent ){	this.code.Indent	= indent; }
		public StatementBlock( string indent, IStatement statement )
		{
			this.code.Indent	= indent;
			this.code.Add( statement );
		}
		public CodeRange Range		{ get{ return this.code.GetRange(); } }
		/// <summary>
		/// This property counts characters itself, including indents, instead of asking the
		/// collection for the length.
		/// </summary>
		public int TextLength		{ get{ return this.GetTextLength(); } }
		public PhraseTypes PhraseType	{ get{ return PhraseTypes.StatementIndentSpacer; } }
		public ICodeElement GetElementFromPosition( IPositionComparer position ){ return this.code.FindElementAt( position ); }
		public IStatement GetStatementFromPosition( IPositionComparer position ){ return this.code.FindStatementAt( position ); }
		/// <summary>
		/// Walking is done by the collection's WalkElements, not by a loop in this class.
		/// </summary>
		public bool Treat<T>( ICodeModelWalker<T> walker, T element ) where T : class
		{
			return this.code.WalkElements( walker, element );
		}
		public void AddLine()					{ this.code.AddLine(); }
		public void AddLine( IStatement statement ){ this.code.AddLine( statement ); }
		
		public StatementCollection Statements	{ get{ return this.code; } }
		public string Indent	{ get{ return this.code.Indent; } set{ this.code.Indent = value; } }
		public string Text
		{
			get
			{
				string				indent	= this.code.Indent;
				var	text	= new StringBuilder();
				
				for( int i = 0; i < this.code.Count; i++ )
				{
					var p	= this.code[ i ];
					// The indent goes in front of every 改行字句 element's text. If the indent is
					// null, nothing is inserted.
					if( p.PhraseType == PhraseTypes.改行字句 )
					{
						if( indent != null ) text.Append( indent );
					}
					text.Append( p.Text );
				}
				
				return text.ToString();
			}
		}
		/// <summary>
		/// Must add up the same characters that Text writes, or lengths and text will not match.
		/// For example, with indent "\t" and children of length 3, a 改行字句 of length 1, then 2, the
		/// count is 3 + 1 + 1 + 2 = 7.
		/// </summary>
		internal int GetTextLength()
		{
			string				indent	= this.code.Indent;
			int	cnt		= 0;
			
			for( int i = 0; i < this.code.Count; i++ )
			{
				var p	= this.code[ i ];
				if( p.PhraseType == PhraseTypes.改行字句 )
				{
					if( indent != null ) cnt	+= indent.Length;
				}
				cnt	+= p.TextLength;
			}
			
			return cnt;
		}
	}
}
