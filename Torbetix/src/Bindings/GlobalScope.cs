/*
 * Acts as the outermost scope of a source file, or of a namespace within it, resolving names
 * against the file's global construct instead of an enclosing scope. Variable and procedure
 * lookups go to CurrentFile().Global. Member visibility also scans global classes in referenced
 * namespaces. Overload matching goes straight to the verb's own overload set. The parser, source
 * and plugin manager are fixed at construction and are what GetVariableLocation, GetSource and
 * Plugins hand out.
 */
using App.Invocation;
using Parsing;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System;

namespace Bindings
{
	/// <summary>
	/// グローバルスコープを表します。
	/// </summary>
	internal class GlobalScope : ParseScope
	{
		private readonly ScriptParser ParseDelegate;
		/// <summary>
		/// Assigned only by the namespace constructor, so it stays null for a file-level scope.
		/// </summary>
		internal readonly NamespacePart CurrentNamespace;
		private readonly ParseSource ファイル;
		private readonly PluginManager プラグイン管理;

		/// <summary>
		/// グローバルスコープパーサを初期化します。
		/// </summary>
		internal GlobalScope(ScriptParser パーサ, ParseSource ファイル, PluginManager プラグイン管理)
		{
			this.ファイル = ファイル;
			this.プラグイン管理 = プラグイン管理;
			this.ParseDelegate = パーサ;
		}

		/// <summary>
		/// ネームスペースパーサを初期化します。
		/// </summary>
		internal GlobalScope(ScriptParser パーサ, NamespacePart ネームスペース, ParseSource ファイル, PluginManager プラグイン管理)
		{
			this.ファイル = ファイル;
			CurrentNamespace = ネームスペース;
			this.プラグイン管理 = プラグイン管理;
			this.ParseDelegate = パーサ;
		}

		public override PVariable AddVariable(string id, PType 型, bool 定数値として)
		{
			// Variables cannot be declared at this level, and every call throws.
			throw new System.InvalidOperationException();
		}

		#region IScope メンバ

		public override bool TryGetVariable3(string name, out PVariable rv)
		{
			if (this.CurrentFile().Global.TryGetVariable(name, out rv))
			{
				return true;
			}
			rv = null;
			return false;
		}

		public override void RemoveVariable(PVariable rv)
		{
			this.CurrentFile().Global.RemoveVariable(rv);
			// Both the global construct and this scope's symbol tracking are updated, so the two
			// stay in step.
			this.RemoveVariableSymbol(rv);
		}

		public override bool ContainsMember(IPMemberInfo member)
		{
			if (this.CurrentFile().Global.IsInherit(member.DeclaringType))
			{
				return true;
			}
			bool found = false;
			// Besides the file's own global construct, a member is visible when its declaring type
			// is a global class in any referenced namespace. The search stops at the first match.
			foreach (var sNamespace in this.CurrentFile().References.Namespaces.Values)
			{
				foreach (var sType in sNamespace.Types.GetList())
				{
					if (sType.IsGlobalClass)
					{
						if (sType == member.DeclaringType)
						{
							found = true;
							break;
						}
					}
				}
				if (found)
				{
					break;
				}
			}
			return found;
		}

		public override bool TryResolveProcedure(string name, out Procedure rv)
		{
			if (this.CurrentFile().Global.Procedures.TryGetProcedure(name, out rv))
			{
				return true;
			}
			// Unlike ContainsMember, procedure lookup does not fall back to referenced namespaces.
			return false;
		}
		#endregion IScope メンバ

		public override MatchState MatchProcedure(IProcedurePrototype po, out 手順定義 rv)
		{
			var s = po.PVerb.Overloads;
			// The verb's whole overload set decides the match, with no filtering by this scope.
			return s.Resolve(po, out rv).State;
		}

		internal override ITokenFactory GetVariableLocation(PVariable b)
		{
			return this.ParseDelegate.GetVariableWrapper(b);
		}

		/// <summary>
		/// 文字列として、現在のスコープを表現する文字列を取得します。
		/// </summary>
		public override string ToString()
		{
			// For a source at a path ending in a.txt, this gives "a.txt(GlobalScope)".
			return string.Format("{0}({1})", System.IO.Path.GetFileName(this.ファイル.SourceFile.FullPath), this.GetType().Name);
		}

		public override Construct Construct()
		{
			// Even a namespace scope reports the file's global construct here.
			return this.ファイル.SourceFile.Global;
		}

		internal override ParseSource GetSource()
		{
			return this.ファイル;
		}

		public override PluginManager Plugins()
		{
			return this.プラグイン管理;
		}
	}
}
