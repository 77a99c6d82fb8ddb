/*
 * Resolves names inside a construct body by asking the owning construct first and only then the
 * wrapped outer scope. Member visibility, variable lookup, procedure lookup and overload matching
 * all follow that order. The scope also holds an IItReferedPhrase, with a flag that records
 * whether one has been set.
 */
using App.Invocation;
using Parsing;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System.Collections.Generic;

namespace Bindings
{

	/// <summary>
	/// コンストラクトのスコープを表します。
	/// </summary>
	internal class ConstructScope : ScopeWrapper, IItReferenceHolder
	{
		internal readonly Construct Owner;
		private IItReferedPhrase itReferedPhrase;
		/// <summary>
		/// Set to true by the setter even when null is passed, so HasItReferedPhrase can tell "set
		/// to null" apart from "never set".
		/// </summary>
		private bool hasItReferedPhrase;

		internal ConstructScope(Construct owner, ParseScope scope) : base(scope)
		{
			this.Owner = owner;
		}

		public override bool ContainsMember(IPMemberInfo o0)
		{
			if (this.Construct().IsInherit(o0.DeclaringType))
			{
				return true;
			}
			return base.ContainsMember(o0);
		}

		public override bool TryGetVariable3(string name, out PVariable rv)
		{
			if (this.Construct().TryGetVariable(name, out rv))
			{
				return true;
			}
			// Construct variables shadow outer variables of the same name because the construct is
			// searched first.
			return innerScope.TryGetVariable3(name, out rv);
		}

		public override bool TryResolveProcedure(string name, out Procedure rv)
		{
			if (this.Construct().Procedures.TryGetProcedure(name, out rv))
			{
				return true;
			}
			return base.TryResolveProcedure(name, out rv);
		}

		public override MatchState MatchProcedure(IProcedurePrototype po, out 手順定義 rv)
		{
			List<手順定義> k = new List<手順定義>();

			MatchState s = this.Construct().MatchOverloads(po, k, false);
			// テンポラリ is true when the construct produced exactly one candidate. That lone candidate
			// is then returned even if its state is not a perfect match.
			bool テンポラリ = k.Count == 1;
			if (s != MatchState.PerfectMatch)
			{
				// The outer scope is consulted only when the construct has no perfect match.
				MatchState s2 = base.MatchProcedure(po, out rv);
				if (s2 == MatchState.PerfectMatch)
				{
					// A perfect outer match replaces every construct candidate, and clearing テンポラリ
					// makes k[0] the outer procedure.
					k.Clear();
					k.Add(rv);
					s = MatchState.PerfectMatch;
					テンポラリ = false;
				}
				else if (s2 == MatchState.MissingOne)
				{
					// An outer MissingOne overrides the state only when the construct's own result
					// is not already a success.
					if (!MatchResult.IsSuccessState(s))
					{
						s = MatchState.MissingOne;
					}
				}
				else if (s2 == MatchState.Match)
				{
					// Example: the construct gives one Match candidate and the outer scope gives
					// another. k then has 2 entries, but テンポラリ is still true, so the construct's
					// k[0] is returned.
					k.Add(rv);
					s = MatchState.Match;
				}
			}

			if (k.Count == 1 | テンポラリ)
			{
				rv = k[0];
			}
			else if (s == MatchState.MissingOne)
			{
				rv = null;
			}
			else
			{
				// Several candidates with no single winner end here. For example, two construct
				// overloads that both return Match are reported as Mismatch with a null rv.
				rv = null;
				s = MatchState.Mismatch;
			}
			return s;
		}

		public override Construct Construct()
		{
			return this.Owner;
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
	}

}
