/*
 * Compiles a list of parsed script files into one persisted assembly and writes it as a PE image,
 * with an optional portable PDB, and for .exe outputs hands that image to a native host builder.
 * Compile drives a fixed order: reset caches, build resources, define the main and global types
 * with their static constructor and startup method, gather referenced files, declare construct
 * types, static fields and members, emit bodies and entry methods, then serialize metadata,
 * resources and the PE. Instance state such as moduleBuilder, the two type builders, HostField and
 * the cleared dictionaries is shared across these steps. Every member must therefore be defined
 * before bodies are emitted and before CreateType runs.
 */
using a;

using App.Cli;

using Torbetix.Ast;
using Torbetix.TypeModel;

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Reflection.PortableExecutable;
using System.Resources;

using PortablePdbBuilder = System.Reflection.Metadata.Ecma335.PortablePdbBuilder;

namespace Torbetix.Compiler;

public sealed partial class ScriptFullCompiler
{
    /// <summary>
    /// Returns true only when errorCount is zero at the point it stops. The first list element
    /// becomes outputFile, whose entry code becomes the program initializer, so the list needs at
    /// least one file. Referenced files are appended to the caller's list during the call.
    /// </summary>
    public bool Compile(List<ProduireFile> qualetroList, string outputPath)
    {
        var kind = Options.Kind;
        var assemblyName = Path.GetFileNameWithoutExtension(outputPath)!;

        // Both counters are reset here, as are the caches in ClearCaches, so a second Compile on
        // the same instance starts from a clean state.
        errorCount = 0;
        nestedTypeCounter = 0;

        ClearCaches();

        // The output path gets placeholder text first. The real PE image is written later to a
        // sibling path with the map extension.
        File.WriteAllText(outputPath, BuildStrings.OutputPlaceholder());

        // The core assembly passed here is the running runtime's, and the builder is persisted
        // through GenerateMetadata below rather than loaded.
        var ab = new PersistedAssemblyBuilder(
            new AssemblyName { Name = assemblyName },
            typeof(object).Assembly);

        moduleBuilder = ab.DefineDynamicModule(assemblyName);

        outputFile = qualetroList[0];

        QualetroResourceBuilder rrb = new(moduleBuilder, outputPath, Options);

        // rm is held until InvokeNativeCompiler applies these Win32 resources to the written
        // image.
        var rm = rrb.CreateWin32Resources();
        Dictionary<string, FileInfo> refFiles = rrb.CollectResourceFiles(qualetroList);

        // A failure while adding resource files is reported through ReportCompileError and
        // compilation continues instead of throwing.
        try
        {
            rrb.AddResourceFiles(refFiles);
        }
        catch (Exception e)
        {
            ReportCompileError(BuildStrings.ReferenceFileError(), e.Message, null, CodeRange.Empty);
        }

        rrb.ResolvePlugins(qualetroList);
        ResourceWriter rw = rrb.CreateResourceWriter();

        string iconFile = Options.IconFile;

        if (!string.IsNullOrEmpty(iconFile) && File.Exists(iconFile))
            rw.AddResource(BuildStrings.IconResourceName(), File.ReadAllBytes(iconFile));

        PluginPackaging pluginPackaging = Options.Packaging;

        // Plugins are embedded only for All and IncludeRequiredOnly. DefineStaticConstructor tests
        // the same condition to decide whether it emits plugin-loading code.
        if (pluginPackaging == PluginPackaging.All || pluginPackaging == PluginPackaging.IncludeRequiredOnly)
            rrb.AttendResourcePlugins();

        string mainClassName = assemblyName;

        // TypeAttributes.AnsiClass has the value zero, the same as NotPublic, so only libraries
        // expose the two generated types.
        TypeAttributes typeAttr =
            (kind == CompileKind.Library)
            ? TypeAttributes.Public
            : TypeAttributes.AnsiClass;

        mainClassBuilder = moduleBuilder.DefineType(mainClassName + "__Produisデアタ", typeAttr);
        globalClassBuilder = moduleBuilder.DefineType(mainClassName + "__Produisグローバル", typeAttr);
        globalClassBuilder.AddInterfaceImplementation(typeof(IProduireGlobalClass));
        {
            var ca = new CustomAttributeBuilder(typeof(種類Attribute).GetConstructor(Type.EmptyTypes)!, Array.Empty<object>());
            globalClassBuilder.SetCustomAttribute(ca);
        }

        // These main class members are added before the startup method and static constructor,
        // which emit code that uses rrb's fields and resolver method.
        rrb.MakeMainClassFields(mainClassBuilder);
        rrb.MakeResolveMethod(mainClassBuilder);
        rrb.MakeHandleExceptionMethod(mainClassBuilder);

        // HostField is static. The startup method treats a null value as its sign that startup has
        // not run yet.
        HostField = globalClassBuilder.DefineField("本体", QualetroCallSiteType,
            FieldAttributes.Private | FieldAttributes.FamANDAssem | FieldAttributes.Static);

        // This field is typed as the global class itself. Its typeFields entry makes
        // EmitGlobalInitializer store the current global instance (ldarg_0) into it.
        var lfGlobal = globalClassBuilder.DefineField("Γメトリクス", globalClassBuilder,
            FieldAttributes.Private | FieldAttributes.FamANDAssem | FieldAttributes.Static);

        typeFields.Add(outputFile.Global, lfGlobal);

        // This call emits loads of HostField, so the field has to be defined first.
        DefineStartupMethod(mainClassBuilder, rrb, outputFile.IreRevision);

        DefineStaticConstructor(mainClassBuilder, rrb);

        // cc is the constructor the entry code below calls with Newobj to create the global
        // instance.
        var cc = DefineEntryConstructors(rrb);

        var pc = new ModuleContext(outputFile);

        var snGlobal = new TypeContext(outputFile.Global, pc, globalClassBuilder);
        // pgmProc wraps the output file's top-level statements, which become the initializer
        // method defined after all bodies are emitted.
        var pgmProc = new ProcedureContext(outputFile.Global, outputFile.Global.EntryCode, snGlobal);

        // Registering the output file's context first lets the per-file loop below reuse it
        // instead of creating a second one.
        constructBuilders.Add(outputFile.Global, snGlobal);

        // This instance field is handed to pc here. EmitGlobalInitializer later assigns a new
        // GlobalScopeILType object to it.
        FieldBuilder lfPdb = globalClassBuilder.DefineField("＃＃＿発火", GlobalScopeILType, FieldAttributes.Private);

        pc.SetClosureField(lfPdb);

        // Only the keys matter: the map acts as a set of full paths already in the list. Its bool
        // values are never read.
        Dictionary<string, bool> qualetroMark = new();

        foreach (var qualetro in qualetroList)
        {
            if (!qualetroMark.ContainsKey(qualetro.FullPath))
                qualetroMark.Add(qualetro.FullPath, false);
        }

        // This loop is indexed on purpose. Files added inside the loop make Count grow, so their
        // own references are walked too, and qualetroMark keeps a file from being added twice or
        // looping forever.
        for (int i = 0; i < qualetroList.Count; i++)
        {
            foreach (var ns in qualetroList[i].References)
            {
                // Only references that are ProduireFile instances are followed. Other reference
                // kinds are skipped by this walk.
                if (ns is ProduireFile)
                {
                    ProduireFile dns = (ProduireFile)ns;

                    if (!qualetroMark.ContainsKey(dns.FullPath))
                    {
                        qualetroList.Add(dns);
                        qualetroMark.Add(dns.FullPath, false);
                    }
                }
            }
        }

        // Every file, including appended ones, gets a TypeContext over the same
        // globalClassBuilder, so all files' global code lands in one class.
        foreach (var qualetro in qualetroList)
        {
            if (!constructBuilders.TryGetValue(qualetro.Global, out var pgbg))
            {
                pgbg = new TypeContext(qualetro.Global, pc, globalClassBuilder);
                constructBuilders[qualetro.Global] = pgbg;
            }

            // When PDB output is on, each source path gets a debug document, defined with
            // Guid.Empty as its language.
            if (Options.OutputPdb)
            {
                var pdbDoc = moduleBuilder.DefineDocument(qualetro.FullPath, Guid.Empty);
                pc.SetDocumentWriter(qualetro, pdbDoc);
            }

            // Construct types are declared before this file's procedure types are defined.
            CompileFileConstructs(qualetro, pc, pgbg, mainClassName);

            var procs = qualetro.Global.GetProcedures();

            if (procs.Length > 0)
                DefineProcedureTypes(procs, pgbg);
        }

        // This runs as a separate pass after every file's types were declared, so a static field's
        // type can be a construct from any file.
        foreach (var qualetro in qualetroList)
            DefineStaticVariables(qualetro, pc);

        bool success = true;

        // All constructs are processed even after a failure, so every member error is reported
        // before compilation stops.
        foreach (var qualetro in qualetroList)
        {
            var cons = qualetro.GetConstructs();

            if (cons.Length > 0)
            {
                foreach (var con in cons)
                {
                    if (!DefineConstructMembers(con))
                        success = false;
                }
            }
        }

        // Stopping here means no bodies are emitted, no types are created and nothing replaces the
        // placeholder output.
        if (!success)
            return errorCount == 0;

        foreach (var qualetro in qualetroList)
        {
            if (constructBuilders.TryGetValue(qualetro.Global, out var pgbg))
            {
                CreatePendingTypes(qualetro);
                EmitProcedureBodies(pgbg);

                // Files other than the output file that have top-level statements get their own
                // load method. For example, a file named util_2ecore becomes #load_util_0core,
                // because NormalizeResourceName turns _2e into _0.
                if (qualetro != outputFile && qualetro.Global.EntryCode.Statements.Count > 0)
                {
                    var pgbSub = new ProcedureContext(qualetro.Global, qualetro.Global.EntryCode, pgbg);
                    var mbu = DefineScriptMethod("#load_" + NormalizeResourceName(Path.GetFileNameWithoutExtension(qualetro.Name)), qualetro, pgbSub, rrb);

                    pc.MethodBuilders.Add(qualetro, mbu);
                }
            }
        }

        MethodBuilder mbuInitializeIL;
        // If the initializer fails to emit, the resource builder is closed before the exception is
        // rethrown. The finally block further down only covers serialization.
        try
        {
            mbuInitializeIL = DefineScriptMethod("＃＃初期化", outputFile, pgmProc, rrb);
        }
        catch (Exception)
        {
            rrb.Close();
            throw;
        }

        MethodBuilder? mbEntryPoint;

        // Non-library kinds get two static methods. The first starts the application, creates the
        // global instance and runs the initializer. The second is the entry point that calls the
        // first.
        if (kind != CompileKind.Library)
        {
            MethodBuilder mbGlobalInit = mainClassBuilder.DefineMethod("＃初期化＿依赖",
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static | MethodAttributes.HideBySig,
                WKTypes.Void, null);
            mbGlobalInit.InitLocals = true;
            ILGenerator igen = mbGlobalInit.GetILGenerator();

            // The STA start is emitted only for WinForms. The default application start is emitted
            // in every case.
            if (Options.WinForms)
                WinFormsSupport.EmitOnStaThreadAppStart(igen);

            WinFormsSupport.EmitOnDefaultAppStart(igen, true);

            // The new global instance is kept in a local and then loaded as the receiver of the
            // initializer call.
            var lbl = igen.DeclareLocal(globalClassBuilder);
            igen.Emit(OpCodes.Newobj, cc);
            igen.Emit(OpCodes.Stloc, lbl);
            igen.Emit(OpCodes.Ldloc, lbl);
            igen.Emit(OpCodes.Call, mbuInitializeIL);

            // With a remote debugger, a parameterless method found by name on the host object is
            // called after initialization.
            if (Options.HasRemoteDebugger)
            {
                MethodInfo miStop = QualetroCallSiteType.GetMethod("スレッド割り込み",
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic, null, Array.Empty<Type>(), null)!;

                igen.Emit(OpCodes.Ldsfld, HostField);
                igen.Emit(OpCodes.Call, miStop);
            }

            igen.Emit(OpCodes.Ret);

            // The entry point carries STAThreadAttribute, built from its parameterless
            // constructor.
            mbEntryPoint = mainClassBuilder.DefineMethod("＃＃入口",
                MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static | MethodAttributes.HideBySig,
                WKTypes.Void, null);
            mbEntryPoint.InitLocals = true;
            var ctor = typeof(STAThreadAttribute).GetConstructor(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Array.Empty<Type>(), null)!;
            mbEntryPoint.SetCustomAttribute(new CustomAttributeBuilder(ctor, Array.Empty<object>()));

            igen = mbEntryPoint.GetILGenerator();

            igen.Emit(OpCodes.Call, mbGlobalInit);

            // Only console programs with a remote debugger print a notice and block on
            // Console.ReadLine. Pop discards the line that was read.
            if (Options.Kind == CompileKind.Console && Options.HasRemoteDebugger)
            {
                igen.Emit(OpCodes.Ldstr, BuildStrings.RemoteDebuggerNotice());
                igen.Emit(OpCodes.Call, typeof(Console).GetMethod(BuildStrings.WriteLineName(), new Type[] { typeof(string) })!);
                igen.Emit(OpCodes.Call, typeof(Console).GetMethod(BuildStrings.ReadLineName(), Array.Empty<Type>())!);
                igen.Emit(OpCodes.Pop);
            }

            igen.Emit(OpCodes.Ret);
        }
        else
            mbEntryPoint = null;

        if (kind == CompileKind.Library)
            QualetroResourceBuilder.SetAssemblyAttributes(ab, Options);

        if (!string.IsNullOrEmpty(Options.DreamerPhrase))
            ArgumentEmitter.SetAssemblyInformationalVersion(ab, Options.DreamerPhrase);

        // The same formatted string is used for both the assembly version and the file version.
        ArgumentEmitter.SetAssemblyVersion(ab, Options.FormatVersionString());
        ArgumentEmitter.SetAssemblyCopyright(ab, Options.VersionInfo.GetValueOrDefault(KomeWords.著作権));
        ArgumentEmitter.SetAssemblyFileVersion(ab, Options.FormatVersionString());

        // This appends the final instructions and Ret to both initializer IL streams, so it must
        // follow all body emission and precede CreateType.
        EmitGlobalInitializer(pc);

        // The global class is created before the main class. FinalizeStringTable then creates the
        // string table type last.
        globalClassBuilder.CreateType();
        mainClassBuilder.CreateType();

        FinalizeStringTable();

        // The runtime library sits in a version folder, so two levels up is the directory that
        // holds the runtime's version folders, which FindVersionDirectory searches.
        string cs9Path = Directory.GetParent(typeof(object).Assembly.Location)!.Parent!.FullName;
        string compiler = BuildStrings.CompilerDirectory();

        if (pluginPackaging == PluginPackaging.All)
            PrepareReferenceAssemblies(cs9Path);

        // Only Executable gets the GUI subsystem. Console and Library both get the console
        // subsystem.
        Subsystem subsystem = (kind == CompileKind.Executable) ? Subsystem.WindowsGui : Subsystem.WindowsCui;

        try
        {
            MetadataBuilder metadataBuilder;
            MetadataBuilder pdbBuilder;
            BlobBuilder pdbToBlob;
            BlobBuilder pdbBuilder2;

            // The two BlobBuilder outs are used below as the IL stream and the mapped field data.
            // The third out, requested only with PDB output, is the debug metadata.
            if (Options.OutputPdb)
            {
                metadataBuilder = ab.GenerateMetadata(out pdbToBlob, out pdbBuilder2, out pdbBuilder);
            }
            else
            {
                metadataBuilder = ab.GenerateMetadata(out pdbToBlob, out pdbBuilder2);
                pdbBuilder = null!;
            }

            // Every managed resource is a 4-byte length followed by its bytes, and each manifest
            // offset points at that length. For example, 100 bytes of main data fill 0 to 103, so
            // the first DLL resource gets offset 104.
            BlobBuilder resourceBuilder = new BlobBuilder(256);
            byte[] qualetroData = rrb.GetResourceBytes();
            resourceBuilder.WriteInt32(qualetroData.Length);
            resourceBuilder.WriteBytes(qualetroData);

            string mainResourceName = moduleBuilder.ScopeName + BuildStrings.QualetroResourceSuffix();
            // The main resource is written first, so its offset is 0.
            metadataBuilder.AddManifestResource(ManifestResourceAttributes.Public, metadataBuilder.GetOrAddString(mainResourceName), default, 0);

            foreach (var kvp in rrb.ResourceStreams)
            {
                uint offset = (uint)resourceBuilder.Count;
                byte[] assemblyData = kvp.Value.ToArray();
                resourceBuilder.WriteInt32(assemblyData.Length);
                resourceBuilder.WriteBytes(assemblyData);

                string resourceName = moduleBuilder.ScopeName + BuildStrings.DllResourcePrefix() + kvp.Key + BuildStrings.DllResourceSuffix();
                metadataBuilder.AddManifestResource(ManifestResourceAttributes.Public, metadataBuilder.GetOrAddString(resourceName), default, offset);
            }

            // Libraries get the default handle, so the image has no entry point.
            MethodDefinitionHandle entryPointHandle =
                (mbEntryPoint != null) ? MetadataTokens.MethodDefinitionHandle(mbEntryPoint.MetadataToken) : default;

            // The PDB is serialized before the PE so that its CodeView debug directory entry can
            // be embedded in the image.
            DebugDirectoryBuilder?
                pdbDirBuilder =
                (pdbBuilder != null)
                ? WritePortablePdb(outputPath, pdbBuilder, metadataBuilder.GetRowCounts(), entryPointHandle)
                : null;

            // Machine 0 leaves the target unspecified, matching the ILOnly flag below. Sections
            // are aligned to 0x2000 (8 KiB) in memory and 0x200 in the file. Stack and heap
            // reserve 1 MiB and commit 4 KiB.
            var peb = new PEHeaderBuilder(machine: 0, sectionAlignment: 0x2000,
        fileAlignment: 0x200, // 512
        subsystem: subsystem,
        dllCharacteristics:
            DllCharacteristics.NoSeh
            | DllCharacteristics.DynamicBase
            | DllCharacteristics.NxCompatible
            | DllCharacteristics.TerminalServerAware,

        imageCharacteristics: Characteristics.ExecutableImage,

        sizeOfStackReserve: 0x100000,
        sizeOfStackCommit: 0x1000,
        sizeOfHeapReserve: 0x100000,
        sizeOfHeapCommit: 0x1000
    );

            var mrb = new MetadataRootBuilder(metadataBuilder);
            BlobBuilder ilStreamBuilder = pdbToBlob;
            BlobBuilder mappedFieldDataBuilder = pdbBuilder2;

            var peBuilder = new ManagedPEBuilder(peb, mrb, ilStreamBuilder, mappedFieldDataBuilder, resourceBuilder,
                null, pdbDirBuilder, entryPoint: entryPointHandle, flags: CorFlags.ILOnly,
                deterministicIdProvider: default);

            BlobBuilder peBlob = new BlobBuilder();
            peBuilder.Serialize(peBlob);

            // The image goes to a map-extension path next to the output. For .exe outputs that
            // file is the input to InvokeNativeCompiler.
            string basePdbPath = Path.ChangeExtension(outputPath, BuildStrings.MapExtension());

            using (var fileStream = new FileStream(basePdbPath, FileMode.Create, FileAccess.Write))
            {
                peBlob.WriteContentTo(fileStream);
            }

            if (kind == CompileKind.Executable || kind == CompileKind.Console)
            {
                // The host is built only when the output extension, compared in lower case, is the
                // exe extension. Other extensions keep just the map-extension image.
                if (Path.GetExtension(outputPath).ToLower() == BuildStrings.ExeExtension())
                {
                    string tempPath = Path.ChangeExtension(outputPath, BuildStrings.HostExtension());
                    InvokeNativeCompiler(tempPath, kind, rm, compiler, basePdbPath);
                }

                // The runtime config file is written for every packaging mode except All.
                if (pluginPackaging != PluginPackaging.All)
                    WriteRuntimeConfig(outputPath, Options);
            }
        }
        catch (IOException e)
        {
            throw new Exception(BuildStrings.OutputWriteError(), e);
        }
        finally
        {
            rrb.Close();
        }

        // Plugins are copied after the resource builder has been closed, and only for
        // CopyFileRequiredOnly.
        if (pluginPackaging == PluginPackaging.CopyFileRequiredOnly)
            rrb.CopyPlugins();

        return errorCount == 0;
    }

