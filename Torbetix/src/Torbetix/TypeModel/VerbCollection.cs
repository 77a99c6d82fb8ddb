/*
 * Keeps the list of 動詞語 word objects and builds it from types. Add(PType) walks a type's methods,
 * then its base type and interfaces, and groups methods into one word per verb name and
 * noun-or-verb kind. Conjugated words with the same short name share one OverloadCollection
 * through the overloads dictionary. Reserved verbs registered earlier with AddReservedVerb are
 * reused as the word for methods whose short name matches, so reserved verbs have to be added
 * before the types that use them. Lookup is either kana-tolerant (TryGetVerb) or by exact short
 * name (TryGetVerbShort), and Clear resets every table together.
 */
using System.Collections;
using System.Collections.Generic;
using Torbetix;
using Parsing;

namespace Torbetix.TypeModel
{
    ///	<summary>
    ///	動詞語のコレクション
    ///	</summary>
    public class VerbCollection : IEnumerable<動詞語>
    {
        /// <summary>
        /// Words in insertion order. Every lookup scans this list, so the first matching entry
        /// wins.
        /// </summary>
        private readonly List<動詞語> verbs;
        /// <summary>
        /// One OverloadCollection per short name, shared by all conjugated words with that short
        /// name and created on demand by GetOverloads or CreateConjugatedVerb.
        /// </summary>
        private readonly Dictionary<string, OverloadCollection> overloads = new Dictionary<string, OverloadCollection>();
        /// <summary>
        /// Reserved verbs keyed by short name. A later AddReservedVerb with the same short name
        /// replaces the entry.
        /// </summary>
        private readonly Dictionary<string, 予約動詞語> reservs = new Dictionary<string, 予約動詞語>();
        /// <summary>
        /// Types Add has already walked. Only the keys are used, as a visited set that stops
        /// repeated work and endless recursion through base types and interfaces.
        /// </summary>
        private readonly Dictionary<PType, bool> types = new Dictionary<PType, bool>();

        ///	<summary>
        ///	指定した動詞語コレクションを初期化します
        ///	</summary>
        internal VerbCollection()
        {
            this.verbs = new List<動詞語>();
        }

        /// <summary>
        /// Visited types and enum types return before any work. The type is marked visited before
        /// its methods and ancestors are processed, so a base type or interface reached again
        /// deeper in the recursion returns at once.
        /// </summary>
        internal void Add(PType sType)
        {
            if( this.types.ContainsKey(sType) )
                return;
            if( sType.IsEnum )
                return;

            this.types.Add(sType, true);

            手順定義Collection methods = sType.Methods;
            for( int i = 0; i < methods.Count; ++i ) {
                手順定義 method = methods[i];

                IPName names = method.Verbs;
                bool isNoun = method.IsNounForm;

                // A method with several verb names is attached to a word for each name.
                for( int j = 0; j < names.Length; ++j ) {
                    bool found = false;
                    // Linear search for a word with the same name and the same noun-form flag, so
                    // a noun word and a verb word with equal names stay separate.
                    for( int k = 0; k < verbs.Count; ++k ) {
                        動詞語 verb = this.verbs[k];
                        if( isNoun == verb.Overloads.IsNounForm && verb.Name == names[j] ) {
                            verb.AddProcedure(method);
                            found = true;
                            break;
                        }
                    }

                    if( !found ) {
                        動詞語 bag;
                        if( isNoun ) {
                            bag = new 名詞手順語(names[j], method.Yomigana);

                        } else {
                            string shortName;
                            // Only the first name may use the method's declared short name. Other
                            // names, and a null or empty declared short name, fall back to
                            // trimming trailing kana from the name.
                            if( j == 0 && !string.IsNullOrEmpty(method.VerbShortName) ) {
                                shortName = method.VerbShortName;
                            } else {
                                shortName = KanaHelper.TrimTrailingKana(names[j]);
                            }

                            // Runs even when a reserved verb is reused below, so the short name
                            // always has an overload collection after this point.
                            OverloadCollection collection = this.GetOverloads(shortName);

                            予約動詞語 resv;
                            // When a reserved verb has this short name, that reserved verb becomes
                            // the word and the method is attached to it instead of to a new 活用動詞語.
                            if( this.reservs.TryGetValue(shortName, out resv) ) {
                                bag = resv;
                            } else {
                                bag = new 活用動詞語(names[j], shortName, method.Yomigana, collection);
                            }
                        }

                        this.verbs.Add(bag);
                        bag.AddProcedure(method);
                    }
                }
            }

            // The base type and implemented interfaces are walked after the type's own methods, so
            // methods of the derived type are attached to words first. Null interface entries are
            // skipped.
            if( sType.InheritType != null ) {
                this.Add(sType.InheritType);
            }

            PType[] interfaces = sType.Implements;
            if (interfaces != null) {
                foreach( PType t in interfaces ) {
                    if( t == null )
                        continue;

                    this.Add(t);
                }
            }
        }

        /// <summary>
        /// Appends the reserved verb without recording it in reservs, so Add(PType) will not reuse
        /// it by short name.
        /// </summary>
        internal void Add(予約動詞語 rvMethod)
        {
            this.verbs.Add(rvMethod);
        }

