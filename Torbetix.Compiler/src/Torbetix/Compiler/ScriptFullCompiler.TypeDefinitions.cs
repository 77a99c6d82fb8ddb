/*
 * Turns parsed script constructs into Reflection.Emit types and IL on ScriptFullCompiler's
 * builders. BuildTypeDefinition takes a pending construct to completion. It first finishes the
 * base and implemented constructs, writes a type initializer that calls mainMethod, and fills the
 * constructor with a base call and EmitFieldInitializers. It then emits the finally method and
 * procedure bodies before calling CreateType. Statements deferred during emission are queued per
 * context and written after the method's Ret by EmitPendingBranches. GetSystemType and
 * GetArrayManagedType map script types to managed ones, preferring TypeBuilders of constructs
 * still being compiled, and typeFields and namedFields cache fields so each is defined once.
 */
using a;
using App.Cli;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;

namespace Torbetix.Compiler;

public sealed partial class ScriptFullCompiler
{
    private static void EmitTypeToken(ILGenerator g, Type type)
    {
        // Pushes the metadata token for the type and passes it to TypeGetMethod, so the call
        // leaves that method's result on the stack.
        g.Emit(OpCodes.Ldtoken, type);
        g.Emit(OpCodes.Call, TypeGetMethod);
    }

    private ConstructorBuilder DefineEntryConstructors(QualetroResourceBuilder resources)
    {
        // The instance constructor only gets its base object constructor call here and no Ret. The
        // generator stays in initIlGenerator so more IL can be appended to it afterwards.
        var ctor = globalClassBuilder.DefineConstructor(
            MethodAttributes.Public | MethodAttributes.HideBySig,
            CallingConventions.Standard,
            System.Type.EmptyTypes);
        ctor.InitLocals = true;

        initIlGenerator = ctor.GetILGenerator();
        initIlGenerator.Emit(OpCodes.Ldarg_0);
        initIlGenerator.Emit(OpCodes.Call, WKTypes.Object.GetConstructor(System.Type.EmptyTypes)!);

        var ctor2 = globalClassBuilder.DefineConstructor(
            MethodAttributes.Public | MethodAttributes.Static,
            CallingConventions.Standard,
            System.Type.EmptyTypes);
        ctor2.InitLocals = true;

        // The static constructor's generator is kept in initIl after the call to mainMethod, with
        // no Ret written here either.
        initIl = ctor2.GetILGenerator();
        initIl.Emit(OpCodes.Call, mainMethod);

        return ctor;
    }

    private MethodBuilder DefineScriptMethod(
        string name,
        ProduireFile file,
        ProcedureContext ss,
        QualetroResourceBuilder resources)
    {
        // Builds a public parameterless instance method on the global class that runs the file's
        // entry statements.
        var method = globalClassBuilder.DefineMethod(name,
            MethodAttributes.Public | MethodAttributes.HideBySig,
            typeof(void), System.Type.EmptyTypes);
        method.InitLocals = true;
        var g = method.GetILGenerator();

        // Static variables declared without an initial value but typed as an array or dictionary
        // get a fresh instance first, so entry code never sees them unset. Other types without an
        // initial value are left alone here.
        foreach (フィールド変数定義 or in ((Construct)file.Global).StaticVariables)
        {
            if (!or.HasInitialValue)
            {
                PType? t = or.ValueType;
                if (t is not null && IsArrayOrDictionaryType(t))
                {
                    EmitVariableInitializer(g, or, ss);
                }
            }
        }

        EmitStatements(g, ((Construct)file.Global).EntryCode.Statements, ss);

        g.Emit(OpCodes.Ret);

        // Deferred blocks are written after the Ret, so they are reached only through their start
        // labels, never by falling through.
        EmitPendingBranches(ss.GetPendingStatements(), g);

        return method;
    }

    private void CreatePendingTypes(ProduireFile file)
    {
        if (pendingConstructs.Count > 0)
        {
            // The count is read again on every pass, so constructs appended to pendingConstructs
            // while a type is being built are also processed.
            for (int i = 0; i < pendingConstructs.Count; i++)
            {
                BuildTypeDefinition(pendingConstructs[i]);
            }
        }
    }