    /// <summary>
    /// Copies DLL and EXE files from the runtime's 9.0 version folder and from the 9.0 desktop
    /// shared folder up into cs9Path, keeping subfolder layout. It then opens a MetadataLoadContext
    /// over the DLLs now in cs9Path.
    /// </summary>
    static void PrepareReferenceAssemblies(string cs9Path)
    {
        string shimSrc = FindVersionDirectory(cs9Path, 9, 0);
        CopyDirectoryTree(shimSrc, cs9Path, true);

        string plugin = FindVersionDirectory(BuildStrings.WindowsDesktopSharedPath(), 9, 0);
        CopyDirectoryTree(plugin, cs9Path, true);

        using (MetadataLoadContext mlc = new(new PathAssemblyResolver(Directory.GetFiles(cs9Path, BuildStrings.DllSearchPattern())), null))
        {
            var coreAssembly = mlc.CoreAssembly!;
        }
    }

    /// <summary>
    /// Loads the 9.0 compiler assembly, applies the Win32 resources to the written image, then
    /// calls RuntimeConfigWriter.Write through reflection. The arguments are the native host
    /// template path, the target path, the image path (passed twice), and whether the kind is
    /// Executable.
    /// </summary>
    void InvokeNativeCompiler(string path, CompileKind kind, Win32ResourceManager rm, string compiler, string basePdbPath)
    {
        Assembly rc = LoadCompilerAssembly(compiler, 9, 0);

        var updater = new ResourceUpdater(rc, basePdbPath);
        updater.Apply(rm);

        Type wType = rc.GetType("Torbetix.RuntimeConfigWriter")!;
        MethodInfo fm = wType.GetMethod("Write")!;

        // X86ModeOnly chooses the 32-bit runtime folder name. That name is used both for the
        // shared host directory and inside the template path.
        string runtimeModule = Options.X86ModeOnly ? BuildStrings.Runtime86Folder() : BuildStrings.Runtime64Folder();

        var v3ModuleDir = BuildStrings.SharedHostPath() + runtimeModule;
        // The template path is the shared host folder's 9.0 version directory, then the runtimes
        // folder, the runtime folder, the native folder and the host file name.
        var combinedPath = Path.Combine([FindVersionDirectory(v3ModuleDir, 9, 0), BuildStrings.RuntimesFolder(), runtimeModule, BuildStrings.NativeFolder(), BuildStrings.HostFileName()]);

        fm.Invoke(null, [combinedPath, path, basePdbPath, kind == CompileKind.Executable, basePdbPath, false, false, null]);
    }

