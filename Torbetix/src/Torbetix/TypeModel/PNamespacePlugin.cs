/*
 * Wraps one loaded assembly as a namespace of script types. LoadTypes scans the assembly once and
 * handles two kinds of class: it creates each converter class and stores it under every output
 * type it declares, and it registers public IProduireClass types and attributed enums through
 * AddType and AddEnumType. Every registered type is indexed twice, in typeTable by managed Type
 * and in types by script name, so lookups work from either side. Closed generic types are built
 * only on request by CreateGenericType and cached per closed managed type. Load failures go into
 * LoadErrorList unless the caller asks for them to be thrown.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// プラグインのアセンブリを一つの名前空間として表します。
    /// </summary>
    public class PNamespacePlugin : IPNamespace
    {
        private readonly Assembly assembly;
        /// <summary>
        /// Never null after construction, because the constructor substitutes an empty list.
        /// </summary>
        private readonly List<PNamespacePlugin> referedPlugins;
        private readonly PTypeCollection types = new PTypeCollection();
        /// <summary>
        /// Maps managed types to script types. RegisterType can also put types from other
        /// assemblies here, and those never enter the name index.
        /// </summary>
        private readonly Dictionary<Type, PType> typeTable = new Dictionary<Type, PType>();
        /// <summary>
        /// Holds one converter per output type. If a later converter declares the same output type,
        /// it overwrites the earlier one.
        /// </summary>
        private readonly Dictionary<Type, IPConverter> converters = new Dictionary<Type, IPConverter>();
        /// <summary>
        /// Caches closed generic types by their closed managed type. It is only read or written
        /// while holding a lock on itself.
        /// </summary>
        private readonly Dictionary<Type, PTypeGenerics> genericTypes = new Dictionary<Type, PTypeGenerics>();
        /// <summary>
        /// Set at the end of LoadTypes, so later calls return at once.
        /// </summary>
        private bool isComplete;

        /// <summary>
        /// 型の読み込み時に発生したエラーの一覧
        /// </summary>
        public readonly List<Exception> LoadErrorList = new List<Exception>();

        public PNamespacePlugin(Assembly assembly)
            : this(assembly, null)
        {
        }

        public PNamespacePlugin(Assembly assembly, List<PNamespacePlugin> referedPlugins)
        {
            this.assembly = assembly;
            // A null list becomes an empty one, so AddToReference and ReferedPlugins never see
            // null.
            this.referedPlugins = referedPlugins ?? new List<PNamespacePlugin>();
        }

        /// <summary>
        /// プラグインのアセンブリ
        /// </summary>
        public Assembly Assembly
        {
            get { return assembly; }
        }

        /// <summary>
        /// このプラグインが参照しているプラグイン
        /// </summary>
        public List<PNamespacePlugin> ReferedPlugins
        {
            get { return referedPlugins; }
        }

        /// <summary>
        /// ベースライブラリ（このエンジン自身のアセンブリ）であるか
        /// </summary>
        public bool IsBaseLibrary
        {
            // True only when the wrapped assembly is the one that defines this class.
            get { return assembly == typeof(PNamespacePlugin).Assembly; }
        }

        /// <summary>
        /// 型の読み込みが終わっているか
        /// </summary>
        public bool IsComplete
        {
            get { return isComplete; }
        }

        public string Name
        {
            get { return assembly.GetName().Name; }
        }

        public string Location
        {
            get { return assembly.Location; }
        }

        public string FullName
        {
            get { return assembly.FullName; }
        }

        public PTypeCollection Types
        {
            get { return types; }
        }

        /// <summary>
        /// 参照しているプラグインも参照リストに登録します。
        /// </summary>
        public void AddToReference(ReferenceCollection reference)
        {
            foreach (var plugin in referedPlugins)
            {
                reference.Add(plugin);
            }
        }

        /// <summary>
        /// アセンブリからプロデルの型と変換器を読み込みます。
        /// </summary>
        /// <param name="throws">読み込めない型があれば例外を投げる</param>
        public void LoadTypes(bool throws)
        {
            // Loading runs once. A repeat call does nothing, even when the first call ran with
            // throws false and recorded errors.
            if (isComplete)
            {
                return;
            }
            Type[] list;
            try
            {
                list = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                if (throws)
                    throw;
                LoadErrorList.Add(ex);
                // ReflectionTypeLoadException.Types holds the types that did load and null for
                // those that failed, which is why the loop below skips null entries.
                list = ex.Types;
            }
            foreach (var type in list)
            {
                // Open generic definitions are skipped here. Their closed forms are created later
                // through CreateGenericType.
                if (type == null || type.IsGenericTypeDefinition)
                {
                    continue;
                }
                try
                {
                    // GetConstructor with EmptyTypes finds only a public parameterless
                    // constructor. This check is independent of the registration check below, so
                    // one class can be both a converter and a script type.
                    if (typeof(IPConverter).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null)
                    {
                        var converter = (IPConverter)Activator.CreateInstance(type);
                        foreach (var outputType in converter.OutputTypes)
                        {
                            converters[outputType] = converter;
                        }
                    }
                    // The ContainsKey test keeps an entry that is already mapped, for example by
                    // AddType or RegisterType, from being replaced. The enum branch is reached
                    // only for types that failed this test.
                    if (type.IsPublic && WKTypes.IProduireClass.IsAssignableFrom(type) && !typeTable.ContainsKey(type))
                    {
                        AddType(type);
                    }
                    else if (type.IsPublic && type.IsEnum && type.IsDefined(typeof(列挙体Attribute), false) && !typeTable.ContainsKey(type))
                    {
                        AddEnumType(type);
                    }
                }
                catch (Exception ex)
                {
                    // With throws false, a failing type is recorded and the loop moves on, so one
                    // bad type does not stop the rest from loading.
                    if (throws)
                        throw;
                    LoadErrorList.Add(ex);
                }
            }
            // If an exception escapes, this line is never reached and isComplete stays false, so a
            // later call rescans the whole assembly.
            isComplete = true;
        }

        /// <summary>
        /// マネージ型に対応する読み込み済みの型を返します。なければnullを返します。
        /// </summary>
        public PType GetProduireType(Type type)
        {
            PType result;
            // TryGetValue leaves result null when the type is missing.
            typeTable.TryGetValue(type, out result);
            return result;
        }

        /// <summary>
        /// 名前から型を返します。「名前空間:型名」のようにコロンを含む名前では、名前空間が一致するときだけ探します。
        /// </summary>
        public PType GetProduireType(string typeName, int colonCount)
        {
            // colonCount only acts as a flag, and the split is at the last colon. Example: with
            // Name "Lib", "Lib:Stack" looks up "Stack", while "Other:Stack" returns null.
            // "a:b:Stack" compares "a:b" against Name.
            if (colonCount > 0)
            {
                var index = typeName.LastIndexOf(':');
                if (index == -1 || typeName.Substring(0, index) != Name)
                {
                    return null;
                }
                typeName = typeName.Substring(index + 1);
            }
            PType result;
            types.TryGetValue(typeName, out result);
            return result;
        }

        /// <summary>
        /// マネージ型をこの名前空間の型として登録します。
        /// </summary>
        public PType AddType(Type type)
        {
            // Register keeps the first type of a given script name, but typeTable always takes the
            // new entry. So two managed types with the same script name are both found by Type,
            // but only the first is found by name.
            var pType = new PTypePlugin(type, this, false);
            pType.GetTypeConverter();
            typeTable[type] = pType;
            types.Register(pType);
            return pType;
        }

        /// <summary>
        /// 列挙体をこの名前空間の型として登録します。
        /// </summary>
        public PType AddEnumType(Type type)
        {
            var pType = new PTypeEnum(type, this);
            pType.GetTypeConverter();
            typeTable[type] = pType;
            types.Register(pType);
            return pType;
        }

        /// <summary>
        /// 他のアセンブリのマネージ型を、この名前空間の型に対応付けます。
        /// </summary>
        internal void RegisterType(Type type, PType pType)
        {
            // Only typeTable is updated, so the type resolves by managed Type but not by name.
            typeTable[type] = pType;
        }

        /// <summary>
        /// ジェネリックのプラグイン型(またはそれを継承する型)を、要素の型で閉じた型情報を返します。
        /// </summary>
        public PTypeGenerics CreateGenericType(PType genericType, List<PType> typeArguments)
        {
            // Walks the managed type and its base types for a definition whose parameter count
            // equals the number of arguments. It returns null for a non-generic type or a count
            // mismatch.
            Type definition = PTypeGenerics.GetGenericDefinition(genericType.ManagedType, typeArguments.Count);
            if (definition == null)
            {
                return null;
            }
            return CreateGenericType(definition, typeArguments.ToArray());
        }

        /// <summary>
        /// 型引数を一つ持つジェネリック型(またはその定義)を、要素の型で閉じた型情報を返します。
        /// </summary>
        public PTypeGenerics CreateGenericType(PType typeArgument, Type genericType)
        {
            return CreateGenericType(PTypeGenerics.GetGenericDefinition(genericType, 1), new[] { typeArgument });
        }

        private PTypeGenerics CreateGenericType(Type genericDefinition, PType[] typeArguments)
        {
            // Null or variant arguments become IProduireValue, and all others become their managed
            // type.
            var types = new Type[typeArguments.Length];
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = PTypeGenerics.GetArgumentType(typeArguments[i]);
            }
            // The type is closed before taking the lock. The cache key is the closed managed type,
            // so a null argument and a variant argument share one entry, and the typeArguments of
            // the first call are the ones kept.
            Type managedType = genericDefinition.MakeGenericType(types);
            // The lock makes concurrent requests for the same closed type receive one shared
            // instance.
            lock (genericTypes)
            {
                PTypeGenerics result;
                if (!genericTypes.TryGetValue(managedType, out result))
                {
                    result = new PTypeGenerics(managedType, this, typeArguments);
                    genericTypes.Add(managedType, result);
                }
                return result;
            }
        }

        /// <summary>
        /// 出力型への変換器を返します。
        /// </summary>
        public bool TryGetConverter(Type outputType, out IPConverter converter)
        {
            // Returns false with a null converter when none was loaded for that output type, which
            // is always the case before LoadTypes has run.
            return converters.TryGetValue(outputType, out converter);
        }

        /// <summary>
        /// 型の読み込み中に発生したエラーを記録します。
        /// </summary>
        internal void A(PTypePlugin type, Exception ex)
        {
            // Keeps only the message text, paired with the managed type of the failing type.
            LoadErrorList.Add(new PluginException(ex.Message, type.ManagedType));
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
