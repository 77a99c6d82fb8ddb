/*
 * Decorator base for nested scopes. It wraps an inner ParseScope and forwards lookups, procedure
 * resolution and matching, source, plugins and token factories to it, so a chain of wrappers ends
 * in the scope that holds the file. Only declaring and removing variables are handled here,
 * against the field table of Construct(), which stays abstract for subclasses to supply. Removal
 * first checks this construct's fields and otherwise passes the variable inward.
 */
using App.Invocation;
using Parsing;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System.Collections.Generic;

namespace Bindings
{
	/// <summary>
	/// ネストされたスコープのデコレータの基盤を表します。
	/// </summary>
	internal abstract class ScopeWrapper : ParseScope
	{
		/// <summary>
		/// Set once by the constructor; if it is null, every forwarded call throws a
		/// NullReferenceException.
		/// </summary>
		protected ParseScope innerScope;

		public ScopeWrapper(ParseScope に)
		{
			this.innerScope = に;
		}

		#region IScope メンバ

		public override PVariable AddVariable(string name, PType 型, bool 定数値として)
		{
			// Declarations in a wrapped scope always become construct fields; only duplicate field
			// names are refused with null.
			var 表 = this.Construct().FieldVariables;
			// Only FieldVariables is checked, so a name held by a static variable is not refused
			// here.
			if (表.Contains(name))
			{
				return null;
			}
			var 変数 = new フィールド変数定義(name, 型, AccessModifiers.None, FieldAccessTypes.ReadAndWrite, this.Construct());
			表.Add(変数);
			this.AddVariableSymbol(変数);
			return 変数;
		}

		public override void RemoveVariable(PVariable rv)
		{
			if (this.Construct().FieldVariables.Contains(rv))
			{
				this.Construct().FieldVariables.Remove(rv);
				this.RemoveVariableSymbol(rv);
			}
			else
			{
				// Variables that are not fields of this construct are removed by the wrapped
				// scope.
				innerScope.RemoveVariable(rv);
			}
		}

		public override bool TryGetVariable3(string name, out PVariable rv)
		{
			return innerScope.TryGetVariable3(name, out rv);
		}

		public override bool ContainsMember(IPMemberInfo o0)
		{
			return innerScope.ContainsMember(o0);
		}

		public override bool TryResolveProcedure(string name, out Procedure rv)
		{
			return innerScope.TryResolveProcedure(name, out rv);
		}
		#endregion IScope メンバ

		public override MatchState MatchProcedure(IProcedurePrototype po, out 手順定義 rv)
		{
			return innerScope.MatchProcedure(po, out rv);
		}

		internal override ITokenFactory GetVariableLocation(PVariable b)
		{
			// The factory comes from the end of the chain; for a GlobalScope, the parser supplies
			// it.
			return innerScope.GetVariableLocation(b);
		}

		internal override ParseSource GetSource()
		{
			return innerScope.GetSource();
		}

		public override PluginManager Plugins()
		{
			return innerScope.Plugins();
		}
	}
}
