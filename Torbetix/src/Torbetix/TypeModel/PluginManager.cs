/*
 * Loads plugin assemblies and maps managed types to language-level PType objects. Static tables
 * are shared by every instance: Plugins, pluginList keyed by file name, the resource and
 * referenced-assembly caches, systemTable and the list of standards. Each instance keeps its own
 * search paths and its own list of used assemblies. A load starts from a file path or resource
 * bytes and yields an Assembly. Load(Assembly, ...) then registers the referenced plugin
 * assemblies and returns a PNamespacePlugin. ConvertType checks systemTable first, then plugin
 * namespaces, and otherwise falls back to automatic managed wrapping.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics.CodeAnalysis;
using System.Resources;
using System.IO;

namespace Torbetix.TypeModel
{
    /// <summary>
    /// プラグインの管理機能を提供します。プラグインの探索、名前の衝突の検出などを有します。自動変換機能。
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// /アセンブリ/、/名前空間/の対応表です。
        /// </summary>
        public static readonly PNamespaceCollection Plugins = new PNamespaceCollection();

        #region Table

        public static readonly Dictionary<System.Type, System.Type> EnumTable
            = new Dictionary<System.Type, System.Type>();

        #endregion Table

        /// <summary>
        /// /標準ライブラリ/に含める/アセンブリ/のリストです。
        /// </summary>
        private static readonly List<PNamespacePlugin> standards = new List<PNamespacePlugin>();

        /// <summary>
        /// Records each path that LoadStandards failed to load, together with its exception, so the
        /// path is skipped on later calls.
        /// </summary>
        private static readonly Dictionary<string, Exception> failedAssemblies =
            new Dictionary<string, Exception>();

        /// <summary>
        /// Plugins keyed by file name or path, compared case-insensitively under the current
        /// culture, so "a.dll" and "A.DLL" share one entry.
        /// </summary>
        private static readonly Dictionary<string, PNamespacePlugin> pluginList =
            new Dictionary<string, PNamespacePlugin>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Maps managed types to their PType and is shared by ConvertType, UnwrapManagedType and
        /// RegisterConvertedType. LoadBaseLibrary maps Void and Object to null, so ConvertType
        /// returns null for them with no further lookup.
        /// </summary>
        private static readonly Dictionary<System.Type, PType> systemTable =
            new Dictionary<System.Type, PType>();
        /// <summary>
        /// Assemblies loaded from resources or marked as standard, keyed by full name;
        /// resolveAssembly checks this table before searching disk.
        /// </summary>
        private static readonly Dictionary<string, Assembly> resourceAssemblyTable =
            new Dictionary<string, Assembly>();
        /// <summary>
        /// Cache of referenced assemblies by full name, used by AddAssemblies. A failed resolution
        /// is stored as null, and TryGetValue then succeeds with null, so resolution is not tried
        /// again.
        /// </summary>
        private static readonly Dictionary<string, Assembly> assemblyTable =
            new Dictionary<string, Assembly>();

        /// <summary>
        /// Backing value for PluginsPath; it is used only while it names a directory that exists.
        /// </summary>
        private static string pluginsPath;

        /// <summary>
        /// Directories searched in order by LoadAssembly and FindLibrary; AddPluginPath puts new
        /// entries at the front.
        /// </summary>
        private readonly List<string> searchPaths = new List<string>();

        /// <summary>
        /// Assemblies searched by ResolveType and ResolveManagedType, keyed by full name.
        /// </summary>
        private readonly Dictionary<string, Assembly> usedAssemblyList = new Dictionary<string, Assembly>();

        /// <summary>
        /// アセンブリのパスを除外して、簡易的なデフォルトのコンストラクターを実行する<see cref="PluginManager"/>の新しいインスタンスを初期化します。
        /// </summary>
        public PluginManager()
            : this(null)
        {
            // Passing null to the other constructor makes the search paths fall back to
            // PluginsPath. Recording the core assemblies in the static reference cache means
            // AddAssemblies never tries to resolve them. The core library's assembly is also made
            // available to type-name resolution.
            AddAssemblyRecord(typeof(string).Assembly);
            AddAssemblyRecord(typeof(PluginManager).Assembly);
            AddAssemblyRecord(typeof(IProduireClass).Assembly);
            this.AddAssembly(typeof(string).Assembly);
        }

        /// <summary>
        /// 既定のプラグインのパスとアセンブリのパスを使用して、<see cref="PluginManager"/>の新しいインスタンスを初期化します。
        /// </summary>
        public PluginManager(params string[] searchPaths)
        {
            // Only a null array selects the default plugin directory. An explicit array is used as
            // given, even an empty one, which leaves no search paths.
            if (searchPaths == null)
            {
                if (!string.IsNullOrEmpty(PluginsPath))
                {
                    this.searchPaths.Add(PluginsPath);
                }
            }
            else
            {
                this.searchPaths.AddRange(searchPaths);
            }

            // Every instance adds its own handler for both normal and reflection-only resolution;
            // both handlers go through resolveAssembly.
            AppDomain.CurrentDomain.AssemblyResolve += this.CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve +=
                this.CurrentDomain_AssemblyResolve;
        }

        private static void AddAssemblyRecord(Assembly assembly)
        {
            assemblyTable[assembly.FullName] = assembly;
        }

        private Assembly CurrentDomain_AssemblyResolve(
            object sender, ResolveEventArgs args)
        {
            return this.resolveAssembly(args.Name);
        }

        /// <summary>
        /// Resolution order: a registered plugin namespace with this full name, then the resource
        /// table, then a file on the search paths named after the simple name. A name with no comma
        /// gives null at the last step.
        /// </summary>
        private Assembly resolveAssembly(string name)
        {
            IPNamespace ns;

            if (Plugins.TryGetValue(name, out ns))
            {
                return (ns as PNamespacePlugin).Assembly;
            }
            Assembly result;
            if (resourceAssemblyTable.TryGetValue(name, out result))
            {
                return result;
            }
            else
            {
                var index = name.IndexOf(',');
                if (index != -1)
                {
                    var ass = name.Substring(0, index) + ".dll";
                    result = this.LoadAssembly(ass);
                }
                return result;
            }
        }

        /// <summary>
        /// /標準/と指定された/アセンブリ/から標準ライブラリをロードし<see cref="PNamespacePlugin"/>を返します。
        /// </summary>
        public PNamespacePlugin LoadAsStandard(Assembly assembly, string filename)
        {
            // Reloading by full name may return a different Assembly instance from the default
            // load context. When it does, that instance is registered instead; if the reload fails
            // or returns the same object, the given assembly is used.
            Assembly loadAssembly;

            try
            {
                loadAssembly = Assembly.Load(assembly.FullName);
            }
            catch (Exception)
            {
                loadAssembly = null;
            }

            PNamespacePlugin p;
            if (loadAssembly != null && loadAssembly != assembly)
            {
                // A successful reload that yields a different instance is used here.
                p = this.Load(loadAssembly, filename, false);
            }
            else
            {
                p = this.Load(assembly, filename, false);
            }

            // The registered plugin's assembly may be one recorded earlier under the same name. It
            // is added to the resource table only when no entry for that full name exists yet.
            var a = p.Assembly;
            if (!resourceAssemblyTable.ContainsKey(a.FullName))
                resourceAssemblyTable[a.FullName] = a;

            // Types are loaded before the namespace joins the standard list. The load used throws
            // false, so reference failures were tolerated rather than raised.
            p.LoadTypes(false);
            AddStandard(p);

            return p;
        }

        /// <summary>
        /// Works like the Assembly overload, but the assembly comes from a resource, and the load
        /// passes throws true, so reference resolution failures propagate.
        /// </summary>
        public PNamespacePlugin LoadAsStandard(ResourceManager resourceManager, string fullname, string filename)
        {
            var p = this.Load(resourceManager, fullname, filename);

            var a = p.Assembly;
            if (!resourceAssemblyTable.ContainsKey(a.FullName))
                resourceAssemblyTable[a.FullName] = a;

            p.LoadTypes(false);
            AddStandard(p);

            return p;
        }

        /// <summary>
        /// リソースマネージャからプラグインをロードし、<see cref="PNamespacePlugin"/>を返します。標準 ライブラリには含めません。
        /// </summary>
        public PNamespacePlugin Load(ResourceManager resourceManager, string fullname, string filename)
        {
            // The resource object named fullname is cast to byte[] and loaded as an in-memory
            // assembly image, then registered under filename.
            return this.Load(
                Assembly.Load(
                (byte[])resourceManager.GetObject(fullname)), filename, true);
        }

        /// <summary>
        /// プラグインをロードし、<see cref="PNamespacePlugin"/>を返します。標準ライブラリには含めません。
        /// </summary>
        public PNamespacePlugin Load(Assembly assembly, string filename, bool throws)
        {
            // Plugins is keyed by assembly full name and pluginList by file name; both are checked
            // so one assembly ends up with one PNamespacePlugin. An assembly that is already known
            // but arrives under a new file name gets an alias entry in pluginList.
            IPNamespace pns;
            if (!Plugins.TryGetValue(assembly.FullName, out pns))
            {
                PNamespacePlugin pNamespacePlugin;
                if (!pluginList.TryGetValue(filename, out pNamespacePlugin))
                {
                    // Referenced plugin assemblies are registered before this one and become its
                    // dependency list. The second lookup below catches the case where that
                    // recursive load already registered this file name.
                    var pluginReferences = this.AddAssemblies(assembly, throws);

                    if (!pluginList.TryGetValue(filename, out pNamespacePlugin))
                    {
                        pNamespacePlugin = new PNamespacePlugin(assembly, pluginReferences);
                        pluginList.Add(filename, pNamespacePlugin);
                    }
                }
                Plugins.Add(pNamespacePlugin);
                pns = pNamespacePlugin;
            }
            else if (!pluginList.ContainsKey(filename))
            {
                pluginList[filename] = pns as PNamespacePlugin;
            }
            return pns as PNamespacePlugin;
        }

        /// <summary>
        /// Each reference is first looked up in the shared cache; otherwise it is resolved and the
        /// result is cached. Only references marked with PluginAcceptVersionAttribute are loaded as
        /// plugins, and they are keyed by their file location.
        /// </summary>
        private List<PNamespacePlugin> AddAssemblies(Assembly assembly, bool throws)
        {
            var pluginReferences = new List<PNamespacePlugin>();
            foreach (var rasn in assembly.GetReferencedAssemblies())
            {
                var name = rasn.FullName;
                Assembly rass;
                if (!assemblyTable.TryGetValue(name, out rass))
                {
                    try
                    {
                        rass = this.resolveAssembly(name);
                    }
                    catch (System.Exception)
                    {
                        // With throws false, a reference that cannot be resolved is cached as null
                        // and skipped.
                        if (throws)
                            throw;
                        rass = null;
                    }
                    assemblyTable[name] = rass;
                }

                if (rass != null && rass.IsDefined(typeof(PluginAcceptVersionAttribute), false))
                {
                    var namespacePlugin = this.Load(rass, rass.Location, throws);
                    if (namespacePlugin != null)
                        pluginReferences.Add(namespacePlugin);
                }
            }

            return pluginReferences;
        }

        /// <summary>
        /// 指定されたファイルパスからプラグインをロードし、プラグインの名前空間を返します。見つからなければnullを返します。
        /// </summary>
        public PNamespacePlugin Load(string fullPath, bool throws)
        {
            // The cache lookup uses fullPath exactly, while a new load registers under
            // Path.GetFileName(fullPath). A second call with the same absolute path therefore
            // misses this table and is resolved through Plugins by assembly name.
            PNamespacePlugin result;
            if (pluginList.TryGetValue(fullPath, out result))
            {
                return result;
            }

            // An extra resolver is attached only while this load runs and is removed in finally,
            // even when loading throws.
            AppDomain.CurrentDomain.AssemblyResolve +=
                this.CurrentDomain_AssemblyResolve;
            try
            {
                Assembly assembly;
                try
                {
                    // Path.Combine returns a rooted second argument unchanged, so an absolute
                    // fullPath is found at the first non-empty search path; a relative one is
                    // tried under each path in turn.
                    assembly = this.LoadAssembly(fullPath);
                    if (assembly == null)
                    {
                        if (throws)
                            throw new FileNotFoundException(fullPath + "が見つかりません。", fullPath);
                        return null;
                    }

                    result = this.Load(assembly, Path.GetFileName(fullPath), throws);
                }
                catch
                {
                    // With throws false, any load failure leaves result at the null set by the
                    // earlier failed lookup.
                    if (throws)
                        throw;
                    assembly = null;
                }
            }
            finally
            {
                AppDomain.CurrentDomain.AssemblyResolve -=
                   this.CurrentDomain_AssemblyResolve;
            }
            return result;
        }

        /// <summary>
        /// 記録と/パス/から/アセンブリ/を/ロード/します。
        /// </summary>
        public Assembly LoadAssembly(string filename)
        {
            // Returns the first file found in search-path order, or null. Empty entries are
            // skipped, and nothing is loaded by assembly name or from the global cache.
            Assembly assembly = null;
            //ファイルからのみ
            foreach (var path in this.searchPaths)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    var fullname = Path.Combine(path, filename);

                    if (File.Exists(fullname))
                    {
                        assembly = Assembly.LoadFrom(fullname);
                        break;
                    }
                }
            }
            return assembly;
        }

        /// <summary>
        /// 認識済みのプラグインアセンブリのFullNameとAssemblyDictionaryの対応表を返します。
        /// </summary>
        public static Dictionary<string, Assembly> GetResourceAssemblies(Dictionary<string, Assembly> list)
        {
            // Merges the given entries into the shared table, overwriting existing keys, and
            // returns the shared table itself. Passing that table back in returns it unchanged.
            if (resourceAssemblyTable == list)
            {
                return resourceAssemblyTable;
            }
            foreach (var kv in list)
            {
                resourceAssemblyTable[kv.Key] = kv.Value;
            }
            return resourceAssemblyTable;
        }

        /// <summary>
        /// 標準プラグインを追加します。
        /// </summary>
        public static void AddStandard(PNamespacePlugin pNamespace)
        {
            // A null namespace throws; one already in the list is not added again.
            if (pNamespace == null) throw new System.ArgumentNullException("pNamespace");
            if (!standards.Contains(pNamespace))
                standards.Add(pNamespace);
        }

        /// <summary>
        /// プラグインのパスを追加します。
        /// </summary>
        public void AddPluginPath(string path)
        {
            // Removing before inserting moves an existing path to the front instead of listing it
            // twice.
            this.searchPaths.Remove(path);
            this.searchPaths.Insert(0, path);
        }

        /// <summary>
        /// 指定した/プラグイン/のパスの<see cref="System.Array"/>を<see cref="PluginManager"/>に追加します。
        /// </summary>
        /// <param name="path"></param>
        public void AddPluginPath(string[] path)
        {
            // Each given path is removed once, then the whole array is inserted at the front in
            // its own order. Repeats inside the array itself are kept.
            foreach (var p in path)
            {
                this.searchPaths.Remove(p);
            }
            this.searchPaths.InsertRange(0, path);
        }

        /// <summary>
        /// Checked on every read: an empty stored path, or one that does not exist on disk, gives
        /// the executable's directory instead.
        /// </summary>
        public static string PluginsPath
        {
            get
            {
                string path = pluginsPath;
                if (string.IsNullOrEmpty(path) ||
                    !System.IO.Directory.Exists(path))
                {
                    path = StartupPath;
                }
                return path;
            }
            set
            {
                pluginsPath = value;
            }
        }


        public static string StartupPath
        {
            get { return Path.GetDirectoryName(FileUtils.GetExecutablePath()); }
        }

        /// <summary>
        /// アセンブリ ScriptEngine をベースライブラリと名前空間にロードします。
        /// </summary>
        public static IPNamespace LoadBaseLibrary()
        {
            // Registers the assembly containing ScriptEngine only on the first call. That call
            // also maps Void and Object to null in systemTable; later calls return the namespace
            // already registered.
            var assembly = typeof(ScriptEngine).Assembly;
            IPNamespace startup;
            if (!Plugins.TryGetValue(assembly.FullName, out startup))
            {
                var ns = new PNamespacePlugin(assembly, null);
                Plugins.Add(ns);
                ns.LoadTypes(false);
                startup = ns;
                systemTable.Add(WKTypes.Void, null);
                systemTable.Add(WKTypes.Object, null);
            }
            return startup;
        }

        /// <summary>
        /// プラグインをロードしてPluginManliderに記録し、名前空間を返します。
        /// </summary>
        public static PNamespacePlugin Load(Assembly assembly)
        {
            // Unlike the instance overload, this registers by assembly full name only. It neither
            // touches pluginList nor loads referenced plugins, and it loads types at once.
            IPNamespace startup;
            if (!Plugins.TryGetValue(assembly.FullName, out startup))
            {
                var ns = new PNamespacePlugin(assembly);
                Plugins.Add(ns);
                ns.LoadTypes(false);
                startup = ns;
            }
            return startup as PNamespacePlugin;
        }

        internal static void ThrowPluginError(string message, MemberInfo codebase)
        {
            throw new PluginException(message, codebase);
        }

        public static PType GetProduireType(System.Type type)
        {
            // Only types implementing IProduireClass, and enums, are considered; other types
            // return null. The declaring assembly is registered on demand before its namespace is
            // asked for the type.
            Assembly assembly = type.Assembly;
            if (!WKTypes.IProduireClass.IsAssignableFrom(type) && !type.IsEnum) return null;
            IPNamespace ns;
            if (!Plugins.TryGetValue(assembly.FullName, out ns))
            {
                ns = Load(assembly);
            }
            PType result;
            var pns = ns as PNamespacePlugin;
            if (pns != null)
            {
                result = pns.GetProduireType(type);
                // A type the namespace does not know yet is added to it, but only when that
                // namespace's assembly is the type's own assembly.
                if (result == null && assembly == pns.Assembly)
                {
                    result = pns.AddType(type);
                }
            }
            else { result = null; }


            // This second attempt covers a registered namespace whose assembly differs from the
            // type's assembly.
            if (result == null && ns is PNamespacePlugin)
            {//自動変換されたマネージ型
                result = (ns as PNamespacePlugin).AddType(type);
            }
            return result;
        }

        internal static PType FindTypeByName(string name)
        {
            // Linear scan over every type of every registered namespace. Returns the first exact,
            // case-sensitive name match in collection order, or null.
            foreach (var n in Plugins.Values)
            {
                foreach (var pt in n.Types.GetList())
                {
                    if (pt.Name == name) return pt;
                }
            }
            return null;
        }

        /// <summary>
        /// 標準ライブラリをロードし、標準で使えるネームスペースとして記録します。
        /// </summary>
        public static void LoadStandards()
        {
            var exeDir = PluginsPath;
            var manager = new PluginManager();
            string[] standardPaths = new string[0];

            foreach (var standardPath in standardPaths)
            {
                // Paths that failed before are skipped. A reflection-only load reads the full name
                // without running the assembly, so a namespace registered earlier can be reused.
                if (!failedAssemblies.ContainsKey(standardPath))
                {
                    Assembly standardAssembly;
                    IPNamespace ns;
                    try
                    {
                        standardAssembly = Assembly.ReflectionOnlyLoadFrom(standardPath);
                    }
                    catch (Exception ex)
                    {
                        failedAssemblies.Add(standardPath, ex);
                        continue;
                    }
                    if (Plugins.TryGetValue(standardAssembly.FullName, out ns))
                    {
                        AddStandard(ns as PNamespacePlugin);
                    }
                    else
                    {
                        try
                        {
                            var assembly = Assembly.LoadFile(standardPath);

                            // An assembly without PluginAcceptVersionAttribute is skipped and not
                            // recorded as a failure.
                            if (!assembly.IsDefined(typeof(PluginAcceptVersionAttribute), false))
                                continue;

                            var pnamespace = manager.Load(assembly, standardPath, false);
                            // LoadTypes runs while holding a lock on the namespace object.
                            lock (pnamespace)
                                pnamespace.LoadTypes(false);
                            AddStandard(pnamespace);
                        }
                        catch (Exception ex)
                        {
                            if (!failedAssemblies.ContainsKey(standardPath))
                            {
                                failedAssemblies.Add(standardPath, ex);
                            }

                        }
                    }
                }
            }
        }

        public static PNamespacePlugin[] GetStandards()
        {
            // Returns a copy; AddStandard calls made later do not change an array already
            // returned.
            return standards.ToArray();
        }


        /// <summary>
        /// 指定した/マネージ型/に対応するプロデル/型/を返します。対応しなければnullを返します。
        /// </summary>
        public static PType ConvertType(System.Type type)
        {
            return ConvertType(type, false);
        }

        /// <summary>
        /// Lookup order: systemTable, then array element conversion, then plugin namespaces, then
        /// the Plugins type index, then automatic managed wrapping. Results found after the first
        /// step are not stored in systemTable here.
        /// </summary>
        public static PType ConvertType(System.Type type, bool isFixed)
        {
            PType pType;
            if (!systemTable.TryGetValue(type, out pType))
            {
                if (type.IsArray)
                {
                    // isFixed applies only to the outer array; the element type is converted with
                    // isFixed false, so int[][] with isFixed true gives a fixed array of ordinary
                    // arrays.
                    var elementType = ConvertType(type.GetElementType());
                    var kind = isFixed ? PTypeArray.ArrayKind.FixedArray : PTypeArray.ArrayKind.Array;
                    pType = PTypeArray.GetType(elementType, kind);
                }
                else
                {
                    pType = GetProduireType(type);
                    if (pType == null)
                    {
                        //スキーマ型の登録
                        PType sType;

                        if (Plugins.TryGetType(type, out sType))
                        {
                            pType = sType;
                        }
                        if (pType == null)
                        {
                            // The IProduireValue interface itself is never wrapped automatically
                            // and gives null.
                            if (type == WKTypes.IProduireValue) return null;
                            pType = PTypeManaged.GetInstance(type);    //自動変換。
                            if (pType == null) return null;
                        }
                    }
                }
            }
            return pType;
        }

        internal static PType UnwrapManagedType(PTypeManaged produireClassType)
        {
            PType p;
            // Returns the PType registered for the wrapped managed type, or the wrapper itself
            // when there is none. A registration mapped to null, such as Void, returns null.
            if (!systemTable.TryGetValue(produireClassType.ManagedType, out p))
            {
                return produireClassType;
            }
            return p;
        }

        internal static void LoadEmbeddedAssembly(Assembly torbetixAsm, string targetResource)
        {
            // A missing resource throws PluginException naming the resource and the assembly's
            // code base.
            var stream = torbetixAsm.GetManifestResourceStream(targetResource);

            if (stream == null)
            {
                throw new PluginException("リソース内アセンブリが見つかりません。" + "\n" + targetResource, torbetixAsm.CodeBase);
            }

            using (var reader = new BinaryReader(stream))
            {
                // The whole stream is read as one assembly image. Dictionary.Add then throws if an
                // assembly with the same full name was recorded earlier.
                var assembly = Assembly.Load(reader.ReadBytes((int)stream.Length));
                resourceAssemblyTable.Add(assembly.FullName, assembly);
            }
        }

        /// <summary>
        /// そのアセンブリにプラグインが公開する型のメタデータがあるかを確認します。
        /// </summary>
        public static bool IsPlugin(Assembly assembly)
        {
            return assembly.IsDefined(typeof(PluginAcceptVersionAttribute), false);
        }

        internal static bool TryGetConvertedType(System.Type type, out PType pType)
        {
            return systemTable.TryGetValue(type, out pType);
        }

        public static bool TryGetConverter(System.Type outputType, out IPConverter converter)
        {
            return Plugins.TryGetConverter(outputType, out converter);
        }

        public static bool TryGetStringConverter(System.Type outputType,
            out IPStringConverter converter)
        {
            // Success means a converter was found and it also implements IPStringConverter; any
            // other converter yields false with a null output.
            IPConverter converter0;
            Plugins.TryGetConverter(outputType, out converter0);

            converter = converter0 as IPStringConverter;
            return converter != null;
        }

        internal static void RegisterConvertedType(System.Type type, PTypePlugin result)
        {
            PType type0;
            // Registering the same PType again is a no-op. A different PType for a type already
            // mapped throws, so the first registration wins.
            if (systemTable.TryGetValue(type, out type0))
            {
                if (type0 != result)
                    throw new System.Exception(type.Name + "に対応する違うプロデル型を再登録できません。" + result.Name);
            }
            else
                systemTable[type] = result;
        }

        /// <summary>
        /// 記録されているアセンブリであればtrueを、それ以外ならfalseを返します。可能ならアセンブリをロードしてリストに記録します。
        /// </summary>
        internal bool TryLoadAssembly(string assemblyName)
        {
            if (this.usedAssemblyList.ContainsKey(assemblyName))
                return true;
            Assembly assembly = null;
            var an = new AssemblyName(assemblyName);
            if (an.Name != an.FullName)
                assembly = Assembly.Load(an);
            if (assembly != null && !this.usedAssemblyList.ContainsKey(assembly.FullName))
                this.AddAssembly(assembly);
            return assembly != null;
        }

        private void AddAssembly(Assembly assembly)
        {
            this.usedAssemblyList.Add(assembly.FullName, assembly);
        }


        /// <summary>
        /// プロデル型に/対応/している/マネージ型/を返します。見つからなければnullを返します。(PTypeManagedはマネージ型にあらず)
        /// </summary>
        /// <param name="typeName">書式:完全限定型名[@アセンブリ表記名]。型名は大文字小文字を区別する。アセンブリはフルネームでなくても可。</param>
        internal System.Type ResolveType(string typeName)
        {
            // Accepts a name wrapped in double quotes. With "Ns.Widget@Lib", the text before the
            // first '@' is looked up in the assembly loaded from the rest. Otherwise Type.GetType
            // is tried, then each used assembly by full type name, then each used assembly's
            // defined types by simple name; the first match wins.
            if (typeName.StartsWith("\"") && typeName.EndsWith("\""))
            {
                typeName = typeName.Substring(1, typeName.Length - 2);
            }
            System.Type managedType;
            var i = typeName.IndexOf('@');
            if (i != -1)
            {
                var outputTypeName = typeName.Substring(0, i);
                var assembly = Assembly.Load(typeName.Substring(i + 1));
                managedType = assembly.GetType(outputTypeName);
            }
            else
            {
                managedType = System.Type.GetType(typeName);
                if (managedType == null)
                {
                    foreach (var assembly in this.usedAssemblyList.Values)
                    {
                        // 名前で検索
                        managedType = assembly.GetType(typeName);
                        if (managedType != null)
                        {
                            break;
                        }
                    }
                    if (managedType == null)
                    {
                        foreach (var assembly in this.usedAssemblyList.Values)
                        {
                            foreach (var typeInfo in assembly.DefinedTypes)
                            { //クラス名で検索
                                // This comparison is case-sensitive and ignores the namespace. The
                                // first assembly in dictionary order that defines a type with this
                                // simple name wins.
                                if (typeInfo.Name == typeName)
                                {
                                    managedType = typeInfo.AsType();
                                    break;
                                }
                            }
                            if (managedType != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return managedType;
        }

        /// <summary>
        /// Same lookup order as ResolveType, but the qualified and full-name steps call
        /// PTypeManaged.GetType with true as its third argument instead of Assembly.GetType.
        /// </summary>
        internal System.Type ResolveManagedType(string typeName)
        {
            if (typeName.StartsWith("\"") && typeName.EndsWith("\""))
            {
                typeName = typeName.Substring(1, typeName.Length - 2);
            }
            System.Type managedType;
            var i = typeName.IndexOf('@');
            if (i != -1)
            {
                var outputTypeName = typeName.Substring(0, i);
                var assembly = Assembly.Load(typeName.Substring(i + 1));
                managedType = PTypeManaged.GetType(assembly, outputTypeName, true);
            }
            else
            {
                managedType = System.Type.GetType(typeName);
                if (managedType == null)
                {
                    foreach (var assembly in this.usedAssemblyList.Values)
                    {
                        // 名前で検索
                        managedType = PTypeManaged.GetType(assembly, typeName, true);
                        if (managedType != null)
                        {
                            break;
                        }
                    }
                    if (managedType == null)
                    {
                        foreach (var assembly in this.usedAssemblyList.Values)
                        {
                            foreach (var typeInfo in assembly.DefinedTypes)
                            { //クラス名で検索
                                if (typeInfo.Name == typeName)
                                {
                                    managedType = typeInfo.AsType();
                                    break;
                                }
                            }
                            if (managedType != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return managedType;
        }

        /// <summary>
        /// 記録しているパスから指定したライブラリのパスを返します。
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:結果を無視しています。メソッドの呼び出しの戻り値を使用してください")]
        [SuppressMessage("Microsoft.Design", "CA1062:fileName Validate arguments of public methods")]
        public string FindLibrary(string fileName)
        {
            // Returns the absolute path of the first search directory that contains fileName, or
            // null. A rooted fileName is checked as given, and only when at least one search path
            // exists.
            string fullPath;
            foreach (var dir in this.searchPaths)
            {
                fullPath = Path.GetFullPath(Path.Combine(dir, fileName));
                if (System.IO.File.Exists(fullPath))
                    return fullPath;
            }

            return null;
        }
    }
}
