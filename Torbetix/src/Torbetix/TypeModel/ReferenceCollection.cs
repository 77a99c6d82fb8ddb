/*
 * Holds the namespaces, types and verbs visible to one reference set. Each namespace is added once
 * and then registers itself through AddToReference. Types are resolved by name or by managed type
 * through those namespaces, and managed-type results are cached per collection. CollectReferences
 * walks a type graph (base type, interfaces, properties, fields, method signatures and generic
 * arguments) to fill ReferringTypeList and ReferringNsList. RefreshVerbs turns those types into
 * verbs next to the reserved verbs. Failures while registering verbs are collected in Errors
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Parsing;
using Torbetix.Ast;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// 参照アセンブリリストを表すクラスです。名前空間、型、動詞のリストを持ちます。
    /// </summary>
    public class ReferenceCollection : IEnumerable<IPNamespace>
    {
        /// <summary>
        /// 宣言文の動詞が追加されているか。
        /// </summary>
        private bool isAddedConstructVerbs = false;

        /// <summary>
        /// Receives the reserved verbs and the verbs of referenced types; Clear and
        /// RegisterReservedVerbs both empty it.
        /// </summary>
        private readonly VerbCollection verbList = new VerbCollection();
        private readonly PNamespaceCollection namespaces = new PNamespaceCollection();

        #region Table

        /// <summary>
        /// /マネージ型/（<see cref="System.Type"/>）に対応する<see cref="PType"/>の対応表です。
        /// </summary>
        private readonly Dictionary<System.Type, PType> typeTable =
            new Dictionary<System.Type, PType>();

        #endregion Table

        /// <summary>
        /// 定数テーブルを任意に保持できるリストです。
        /// </summary>
        public List<IPConstTable> ConstTables = new List<IPConstTable>();

        /// <summary>
        /// Messages from failed AddVerbs calls. Each message may start with the plugin assembly
        /// name, followed by a fixed explanation and the exception text.
        /// </summary>
        public List<string> Errors = new List<string>();

        /// <summary>
        /// Filled by CollectReferences. Set semantics make each type be walked only once, which
        /// also ends recursion on cyclic type references.
        /// </summary>
        public HashSet<IPNamespace> ReferringNsList = new HashSet<IPNamespace>();
        public HashSet<PType> ReferringTypeList = new HashSet<PType>();

        /// <summary>
        /// 名前空間を追加します。
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:ReferringNsList Validate arguments of public methods")]
        public void Add(IPNamespace pNamespace)
        {
            // A namespace is skipped when its full name is already present or the same object is
            // already held.
            if (namespaces.ContainsKey(pNamespace.FullName))
            {
                //すでにロードされている名前空間であればスキップ。
                return;
            }
            if (namespaces.ContainsValue(pNamespace))
            {
                //お前もう名前空間だ。
                return;
            }

            // The namespace is added before AddToReference runs, so any Add for it made during
            // that registration returns early.
            namespaces.Add(pNamespace);
            pNamespace.AddToReference(this);
        }

        internal void RegisterReservedVerbs()
        {
            // Clearing first drops any type verbs added earlier; RefreshVerbs at the end adds them
            // back.
            verbList.Clear();

            予約動詞語 opt;

            //--------予約語--------
#pragma warning disable 618
            verbList.AddReservedVerb(ReservedVerbs.作る, "作る", "つくる", "を", "として", "という");
            verbList.AddReservedVerb(ReservedVerbs.貼る, "貼る", "はる", "を", "として", "という");
            verbList.AddReservedVerb(ReservedVerbs.持つ, "持つ", "もつ", "を", "である", "という");
            verbList.AddReservedVerb(ReservedVerbs.追加, "追加", "ついか", "を", "へ", "に");
            verbList.AddReservedVerb(ReservedVerbs.継承, "受け継ぐ", "うけつぐ", "を");
            verbList.AddReservedVerb(ReservedVerbs.継承, "継承", "けいしょう", "を");
            verbList.AddReservedVerb(ReservedVerbs.実装, "実装", "じっそう", "を");
            verbList.AddReservedVerb(ReservedVerbs.発生, "発生", "はっせい", "を", "へ", "に", "が", "で");
            verbList.AddReservedVerb(ReservedVerbs.対応, "対応", "たいおう", "へ", "に", "が", "で");
            // The repeat forms take their written word from Lexicon.RepeatWords and accept every
            // particle in Lexicon.ParticleWords.
            verbList.AddReservedVerb(ReservedVerbs.繰り返す, Lexicon.RepeatWords[0], "くりかえす", Lexicon.ParticleWords);
            opt = verbList.AddReservedVerb(ReservedVerbs.それぞれ繰り返す, Lexicon.RepeatWords[3], "それぞれくりかえす", Lexicon.ParticleWords);
            // The entry returned for それぞれ繰り返す is kept out of code assist.
            opt.ShowInCodeAssist = false;
            verbList.AddReservedVerb(ReservedVerbs.増やす, "増やす", "ふやす", "を", "から", "まで", "ずつ", "回");
            verbList.AddReservedVerb(ReservedVerbs.減らす, "減らす", "へらす", "を", "から", "まで", "ずつ", "回");
            verbList.AddReservedVerb(ReservedVerbs.カウント, "カウント", "かうんと", "へ", "に", "から", "まで", "ずつ", "回");
            verbList.AddReservedVerb(ReservedVerbs.足す, "足す", "たす", "へ", "に", "から", "まで", "ずつ", "回");
            verbList.AddReservedVerb(ReservedVerbs.引く, "引く", "ひく", "へ", "に", "から", "まで", "ずつ", "回");
            // These overloads take a particle array followed by extra fixed strings, such as 素材として
            // for 利用.
            verbList.AddReservedVerb(ReservedVerbs.利用, "利用", "りよう", new[] { "を", "として" }, "素材として", "ネット型として");
            verbList.AddReservedVerb(ReservedVerbs.抜ける, "抜ける", "ぬける", new[] { "を", "で", "から", "にして" }, "繰り返しから", "繰り返しを", "手順から", "手順を");
            verbList.AddReservedVerb(ReservedVerbs.抜け出す, "抜け出す", "ぬけだす", new[] { "を", "で", "から", "にして" }, "繰り返しから", "繰り返しを", "手順から", "手順を");
            verbList.AddReservedVerb(ReservedVerbs.続ける, "続ける", "つづける", new string[] { }, "繰り返しを", "繰り返せを");
            verbList.AddReservedVerb(ReservedVerbs.出る, "出る", "でる", new string[] { }, "繰り返しを", "繰り返せを", "繰り返しから");
            verbList.AddReservedVerb(ReservedVerbs.返す, "返す", "かえす", "を");
            verbList.AddReservedVerb(ReservedVerbs.参照, "参照", "さんしょう", "を");
            verbList.AddReservedVerb(ReservedVerbs.分岐, "分岐", "ぶんき", "によって", "について");
            verbList.AddReservedVerb(ReservedVerbs.変える, "変える", "かえる", "を", "へ", "に");
            verbList.AddReservedVerb(ReservedVerbs.代入, "代入", "代入", "を", "へ", "に");
            verbList.AddReservedVerb(ReservedVerbs.入れる, "入れる", "いれる", "を", "へ", "に");
            verbList.AddReservedVerb(ReservedVerbs.使う, "使う", "つかう", "という", "を");
            verbList.AddReservedVerb(ReservedVerbs.等しい, "等しい", "ひとしい", "が", "と");
            verbList.AddReservedVerb(ReservedVerbs.小さい, "小さい", "ちいさい", "が", "より");
            verbList.AddReservedVerb(ReservedVerbs.若い, "若い", "わかい", "が", "より");
            verbList.AddReservedVerb(ReservedVerbs.大きい, "大きい", "おおきい", "が", "より");
            verbList.AddReservedVerb(ReservedVerbs.満たす, "満たす", "みたす", "が", "を");
            verbList.AddReservedVerb(ReservedVerbs.超える, "超える", "こえる", "が", "を");
            verbList.AddReservedVerb(ReservedVerbs.終わり, "終わり", "おわり");
            verbList.AddReservedVerb(ReservedVerbs.終わり, "おわり", "おわり");
            // End markers are registered with a null reading and no particles.
            verbList.AddReservedVerb(ReservedVerbs.繰り返し終わり, "繰り返し終わり", null);
            verbList.AddReservedVerb(ReservedVerbs.繰り返し終わり, "繰り返せ終わり", null);
            verbList.AddReservedVerb(ReservedVerbs.繰り返し終わり, "繰り返す終わり", null);
            verbList.AddReservedVerb(ReservedVerbs.もし終わり, "もし終わり", null);
            verbList.AddReservedVerb(ReservedVerbs.もし終わり, "もしおわり", null);
            verbList.AddReservedVerb(ReservedVerbs.監視終わり, "監視終わり", null);
            verbList.AddReservedVerb(ReservedVerbs.分岐終わり, "分岐終わり", null);
#pragma warning restore 618
            RefreshVerbs(true);//型に含まれる動詞
        }

        internal void RefreshVerbs(bool addAST)
        {
            // With addAST false, nothing happens while the flag is set. Otherwise verbs are added
            // for every referring type, and with addAST true Construct types are skipped.
            if (!addAST && this.isAddedConstructVerbs)
            {
                return;
            }

            foreach (var p in this.ReferringTypeList)
            {
                if (addAST && p is Construct)
                {
                    continue;
                }
                this.AddVerbs(p);
            }
            this.isAddedConstructVerbs = false;
        }

        /// <summary>
        /// 登録されている名前空間、型、動詞を消去します。
        /// </summary>
        public void Clear()
        {
            // Empties the namespaces, the managed-type cache, the verbs, the errors and both
            // reference sets; ConstTables is not touched.
            this.namespaces.Clear();
            this.typeTable.Clear();
            this.verbList.Clear();
            this.Errors.Clear();
            this.ReferringNsList.Clear();
            this.ReferringTypeList.Clear();
        }

        /// <summary>
        /// 参照している名前空間から名前を検索します。
        /// </summary>
        /// <remarks>型情報の読み込みを開始しません。</remarks>
        [SuppressMessage("Microsoft.Design", "CA1062:名前 Validate arguments of public methods")]
        public PType GetProduireType(string typeName)
        {
            // Namespaces are searched in collection order, and the first hit has its verbs
            // registered. With no hit, Type.GetType is tried case-insensitively and the type is
            // wrapped through PTypeManaged. Any exception there is swallowed and leaves null, and
            // the wrapper's verbs are not added.
            PType result = null;
            foreach (var ns in this.namespaces.GetList())
            {
                if (ns.Types.TryGetValue(typeName, out result))
                {
                    this.AddVerbs(result);
                    break;
                }
            }
            if (result == null)
            {
                try
                {
                    var type = System.Type.GetType(typeName, false, true);
                    if (type != null)
                        result = PTypeManaged.GetInstance(type);
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        /// <summary>
        /// 参照している名前空間からマネージ型に紐付いたプロデル型を検索します。
        /// </summary>
        /// <remarks>配置済みの型情報をロードしたり、未配置の型情報を配置したりします。</remarks>
        public PType GetProduireType(System.Type type)
        {
            PType result;
            // Hits return at once. A null result is not cached, so a type that cannot be resolved
            // is looked up again on every call.
            if (this.typeTable.TryGetValue(type, out result))
            {
                return result;
            }
            result = this.namespaces.GetProduireType(type);
            if (result != null)
            {
                this.typeTable[type] = result;
            }

            return result;
        }

        internal PType FindPluginType(string typeName, int colonCount)
        {
            // Only plugin namespaces are asked, with colonCount passed through unchanged; the
            // first non-null result wins.
            PType result = null;
            foreach (var ns in this.namespaces.GetList())
            {
                if (ns is PNamespacePlugin)
                {
                    result = ((PNamespacePlugin)ns).GetProduireType(typeName, colonCount);
                    if (result != null)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// 参照している名前空間から、指定した数の型引数を持つジェネリック型を継承する型を名前で検索します。なければnullを返します。
        /// </summary>
        internal PType FindGenericType(string typeName, int count)
        {
            // A name match counts only when the type has a managed type and PTypeGenerics finds a
            // generic definition with count type parameters for it. Otherwise the search goes on
            // in later namespaces.
            foreach (var ns in this.namespaces.GetList())
            {
                PType result;
                if (ns.Types.TryGetValue(typeName, out result) && result.ManagedType != null
                    && PTypeGenerics.GetGenericDefinition(result.ManagedType, count) != null)
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// 型に名前に含まれる動詞を追加します。
        /// </summary>
        public void AddVerbs(PType pType)
        {
            // Errors from VerbCollection.Add are caught and stored in Errors, so one bad type does
            // not stop the other types from registering. For a PTypePlugin the message is prefixed
            // with its assembly's full name.
            try
            {
                this.verbList.Add(pType);
            }
            catch (Exception ex)
            {
                string pluginInfo = "";
                if (pType is PTypePlugin)
                {
                    pluginInfo = "プラグイン:" + (pType as PTypePlugin).ManagedType.Assembly.FullName + "\n";
                }
                string message = "プラグインが読み込めません。" + "\n" + "プラグインのバージョンがプロデルのバージョンと異なる可能性があります。" + "\n" + ex.Message;
                this.Errors.Add(pluginInfo + message);
            }
        }

        internal void CollectReferences(PType pType)
        {
            // Three cases. Temporary plugin types and managed wrappers are not recorded
            // themselves, but when generic their type arguments are walked. Every other type is
            // recorded once, with its namespace, and then its base type, interfaces and members
            // are walked.
            if (pType == null)
                return;
            if (pType.IsTemporary)
            {
                if (pType is PTypePlugin)
                {
                    PTypePlugin p = (pType as PTypePlugin);
                    if (p.ManagedType.IsGenericType)
                    {
                        this.ResolveAndCheckType_Managed(p.ManagedType);
                    }
                }
            }
            else if (pType is PTypeManaged)
            {
                if (pType.ManagedType.IsGenericType)
                {
                    ResolveAndCheckType_Managed(pType.ManagedType);
                }
            }
            else
            {
                // A false return from Add means the type was already visited, which ends the walk
                // for it.
                if (!this.ReferringTypeList.Add(pType))
                    return;

                this.ReferringNsList.Add(pType.Namespace);

                if (pType.inheritType != null)
                    this.CollectReferences(pType.inheritType);
                if (pType.implements != null)
                    foreach (var type in pType.implements)
                        this.CollectReferences(type);

                this.ResolveAndCheckPType_Public_OwnedProperty(pType);
            }
        }

        private void ResolveAndCheckType_Managed(System.Type type)
        {
            // Only type arguments implementing IProduireClass are converted: a generic type over
            // an IProduireClass type has that argument walked, while an int argument is ignored.
            var typeListOfGtis = type.GetGenericArguments();
            for (int i = 0; i < typeListOfGtis.Length; i++)
            {
                if (WKTypes.IProduireClass.IsAssignableFrom(typeListOfGtis[i]))
                {
                    PType pt = this.GetProduireType(typeListOfGtis[i]);
                    // Array types are skipped; GetProduireType may return null here, in which
                    // case the argument is skipped as well.
                    if (pt != null && !pt.IsArray && !this.ReferringTypeList.Contains(pt))
                        CollectReferences(pt);
                }
            }
        }

        [SuppressMessage("Microsoft.Globalization", "CA1307:名前を含む Specify StringComparison")]
        private void ResolveAndCheckPType_Public_OwnedProperty(PType pType)
        {
            // Nameless types and enums have no members walked. Property and field value types are
            // walked unless already recorded. Return types are walked only when HasReturnValue is
            // set, and parameter types only for 実補語定義型 complements with a non-null ParamType.
            if (string.IsNullOrEmpty(pType.Name) || pType.IsEnum)
            {
                return;
            }

            foreach (var kv in pType.Properties)
            {
                PType posP = kv.Value.ValueType;
                if (!this.ReferringTypeList.Contains(posP))
                    CollectReferences(posP);
            }

            if (pType.Fields != null)
                foreach (var fi in pType.Fields)
                {
                    PType posP = fi.ValueType;
                    if (!this.ReferringTypeList.Contains(posP))
                        CollectReferences(posP);
                }

            foreach (手順定義 mi in pType.Methods)
            {
                if (mi.HasReturnValue)
                {
                    CollectReferences(mi.ReturnValueType);
                }
                IComplement[] comps = mi.Complements;
                if (comps != null)
                {
                    foreach (var comp in comps)
                    {
                        if (comp != null && comp is 実補語定義型)
                        {
                            var tComp = comp as 実補語定義型;
                            if (tComp.ParamType != null)
                            {
                                CollectReferences(tComp.ParamType);
                            }
                        }
                    }
                }
            }
        }

        internal void AddArrayType(PTypeArray type)
        {
            // Registers the array type's verbs directly, without the error capture that AddVerbs
            // applies.
            this.verbList.Add((PType)type);
        }

        /// <summary>
        /// 登録されている動詞のリストを返します。
        /// </summary>
        public VerbCollection VerbList
        {
            get { return this.verbList; }
        }

        public PNamespaceCollection Namespaces
        {
            get { return this.namespaces; }
        }

        public IEnumerator<IPNamespace> GetEnumerator()
        {
            // Enumerates the namespace values in the collection's own order.
            return this.Namespaces.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.Namespaces.Values.GetEnumerator();
        }
    }
}