        ///	<summary>
        ///	作業領域用の語を生成して返します
        ///	</summary>
        internal 動詞語 CreateConjugatedVerb(string verb, string yomi)
        {
            // The word shares the overload collection of its short name, creating that collection
            // if absent. The word itself is not added to the list, so TryGetVerb and the
            // enumerator do not see it.
            string verbShort = KanaHelper.TrimTrailingKana(verb);
            OverloadCollection collection;
            if( !this.overloads.TryGetValue(verbShort, out collection) ) {
                collection = new OverloadCollection();
                this.overloads[verbShort] = collection;
            }

            return new 活用動詞語(verb, verbShort, yomi, collection);
        }

        internal void AddRange(IEnumerable<動詞語> enVerbs)
        {
            // Words are appended as given, with no duplicate check and no entry in reservs or
            // overloads.
            this.verbs.AddRange(enVerbs);
        }

        ///	<summary>
        ///	予約動詞を生成して返します
        ///	</summary>
        internal 予約動詞語 AddReservedVerb(ReservedVerbs eType, string verb, string yomi, params string[] particles)
        {
            // Takes particles only. Complements are passed as null, which the 予約動詞語 constructor
            // turns into an empty array.
            string shortName = KanaHelper.TrimTrailingKana(verb);
            OverloadCollection os = this.GetOverloads(shortName);
            予約動詞語 sVerb = new 予約動詞語(eType, verb, shortName, yomi, particles, null, os);
            // Registered both by short name, so Add(PType) reuses it, and in the list, so lookups
            // and enumeration find it.
            this.reservs[shortName] = sVerb;
            this.verbs.Add(sVerb);
            return sVerb;
        }

        internal 予約動詞語 AddReservedVerb(ReservedVerbs eType, string verb, string yomi, string[] na, params string[] rcs)
        {
            // Same as the overload above, but with an explicit list of formal complements.
            string shortName = KanaHelper.TrimTrailingKana(verb);
            OverloadCollection os = this.GetOverloads(shortName);
            予約動詞語 sVerb = new 予約動詞語(eType, verb, shortName, yomi, na, rcs, os);
            this.reservs[shortName] = sVerb;
            this.verbs.Add(sVerb);
            return sVerb;
        }

        /// <summary>
        /// Returns the shared collection for a short name, creating and storing an empty one on the
        /// first request, so repeated calls give the same instance.
        /// </summary>
        private OverloadCollection GetOverloads(string shortName)
        {
            OverloadCollection os;
            if( !this.overloads.TryGetValue(shortName, out os) ) {
                os = new OverloadCollection();
                this.overloads[shortName] = os;
            }
            return os;
        }

        /// <summary>
        /// 動詞コレクションを初期状態にします
        /// </summary>
        internal void Clear()
        {
            // All four tables are cleared together. Clearing verbs alone would leave types marked
            // visited, and Add(PType) would then skip them.
            this.verbs.Clear();
            this.types.Clear();
            this.overloads.Clear();
            this.reservs.Clear();
        }

        ///	<summary>
        ///	渡された語から、一致する動詞語をTryGetValueメソッドのように取り出して返します
        ///	TryGetValueメソッドを模して作る
        ///	<see cref="Dictionary{TKey, TValue}.TryGetValue(TKey, out TValue)"/>
        ///	</summary>
        internal bool TryGetVerb(string verbName, out 動詞語 verbBag)
        {
            // Kana-tolerant match through FindIndices. When several words match, the lowest index,
            // which is the earliest added, is returned.
            List<int> list = 手順定義Collection.FindIndices(this.verbs, verbName);

            if( list.Count == 0 ) {
                verbBag = null;
                return false;
            }

            verbBag = verbs[list[0]];
            return true;
        }

        ///	<summary>
        ///	渡された引数の手順語から、一致する動詞語をTryGetValueメソッドのように取り出して返します
        ///	TryGetValueメソッドを模して作る
        ///	<see cref="Dictionary{TKey, TValue}.TryGetValue(TKey, out TValue)"/>
        ///	</summary>
        public bool TryGetVerbShort(手順定義 method, out 動詞語 verb)
        {
            // Only null triggers the fallback. An empty declared short name is looked up as it is.
            string shortName = method.VerbShortName;
            if( shortName == null )
                shortName = KanaHelper.TrimTrailingKana(method.Verb);

            return TryGetVerbShort(shortName, out verb);
        }

        ///	<summary>
        ///	渡された短い動詞から、一致する動詞語をTryGetValueメソッドのように取り出して返します
        ///	TryGetValueメソッドを模して作る
        ///	<see cref="Dictionary{TKey, TValue}.TryGetValue(TKey, out TValue)"/>
        ///	</summary>
        public bool TryGetVerbShort(string shortVerbName, out 動詞語 verb)
        {
            verb = null;
            // Exact ordinal comparison of short names, unlike the kana-tolerant TryGetVerb.
            // Returns the first word added with that short name.
            for( int i = 0; i < this.verbs.Count; ++i ) {
                動詞語 sBag = this.verbs[i];
                if( sBag.ShortName == shortVerbName ) {
                    verb = sBag;
                    break;
                }
            }

            return verb != null;
        }

        public IEnumerator<動詞語> GetEnumerator()
        {
            return this.verbs.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.verbs.GetEnumerator();
        }

        public 動詞語[] ToArray()
        {
            // Returns a copy, so later changes to the collection do not alter the array.
            return this.verbs.ToArray();
        }
    }
}