    private void EmitScriptStartup(ILGenerator g)
    {
        // The flags include NonPublic, so the lookups that pass them also find non-public members
        // of QualetroCallSiteType. The later GetMethod calls without flags find public methods
        // only.
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        ConstructorInfo ctor = QualetroCallSiteType.GetConstructor(flags, null, System.Type.EmptyTypes, null)!;
        // Creates the host instance and stores it in the static HostField. Every later step
        // reloads it from that field, so this store must come first.
        g.Emit(OpCodes.Newobj, ctor);
        g.Emit(OpCodes.Stsfld, HostField);

        MethodInfo first = QualetroCallSiteType.GetMethod(BuildStrings.agj(), flags, null, System.Type.EmptyTypes, null)!;
        g.Emit(OpCodes.Ldsfld, HostField);
        g.Emit(OpCodes.Callvirt, first);
        // The extra host call is emitted only when the options ask for a remote debugger.
        if (Options.HasRemoteDebugger)
        {
            MethodInfo debugger = QualetroCallSiteType.GetMethod(BuildStrings.agk(), flags, null, System.Type.EmptyTypes, null)!;
            g.Emit(OpCodes.Ldsfld, HostField);
            g.Emit(OpCodes.Callvirt, debugger);
        }

        g.Emit(OpCodes.Ldsfld, HostField);
        g.Emit(OpCodes.Ldstr, Options.MessageNotifierName);
        g.Emit(OpCodes.Callvirt, QualetroCallSiteType.GetMethod(BuildStrings.agl())!);

        g.Emit(OpCodes.Ldsfld, HostField);
        // The string passed here is the module's scope name joined with a fixed suffix.
        g.Emit(OpCodes.Ldstr, moduleBuilder.ScopeName + BuildStrings.agh());
        g.Emit(OpCodes.Callvirt, QualetroCallSiteType.GetMethod(BuildStrings.agm())!);

        MethodInfo setRunning = QualetroCallSiteType.GetMethod(BuildStrings.agn(), flags, null, System.Type.EmptyTypes, null)!;
        g.Emit(OpCodes.Ldsfld, HostField);
        g.Emit(OpCodes.Callvirt, setRunning);
    }

    private void CreatePendingType(Construct c)
    {
        // Finds the pending context whose construct node is the given construct and builds only
        // that one. Constructs not in pendingConstructs are ignored.
        foreach (var clazz in pendingConstructs)
        {
            if (clazz.ConstructNode == c)
            {
                BuildTypeDefinition(clazz);
                return;
            }
        }
    }

