/*
 * Scope for a property procedure body; it only changes the reported construct to the property's,
 * leaving all other lookups to the wrapped scope.
 */
using App.Invocation;
using Torbetix.Ast;

namespace Bindings
{
	/// <summary>
	/// プロパティ手順のスコープを表します。
	/// </summary>
	internal class PropertyScope : ScopeWrapper
	{
		internal readonly PropertyProcedure PropertyBody;

		public PropertyScope(PropertyProcedure kt, ParseScope ku) : base(ku)
		{
			this.PropertyBody = kt;
		}

		public override Construct Construct()
		{
			return this.PropertyBody.Construct;
		}
	}
}
