/*
 * Scope for a procedure body, layered over an outer scope. Non-constant declarations, and any
 * declaration in the construct's entry code, become fields (statics in a global construct). Only a
 * constant in an ordinary procedure becomes a local. Each added or removed variable is mirrored
 * through AddVariableSymbol and RemoveVariableSymbol. Lookups try the procedure's locals and then
 * the outer scope. Procedures are found on the construct and then on the file's global construct.
 * DeclareType accumulates a dynamic return type, and EndScope keeps the first ending reported.
 */
using App.Invocation;
using Parsing;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;

namespace Bindings
{

	/// <summary>
	/// 手順のスコープを表します。
	/// </summary>
	internal class ProcedureScope2 : ScopeWrapper, IDeclarationScope, IVariableTable, IProcedureResolver, IItReferenceHolder
	{
		internal readonly Procedure CurrentProcedure2;
		private IItReferedPhrase itReferedPhrase;
		private bool hasItReferedPhrase;
		/// <summary>
		/// Null until the first DeclareType call, then the merge of every type declared so far.
		/// </summary>
		private PType returnType;
		/// <summary>
		/// Holds the first non-None value passed to EndScope; later calls do not change it.
		/// </summary>
		private ScopeEnds scopeEnd;

		public ProcedureScope2(Procedure 手順, ParseScope から) : base(から)
		{
			this.CurrentProcedure2 = 手順;
		}

		public override PVariable AddVariable(string name, PType 型, bool 定数値として)
		{
			PVariable rv;
			if (!定数値として || (object)this.CurrentProcedure2 == (object)this.Construct().EntryCode)
			{
				// A name already used by a field or static variable is not redeclared, and the
				// caller receives null.
				if (!this.Construct().FieldVariables.Contains(name) && !this.Construct().StaticVariables.Contains(name))
				{
					rv = new フィールド変数定義(name, 型, AccessModifiers.None, FieldAccessTypes.ReadAndWrite, this.Construct());
					// In a global construct the new field is marked static and stored among static
					// variables rather than fields.
					if (this.Construct() is GlobalConstruct)
					{
						(rv as フィールド変数定義).IsStatic = true;
						this.Construct().StaticVariables.Add(rv);
					}
					else
					{
						this.Construct().FieldVariables.Add(rv);
					}
					this.AddVariableSymbol(rv);
				}
				else
				{
					rv = null;
				}
			}
			else if (this.CurrentProcedure2.LocalVariables.Contains(name))
			{
				// A duplicate local name also yields null, with nothing added.
				rv = null;
			}
			else
			{
				rv = new PLocalVariable(name, 型, this.CurrentProcedure2);
				this.CurrentProcedure2.LocalVariables.Add(rv);
				this.AddVariableSymbol(rv);
			}
			return rv;
		}

		public PArgVariable FindArgument(string aName)
		{
			// bPreserved is computed before GetSpecialVariable runs, so it reflects whether the
			// name existed beforehand. The symbol is registered only when it did not.
			bool bPreserved = this.CurrentProcedure2.specialVariables != null && this.CurrentProcedure2.specialVariables.ContainsKey(aName);
			var rv = this.CurrentProcedure2.GetSpecialVariable(aName, true);
			if (!bPreserved)
			{
				this.AddVariableSymbol(rv);
			}
			return rv;
		}

		public override bool TryGetVariable3(string name, out PVariable rv)
		{
			if (this.CurrentProcedure2.LocalVariables.TryGetVariable(name, out rv))
			{
				return true;
			}
			return base.TryGetVariable3(name, out rv);
		}

		public override void RemoveVariable(PVariable rv)
		{
			// Only the procedure's own locals are removed here; any other variable is handed to
			// the outer scope.
			if (this.CurrentProcedure2.LocalVariables.Contains(rv))
			{
				this.CurrentProcedure2.LocalVariables.Remove(rv);
				this.RemoveVariableSymbol(rv);
			}
			else
			{
				base.RemoveVariable(rv);
			}
		}

		public override bool TryResolveProcedure(string name, out Procedure rv)
		{
			// The search covers the owning construct and then the file's global construct; the
			// outer scope is not consulted.
			if (this.CurrentProcedure2.Construct.Procedures.TryGetProcedure(name, out rv))
			{
				return true;
			}
			else if (this.CurrentProcedure2.Construct.ProduireFile.Global.Procedures.TryGetProcedure(name, out rv))
			{
				return true;
			}
			return false;
		}

		public void DeclareType(PType pt)
		{
			// A statically typed procedure keeps its declared return type, and the call is
			// ignored.
			if (this.CurrentProcedure2.GetTypingMode() == TypingMode.Static)
			{
				return;
			}
			if (this.returnType == null)
			{
				this.returnType = pt;
			}
			else
			{
				// Each later call merges into the accumulated type; after three calls, returnType
				// is the merge of all three declared types.
				this.returnType = PType.MergeType(this.returnType, pt);
			}
			this.CurrentProcedure2.SetReturnValueType(this.returnType, TypingMode.Dynamic);
		}

		public void EndScope(ScopeEnds se)
		{
			if (this.scopeEnd == ScopeEnds.None)
			{
				this.scopeEnd = se;
			}
		}

		/// <summary>
		/// This hides the base GetSymbols with new, so a call through a base-typed reference runs
		/// the base version. It re-registers every local, which reverses RemoveLocalsFromScope.
		/// </summary>
		internal new void GetSymbols()
		{
			foreach (var sVar in this.CurrentProcedure2.LocalVariables)
			{
				this.AddVariableSymbol(sVar);
			}
		}

		internal void RemoveLocalsFromScope()
		{
			foreach (var sVar in this.CurrentProcedure2.LocalVariables)
			{
				this.RemoveVariableSymbol(sVar);
			}
		}

		public override Construct Construct()
		{
			return this.CurrentProcedure2.Construct;
		}

		public IItReferedPhrase ItReferedPhrase()
		{
			return this.itReferedPhrase;
		}

		public void ItReferedPhrase(IItReferedPhrase kf)
		{
			this.itReferedPhrase = kf;
			this.hasItReferedPhrase = true;
		}

		public bool HasItReferedPhrase()
		{
			return this.hasItReferedPhrase;
		}

		public Procedure CurrentProcedure()
		{
			return this.CurrentProcedure2;
		}
	}

}