    private void BuildTypeDefinition(TypeContext context)
    {
        var typebuilder = context.Builder;
        // Returns at once for a type that is already created, which lets base types and interfaces
        // be requested again from many derived constructs without redefinition.
        if (typebuilder.IsCreated())
        {
            return;
        }

        Construct c = context.ConstructNode;

        // Interfaces get no constructors, initializers or bodies, so they are created as soon as
        // they are reached.
        if (c.IsInterface)
        {
            typebuilder.CreateType();
            return;
        }

        // Base and implemented constructs are finished first, because creating a type requires its
        // parent and interfaces to be created.
        if (c.InheritType is Construct cc)
        {
            CreatePendingType(cc);
        }

        if (c.Implements is not null)
        {
            foreach (PType t in c.Implements)
            {
                if (t is Construct cc1)
                {
                    CreatePendingType(cc1);
                }
            }
        }

        // Adds a type initializer that only calls mainMethod, so the script's main setup runs
        // before the type is first used.
        ConstructorBuilder cb = typebuilder.DefineConstructor(
            MethodAttributes.Public | MethodAttributes.Static,
            CallingConventions.Standard,
            System.Type.EmptyTypes);
        cb.InitLocals = true;

        ILGenerator generator = cb.GetILGenerator();
        generator.Emit(OpCodes.Call, mainMethod);
        generator.Emit(OpCodes.Ret);

        bool defined = false;
        foreach (ICodeElement ce in c.CodeList)
        {
            // Each はじめ procedure becomes a constructor body. It calls the base constructor,
            // falling back to object's parameterless one when ResolveConstructor finds none.
            if (ce is FixedProcedure pe && pe.Kind == Procedure.ProcedureKinds.はじめ)
            {
                ILGenerator g1 = ProcedureConstructors[pe].GetILGenerator();
                g1.Emit(OpCodes.Ldarg_0);
                if (c.InheritType == null)
                {
                    g1.Emit(OpCodes.Call, WKTypes.Object.GetConstructor(System.Type.EmptyTypes)!);
                }
                else
                {
                    g1.Emit(OpCodes.Call, ResolveConstructor(c.InheritType, []) ?? WKTypes.Object.GetConstructor(System.Type.EmptyTypes)!);
                }

                ProcedureContext ss0 = new(pe, context);

                // Argument slots start at 1 because slot 0 is this, and only single parameters
                // take a slot. For parameters [single, other, single], the two single parameters
                // map to 1 and 2.
                IUserParameter[] arr = pe.Parameters;
                short i = 0;
                for (int ib = 0; ib < arr.Length; ib++)
                {
                    if (arr[ib] is UserSingleParameter sp1)
                    {
                        ss0.ArgumentIndices.Add(sp1.Variable, ++i);
                    }
                }

                // Field initializers run after the base constructor call and before the
                // procedure's own statements, so the body sees initialized fields.
                EmitFieldInitializers(context, g1, ss0);

                EmitStatements(g1, pe.Statements, ss0);

                g1.Emit(OpCodes.Ret);

                if (ss0.GetPendingStatements() != null)
                {
                    EmitPendingBranches(ss0.GetPendingStatements(), g1);
                }

                defined = true;
            }
        }

        // Without a はじめ procedure, the construct's entry code becomes the constructor if it
        // exists, otherwise the constructor stored in ConstructConstructors.
        if (!defined)
        {
            FixedProcedure? proc = c.EntryCode;

            ConstructorBuilder ctor;
            if (proc is null)
            {
                ctor = ConstructConstructors[c];
            }
            else
            {
                ctor = ProcedureConstructors[proc];
            }

            ILGenerator g1 = ctor.GetILGenerator();

            ProcedureContext ss0 = new(c, proc!, context);
            // A construct marked 実装なし gets a compile error reported, but its constructor is still
            // emitted.
            if (c.ImplementType == Construct.ImplementTypes.実装なし)
            {
                ReportCompileError(BuildStrings.ady(), BuildStrings.ago(), context, c.Range);
            }

            // Structs skip the base constructor call. Classes call the resolved base constructor
            // or object's.
            if (!c.IsStruct)
            {
                g1.Emit(OpCodes.Ldarg_0);
                if (c.InheritType == null)
                {
                    g1.Emit(OpCodes.Call, WKTypes.Object.GetConstructor(System.Type.EmptyTypes)!);
                }
                else
                {
                    ConstructorInfo ci = ResolveConstructor(c.InheritType, []);
                    if (ci == null)
                    {
                        ci = WKTypes.Object.GetConstructor(System.Type.EmptyTypes)!;
                    }
                    g1.Emit(OpCodes.Call, ci);
                }
            }

            EmitFieldInitializers(context, g1, ss0);

            if (proc is not null)
            {
                EmitStatements(g1, proc.Statements, ss0);
            }

            g1.Emit(OpCodes.Ret);
        }

        EmitFinallyMethod(context);
        EmitProcedureBodies(context);

        // Only after all constructors, the finally method and the procedure bodies are emitted is
        // the type created, because IL cannot be added once CreateType has run.
        typebuilder.CreateType();
    }

