/*
 * Layers an object-construction context over an ordinary block scope. While BoundValue is set,
 * procedure, member, field and phrase lookups are tried first against that value's type or, when
 * it is a PObjectConstruct, against its executor. Anything not resolved there falls back to the
 * base block scope. The current value and stored results pass straight through to the parent
 * scope, so this layer has no result slot of its own.
 */
using System.Collections.Generic;
using App.Invocation;
using Parsing;

namespace Bindings
{
    internal sealed class ObjectConstructScope : BlockScopeBase
    {
        /// <summary>
        /// A null value sends every override down the base path. FindDeclaringObject and
        /// ContainsMember compare ProduireType with == against the declaring type, while the field
        /// methods use IsAssignable instead.
        /// </summary>
        internal Torbetix.IProduireValue BoundValue;

        internal ObjectConstructScope(Torbetix.ScriptEngine engine, ScopeBase parent, Torbetix.Ast.VariableList variables) : base(engine, parent, variables) { }

        internal override Torbetix.IProduireValue FindDeclaringObject(Torbetix.TypeModel.手順定義 procedure)
        {
            if (this.BoundValue is not null && this.BoundValue.ProduireType == procedure.DeclaringType)
            {
                return this.BoundValue;
            }
            else
            {
                return base.FindDeclaringObject(procedure);
            }
        }

        public override Torbetix.TypeModel.MatchState MatchProcedure(Torbetix.TypeModel.IProcedurePrototype prototype, out Torbetix.TypeModel.手順定義 procedure)
        {
            if (this.BoundValue is not null)
            {
                List<Torbetix.TypeModel.手順定義> candidates = [];
                // Gathers the bound type's overloads into candidates. single records whether that
                // search alone produced exactly one, before any base result is added.
                Torbetix.TypeModel.MatchState state = this.BoundValue.ProduireType.MatchOverloads(prototype, candidates, false);
                var single = candidates.Count == 1;
                // The enclosing scopes are consulted only when the bound type gave no perfect
                // match.
                if (state != Torbetix.TypeModel.MatchState.PerfectMatch)
                {
                    Torbetix.TypeModel.MatchState baseState = base.MatchProcedure(prototype, out procedure);
                    if (baseState == Torbetix.TypeModel.MatchState.PerfectMatch)
                    {
                        // A perfect match from the enclosing scopes replaces the bound type's
                        // candidates entirely and clears single.
                        candidates.Clear();
                        candidates.Add(procedure);
                        state = Torbetix.TypeModel.MatchState.PerfectMatch;
                        single = false;
                    }
                    else if (baseState == Torbetix.TypeModel.MatchState.MissingOne)
                    {
                        // MissingOne from the base only downgrades a state that is not already a
                        // success, so a Match found on the bound type is kept.
                        if (!MatchResult.IsSuccessState(state))
                        {
                            state = Torbetix.TypeModel.MatchState.MissingOne;
                        }
                    }
                    else if (baseState == Torbetix.TypeModel.MatchState.Match)
                    {
                        candidates.Add(procedure);
                        state = Torbetix.TypeModel.MatchState.Match;
                    }
                }

                // Suppose the bound type gave one Match and the base gave another. candidates then
                // holds two, but single is still true, so the bound type's candidate at index 0
                // wins. Two or more candidates from the bound type alone end as Mismatch with a
                // null procedure, even when the state was PerfectMatch.
                if (candidates.Count == 1 || single)
                {
                    procedure = candidates[0];
                }
                else if (state == Torbetix.TypeModel.MatchState.MissingOne)
                {
                    procedure = null;
                }
                else
                {
                    procedure = null;
                    state = Torbetix.TypeModel.MatchState.Mismatch;
                }

                return state;
            }

            return base.MatchProcedure(prototype, out procedure);
        }

        public override bool ContainsMember(Torbetix.TypeModel.IPMemberInfo member)
        {
            if (this.BoundValue is not null && this.BoundValue.ProduireType == member.DeclaringType)
            {
                return true;
            }

            return base.ContainsMember(member);
        }

        internal override bool TryEvaluateAs(Torbetix.Ast.IPhrase phrase, out Torbetix.IProduireValue value)
        {
            if (this.BoundValue is Torbetix.PObjectConstruct)
            {
                // Phrases are evaluated in the scope of the construct's own executor rather than
                // in this block.
                return ((this.BoundValue as Torbetix.PObjectConstruct).GetExecutor() as ScopeBase).TryEvaluateAs(phrase, out value);
            }
            else
            {
                return base.TryEvaluateAs(phrase, out value);
            }
        }

        internal override Torbetix.PObjectConstruct GetObjectConstruct()
        {
            if (this.BoundValue is Torbetix.PObjectConstruct)
            {
                return this.BoundValue as Torbetix.PObjectConstruct;
            }
            else
            {
                return base.GetObjectConstruct();
            }
        }

        internal override Torbetix.IProduireValue CurrentValue()
        {
            return this.parentScope.CurrentValue();
        }

        internal override void StoreResult(Torbetix.IProduireValue value)
        {
            this.parentScope.StoreResult(value);
        }

        protected override bool StoreVariableValue(Torbetix.Ast.PVariable variable, Torbetix.IProduireValue value)
        {
            if (variable is Torbetix.Ast.フィールド変数定義)
            {
                var field = variable as Torbetix.Ast.フィールド変数定義;
                // Field stores go only to the bound construct's executor. If BoundValue is not a
                // PObjectConstruct, or IsAssignable rejects the field's declaring type, false is
                // returned without trying the base scope. Reads in TryGetFieldValue fall back to
                // the base instead.
                return this.BoundValue is Torbetix.PObjectConstruct && this.BoundValue.ProduireType.IsAssignable(field.DeclaringType) && (this.BoundValue as Torbetix.PObjectConstruct).GetExecutor().AssignTypedVariable(variable, value);
            }
            return base.StoreVariableValue(variable, value);
        }

        public override bool TryGetFieldValue(Torbetix.Ast.フィールド変数定義 field, out Torbetix.IProduireValue value)
        {
            // A null field skips the bound value and goes straight to the base lookup.
            if (field is not null)
            {
                var target = field;
                if (this.BoundValue is Torbetix.PObjectConstruct && this.BoundValue.ProduireType.IsAssignable(target.DeclaringType))
                {
                    return (this.BoundValue as Torbetix.PObjectConstruct).GetExecutor().TryGetFieldValue(field, out value);
                }
            }
            return base.TryGetFieldValue(field, out value);
        }
    }
}