    /// <summary>
    /// The JSON file is written beside the binary. WinForms or WPF programs get the desktop runtime
    /// config, and all others get the core config.
    /// </summary>
    static void WriteRuntimeConfig(string binPath, CompileOptions options)
    {
        if (options.WinForms || options.Wpf)
            File.WriteAllText(Path.ChangeExtension(binPath, BuildStrings.JsonExtension()), BuildStrings.DesktopRuntimeConfig());
        else
            File.WriteAllText(Path.ChangeExtension(binPath, BuildStrings.JsonExtension()), BuildStrings.CoreRuntimeConfig());
    }

    /// <summary>
    /// Serializes the debug metadata, using the main metadata's row counts, into a .pdb beside
    /// exePath. It returns a debug directory with a CodeView entry that pairs that path with the
    /// content id, so the PE can locate its PDB.
    /// </summary>
    DebugDirectoryBuilder WritePortablePdb(string exePath, MetadataBuilder metadataBuilder, ImmutableArray<int> rowCounts, MethodDefinitionHandle entryPoint)
    {
        string pdbPath = Path.ChangeExtension(exePath, "pdb");

        var pdbStream = new BlobBuilder(256);
        var pdbBuilder = new PortablePdbBuilder(metadataBuilder, rowCounts, entryPoint, null);

        BlobContentId pdbId = pdbBuilder.Serialize(pdbStream);

        using (var fs = new FileStream(pdbPath, FileMode.Create, FileAccess.Write))
        {
            pdbStream.WriteContentTo(fs);
            var builder = new DebugDirectoryBuilder();
            builder.AddCodeViewEntry(pdbPath, pdbId, pdbBuilder.FormatVersion);
            return builder;
        }
    }