    private void EmitFieldInitializers(TypeContext context, ILGenerator g, ProcedureContext ss)
    {
        Construct c = context.ConstructNode;
        // Records every variable assigned in the construct's body or by a field declaration value.
        // The default initializers below skip those variables so an explicit value is never
        // overwritten.
        Dictionary<PVariable, bool> af = new();
        foreach (ICodeElement ce in c.CodeList)
        {
            if (ce is 代入文 cond)
            {
                EmitAssignment(g, cond.Left, cond.Right, ss);
                if (cond.Left is 変数字句 vr)
                {
                    af[vr.Variable] = true;
                }
            }
            else if (ce is DeclareFieldStatement df)
            {
                if (df.ValuePhrase is not null)
                {
                    EmitAssignment(g, df.Variable, df.ValuePhrase, ss);
                    af[df.Variable] = true;
                }
            }
        }

        if (!c.IsStruct)
        {
            // For classes, builds a ConstructScopeILType from the source file name without
            // extension, the host in HostField and this. It is stored in the closure field before
            // event handlers are bound.
            g.Emit(OpCodes.Ldarg_0);
            g.Emit(OpCodes.Ldstr, Path.GetFileNameWithoutExtension(c.ProduireFile.Name));
            g.Emit(OpCodes.Ldsfld, HostField);
            g.Emit(OpCodes.Ldarg_0);
            g.Emit(OpCodes.Newobj, ConstructScopeILType.GetConstructor(new[] { WKTypes.String, QualetroCallSiteType, WKTypes.IProduireClass })!);
            g.Emit(OpCodes.Stfld, context.FindClosureField());

            EmitEventHandlers(g, ss, c, null);
        }

        // Instance fields with no initial value and no recorded assignment get a new instance if
        // they are arrays or dictionaries, or an empty string if typed 文字列. Other types keep their
        // default value.
        foreach (IPField fp in c.Fields)
        {
            var f = (フィールド変数定義)fp;
            if (!f.HasInitialValue)
            {
                PType? t = f.ValueType;
                if (t is not null && !af.ContainsKey(f))
                {
                    if (IsArrayOrDictionaryType(t))
                    {
                        EmitVariableInitializer(g, f, ss);
                    }
                    else if (t.PrimitiveType == PPrimitiveType.文字列)
                    {
                        EmitVariableAssignment(g, f, _ => g.Emit(OpCodes.Ldstr, string.Empty), ss);
                    }
                }
            }
        }

        // The construct's static variables follow the same defaulting rules as instance fields,
        // applied from the same initializer code.
        foreach (フィールド変数定義 or in c.StaticVariables)
        {
            if (!or.HasInitialValue)
            {
                PType? t = or.ValueType;
                if (t is not null && !af.ContainsKey(or))
                {
                    if (IsArrayOrDictionaryType(t))
                    {
                        EmitVariableInitializer(g, or, ss);
                    }
                    else if (t.PrimitiveType == PPrimitiveType.文字列)
                    {
                        EmitVariableAssignment(g, or, _ => g.Emit(OpCodes.Ldstr, string.Empty), ss);
                    }
                }
            }
        }
    }

    private void EmitFinallyMethod(TypeContext context)
    {
        FixedProcedure? proc = context.ConstructNode.FinallyCode;
        if (proc is null)
        {
            return;
        }

        // Emits nothing when the construct has no finally code. Otherwise it defines a protected
        // virtual method whose name is the same string used for the object method called in its
        // finally block.
        ProcedureContext ss = new(proc, context);

        MethodBuilder method = context.Builder.DefineMethod(BuildStrings.agp(),
            MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(void), System.Type.EmptyTypes);
        ILGenerator generator = method.GetILGenerator();

        // Locals are declared before the body so statements can find their LocalBuilder through
        // ss.LocalsByVariable.
        foreach (PVariable v in proc.LocalVariables)
        {
            if (v is PLocalVariable localVar)
            {
                LocalBuilder lb = generator.DeclareLocal(GetSystemType(localVar.ValueType));
                ss.LocalsByVariable.Add(localVar, lb);
            }
        }

        generator.BeginExceptionBlock();

        EmitStatements(generator, proc.Statements, ss);

        // The object method is called non-virtually inside a finally block, so it runs even when
        // the script's finally statements throw.
        generator.BeginFinallyBlock();

        generator.Emit(OpCodes.Ldarg_0);
        MethodInfo fo = typeof(object).GetMethod(BuildStrings.agp(), BindingFlags.Instance | BindingFlags.NonPublic)!;
        generator.Emit(OpCodes.Call, fo);

        generator.EndExceptionBlock();

        generator.Emit(OpCodes.Ret);

        if (ss.GetPendingStatements() != null)
        {
            EmitPendingBranches(ss.GetPendingStatements(), generator);
        }
    }

