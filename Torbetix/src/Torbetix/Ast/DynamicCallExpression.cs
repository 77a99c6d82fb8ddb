/*
 * Picks the procedure definition for a call when the expression is built. The overloads passed in
 * are used if there are any, otherwise the verb's own overloads. A result that cannot be chosen
 * here stays null until SetResolvedMethod fills it in.
 */
using System.Runtime.CompilerServices;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
namespace Torbetix.Ast
{
	public class DynamicCallExpression : ProcedureCallExpression
	{
		readonly OverloadCollection overloads;
		
		手順定義	methodInfo;
		internal DynamicCallExpression( IPrototypeExpression expr, OverloadCollection overloads ) : base( expr )
		{
			this.overloads	= overloads;
			IPrototypeExpression expr0	= this.Expression;
			var vn	= expr.PVerb;
			OverloadCollection candidates	= overloads.Count > 0 ? overloads : vn.Overloads;
			// A single candidate is taken without any applicability check.
			if( candidates.Count == 1 )
			{
				this.methodInfo	= candidates.FirstItem;
			}
			else
			{
				// With zero or several candidates, a method is chosen only when exactly one passes
				// FilterApplicable. With none, or two that both pass, methodInfo is left null.
				OverloadCollection all	= candidates.FilterApplicable( expr0 );
				this.methodInfo			= (all.Count == 1) ? all[ 0 ] : null;
			}
		}
		
		/// <summary>
		/// Uses the same fallback as the constructor, so callers see the set that was actually
		/// searched.
		/// </summary>
		public OverloadCollection Overloads{ get{ return overloads.Count > 0 ? overloads : protoExpr.PVerb.Overloads; } }
		public override 手順定義 MethodInfo	{ get{ return this.methodInfo; } }
		public override PhraseTypes PhraseType	{ get{ return PhraseTypes.DynamicCallExpression; } }
		public override PType GetPType()
		{
			// Until a method is resolved, the type comes from the base class.
			if( this.methodInfo != null )	return this.methodInfo.ReturnValueType;
			
			return base.GetPType();
		}
		internal void SetResolvedMethod( 手順定義 method )
		{
			this.methodInfo	= method;
		}
		public override string ToString()
		{
			return string.Format( "{0}({1})", Text, this.GetType().Name );
		}
	}
}