    /// <summary>
    /// Subfolders are tried from highest to lowest version, so the highest match wins, and -1
    /// accepts any revision or build. For example, with 9.0.1, 9.0.11 and 8.0.5 and a request for
    /// 9.0, the order is 9.0.11, 9.0.1, 8.0.5 and 9.0.11 is returned. With no match the result is
    /// null.
    /// </summary>
    static string FindVersionDirectory(string folderPath, int major, int minor, int revision = -1, int build = -1)
    {
        var dir = new DirectoryInfo(folderPath);

        foreach (var sub in dir.GetDirectories().OrderByDescending(x => new Version(x.Name)))
        {
            var v = new Version(sub.Name);

            if (v.Major == major && v.Minor == minor && (v.Revision == revision || revision == -1) && (v.Build == build || build == -1))
                return sub.FullName;
        }

        return null!;
    }

    static Assembly LoadCompilerAssembly(string folderPath, int major, int minor, int revision = -1, int build = -1)
    {
        return Assembly.LoadFile(Path.Combine(FindVersionDirectory(folderPath, major, minor, revision, build), BuildStrings.CompilerAssemblyFile()));
    }

    /// <summary>
    /// Only files with the DLL or EXE extension are copied, overwriting existing ones. Subfolders
    /// are still created recursively even if they hold no such files, and a missing source folder
    /// throws DirectoryNotFoundException.
    /// </summary>
    static void CopyDirectoryTree(string sourcePath, string targetPath, bool recursively)
    {
        DirectoryInfo sdir = new DirectoryInfo(sourcePath);

        if (sdir.Exists == false)
        {
            throw new DirectoryNotFoundException(BuildStrings.DirectoryNotFoundMessage() + sdir.FullName);
        }

        var dirs = sdir.GetDirectories();

        Directory.CreateDirectory(targetPath);

        foreach (FileInfo file in sdir.GetFiles())
        {
            string tempPath = Path.Combine(targetPath, file.Name);

            if (file.Extension == BuildStrings.DllExtension() || file.Extension == BuildStrings.ExeExtension())
                file.CopyTo(tempPath, overwrite: true);
        }

        if (recursively)
        {
            foreach (DirectoryInfo subdir in dirs)
            {
                string tempPath2 = Path.Combine(targetPath, subdir.Name);
                CopyDirectoryTree(subdir.FullName, tempPath2, true);
            }
        }
    }