    private void EmitEventHandlers(ILGenerator g, BlockContext ss, PType type, string? ns)
    {
        // For each event on the type, searches the type's procedures for one whose unique name is
        // the event name plus a fixed suffix, with one of two prefixes. Names are compared by
        // NamingComparer. The first match is bound and the search for that event stops.
        foreach (IPEvent pe in type.GetEvents())
        {
            foreach (手順定義 p in type.Methods)
            {
                MethodBuilder mb = procedureMethods[(Procedure)(object)p];
                // With no namespace both prefixes are the same fixed string. Otherwise each is ns
                // followed by one of two separators, so either naming form matches.
                string ns0 = string.IsNullOrEmpty(ns) ? BuildStrings.abf() : ns + BuildStrings.aao();
                string ns1 = string.IsNullOrEmpty(ns) ? BuildStrings.abf() : ns + BuildStrings.ael();
                string fn = pe.Name + BuildStrings.agq();
                string un = p.UniqueName;

                if (NamingComparer.Default.Equals(un, ns0 + fn) || NamingComparer.Default.Equals(un, ns1 + fn))
                {
                    EmitEventBinding(g, ss, null, mb, pe);
                    break;
                }
            }
        }
    }

    private void EmitVariableInitializer(ILGenerator g, PVariable field, BlockContext ss)
    {
        ConstructorInfo? ctor;
        Type t;
        var v = field.ValueType;
        // Picks a type and a parameterless constructor. A multi-dimensional array has no
        // constructor, an untyped array uses 配列, a dynamic array uses its flexible type, and other
        // typed arrays use GetArrayManagedType. Non-array types use their managed type.
        if (v.IsArray)
        {
            var ap = v as PTypeArray;
            if (ap != null && WKTypes.多次元配列.IsAssignableFrom(ap.ManagedType))
            {
                ctor = null;
                t = WKTypes.多次元配列;
            }
            else if (ap == null || ap.ElementPType == null)
            {
                ctor = WKTypes.配列.GetConstructor(System.Type.EmptyTypes);
                t = WKTypes.配列;
            }
            else if (ap.Kind == PTypeArray.ArrayKind.Dynamic)
            {
                Type et = GetArrayManagedType(ap.GetFlexType(), true);
                ctor = et.GetConstructor(System.Type.EmptyTypes);
                t = et;
            }
            else
            {
                // Arrays of kind FlexArray are left uninitialized and get no assignment.
                if (ap.Kind == PTypeArray.ArrayKind.FlexArray)
                {
                    return;
                }

                t = GetArrayManagedType(ap, true);
                // When HasPluginMapping holds, the constructor is taken through
                // TypeBuilder.GetConstructor from the generic definition's parameterless
                // constructor. This is the Reflection.Emit form for getting a constructor of a
                // constructed generic type.
                if (HasPluginMapping(t))
                {
                    ctor = System.Reflection.Emit.TypeBuilder.GetConstructor(t, t.GetGenericTypeDefinition().GetConstructor(System.Type.EmptyTypes)!);
                }
                else
                {
                    ctor = t.GetConstructor(System.Type.EmptyTypes);
                }
            }
        }
        else
        {
            t = v.ManagedType;
            ctor = t.GetConstructor(System.Type.EmptyTypes);
        }

        // Without a constructor, reference types are set to null and value types are left at their
        // default.
        if (ctor == null)
        {
            if (!t.IsValueType)
            {
                EmitVariableAssignment(g, field, _ => g.Emit(OpCodes.Ldnull), ss);
            }
        }
        else
        {
            EmitVariableAssignment(g, field, _ => g.Emit(OpCodes.Newobj, ctor), ss);
        }
    }

