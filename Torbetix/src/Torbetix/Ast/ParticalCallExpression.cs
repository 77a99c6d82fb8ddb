/*
 * A dynamic call expression that has its own phrase type and can give back the phrase before its
 * base sentence.
 */
using System.Runtime.CompilerServices;
using Torbetix.TypeModel;
namespace Torbetix.Ast
{
	public sealed class ParticalCallExpression : DynamicCallExpression
	{
		internal ParticalCallExpression( IPrototypeExpression expr, OverloadCollection overloads ) : base( expr, overloads ) {}
		
		public override PhraseTypes PhraseType	{ get{ return PhraseTypes.ParticalCallExpression; } }
		[SpecialName]
		internal IPhrase GetFormerPhrase()
		{
			// If the prototype has no base sentence this returns null. Otherwise it returns that
			// sentence's Former phrase.
			var p	= protoExpr.BaseSentence;
			return (p == null) ? p : p.Former;
		}
		public override string ToString()
		{
			return string.Format( "{0}({1})", Text, this.GetType().Name );
		}
	}
}