    /// <summary>
    /// Replaces _2d with _ and _2e with _0, then the DLL resource prefix with _. For example,
    /// app_2dmain becomes app_main.
    /// </summary>
    string NormalizeResourceName(string mangled)
    {
        mangled = mangled.Replace("_2d", "_");
        mangled = mangled.Replace("_2e", "_0");
        mangled = mangled.Replace(BuildStrings.DllResourcePrefix(), "_");

        return mangled;
    }

    /// <summary>
    /// The emitted method runs its body only when HostField is null at call time. ceq pushes 1 for
    /// null, which branches to label1; otherwise control jumps to label0 and returns at once.
    /// </summary>
    void DefineStartupMethod(TypeBuilder rrmb, QualetroResourceBuilder rrb, int revision)
    {
        mainMethod = rrmb.DefineMethod(BuildStrings.ResourceInitializerName(),
            MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.Static | MethodAttributes.HideBySig,
            WKTypes.Void, null);
        mainMethod.InitLocals = true;

        var il = mainMethod.GetILGenerator();

        var label0 = il.DefineLabel();
        var label1 = il.DefineLabel();

        il.Emit(OpCodes.Ldsfld, HostField);
        il.Emit(OpCodes.Ldnull);
        il.Emit(OpCodes.Ceq);
        il.Emit(OpCodes.Brtrue, label1);
        il.Emit(OpCodes.Br, label0);

        il.MarkLabel(label1);

        rrb.EmitPluginLoad(il);

        if (rrb.IsUseWinControl())
            rrb.EmitScriptCall(il, Options.AppEnvironmentName);

        EmitScriptStartup(il);

        // The revision is stored only when it is positive. It goes into a field of the object read
        // from HostField after the startup code has run.
        if (revision > 0)
        {
            FieldInfo fi = QualetroCallSiteType.GetField("改稿番号")!;
            il.Emit(OpCodes.Ldsfld, HostField);
            ILUtils.EmitFastInt(il, revision);
            il.Emit(OpCodes.Stfld, fi);
        }

        il.MarkLabel(label0);
        il.Emit(OpCodes.Ret);
    }