    private void EmitArrayCreation(ILGenerator g, PTypeArray rr, System.Type ctp2, ParameteredTypePhrase content, BlockContext ss)
    {
        IPhrase iphCtent = content.ParameterPhrase;
        Type[] types;
        // The constructor signature depends on the array kind. MultipleArray takes an int[] of
        // dimensions, FlexArray takes one int size, and every other kind takes no arguments.
        switch (rr.Kind)
        {
            case PTypeArray.ArrayKind.MultipleArray:
                types = [typeof(int[])];
                break;

            case PTypeArray.ArrayKind.FlexArray:
                types = [WKTypes.Int];
                break;

            default:
                types = System.Type.EmptyTypes;
                break;
        }

        ConstructorInfo? ccc;
        if (HasPluginMapping(ctp2))
        {
            ccc = System.Reflection.Emit.TypeBuilder.GetConstructor(ctp2, rr.GenericsTemplate.GetConstructor(types)!);
        }
        else
        {
            ccc = rr.ManagedType.GetConstructor(types);
        }

        // After reporting the error, null is pushed so the evaluation stack stays balanced for
        // whatever IL consumes the array.
        if (ccc == null)
        {
            ReportCompileError(
                BuildStrings.agr(),
                BuildStrings.ags(),
                ss,
                content.Range);
            g.Emit(OpCodes.Ldnull);
            return;
        }

        // Argument IL is emitted only when the chosen constructor takes an argument. A comma list
        // becomes the array of dimensions, and a single phrase becomes the int size.
        if (types.Length > 0)
        {
            if (iphCtent is カンマ列挙句 ee)
            {
                IPhrase[] coc = ee.GetElements();
                EmitPhraseArray(g, coc, false, ss);
            }
            else
            {
                EmitPhraseWithType(g, iphCtent, WKTypes.Int, ss);
            }
        }

        g.Emit(OpCodes.Newobj, ccc);
    }

    private void EmitProcedureBodies(TypeContext context)
    {
        foreach (ProcedureContext ss in context.GetProcedures())
        {
            Procedure proc = ss.GetProcedure();
            ILGenerator ilg = procedureMethods[proc].GetILGenerator();
            // Each procedure's locals are declared on its own generator. Their names are recorded
            // for debugging only when PDB output is on.
            foreach (PVariable field in proc.LocalVariables)
            {
                if (field is PLocalVariable localField)
                {
                    LocalBuilder l = ilg.DeclareLocal(GetSystemType(localField.ValueType));
                    if (Options.OutputPdb)
                    {
                        l.SetLocalSymInfo(localField.Name);
                    }
                    ss.LocalsByVariable.Add(localField, l);
                }
            }

            EmitStatements(ilg, proc.Statements, ss);

            // When the body can fall off the end, a default return value is pushed for getters and
            // value-returning procedures before Ret. Primitive types get a zero constant, for
            // example 0 for int, and other types get null.
            if (!ss.IsTerminated)
            {
                if (proc.Kind == Procedure.ProcedureKinds.Getter || ((手順定義)proc).HasReturnValue)
                {
                    if (((手順定義)proc).ReturnValueType == null)
                    {
                        ilg.Emit(OpCodes.Ldnull);
                    }
                    else
                    {
                        Type rt = GetSystemType(((手順定義)proc).ReturnValueType);
                        if (rt.IsPrimitive)
                        {
                            if (!EmitPrimitiveConstant(ilg, rt, 0d))
                            {
                                ILUtils.EmitFastInt(ilg, 0);
                            }
                        }
                        else
                        {
                            ilg.Emit(OpCodes.Ldnull);
                        }
                    }
                }
                ilg.Emit(OpCodes.Ret);
                // IsTerminated is cleared so the flag does not carry into the pending blocks
                // emitted next for this context.
                ss.IsTerminated = false;
            }

            if (ss.GetPendingStatements() != null)
            {
                EmitPendingBranches(ss.GetPendingStatements(), ilg);
            }
        }
    }

    private void EmitPendingBranches(Queue<PendingStatement>? dcs, ILGenerator g)
    {
        if (dcs == null)
        {
            return;
        }

        // Each block is drained from the queue. Its start label is marked, its statements are
        // emitted, and a branch to the end label is added unless the block ended itself. If
        // emitting adds items to this same queue, the loop re-checks Count and drains them too.
        while (dcs.Count > 0)
        {
            var item = dcs.Dequeue();
            var proc = item.Context;
            g.MarkLabel(item.StartLabel);
            EmitStatements(g, item.Statements, proc);
            if (!proc.IsTerminated)
            {
                g.Emit(OpCodes.Br, item.EndLabel);
            }

            proc.IsTerminated = false;
        }
    }

