/*
 * Holds the overloads of one procedure and picks the one a call phrase should bind to. Resolve
 * drops overloads on abstract types, on types the receiver can't supply and with unfitting
 * complements. It then derives a declaring type for each survivor through the static
 * GetMethodInfoStandard, scores them with MatchForCall and MatchResult.CompareTo, and breaks ties
 * by inheritance level. FindMatchingIndices follows the same path for a given object type and
 * returns indices into the collection. Summary flags are cached and rebuilt whenever Count differs
 * from the count seen at the last scan.
 */
using App.Invocation;
using Parsing;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Torbetix.TypeModel
{
    public class OverloadCollection : List<手順定義>
    {
        /// <summary>
        /// Cached summary flags, valid only while _checkedLength equals Count; the getters rebuild
        /// them through Initialize, so a change is noticed only through Count.
        /// </summary>
        private bool _hasNounForm;
        private bool _hasDefaultValueParticle;

        private bool _hasBooleanProcedure;
        private int _checkedLength;

        #region 初期化処理

        /// <summary>
        /// Rescans every overload from scratch and skips null entries; each flag latches to true at
        /// the first overload that has it, so list order does not affect the result.
        /// </summary>
        private void Initialize()
        {
            _hasNounForm = false;
            _hasDefaultValueParticle = false;
            _hasBooleanProcedure = false;

            for (int index = 0; index < Count; ++index)
            {
                手順定義 overload = base[index];

                if (overload == null)
                {
                    continue;
                }

                if (_hasNounForm == false && overload.IsNounForm)
                {
                    _hasNounForm = true;
                }

                if (_hasDefaultValueParticle == false && overload.HasDefaultParticle)
                {
                    _hasDefaultValueParticle = true;
                }

                if (_hasBooleanProcedure == false)
                {
                    // An overload counts as boolean only when it returns a value whose type is
                    // non-null and whose ManagedType is exactly typeof(真偽値).
                    if (overload.HasReturnValue
                        && overload.ReturnValueType != null
                        && overload.ReturnValueType.ManagedType == typeof(真偽値))
                    {
                        _hasBooleanProcedure = true;
                    }
                }
            }

            // Recording Count here lets the three getters skip the scan until an Add or Remove
            // changes the length.
            _checkedLength = Count;
        }

        #endregion

        #region プロパティ

        /// <summary>
        /// IsNounFormプロパティが有効であるかを取得する。
        /// </summary>
        public bool IsNounForm
        {
            get
            {
                // Lazy refresh; HasDefaultParticle and HasBooleanProcedure use the same check.
                if (_checkedLength != Count)
                {
                    Initialize();
                }
                return _hasNounForm;
            }
        }

        /// <summary>
        /// HasDefaultParticleプロパティが有効であるかを取得する。
        /// </summary>
        public bool HasDefaultParticle
        {
            get
            {
                if (_checkedLength != Count)
                {
                    Initialize();
                }
                return _hasDefaultValueParticle;
            }
        }

        public bool HasBooleanProcedure
        {
            get
            {
                if (_checkedLength != Count)
                {
                    Initialize();
                }
                return _hasBooleanProcedure;
            }
        }


        /// <summary>
        /// Uses the List indexer, so an empty collection throws ArgumentOutOfRangeException.
        /// </summary>
        public 手順定義 FirstItem => this[0];
        #endregion

        /// <summary>
        /// Distinct particles gathered by CollectParticles, in first-seen order.
        /// </summary>
        internal readonly List<IPParticle> _usingParticles = [];

        /// <summary>
        /// Returns the winning overload in match. Otherwise match is null and State is Mismatch or
        /// MissingOne; when several overloads stay tied, Procedures lists them and State is
        /// Mismatch.
        /// </summary>
        internal MatchResult2 Resolve(IProcedurePrototype phrase, out 手順定義? match)
        {
            MatchResult2 result = default;
            if (Count == 0)
            {
                match = null;
                result.State = MatchState.Mismatch;
                return result;
            }

            // A single overload skips ranking. The instance GetMethodInfoStandard applies the same
            // filters and passes on MatchForCall's state, so MissingOne can arrive with a null
            // match.
            if (Count == 1)
            {
                result.State = GetMethodInfoStandard(phrase, out match);
                return result;
            }

            // listSelector marks, by collection index, the overloads that pass the first filter;
            // typeCount counts them to size the compact arrays below.
            bool[] listSelector = new bool[Count];

            List<int> matchIndices = [];

            int typeCount = 0;
            for (int index = 0; index < listSelector.Length; ++index)
            {
                手順定義 item = this[index];
                // An overload declared on an abstract type is never a candidate.
                if (item.DeclaringType.IsAbstract)
                {
                    continue;
                }

                // Without a receiver, only the shape of the complements is checked.
                if (phrase.ReceiverType == null)
                {
                    if (item.MatchesFormalComplements(phrase))
                    {
                        listSelector[index] = true;
                        ++typeCount;
                    }
                    continue;
                }

                // レシーバを有している場合、
                // 当該手順を保有しているのがそのレシーバでなければならない。
                if (item.DeclaringType.IsAssignable(phrase.ReceiverType))
                {
                    if (item.MatchesFormalComplements(phrase))
                    {
                        listSelector[index] = true;
                        ++typeCount;
                    }
                }
            }


            // declaringTypeには、メソッドの保有者が格納される。
            // メソッド内の他のパラメータとの型の統一に用いられる。
            PType[] declaringTypes = new PType[typeCount];
            // methodInfos and declaringTypes share a compact index, mask, that counts surviving
            // candidates rather than positions in the collection.
            手順定義?[] methodInfos = new 手順定義[typeCount];
            int mask = 0;

            for (int k = 0; k < listSelector.Length; ++k)
            {
                if (listSelector[k] == true)
                {
                    手順定義 item = this[k];
                    // The out value is written into slot mask even on Mismatch; because mask does
                    // not advance then, the next survivor overwrites it.
                    MatchState result4 = GetMethodInfoStandard(item, phrase, out declaringTypes[mask]);
                    // After this, a true entry means the overload passed both filters. A None
                    // state from declaring-type resolution still counts as passing, with a null
                    // declaring type.
                    listSelector[k] = (result4 != MatchState.Mismatch);
                    if (listSelector[k] == true)
                    {
                        methodInfos[mask] = item;
                        ++mask;

                        // Once every first-pass candidate has survived, no later entry can be
                        // true, so the loop stops early.
                        if (mask == typeCount)
                        {
                            break;
                        }
                    }
                }
            }

            // missingOneCount counts candidates that came one short; it is reported only when
            // nothing succeeds.
            MatchResult bestResults = new() { State = MatchState.None };
            int missingOneCount = 0;

            // distinctedIndex walks the compact index in step with listSelector's true entries.
            // This works because both loops visit the collection in the same order.
            int distinctedIndex = -1;
            for (int index = 0; index < listSelector.Length; ++index)
            {
                if (listSelector[index])
                {
                    ++distinctedIndex;
                    var matchResult = methodInfos[distinctedIndex]!.MatchForCall(phrase, declaringTypes[distinctedIndex]);
                    if (matchResult.IsSuccess)
                    {
                        // A tie (0) adds the candidate, a better result (1) replaces all kept
                        // candidates, and -1 drops it; matchIndices holds compact indices.
                        switch (matchResult.CompareTo(bestResults))
                        {
                            case 0:
                            {
                                matchIndices.Add(distinctedIndex);
                                break;
                            }
                            case 1:
                            {
                                matchIndices.Clear();

                                matchIndices.Add(distinctedIndex);

                                bestResults = matchResult;
                                break;
                            }
                            default: break;
                        }
                    }
                    else if (matchResult.State == MatchState.MissingOne)
                    {
                        // A MissingOne candidate is only counted and never enters matchIndices.
                        ++missingOneCount;
                    }
                }
            }


            // 継承の深い方を取る。
            if (matchIndices.Count > 1)
            {
                // Among tied candidates, keeps the one with the smallest inheritance level between
                // the declaring type and the owner. Candidates with no declaring type are always
                // kept; level -1 candidates survive only when no candidate has a real level. For example, levels
                // 2, 0 and 0 leave the two with level 0.
                int inheritLevel = -1;
                List<int> ranked = [];
                int[] matchIndicesArray = matchIndices.ToArray();
                matchIndices.Clear();

                for (int index = 0; index < matchIndicesArray.Length; index++)
                {
                    int indice = matchIndicesArray[index];
                    // Candidates with no declaring type bypass the ranking and come first in the
                    // final list.
                    if (declaringTypes[indice] == null)
                    {
                        matchIndices.Add(indice);
                        continue;
                    }

                    int lv = declaringTypes[indice]!.GetInheritLevel(methodInfos[indice]!.DeclaringType);
                    if (inheritLevel == -1 && lv == -1)
                    {
                        ranked.Add(indice);
                        continue; 
                    }

                    // The lv == -1 case already continued while no real level was known, so this
                    // branch adopts either the first real level or a smaller one and discards the
                    // pool. For example, levels -1, 1, 1, 0 pool the -1, replace it with both 1s,
                    // then keep only the 0.
                    if ((inheritLevel != -1 && lv != -1 && lv < inheritLevel) || inheritLevel == -1)
                    {
                        inheritLevel = lv;
                        ranked.Clear();
                    }
                    if (lv == inheritLevel)
                    {
                        ranked.Add(indice);
                    }
                }
                matchIndices.AddRange(ranked);
            }

            // A unique survivor is returned with the best state seen, which the tie-break leaves
            // unchanged.
            if (matchIndices.Count == 1)
            {
                match = methodInfos[matchIndices[0]];
                result.State = bestResults.State;
            }
            else
            {
                match = null;

                // MissingOne is reported only when nothing succeeded and at least one candidate
                // came one short; an ambiguous tie is reported as Mismatch.
                if (matchIndices.Count == 0 && missingOneCount > 0)
                {
                    result.State = MatchState.MissingOne;
                }
                else
                {
                    result.State = MatchState.Mismatch;
                }

                // For a tie, Procedures holds every tied overload in the order kept above.
                if (matchIndices.Count > 0)
                {
                    var arr = new 手順定義[matchIndices.Count];
                    for (int index = 0; index < matchIndices.Count; index++)
                    {
                        arr[index] = methodInfos[matchIndices[index]]!;
                    }
                    result.Procedures = arr;
                }
            }


            return result;
        }



        /// <summary>
        /// One GetDisplayString line per overload, joined by Environment.NewLine; an empty
        /// collection gives an empty string.
        /// </summary>
        internal string GetDisplayText()
        {
            var strings = new string[Count];
            for (int count = 0; count < Count; ++count)
            {
                strings[count] = this[count].GetDisplayString();
            }
            return string.Join(Environment.NewLine, strings);
        }

        #region GetMethodInfo

        /// <summary>
        /// Resolve calls this for a one-overload collection. It runs the same abstract, receiver
        /// and complement checks as Resolve's first pass, and methodInfo is set only when
        /// MatchForCall succeeds.
        /// </summary>
        private MatchState GetMethodInfoStandard(IProcedurePrototype phrase, out 手順定義? methodInfo)
        {
            手順定義 method = this[0];

            methodInfo = null;
            if (method.DeclaringType.IsAbstract)
            {
                return MatchState.Mismatch;
            }

            if (phrase.ReceiverType != null && !method.DeclaringType.IsAssignable(phrase.ReceiverType))
            {
                return MatchState.Mismatch;
            }

            if (!method.MatchesFormalComplements(phrase))
            {
                return MatchState.Mismatch;
            }

            PType? result2;
            // Only Mismatch is rejected here; a None state passes on with a null declaring type.
            if (GetMethodInfoStandard(method, phrase, out result2) == MatchState.Mismatch)
            {
                // 型が一致しない。
                return MatchState.Mismatch;
            }

            var resultOrder = method.MatchForCall(phrase, result2);
            if (resultOrder.IsSuccess)
            {
                methodInfo = method;
            }
            return resultOrder.State;
        }

        /// <summary>
        /// Unlike Resolve, this returns collection indices and scores each overload against the
        /// given object type through MatchWithReceiverType. Ties that inheritance can't narrow to
        /// one are all returned.
        /// </summary>
        internal List<int> FindMatchingIndices(IProcedurePrototype phrase, PType declaringType)
        {
            List<int> results = [];
            MatchResult bestResults = new() { State = MatchState.None };

            for (int index = 0; index < Count; index++)
            {
                手順定義 method = this[index];
                if (method.DeclaringType.IsAbstract)
                {
                    continue;
                }

                // An overload whose declaring type can't be resolved for declaringType is skipped
                // before scoring.
                if (!TryGetMethodInfoPlusWithType(method, phrase, declaringType, out PType? matrixType))
                {
                    continue;
                }

                var comparableMatrixResult = method.MatchWithReceiverType(phrase, matrixType, declaringType);
                if (comparableMatrixResult.IsSuccess)
                {
                    switch (comparableMatrixResult.CompareTo(bestResults))
                    {
                        case 0:
                        {
                            results.Add(index);
                            break;
                        }
                        case 1:
                        {
                            results.Clear();
                            results.Add(index);

                            bestResults = comparableMatrixResult;
                            break;
                        }
                        default: break;
                    }
                }
            }

            // 重複しているメソッドをまず削る。
            if (results.Count > 1)
            {
                // The inheritance filter's result replaces the ties only when it singles out one
                // overload; a two-way tie at the best level leaves the original ties in place.
                var minimumInheritResultIndices = FilterBestByInheritance(this, phrase, declaringType, results);
                if (minimumInheritResultIndices.Count == 1)
                {
                    results = minimumInheritResultIndices;
                }
            }
            else if (results.Count == 0)
            {
                // When nothing scored as a success, every overload whose complements fit is
                // returned, abstract owners included.
                for (int index = 0; index < Count; index++)
                {
                    if (!this[index].MatchesFormalComplements(phrase))
                    {
                        continue;
                    }

                    if (!results.Contains(index))
                    {
                        results.Add(index);
                    }
                }
            }

            return results;
        }

        #endregion

        /// <summary>
        /// True as soon as any overload has the same signature as method, as judged by
        /// IsEqualSignature.
        /// </summary>
        internal bool HasEqualSignature(手順定義 method)
        {
            foreach (var item in this)
            {
                if (item.IsEqualSignature(method))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when at least one overload returns a value; GetIsCreateObject applies the same
        /// any-test to IsCreateMethod.
        /// </summary>
        public bool GetHasReturnValue()
        {
            bool hasReturnValue = false;
            foreach (var item in this)
            {
                if (item.HasReturnValue)
                {
                    hasReturnValue = true;
                    break;
                }
            }
            return hasReturnValue;
        }

        public bool GetIsCreateObject()
        {
            bool isCreateObject = false;
            foreach (var item in this)
            {
                if (item.IsCreateMethod)
                {
                    isCreateObject = true;
                    break;
                }
            }
            return isCreateObject;
        }

        /// <summary>
        /// Skips attributive complements and anything that is not 実補語定義, and adds each remaining
        /// particle once, keeping first-seen order.
        /// </summary>
        internal void CollectParticles(手順定義 method)
        {
            foreach (var cp in method.Complements)
            {
                if (cp is IAttributiveComplement || cp is not 実補語定義 c)
                {
                    continue; 
                }

                if (!_usingParticles.Contains(c.Particle))
                {
                    _usingParticles.Add(c.Particle);
                }
            }
        }

        /// <summary>
        /// Builds a new collection, with its own cached flags. It holds the overloads whose
        /// declaring type resolves with state exactly Match, that MatchForCall accepts, and that
        /// return a value whenever the phrase uses one.
        /// </summary>
        internal OverloadCollection FilterApplicable(IProcedurePrototype phrase)
        {
            OverloadCollection results = [];
            foreach (var item in this)
            {
                if (item.DeclaringType.IsAbstract)
                {
                    continue;
                }

                if (GetMethodInfoStandard(item, phrase, out PType? type) != MatchState.Match)
                {
                    continue;
                }

                if (item.MatchForCall(phrase, type).IsSuccess)
                {
                    if (phrase.UseReturnValue && !item.HasReturnValue)
                    {
                        continue;
                    }
                    results.Add(item);
                }
            }

            return results;
        }

        #region 静的メソッド
        /// <summary>
        /// When the overload has a receiver complement that the phrase does not fill and whose
        /// parameter type accepts objType, objType becomes the declaring type directly. Otherwise
        /// the general resolution must yield Match, so a None state fails here.
        /// </summary>
        private static bool TryGetMethodInfoPlusWithType(手順定義 item, IProcedurePrototype phrase, PType objType, [NotNullWhen(true)] out PType? declaringType)
        {
            ISelfComplement selfParameter = item.GetReceiverComplement();
            if (selfParameter != null 
                && !phrase.Contains(selfParameter) 
                && ((実補語定義型)selfParameter).ParamType != null
                && ((実補語定義型)selfParameter).ParamType.IsAssignable(objType))
            {
                declaringType = objType;
            }
            else
            {
                if (GetMethodInfoStandard(item, phrase, out declaringType) != MatchState.Match)
                {
                    // 型が一致しない。
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// メソッド検査対象の型の決定処理。
        /// </summary>
        private static MatchState GetMethodInfoStandard(手順定義 item, IProcedurePrototype phrase, out PType? declaringType)
        {
            // The branches are tried in order and the first that applies decides: a global-class
            // owner, an explicit receiver, a self-attributed complement, a GlobalConstruct owner,
            // then a scope related to the owner by assignment in either direction. The method
            // returns Match with the chosen type, None when a self-attributed overload finds no
            // fitting scope, and Mismatch otherwise.
            var scopeType = phrase.ScopeType;
            var receiverType = phrase.ReceiverType;
            var ownerType = item.DeclaringType;

            if (ownerType.IsGlobalClass)
            {
                declaringType = ownerType;
            }
            else if (receiverType != null)
            {
                declaringType = receiverType;
            }

            // 自己帰属条件付き手順の場合
            else if (item.GetReceiverComplement() != null)
            {
                ISelfComplement complement = item.GetReceiverComplement();

                // 呼出し側がこの条件式・条件節を「自分」補語として使用している場合、
                // レシーバの判定ではなく引数の判定ロジックを用いる。
                if (phrase.Contains(complement))
                {
                    PType? argType = phrase.GetReceiverType(complement);

                    // 不正なパターンを処理から除外する。
                    if ((phrase.ForRuntime
                        || !PType.IsVariant(argType))
                    && (argType == null || argType.ManagedType != typeof(POrdinalReceiver))
                    
                    // method Action
                    && (argType == null || argType.ManagedType != typeof(PDelegate))
                    && (argType == null || !PType.IsEitherAssignable(ownerType, argType)))
                    {
                        declaringType = null;
                        return MatchState.Mismatch;
                    }

                    declaringType = argType;
                }
                // 呼出し側が「自分」を使っていない場合、
                // ownerではなくscopeの手順を評価する。
                else
                {
                    // Without a self argument, the scope type is used when the owner accepts it.
                    // Otherwise the result is None, which Resolve keeps as a candidate but
                    // FilterApplicable and TryGetMethodInfoPlusWithType reject.
                    if (scopeType != null && ownerType.IsAssignable(scopeType))
                    {
                        declaringType = scopeType;
                    }
                    else
                    {
                        declaringType = null;
                        return MatchState.None;
                    }

                }
            }
            else if (ownerType is GlobalConstruct)
            {
                declaringType = ownerType;
            }
            else if (scopeType != null && scopeType.IsAssignable(ownerType))
            {
                // For a call resolver, the construct of the derived scope replaces the scope type.
                // The owner must accept that construct, or the overload is a Mismatch.
                if (receiverType == null && phrase is ProcedureCallResolver resolver)
                {
                    Construct? scopeConstruct = resolver.scope.GetDerivedScope().Construct();
                    if (ownerType.IsAssignable(scopeConstruct))
                    {
                        declaringType = scopeConstruct;
                    }
                    else
                    {
                        declaringType = null;
                        return MatchState.Mismatch;
                    }
                }
                else
                {
                    declaringType = receiverType == null ? scopeType : ownerType;
                }
            }
            else if (scopeType != null && ownerType.IsAssignable(scopeType))
            {
                // レシーバがない場合は、Self型にメソッドを割り当てる。
                // 割り当てられない場合は、スコープ型に割り当てる。
                declaringType = receiverType == null ? scopeType : ownerType;
            }
            else
            {
                declaringType = null;

                // レシーバがある場合、
                //      メソッドの持ち主がレシーバと一致していなければならない。
                // もうその時点でお前は検査対象から除外されているのだ。

                if (receiverType == null)
                {
                    return MatchState.Mismatch;
                }
            }

            return MatchState.Match;
        }

        /// <summary>
        /// ０または1で返す。
        /// </summary>
        internal static List<int> FilterBestByInheritance(IList<手順定義> methods, IProcedurePrototype phrase, PType declaringType, List<int> raw)
        {
            int interiorValue = -1;
            List<int> methodSubjects = new(raw.Count);

            foreach (var item in raw)
            {
                手順定義 method = methods[item];
                if (!TryGetMethodInfoPlusWithType(method, phrase, declaringType, out PType? result))
                {
                    continue;
                }

                int inheritLevel2 = result.GetInheritLevel(method.DeclaringType);

                if (inheritLevel2 != -1 && (inheritLevel2 < interiorValue || interiorValue == -1))
                {
                    interiorValue = inheritLevel2;
                    methodSubjects.Clear();
                }
                if (inheritLevel2 == interiorValue)
                {
                    if (methodSubjects.Contains(item))
                    {
                        throw new InvalidOperationException();
                    }
                    methodSubjects.Add(item);
                }
            }

            return methodSubjects;
        }

        /// <summary>
        /// PType配列を生成してTryFindByTypesに渡すだけだよ。
        /// </summary>
        internal static bool TryFindByProduceValues(IEnumerable<手順定義> methodList, IProduireValue[] arguments, bool isStatic, out 手順定義? methodInfo)
        {
            // A null argument maps to a null type, which is passed on to TryFindByTypes as is.
            PType?[] argumentTypes = arguments.Select(x => x?.ProduireType).ToArray();
            return TryFindByTypes(methodList, argumentTypes, isStatic, out methodInfo);
        }

        public static bool TryGetMethodInfoSimple(IEnumerable<手順定義> list, IPhrase[] phrases, bool isStatic, [NotNullWhen(true)] out 手順定義? methodInfo)
        {
            PType?[] argumentTypes = phrases.Select(x => x?.GetPType()).ToArray();
            return TryFindByTypes(list, argumentTypes, isStatic, out methodInfo);
        }

        /// <summary>
        /// Considers only overloads whose IsStatic equals isStatic. The first PerfectMatch wins at
        /// once; otherwise the last Match seen is kept. For example, states Match, Mismatch, Match
        /// pick the third overload, and Match, PerfectMatch pick the second.
        /// </summary>
        internal static bool TryFindByTypes(IEnumerable<手順定義> methodList, PType?[] arguments, bool isStatic, [NotNullWhen(true)] out 手順定義? methodInfo)
        {
            MatchState result = MatchState.Mismatch;
            methodInfo = null;
            foreach (var item in methodList)
            {
                if (item.IsStatic != isStatic)
                {
                    continue;
                }

                MatchResult matchResult = item.MatchParameterTypes(arguments);
                if (matchResult.State == MatchState.PerfectMatch)
                {
                    methodInfo = item;
                    result = matchResult.State;
                    break;
                }
                if (matchResult.State == MatchState.Match)
                {
                    methodInfo = item;
                    result = matchResult.State;
                }
            }
            return MatchResult.IsSuccessState(result);
        }
        #endregion
    }

}