    void ClearCaches()
    {
        typeFields.Clear();
        procedureMethods.Clear();
        constructBuilders.Clear();
        ProcedureConstructors.Clear();
        ConstructConstructors.Clear();
        eventFields.Clear();
    }

    /// <summary>
    /// Does nothing when no string table type was started. Otherwise it gives that type a static
    /// constructor filling each recorded field with a string array literal, then creates the type,
    /// so every field must be recorded before this call.
    /// </summary>
    void FinalizeStringTable()
    {
        if (currentTypeBuilder == null) return;

        var cbStub = currentTypeBuilder.DefineConstructor(MethodAttributes.Static | MethodAttributes.Private | MethodAttributes.HideBySig,
            CallingConventions.Standard, Type.EmptyTypes);
        cbStub.InitLocals = true;
        var il = cbStub.GetILGenerator();

        foreach (var pair in fieldNames)
        {
            ILGenerator oil = il;

            Type fType = WKTypes.String;
            object[] p = pair.Value;

            EmitArrayLiteral(oil, fType, p);

            il.Emit(OpCodes.Stsfld, pair.Key);
        }

        il.Emit(OpCodes.Ret);

        currentTypeBuilder.CreateType();
    }

    /// <summary>
    /// Finishes two initializer IL streams. initIlGenerator uses ldarg_0 as the global instance: it
    /// passes that instance to the host's reference-loading method, then builds the closure object
    /// from the source file name, the host and the instance. initIl fills the other typeFields
    /// entries through the host's generic method.
    /// </summary>
    void EmitGlobalInitializer(ModuleContext p11)
    {
        MethodInfo loadReferences = QualetroCallSiteType.GetMethod("参照ローディング",
            BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new Type[] { WKTypes.IProduireClass }, null)!;

        initIlGenerator.Emit(OpCodes.Ldsfld, HostField);
        initIlGenerator.Emit(OpCodes.Ldarg_0);
        initIlGenerator.Emit(OpCodes.Call, loadReferences);

        initIlGenerator.Emit(OpCodes.Ldarg_0);
        initIlGenerator.Emit(OpCodes.Ldstr, Path.GetFileNameWithoutExtension(p11.GetSourceFile().Name));
        initIlGenerator.Emit(OpCodes.Ldsfld, HostField);
        initIlGenerator.Emit(OpCodes.Ldarg_0);
        initIlGenerator.Emit(OpCodes.Newobj, GlobalScopeILType.GetConstructor(new Type[] { WKTypes.String, QualetroCallSiteType, WKTypes.IProduireClass })!);
        initIlGenerator.Emit(OpCodes.Stfld, p11.GetClosureField());

        foreach (var entry in typeFields)
        {
            var lf = entry.Value;
            var t = lf.FieldType;

            // Fields typed as the global class receive the current instance itself. Every other
            // type is obtained from the host by instantiating the generic method with that field's
            // type.
            if (t == globalClassBuilder)
            {
                initIlGenerator.Emit(OpCodes.Ldarg_0);
                initIlGenerator.Emit(OpCodes.Stsfld, lf);
            }
            else
            {
                initIl.Emit(OpCodes.Ldsfld, HostField);
                initIl.Emit(OpCodes.Callvirt, QualetroEmptyInvokeMethod.MakeGenericMethod(t));
                initIl.Emit(OpCodes.Stsfld, lf);
            }
        }

        initIlGenerator.Emit(OpCodes.Ret);
        initIl.Emit(OpCodes.Ret);
    }