    private bool EmitStaticReference(ILGenerator g, PType t)
    {
        // A non-global construct is reached through the host, by calling QualetroEmptyInvokeMethod
        // instantiated with the construct's type.
        if (t is Construct && !t.IsGlobalClass)
        {
            Type st = GetSystemType(t);
            g.Emit(OpCodes.Ldsfld, HostField);
            g.Emit(OpCodes.Callvirt, QualetroEmptyInvokeMethod.MakeGenericMethod(st));
        }
        else if (t.IsStatic)
        {
            FieldBuilder? b;
            if (!typeFields.TryGetValue(t, out b))
            {
                b = globalClassBuilder.DefineField(
                    t.Name,
                    GetSystemType(t),
                    FieldAttributes.Assembly | FieldAttributes.Static
                );

                typeFields.Add(t, b);
            }
            g.Emit(OpCodes.Ldsfld, b);
        }

        // Returns true on every path. A type that is neither a non-global construct nor static
        // gets no IL.
        return true;
    }

    private FieldBuilder GetStringArrayField(ILGenerator g, string[] props)
    {
        // The properties are joined into one key that serves as both the cache key and the field
        // name, so the same property list always reuses one static string[] field.
        var gg = string.Join(BuildStrings.xg(), props);
        if (!namedFields.TryGetValue(gg, out FieldBuilder? fb))
        {
            // The holder type, named from the module scope name plus a fixed suffix, is defined
            // lazily the first time a field is needed, and every later field goes onto it.
            if (currentTypeBuilder == null)
            {
                var fn = moduleBuilder.ScopeName;
                currentTypeBuilder = moduleBuilder.DefineType(fn + BuildStrings.agt());
            }

            fb = currentTypeBuilder.DefineField(
                gg,
                WKTypes.ArrayString,
                FieldAttributes.Public | FieldAttributes.Static
            );

            namedFields.Add(gg, fb);
            // fieldNames maps each field back to its property list so the values can be matched to
            // the field later.
            fieldNames.Add(fb, props);
        }
        return fb;
    }

    private void EmitArrayLiteral(ILGenerator g, Type type, params object[] array)
    {
        // Leaves a new array on the stack. For an int array {3, 5} it emits length 2 and newarr,
        // then for index 0 it emits dup, 0, 3 and stelem.i4, and the same for index 1.
        ILUtils.EmitFastInt(g, array.Length);
        g.Emit(OpCodes.Newarr, type);

        bool bo = type == WKTypes.Object;

        for (int i = 0; i < array.Length; i++)
        {
            g.Emit(OpCodes.Dup);
            ILUtils.EmitFastInt(g, i);

            if (type == WKTypes.Int)
            {
                ILUtils.EmitFastInt(g, (int)array[i]);
                if (bo == true)
                {
                    g.Emit(OpCodes.Stelem_Ref);
                }
                else
                {
                    g.Emit(OpCodes.Stelem_I4);
                }
            }
            else if (type == WKTypes.String)
            {
                g.Emit(OpCodes.Ldstr, (string)array[i]);
                g.Emit(OpCodes.Stelem_Ref);
            }
        }
    }

    private void DefinePluginFields(OverloadCollection methods, ProduireFile produire)
    {
        foreach (手順定義 p in methods)
        {
            PType t = p.DeclaringType;
            // Only plugin types used as the global class get a field, and typeFields keeps it to
            // one field per type across all overloads.
            if (t.IsGlobalClass && t is PTypePlugin && !typeFields.TryGetValue(t, out FieldBuilder? fb))
            {
                Type ct = GetSystemType(t);
                fb = globalClassBuilder.DefineField(
                    t.Name,
                    ct,
                    FieldAttributes.Assembly | FieldAttributes.Static
                );
                typeFields.Add(t, fb);
            }
        }
    }

