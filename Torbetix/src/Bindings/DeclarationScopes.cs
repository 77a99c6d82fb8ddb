/*
 * Defines three scopes that derive from LocalScope and each change a few lookups in the scope
 * chain. ReturnTypeScope keeps its own it-reference, and it folds every type declared inside it
 * into one return type instead of passing them up. OverloadScope, once scopeType is set, counts
 * only members whose declaring type scopeType inherits, and it matches procedures against that
 * type's overloads before the parent chain. EntryPointScope finds its procedure through a
 * declaration-scope parent or, directly under a ConstructScope, through the construct's entry
 * code. All three ask an IDeclarationScope parent for CurrentProcedure.
 */
#pragma warning disable CS8600 // Null リテラルまたは Null の可能性がある値を Null 非許容型に変換しています。

using System.Collections.Generic;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Bindings
{
    /// <summary>
    /// 戻り値の型情報を収集する文脈情報を表す。
    /// </summary>
    internal class ReturnTypeScope : LocalScope, IDeclarationScope, global::App.Invocation.IVariableTable, Parsing.IProcedureResolver, Parsing.IItReferenceHolder
    {
        /// <summary>
        /// Kept here and not forwarded to the parent as LocalScope does by default, so
        /// it-references made inside this scope stay local to it.
        /// </summary>
        private Torbetix.Ast.IItReferedPhrase itReferedPhrase;
        /// <summary>
        /// Becomes true on the first set and is never reset, even when the value set is null.
        /// HasItReferedPhrase therefore reports that a set happened, not that a phrase is held.
        /// </summary>
        private bool hasItReferedPhrase;
        /// <summary>
        /// 指定した親を持つ標準の文脈情報を初期化する。
        /// </summary>
        /// <param name="parent">親となる文脈情報を指定する。</param>
        public ReturnTypeScope(global::App.Invocation.IVariableTable parent) : base(parent) { }

        /// <summary>
        /// アイテ参照句を取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override Torbetix.Ast.IItReferedPhrase ItReferedPhrase()
        {
            return itReferedPhrase;
        }

        /// <summary>
        /// アイテ参照句を設定する。
        /// </summary>
        /// <param name="value"></param>
        [System.Runtime.CompilerServices.SpecialName]
        public override void ItReferedPhrase(Torbetix.Ast.IItReferedPhrase value)
        {
            itReferedPhrase = value;
            hasItReferedPhrase = true;
        }

        /// <summary>
        /// すでにアイテが参照された個所があるかを取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override bool HasItReferedPhrase()
        {
            return hasItReferedPhrase;
        }

        /// <summary>
        /// 引数にクロージャーが指定された場合はそのクロージャーを保持する<see cref="Procedure"/>を返す。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override Torbetix.Ast.Procedure CurrentProcedure()
        {
            // Only an IDeclarationScope parent is asked; any other parent yields null.
            if (parent is IDeclarationScope) return (parent as IDeclarationScope).CurrentProcedure();
            return null;
        }
        /// <summary>
        /// Starts null. The first declared type is stored as is, and each later one is merged into
        /// it, so several declared return types fold into one. Because DeclareType is overridden,
        /// nothing reaches the parent.
        /// </summary>
        private PType returnType;
        public override void DeclareType(PType type)
        {
            if (returnType == null)
            {
                returnType = type;
            }
            else
            {
                // For example, declaring A and then B leaves MergeType(A, B), and a third type C
                // gives MergeType(MergeType(A, B), C).
                returnType = PType.MergeType(returnType, type);
            }
        }
    }

    /// <summary>
    /// 型のメンバーを参照する文脈情報を表す。
    /// </summary>
    internal class OverloadScope : LocalScope, IDeclarationScope, global::App.Invocation.IVariableTable, Parsing.IProcedureResolver, Parsing.IItReferenceHolder
    {
        /// <summary>
        /// Held locally in the same way as in ReturnTypeScope, instead of being forwarded to the
        /// parent.
        /// </summary>
        private IItReferedPhrase itReferedPhrase;
        private bool hasItReferedPhrase;
        /// <summary>
        /// While null, member checks and overload matching behave as in a plain LocalScope. Once
        /// set, ContainsMember and MatchProcedure work from this type first.
        /// </summary>
        internal PType scopeType;

        /// <summary>
        /// 指定した親を持つ標準の文脈情報を初期化する。
        /// </summary>
        /// <param name="parent">親となる文脈情報を指定する。</param>
        public OverloadScope(global::App.Invocation.IVariableTable parent) : base(parent) { }

        /// <summary>
        /// アイテ参照句を取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override IItReferedPhrase ItReferedPhrase()
        {
            return itReferedPhrase;
        }

        /// <summary>
        /// アイテ参照句を設定する。
        /// </summary>
        /// <param name="value"></param>
        [System.Runtime.CompilerServices.SpecialName]
        public override void ItReferedPhrase(IItReferedPhrase value)
        {
            itReferedPhrase = value;
            hasItReferedPhrase = true;
        }

        /// <summary>
        /// すでにアイテが参照された個所があるかを取得する。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override bool HasItReferedPhrase()
        {
            return hasItReferedPhrase;
        }

        /// <summary>
        /// 引数にクロージャーが指定された場合はそのクロージャーを保持する<see cref="Procedure"/>を返す。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override Torbetix.Ast.Procedure CurrentProcedure()
        {
            if (parent is IDeclarationScope) return (parent as IDeclarationScope).CurrentProcedure();
            return null;
        }

        /// <summary>
        /// 型情報が設定されている場合は、その型を継承したメンバーかどうかを確認する。
        /// </summary>
        /// <param name="member">確認するメンバーを指定する。</param>
        public override bool ContainsMember(IPMemberInfo member)
        {
            if (scopeType != null)
            {
                // A member belongs here when scopeType inherits the member's declaring type; the
                // parent chain is not consulted at all in that case.
                return scopeType.IsInherit(member.DeclaringType);
            }

            return base.ContainsMember(member);
        }

        /// <summary>
        /// Tries scopeType's overloads first and asks the parent chain only when they give no
        /// perfect match. Both outcomes are combined into one state and at most one procedure.
        /// </summary>
        public override MatchState MatchProcedure(IProcedurePrototype prototype, out 手順定義 procedure)
        {
            if (scopeType == null)
            {
                return base.MatchProcedure(prototype, out procedure);
            }

            List<手順定義> candidates = new List<手順定義>();

            var result1 = scopeType.MatchOverloads(prototype, candidates, false);
            // Records whether the type alone gave exactly one candidate. This lets the final check
            // still return candidates[0] after the parent has appended another one.
            bool _moreResult1 = candidates.Count == 1;
            if (result1 != MatchState.PerfectMatch)
            {
                var result2 = base.MatchProcedure(prototype, out procedure);

                if (result2 == MatchState.PerfectMatch)
                {
                    // A perfect match from the parent replaces the type's candidates, so the
                    // parent's procedure wins.
                    candidates.Clear();
                    candidates.Add(procedure);
                    result1 = MatchState.PerfectMatch;
                    _moreResult1 = false;
                }
                else if (result2 == MatchState.MissingOne)
                {
                    // MissingOne from the parent only downgrades a result that was not already a
                    // success state.
                    if (!Parsing.MatchResult.IsSuccessState(result1))
                    {
                        result1 = MatchState.MissingOne;
                    }
                }
                else if (result2 == MatchState.Match)
                {
                    // A partial parent match is appended. With no type candidates it becomes the
                    // only candidate: 0 type candidates plus a parent Match gives one candidate,
                    // and that procedure is returned.
                    candidates.Add(procedure);
                    result1 = MatchState.Match;
                }
            }

            // The non-short-circuit | evaluates both sides. Trace: one type candidate plus a
            // parent Match gives two candidates, but _moreResult1 is true, so candidates[0], the
            // type's overload, is returned with Match.
            if (candidates.Count == 1 | _moreResult1)
            {
                procedure = candidates[0];
            }
            else if (result1 == MatchState.MissingOne)
            {
                procedure = null;
            }
            else
            {
                // Two or more candidates without MissingOne are treated as ambiguous: no procedure
                // is returned and the state becomes Mismatch, even if it had been Match or
                // PerfectMatch.
                procedure = null;
                result1 = MatchState.Mismatch;
            }

            return result1;
        }
    }

    /// <summary>
    /// エントリーポイントの文脈情報を表す。
    /// </summary>
    internal class EntryPointScope : LocalScope, IDeclarationScope, global::App.Invocation.IVariableTable, Parsing.IProcedureResolver, Parsing.IItReferenceHolder
    {
        /// <summary>
        /// 指定した親を持つ標準の文脈情報を初期化する。
        /// </summary>
        /// <param name="parent">親となる文脈情報を指定する。</param>
        public EntryPointScope(global::App.Invocation.IVariableTable parent) : base(parent) { }

        /// <summary>
        /// 引数にクロージャーが指定された場合はそのクロージャーを保持する<see cref="Torbetix.Ast.Procedure"/>を返す。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public override Torbetix.Ast.Procedure CurrentProcedure()
        {
            if (parent is IDeclarationScope) return (parent as IDeclarationScope).CurrentProcedure();
            // Without a declaration-scope parent, an entry point directly under a ConstructScope
            // uses the construct's EntryCode as its procedure.
            if (parent is ConstructScope) return (parent as ConstructScope).Construct().EntryCode;
            return null;
        }

        /// <summary>
        /// 親の文脈情報を返す。
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public new global::App.Invocation.IVariableTable UnbindAllVariables()
        {
            // Hides LocalScope's internal UnbindAllVariables with a different return type. This
            // version unbinds nothing and only hands back the parent.
            return parent as global::App.Invocation.IVariableTable;
        }
    }
}