    /// <summary>
    /// Each static variable of the file becomes a private static field on the shared global class,
    /// named after the variable and recorded in p11.FieldBuilders for later lookups.
    /// </summary>
    void DefineStaticVariables(ProduireFile qualetro, ModuleContext p11)
    {
        foreach (フィールド変数定義 vde in qualetro.Global.StaticVariables)
        {
            var fb = globalClassBuilder.DefineField(vde.Name, GetSystemType(vde.ValueType),
                FieldAttributes.Private | FieldAttributes.FamANDAssem | FieldAttributes.Static);

            p11.FieldBuilders.Add(vde, fb);
        }
    }

    /// <summary>
    /// Two passes are made: every construct type in the file is declared before any is defined, so
    /// one construct's definition can refer to another.
    /// </summary>
    void CompileFileConstructs(ProduireFile qualetro, ModuleContext pc, TypeContext parent, string mainClassName)
    {
        Construct[] constructs = qualetro.GetConstructs();

        if (constructs.Length > 0)
        {
            for (int i = 0; i < constructs.Length; i++)
                DefineConstructType(constructs[i], moduleBuilder, pc, mainClassName);

            for (int i = 0; i < constructs.Length; i++)
                DefineConstruct(constructs[i]);
        }
    }

    /// <summary>
    /// Emits a static constructor that creates the assembly list object. For embedding packaging
    /// modes it also builds a ResourceManager over the plugin resource, loads the first plugin,
    /// attaches the resolver to AppDomain.AssemblyResolve and then loads the remaining plugins.
    /// </summary>
    internal void DefineStaticConstructor(TypeBuilder b, QualetroResourceBuilder rrb)
    {
        var cb = b.DefineConstructor(MethodAttributes.Static | MethodAttributes.Private | MethodAttributes.HideBySig,
            CallingConventions.Standard, Type.EmptyTypes);
        cb.InitLocals = true;

        var il = cb.GetILGenerator();

        il.Emit(OpCodes.Newobj, AssemblyByNameType.GetConstructor(Type.EmptyTypes)!);
        il.Emit(OpCodes.Stsfld, rrb.AssemblyListField);

        PluginPackaging packaging = Options.Packaging;

        if (packaging == PluginPackaging.All || packaging == PluginPackaging.IncludeRequiredOnly)
        {
            var tMarkType = typeof(Assembly);
            List<PluginFile> plum = rrb.PluginFiles;

            il.DeclareLocal(typeof(AppDomain));
            il.DeclareLocal(tMarkType);

            il.Emit(OpCodes.Ldstr, moduleBuilder.ScopeName + BuildStrings.PluginResourceSuffix());

            EmitTypeToken(il, b);

            ArgumentEmitter.EmitLoadConstant(il, WKTypes.Type, BuildStrings.PluginTypeName());
            il.Emit(OpCodes.Newobj, typeof(ResourceManager).GetConstructor(new Type[] { WKTypes.String, typeof(Assembly) })!);
            il.Emit(OpCodes.Stsfld, rrb.ResourceManagerField);

            // This loop runs only once, loading plum[0] before the resolver is attached, so plum
            // needs at least one entry here. The loop at the end loads the rest after the hook is
            // in place.
            for (int i = 0; i < 1; i++)
                rrb.WriteAssemblyLoad(il, plum[i].Key, tMarkType, AssemblyByNameType);

            var getter = typeof(AppDomain).GetProperty(BuildStrings.CurrentDomainName())!.GetGetMethod()!;
            // The delegate is built from a null target and a function pointer from Ldftn, which is
            // the pattern for a static handler method.
            var evctor = typeof(ResolveEventHandler).GetConstructor(new Type[] { WKTypes.Object, typeof(IntPtr) })!;

            il.Emit(OpCodes.Call, getter);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Ldftn, rrb.MyResolverMethod);
            il.Emit(OpCodes.Newobj, evctor);
            il.Emit(OpCodes.Callvirt, typeof(AppDomain).GetEvent(BuildStrings.AssemblyResolveName())!.GetAddMethod()!);

            for (int i = 1; i < plum.Count; i++)
                rrb.WriteAssemblyLoad(il, plum[i].Key, tMarkType, AssemblyByNameType);
        }

        il.Emit(OpCodes.Ret);
    }
}