    private void ReportCompileError(string le, string ej, EmitContext context, CodeRange er)
    {
        // The error count grows even when no handler is set. The handler receives the two parts
        // joined with fixed text and a range in the source file's full path.
        errorCount++;
        if (compileErrorHandler != null)
        {
            compileErrorHandler.Invoke(
                BuildStrings.agu() + le + BuildStrings.agv() + ej,
                new BreakRange(context.GetSourceFile().FullPath, er));
        }
    }

    private MethodBuilder GetProcedureMethod(Procedure p)
    {
        return procedureMethods[p];
    }

    private Type GetPhraseType(IPhrase p, BlockContext ss)
    {
        PhraseTypes fo = ((ICodeElement)p).PhraseType;
        // A phrase with no phrase type takes the enclosing context's return type. A
        // ParameteredType phrase maps to the reference form of its type.
        if (fo == PhraseTypes.なし)
        {
            return ss.GetReturnType();
        }

        PType pt = p.GetPType();
        if (fo == PhraseTypes.ParameteredType)
        {
            return GetSystemReferenceType(pt);
        }

        return GetSystemType(pt);
    }

    /// <summary>
    /// Maps a script type to the managed type the emitted code uses. No type is object, a construct
    /// being compiled gives its TypeBuilder, and an array type goes through GetArrayManagedType.
    /// </summary>
    private Type GetSystemType(PType pt)
    {
        if (pt == null)
        {
            return WKTypes.Object;
        }
        // A construct still being compiled resolves to its TypeBuilder, so references made before
        // CreateType point at the type under construction.
        if (pt is Construct c && constructBuilders.TryGetValue(c, out TypeContext context))
        {
            return context.Builder;
        }
        if (pt is PTypeArray array)
        {
            return GetArrayManagedType(array, false);
        }

        return pt.ManagedType ?? WKTypes.Object;
    }

    private Type GetArrayManagedType(PTypeArray p, bool en)
    {
        Type st = GetSystemType(p.ElementPType);
        Type t0 = p.ManagedType;

        // Closed generic fixed-length or multi-dimensional array types are already final and are
        // returned unchanged.
        if (t0.IsGenericType)
        {
            Type g = t0.GetGenericTypeDefinition();
            if (WKTypes.固定長配列T == g || WKTypes.多次元配列T == g)
            {
                return t0;
            }
        }

        // For each array family, an object element type gives the family's non-generic type, and a
        // TypeBuilder element goes through IsRegisteredType with the family's generic template.
        // Any other element type keeps the array's own managed type.
        if (WKTypes.固定長配列.IsAssignableFrom(t0))
        {
            if (st == WKTypes.Object)
            {
                return WKTypes.固定長配列;
            }
            if (st is System.Reflection.Emit.TypeBuilder)
            {
                return IsRegisteredType(p, WKTypes.固定長配列T, st);
            }

            return p.ManagedType;
        }

        if (WKTypes.多次元配列.IsAssignableFrom(t0))
        {
            if (st == WKTypes.Object)
            {
                return WKTypes.多次元配列;
            }
            if (st is System.Reflection.Emit.TypeBuilder)
            {
                return IsRegisteredType(p, WKTypes.多次元配列T, st);
            }

            return p.ManagedType;
        }

        if (WKTypes.配列.IsAssignableFrom(t0))
        {
            if (st == WKTypes.Object)
            {
                return WKTypes.配列;
            }
            if (st is System.Reflection.Emit.TypeBuilder)
            {
                return IsRegisteredType(p, WKTypes.配列T, st);
            }

            return p.ManagedType;
        }

        // For any other array type, en chooses the family. With an object element, en true gives
        // 配列 and false gives 配列形, and a TypeBuilder element uses the matching generic template.
        if (st == WKTypes.Object)
        {
            if (en)
            {
                return WKTypes.配列;
            }
            return WKTypes.配列形;
        }
        if (st is System.Reflection.Emit.TypeBuilder)
        {
            if (en)
            {
                return IsRegisteredType(p, WKTypes.配列T, st);
            }
            return IsRegisteredType(p, WKTypes.配列形T, st);
        }

        return p.ManagedType;
    }
}
