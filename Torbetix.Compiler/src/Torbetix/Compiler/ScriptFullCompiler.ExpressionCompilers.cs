/*
 * Compiles parsed script statements and phrases into IL for the script compiler. It covers stores
 * into variables, return, break, continue, reference, change, use and event-raising statements,
 * generated block delegates, and binary operators. Phrase emitters are looked up by phrase type in
 * expressionSteps, and statement emitters in procedureSteps. When a phrase emitter returns false,
 * the caller gets null on the stack instead of a value. The BlockContext chain carries the shared
 * state: labels, locals, the IsTerminated flag and, inside a block delegate, a GenericContext that
 * turns captured variables into fields reached through its closure field.
 */
using a;
using App.Cli;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Torbetix.TypeModel;

namespace Torbetix.Compiler
{
    partial class ScriptFullCompiler
    {
        /// <summary>
        /// 文法式に変数メタを記録するよ。
        /// </summary>
        /// <param name="variable">変数メタ</param>
        /// <param name="il">IL出力口</param>
        /// <param name="emitStore">格納する値をスタックに積む処理だよ。</param>
        private void EmitVariableAssignment(ILGenerator il, Torbetix.Ast.PVariable variable, Action<Type> emitStore, BlockContext compileContext)
        {
            // Nearest enclosing block-delegate context, or null when the code belongs directly to
            // a procedure. The cast requires compileContext to be a DelegatingContext.
            var strand = ((DelegatingContext)compileContext).FindAncestor<GenericContext>();

            // 変数解決
            if (strand != null && strand.RequiresCapture(variable))
            {
                // Capture fields are defined on the GenericContext itself. An inner nested context
                // therefore re-enters with the strand as the context, and that second call passes
                // this check and defines the field there.
                if (!ReferenceEquals(compileContext, strand))
                {
                    this.EmitVariableAssignment(il, variable, emitStore, (BlockContext)strand);
                    return;
                }
                // stfld needs the owning object below the value. The object held in the closure
                // field is pushed first, then emitStore pushes the value converted to the field's
                // type.
                var tempField = strand.DefineCapturedField(variable, this.GetSystemType(variable.ValueType));
                il.Emit(OpCodes.Ldarg_0);
                il.Emit(OpCodes.Ldfld, (FieldInfo)strand.ClosureField);
                emitStore(tempField.FieldType);
                il.Emit(OpCodes.Stfld, (FieldInfo)tempField);
                // Records the capture on the strand so that the block's constructor and creation
                // site can later include it.
                strand.CaptureVariable(variable);
                return;
            }

            // For a local, the value is pushed first and stored last. The LocalBuilder is created
            // on the first assignment and found again through TryFindLocal for later ones, so
            // repeated assignments share one slot.
            if (variable is Torbetix.Ast.PLocalVariable local)
            {
                var localType = this.GetSystemType(local.ValueType);
                emitStore(localType);
                LocalBuilder localBuilder;
                if (!compileContext.TryFindLocal(local, out localBuilder))
                {
                    localBuilder = compileContext.DefineLocal(il, localType, local);
                    // The debug name is attached only when PDB output is on, so the variable shows
                    // by its script name in a debugger.
                    if (this.Options.OutputPdb) { localBuilder.SetLocalSymInfo(local.Name); }
                }
                il.Emit(OpCodes.Stloc, localBuilder);
            }
            else if (variable is Torbetix.Ast.PArgVariable argV)
            {
                var argNum = compileContext.FindArgument(variable as Torbetix.Ast.PArgVariable);
                var type = this.GetSystemType(argV.ValueType);

                // The slot of a by-ref argument holds an address. That address goes on the stack
                // before the value, and EmitIndirectAccess, called with true, handles the write
                // through it.
                if (argV.IsByRef)
                {
                    ArgumentEmitter.IlArg(il, argNum);
                    emitStore(type);
                    this.EmitIndirectAccess(il, type, true);
                }
                else
                {
                    // A plain argument is overwritten in place with starg, and the caller's copy
                    // stays unchanged.
                    emitStore(type);
                    il.Emit(OpCodes.Starg, argNum);
                }
            }
            else if (variable is Torbetix.Ast.フィールド変数定義 fldV)
            {
                var fi = compileContext.FindField(variable as Torbetix.Ast.フィールド変数定義);
                // A static field needs no target object, so only the value is pushed before
                // stsfld.
                if (fi.IsStatic)
                {
                    emitStore(fi.FieldType);
                    il.Emit(OpCodes.Stsfld, (FieldInfo)fi);
                    return;
                }
                // Inside a block delegate, ldarg.0 is the delegate object. Instance fields are
                // therefore reached through the closure field, and the variable is recorded as
                // captured.
                if (strand != null)
                {
                    il.Emit(OpCodes.Ldarg_0);
                    il.Emit(OpCodes.Ldfld, (FieldInfo)strand.ClosureField);
                    emitStore(fi.FieldType);
                    il.Emit(OpCodes.Stfld, (FieldInfo)fi);
                    strand.CaptureVariable(variable);
                    return;
                }

                // Outside any block delegate, this is the object that owns the instance field.
                il.Emit(OpCodes.Ldarg_0);

                emitStore(fi.FieldType);
                il.Emit(OpCodes.Stfld, (FieldInfo)fi);
            }
        }

        /// <summary>
        /// 文法式に値を記録するよ。
        /// </summary>
        private void EmitPhraseToLocal(ILGenerator il, Ast.IPhrase obj, LocalBuilder localValue, BlockContext compileContext)
        {
            // The converter carries the target local. Its EmitLocalConvert becomes the emitStore
            // callback, so whatever store target EmitPhrase picks gets its value from localValue
            // through that method, with the type the target asks for.
            var converter = new LocalConverter();
            converter.Generator = il;
            converter.Local = localValue;
            this.EmitPhrase(converter.Generator, obj, new Action<Type>(converter.EmitLocalConvert), compileContext);
        }

        /// <summary>
        /// 文法式に値を記録するよ。
        /// </summary>
        private void EmitPhrase(ILGenerator il, Ast.IPhrase obj, Action<Type> emitStore, BlockContext compileContext)
        {
            // FixPhrase may replace obj before dispatch. Only variable tokens, object-access
            // chains and function-style phrases produce IL here, and any other phrase kind emits
            // nothing.
            this.FixPhrase(ref obj);
            // 文法式から変数メタを取得
            if (obj is Ast.IVariableToken loadInfo)
            {
                var variable = loadInfo.Variable;

                // 変数メタ更新のILを吐くよ
                this.EmitVariableAssignment(il, variable, emitStore, compileContext);

            }
            else if (obj is Ast.ObjectAccessPhrase v)
            {
                // The whole access chain is handed over with a null starting instance. The chain
                // compiler ends it with a store that uses emitStore.
                this.CompileFieldExpressionChainStore(il, null, obj, emitStore, compileContext);
            }
            // ビルトイン手順の呼び出し
            else if (obj is Ast.MathFunctionStylePhrase f)
            {
                // The function-style phrase is compiled as a store target, with emitStore
                // supplying the value being written.
                this.CompileFunctionStyleExpression(il, f.FunctionName, f.ParameterPhrase, false, emitStore, compileContext);
            }
        }

        private void EmitRestrictedStatement(ILGenerator il, Ast.IStatement statement, BlockContext compileContext)
        {
            _ = (Ast.対象限定文)statement;
        }

        private void EmitReturnStatement(ILGenerator il, Ast.IStatement statement, BlockContext compileContext)
        {
            var state = statement as Ast.返す文;
            if (state.ReturnPhrase != null)
            {
                // 動的手順かどうか
                var se = ((DelegatingContext)compileContext).FindAncestor<GenericContext>();
                Type rType;
                // A return inside a procedure uses the procedure's declared return type. Inside a
                // block delegate it uses the generic parameter of the generated Invoke method.
                if (se == null)
                {
                    rType = this.GetSystemType(((手順定義)compileContext.GetProcedure()).ReturnValueType);
                }
                else
                {
                    rType = se.GenericParameter;
                }

                this.EmitPhraseWithType(il, state.ReturnPhrase, rType, compileContext);
                if (rType.IsValueType)
                {
                    var local = il.DeclareLocal(rType);
                    il.Emit(OpCodes.Stloc, local);
                    il.Emit(OpCodes.Ldloc, local);
                }
                // When the result type is a generic parameter, unbox.any turns the pushed value
                // into that type. For a reference-type argument it acts as a cast.
                if (rType.IsGenericParameter) { il.Emit(OpCodes.Unbox_Any, rType); }
            }
            else if (compileContext.GetProcedure().Kind == Ast.Procedure.ProcedureKinds.Getter || ((手順定義)compileContext.GetProcedure()).HasReturnValue)
            {
                // A getter, or a procedure declared with a return value, still has to leave
                // something on the stack before ret. A bare return therefore pushes null.
                il.Emit(OpCodes.Ldnull);
            }
            il.Emit(OpCodes.Ret);
            // Marks the block as ended by an unconditional exit, so the code that emits the
            // surrounding block can see it.
            compileContext.IsTerminated = true;
        }

        private void EmitBreakStatement(ILGenerator il, Ast.IStatement statement, BlockContext compileContext)
        {
            // Branches unconditionally to the context's StartLabel and records that the block
            // ended there.
            var label = compileContext.StartLabel;
            il.Emit(OpCodes.Br, label);
            compileContext.IsTerminated = true;
        }

        private void EmitContinueStatement(ILGenerator il, Ast.IStatement statement, BlockContext compileContext)
        {
            // Branches unconditionally to the context's EndLabel and records that the block ended
            // there.
            var label = compileContext.EndLabel;
            il.Emit(OpCodes.Br, label);
            compileContext.IsTerminated = true;
        }


        private void EmitReferStatement(ILGenerator il, Ast.IStatement statement, BlockContext compileContext)
        {
            Ast.ReferStatement refState = (Ast.ReferStatement)statement;

            // The referenced name is resolved against the directory of the current module's source
            // file.
            var fu = ((DelegatingContext)compileContext).FindAncestor<ModuleContext>();
            var dir = Path.GetDirectoryName(fu.GetSourceFile().FullPath);
            var filePath = Path.GetFullPath(Path.Combine(dir, refState.FileName));

            // The plugins folder is tried only when PluginsPath is set and the file is missing
            // next to the source. If neither file exists, filePath keeps the local path.
            if (!string.IsNullOrEmpty(PluginManager.PluginsPath) && !File.Exists(filePath))
            {
                var pluginPath = Path.GetFullPath(Path.Combine(PluginManager.PluginsPath, refState.FileName));
                if (File.Exists(pluginPath))
                {
                    filePath = pluginPath;
                }
            }
            // The resolved path is turned into an index name. The first referenced namespace whose
            // IndexName matches it, ignoring case under the current culture, is used.
            var refIndex = ProduireFile.GetIndexName(fu.GetSourceFile().GetAbstrutePath(filePath));
            ProduireFile refFile = null;
            foreach (var item in fu.GetSourceFile().References.Namespaces.Values)
            {
                if (item is ProduireFile pf && (item as ProduireFile).IndexName.Equals(refIndex, StringComparison.CurrentCultureIgnoreCase))
                {
                    refFile = item as ProduireFile;
                    break;
                }
            }

            if (refFile != null)
            {
                MethodBuilder callInit;
                // When the referenced file has an init method built in this module, it is called
                // with this as its argument. If the file is found but has no builder, no IL is
                // emitted.
                if (fu.MethodBuilders.TryGetValue(refFile, out callInit))
                {
                    il.Emit(OpCodes.Ldarg_0);
                    ILUtils.EmitCall(il, callInit);
                    return;
                }
            }
            else
            {
                // When no referenced file matches, the sentence's call expression is emitted
                // instead. Its result is popped because a statement leaves nothing on the stack.
                this.EmitPhraseOrThrow(il, refState.Sentence.CallExpression, compileContext);
                il.Emit(OpCodes.Pop);
            }
        }

        private void EmitChangeStatement(ILGenerator il, Ast.IStatement obj, BlockContext compileContext)
        {
            var state = obj as Ast.変える文;
            // Delegates to the variable-store compiler with a null starting instance, the
            // statement's target, and the content as the value.
            this.CompileVariableMetaStore(il, null, state.対象, state.内容, compileContext);
        }
        private void EmitUseStatement(ILGenerator il, Ast.IStatement obj, BlockContext compileContext)
        {
            // The state object carries the compiler and the statement, so the callback can emit
            // the target later when the block asks for it.
            var state = new UseStatementState();
            state.Compiler = this;
            state.UsingStatement = obj as Ast.使う文;

            // ローカル束縛を定義するように指示する
            if (state.UsingStatement.対象 is Ast.IItReferedPhrase)
            {
                // The block's owner is set only when the target is an it-referred phrase. In all
                // other cases the statement emits no IL.
                compileContext.SetOwner(new EmitCallback(state.EmitUsingTarget));
            }
        }

        private void EmitRaiseEventStatement(ILGenerator il, Ast.IStatement obj, BlockContext compileContext)
        {
            var state = obj as Ast.RaiseEventStatement;
            // Stack for Invoke: the handler stored in this construct's event field, then this as
            // the first argument and null as the second. A ConstructEvent missing from eventFields
            // throws KeyNotFoundException.
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldfld, eventFields[state.ConstructEvent]);
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldnull);
            il.Emit(OpCodes.Callvirt, typeof(ProduireEventHandler).GetMethod(nameof(ProduireEventHandler.Invoke)));
        }

        private void EmitNoOpStatement(ILGenerator il, Ast.IStatement obj, BlockContext compileContext)
        {
        }

        private bool EmitUnsupportedPhrase(ILGenerator il, Ast.IPhrase obj, BlockContext compileContext)
        {
            // The error is reported and null is pushed, so the stack holds one value as for a
            // compiled phrase. Returning true lets compilation go on and collect further errors.
            this.ReportCompileError(BuildStrings.acp(), BuildStrings.acq(), (EmitContext)compileContext, obj.Range);
            il.Emit(OpCodes.Ldnull);
            return true;
        }

        private bool EmitInvalidPhrase(ILGenerator il, Ast.IPhrase obj, BlockContext compileContext)
        {
            // Same pattern as the unsupported case: report an error, push null so the stack holds
            // one value, and return true.
            this.ReportCompileError(BuildStrings.acr(), BuildStrings.acs(), (EmitContext)compileContext, obj.Range);
            il.Emit(OpCodes.Ldnull);
            return true;
        }

        private void EmitIncompleteStatement(ILGenerator il, Ast.IStatement statement, BlockContext compileContext)
        {
            var generate = statement as Ast.GenerateIncompleteStatement;
            StatementEmitter proc;
            // The inner statement is dispatched by its own phrase type. A kind with no registered
            // emitter is reported as a compile error and emits no IL.
            if (procedureSteps.TryGetValue(generate.Statement.PhraseType, out proc))
            {
                proc(il, generate.Statement, compileContext);
                return;
            }
            this.ReportCompileError(BuildStrings.act(), BuildStrings.acq(), (EmitContext)compileContext, statement.Range);
        }
        private bool EmitBlockPhrase(ILGenerator il, Ast.IPhrase obj, BlockContext compileContext)
        {
            var phrase = obj as Ast.ブロック句;
            // Leaves an 匿名手順 wrapping a new generated delegate object on the stack.
            this.EmitBlockDelegate(il, compileContext, phrase);
            return true;
        }
        private bool EmitParameteredBlockPhrase(ILGenerator il, Ast.IPhrase obj, BlockContext compileContext)
        {
            var phrase = obj as Ast.ParameteredBlockPhrase;
            // A parametered block compiles only its inner block phrase. Its argument names come
            // from that phrase's Args.
            this.EmitBlockDelegate(il, compileContext, phrase.BlockPhrase);
            return true;
        }
        private void EmitBlockDelegate(ILGenerator il, BlockContext compileContext, Ast.ブロック句 phrase)
        {
            // The state holds the Invoke generator and the current argument index used by its
            // EmitArgumentElement callback.
            var state = new ArrayElementEmitter();
            state.Compiler = this;
            // The counter is incremented before use, so each nested type name gets a number not
            // used before by this compiler instance.
            nestedTypeCounter++;
            // The delegate becomes a nested type of the nearest enclosing TypeContext's type and
            // implements IProduireDelegate.
            var dy = ((DelegatingContext)compileContext).FindAncestor<TypeContext>().Builder.DefineNestedType(BuildStrings.acu() + nestedTypeCounter.ToString(), TypeAttributes.Public | TypeAttributes.NestedPublic | TypeAttributes.BeforeFieldInit);
            dy.AddInterfaceImplementation(typeof(IProduireDelegate));
            var closureType = this.GetSystemType(compileContext.GetProcedureType());
            // The closure field holds an instance of the enclosing procedure type. Instance fields
            // and captured variables of the outer code are reached through it.
            var closureCtorFld = dy.DefineField(BuildStrings.acv(), closureType, FieldAttributes.Private);
            var argsType = typeof(object[]);
            // Invoke is defined as a generic method with the shape T Invoke<T>(IScope, params
            // object[]). The caller picks T and gets its result as that type.
            var invokeMethod = dy.DefineMethod("Invoke", MethodAttributes.Public | MethodAttributes.Final | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot);
            invokeMethod.InitLocals = true;
            var genericParams = invokeMethod.DefineGenericParameters(new string[] { BuildStrings.acw() });
            state.Generator = invokeMethod.GetILGenerator();
            invokeMethod.SetParameters(new Type[] { typeof(IScope), argsType });
            invokeMethod.SetReturnType(genericParams[0]);
            // Position 2 is the object[] parameter, since position 1 is the IScope and 0 stands
            // for the return value. The ParamArray attribute makes it a params array.
            var argsParam = invokeMethod.DefineParameter(2, ParameterAttributes.None, BuildStrings.acx());
            var paramArrayAttr = new CustomAttributeBuilder(typeof(ParamArrayAttribute).GetConstructor(Type.EmptyTypes), new object[0]);
            argsParam.SetCustomAttribute(paramArrayAttr);
            // Holds default(T) for the end of the body, which is reached when the block falls
            // through without a return.
            var defaultLocal = state.Generator.DeclareLocal(genericParams[0]);
            // The new context nests in compileContext, so lookups reach the outer contexts, while
            // capture fields are defined on dy.
            var nstrand = new GenericContext(compileContext, dy, genericParams[0]);
            nstrand.ClosureField = closureCtorFld;

            // With no declared arguments, the whole argument array from ldarg.2 is kept in a temp
            // local. The context's owner callback is built around that local.
            if (phrase.Args == null)
            {
                var argState = new LocalHolder();
                state.Generator.Emit(OpCodes.Ldarg_2);
                argState.Local = ((BlockContext)nstrand).DefineTempLocal(state.Generator, argsType);
                state.Generator.Emit(OpCodes.Stloc, argState.Local);
                nstrand.SetOwner(new EmitCallback(argState.EmitLoadFourthLocal));
            }
            else
            {
                // state.Index is both the loop counter and the position kept on the state object
                // that the element callback belongs to. For example, the third declared argument
                // is assigned while Index is 2. The callback delegate is created once and then
                // reused.
                state.Index = 0;
                while (state.Index < phrase.Args.Length)
                {
                    var item = phrase.Args[state.Index];
                    this.EmitVariableAssignment(state.Generator, item, state.ElementConverter ?? (state.ElementConverter = new Action<Type>(state.EmitArgumentElement)), nstrand);
                    state.Index++;
                }
            }
            // Pending branches are resolved only after the whole body has been emitted, because
            // their targets must already exist.
            this.EmitStatements(state.Generator, phrase.Statements, nstrand);
            if (nstrand.GetPendingStatements() != null)
            {
                this.EmitPendingBranches(nstrand.GetPendingStatements(), state.Generator);
            }
            // initobj on a local of type T followed by ldloc yields default(T). That is null for a
            // reference type and zero for a value type.
            state.Generator.Emit(OpCodes.Ldloca, defaultLocal);
            state.Generator.Emit(OpCodes.Initobj, genericParams[0]);
            state.Generator.Emit(OpCodes.Ldloc, defaultLocal);
            state.Generator.Emit(OpCodes.Ret);

            // The constructor takes the closure first, then one parameter for each capture field
            // in GetFieldsByVariable order. The constructor body and the creation site walk the
            // same sequence, so the three loops must stay in the same order.
            var cparams = new List<Type>();
            cparams.Add(closureType);
            var asUIThread = false;
            var fields = nstrand.GetFieldsByVariable();
            if (fields != null)
            {
                foreach (var pair in fields)
                {
                    cparams.Add(pair.Value.FieldType);
                    var valueType = pair.Key.ValueType;
                    // Any captured field whose value type has AsUIThread set marks the whole
                    // delegate for the main thread.
                    if (valueType != null && valueType.AsUIThread)
                    {
                        asUIThread = true;
                    }
                }
            }
            var captured = nstrand.GetCapturedVariables();
            if (!asUIThread && captured != null)
            {
                // Only the first captured variable with a known ValueType decides. If it has
                // AsUIThread set the flag is raised, and otherwise the search stops unchanged.
                foreach (var variable in captured)
                {
                    if (variable.ValueType != null)
                    {
                        if (!variable.ValueType.AsUIThread)
                        {
                            break;
                        }
                        asUIThread = true;
                        break;
                    }
                }
            }
            if (asUIThread)
            {
                // The メインスレッド attribute is placed on the nested delegate type, not on Invoke.
                var mainThreadAttr = new CustomAttributeBuilder(typeof(メインスレッドAttribute).GetConstructor(Type.EmptyTypes), new object[0]);
                dy.SetCustomAttribute(mainThreadAttr);
            }

            var cmbuilder = dy.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, cparams.ToArray());
            cmbuilder.InitLocals = true;
            var il2 = cmbuilder.GetILGenerator();

            // this.base();
            short i = 0;
            il2.Emit(OpCodes.Ldarg_0);
            // Object's constructor is called first, as required for any instance constructor.
            il2.Emit(OpCodes.Call, WKTypes.Object.GetConstructor(Type.EmptyTypes));

            // this.closure = closure;
            il2.Emit(OpCodes.Ldarg_0);
            ArgumentEmitter.IlArg(il2, ++i);
            il2.Emit(OpCodes.Stfld, (FieldInfo)closureCtorFld);

            if (fields != null)
            {
                foreach (var pair in fields)
                {
                    il2.Emit(OpCodes.Ldarg_0);
                    ArgumentEmitter.IlArg(il2, ++i);
                    il2.Emit(OpCodes.Stfld, (FieldInfo)pair.Value);
                }
            }
            il2.Emit(OpCodes.Ret);

            // CreateType finishes the nested type, so every member and its IL must already be
            // defined at this point.
            dy.CreateType();

            // The stack feeds two constructors. EmitClosureReference's value stays at the bottom
            // and becomes the IScope for 匿名手順, while this and the captured values are taken by
            // newobj on the nested type as its closure and field arguments.
            this.EmitClosureReference(il, (DelegatingContext)compileContext);
            il.Emit(OpCodes.Ldarg_0);
            if (fields != null)
            {
                foreach (var pair in fields)
                {
                    // Captured values are loaded at creation time in the outer context, so the
                    // delegate gets the values they hold at that moment.
                    this.EmitLoadVariable(il, pair.Key, compileContext);
                }
            }
            il.Emit(OpCodes.Newobj, cmbuilder);
            var handleCtor = typeof(Torbetix.CoreLibrary.匿名手順).GetConstructor(new Type[] { typeof(IScope), typeof(IProduireDelegate) });
            // The 匿名手順 wrapping the scope and the delegate object is the value this phrase leaves
            // on the stack.
            il.Emit(OpCodes.Newobj, handleCtor);
        }

        private bool EmitPhraseOrThrow(ILGenerator il, Ast.IPhrase arg2, BlockContext arg3)
        {
            // The sequence point is marked before any IL of the phrase, so a debugger stops at its
            // start.
            this.MarkSequencePoint(il, arg3, arg2, true);
            PhraseEmitter proc;
            if (expressionSteps.TryGetValue(arg2.PhraseType, out proc))
            {
                // When the emitter returns false it has left no value, so null is pushed to keep
                // one value on the stack. False is still returned so callers can tell.
                if (proc(il, arg2, arg3) == false) { il.Emit(OpCodes.Ldnull); return false; }
                return true;
            }
            else
            {
                // A phrase type with no registered emitter is treated as an internal error, not as
                // a user compile error.
                throw new InvalidOperationException(AP.INTERNAL_UNKNOWN_2 + arg2.Text + AP.INTERNAL_UNKNOWN_4);
            }
        }

        private bool EmitEnclosedPhrase(ILGenerator il, Ast.IPhrase obj, BlockContext compileContext)
        {
            // The enclosing wrapper adds no IL of its own. The inner phrase is emitted, and that
            // emitter's result is passed back unchanged.
            var p = obj as Ast.囲い句;
            // ラッカーはfallback用
            var lambda = this.FindPhraseEmitter(p.ActualPhrase);
            if (lambda != null)
            {
                var item3 = lambda(il, p.ActualPhrase, compileContext);
                return (item3);
            }

            return false;
        }

        private bool EmitConditionHeadPhrase(ILGenerator il, Ast.IPhrase obj, BlockContext compileContext)
        {
            // The condition head is unwrapped the same way, passing the inner emitter's result
            // through.
            var p = obj as Ast.判断冒頭句;
            // ラッカーはfallback用
            var lambda = this.FindPhraseEmitter(p.ActualPhrase);
            if (lambda != null)
            {
                var item3 = lambda(il, p.ActualPhrase, compileContext);
                return item3;
            }

            return false;
        }

        private PhraseEmitter FindPhraseEmitter(Ast.IPhrase obj)
        {
            PhraseTypes phraseType;
            if (obj != null)
            {
                phraseType = obj.PhraseType;
            }
            else
            {
                // A null phrase is looked up as a blank phrase, so an empty inner phrase still
                // gets an emitter.
                phraseType = PhraseTypes.空白字句;
            }
            PhraseEmitter lambda;
            if (expressionSteps.TryGetValue(phraseType, out lambda))
            {
                return lambda;
            }
            else
            {
                throw new InvalidOperationException(AP.INTERNAL_UNKNOWN_2 + obj.Text + AP.INTERNAL_UNKNOWN_4);
            }
        }
        private bool EmitBinaryOperation(ILGenerator il, Ast.IPhrase obj, BlockContext compileContext)
        {
            var node = obj as Ast.二項演算式;
            var opTok = node.OperatorPhrase;
            // valueType is the system type of the whole expression's result. It picks the opcode
            // and the type the operands are converted to.
            var valueType = this.GetSystemType(obj.GetPType());

            var left = node.LeftPhrase;
            var right = node.RightPhrase;
            var ty = opTok.PhraseType;
            var isDecimal = (valueType == WKTypes.Decimal);
            if (ty == PhraseTypes.加算演算子)
            {
                // For + and -, the EmitArithmetic result is returned directly. For * and / it is
                // not passed on, and those branches reach the final return true.
                return this.EmitArithmetic(il, compileContext, left, right, OperatorTypes.Plus, valueType);
            }
            else if (ty == PhraseTypes.減算演算子)
            {
                return this.EmitArithmetic(il, compileContext, left, right, OperatorTypes.Minus, valueType);
            }
            if (ty == PhraseTypes.乗算演算子 || ty == PhraseTypes.バツ字句)
            {
                this.EmitArithmetic(il, compileContext, left, right, OperatorTypes.Multiply, valueType);
            }
            else if (ty == PhraseTypes.除算演算子)
            {
                this.EmitArithmetic(il, compileContext, left, right, OperatorTypes.Divide, valueType);
            }
            else if (ty == PhraseTypes.除余算演算子)
            {
                // Integer division gives the quotient. For integer types both operands are
                // converted to valueType and divided, so 7 and 2 give 3.
                if (valueType == WKTypes.Int || valueType == WKTypes.Long || valueType == WKTypes.Short)
                {
                    // 整数型は割り算を行って商を得ましょう。
                    EmitPhraseWithType(il, left, valueType, compileContext);
                    EmitPhraseWithType(il, right, valueType, compileContext);
                    il.Emit(OpCodes.Div);
                }
                else if (valueType == WKTypes.Float)
                {
                    // For Float, the operands go through Int, the division is done on Int, and the
                    // quotient is converted back to valueType.
                    this.EmitPhraseWithType(il, left, WKTypes.Int, compileContext);
                    this.EmitPhraseWithType(il, right, WKTypes.Int, compileContext);
                    il.Emit(OpCodes.Div);
                    EmitTypeCheckCast(il, valueType, WKTypes.Int);
                }
                else
                {
                    // Any other type divides as Long and converts the quotient back to valueType.
                    this.EmitPhraseWithType(il, left, WKTypes.Long, compileContext);
                    this.EmitPhraseWithType(il, right, WKTypes.Long, compileContext);
                    il.Emit(OpCodes.Div);
                    EmitTypeCheckCast(il, valueType, WKTypes.Long);
                }
            }
            else if (ty == PhraseTypes.冪乗算演算子)
            {
                // Power is always computed on doubles with Math.Pow, whatever type the operands
                // have.
                this.EmitPhraseWithType(il, left, WKTypes.Double, compileContext);
                this.EmitPhraseWithType(il, right, WKTypes.Double, compileContext);
                il.Emit(OpCodes.Call, typeof(System.Math).GetMethod(nameof(System.Math.Pow)));
            }
            else if (ty == PhraseTypes.剰余算演算子)
            {
                this.EmitPhraseWithType(il, left, valueType, compileContext);
                this.EmitPhraseWithType(il, right, valueType, compileContext);
                // rem works only on primitive types, so decimal goes through Decimal.Remainder.
                // For example, 7 and 2 give 1 either way.
                if (isDecimal)
                {
                    // decimalだから剰余演算子が使えないんです
                    il.Emit(OpCodes.Call, WKTypes.Decimal.GetMethod(nameof(decimal.Remainder)));
                }
                else
                {
                    il.Emit(OpCodes.Rem);
                }
            }
            else if (ty == PhraseTypes.論理和演算子 || ty == PhraseTypes.論理和字句)
            {
                if (valueType == WKTypes.Boolean)
                {
                    Label endLabel = il.DefineLabel();
                    Label andLabel = il.DefineLabel();
                    // A right-nested chain of the same operator, such as a or (b or c), is
                    // flattened here: a and b are tested in the loop and c after it, with no
                    // recursion.
                    while (true)
                    {
                        if (this.EmitPhraseOrThrow(il, left, compileContext))
                        {
                            il.Emit(OpCodes.Brtrue, endLabel);
                        }
                        else
                        {
                            // When the operand's emitter returns false, EmitPhraseOrThrow has
                            // pushed null instead, and brfalse is used on that value.
                            il.Emit(OpCodes.Brfalse, endLabel);
                        }

                        if (right is Ast.二項演算式 asNode && (asNode.OperatorPhrase.PhraseType == ty)) { left = asNode.LeftPhrase; right = asNode.RightPhrase; continue; }
                        break;
                    }
                    if (this.EmitPhraseOrThrow(il, right, compileContext))
                    {
                        il.Emit(OpCodes.Brtrue, endLabel);
                    }
                    else
                    {
                        il.Emit(OpCodes.Brfalse, endLabel);
                    }

                    // Reaching here means no operand branched, so 0 is pushed. Any branch to
                    // endLabel pushes 1, and both paths meet at andLabel with one boolean on the
                    // stack.
                    il.Emit(OpCodes.Ldc_I4_0);
                    il.Emit(OpCodes.Br, andLabel);
                    il.MarkLabel(endLabel);
                    il.Emit(OpCodes.Ldc_I4_1);
                    il.MarkLabel(andLabel);
                }
                else if (valueType == WKTypes.Int || valueType == WKTypes.Long || valueType == WKTypes.Short)
                {
                    // ビット列和
                    this.EmitPhraseWithType(il, left, valueType, compileContext);
                    this.EmitPhraseWithType(il, right, valueType, compileContext);
                    // Integer types use a bitwise or, so 5 and 3 give 7.
                    il.Emit(OpCodes.Or);
                }
                else
                {
                    // Other result types are not handled, and the caller turns the false into a
                    // pushed null.
                    return false;
                }
                return true;
            }
            else if (ty == PhraseTypes.論理積演算子 || ty == PhraseTypes.論理積字句)
            {
                if (valueType == WKTypes.Boolean)
                {
                    Label endLabel = il.DefineLabel();
                    Label andLabel = il.DefineLabel();
                    while (true)
                    {
                        if (this.EmitPhraseOrThrow(il, left, compileContext))
                        {
                            // In a chain like a and b and c, the first operand that is false jumps
                            // to endLabel, where 0 is pushed.
                            il.Emit(OpCodes.Brfalse, endLabel);
                        }
                        else
                        {
                            il.Emit(OpCodes.Brtrue, endLabel);
                        }
                        if (right is Ast.二項演算式 asNode && (asNode.OperatorPhrase.PhraseType == ty)) { left = asNode.LeftPhrase; right = asNode.RightPhrase; continue; }
                        break;
                    }
                    if (this.EmitPhraseOrThrow(il, right, compileContext))
                    {
                        // When the last operand has the boolean type, its own value is left as the
                        // result and control jumps straight past the constants. Otherwise brfalse
                        // tests it and 1 is pushed when it is true.
                        if (PType.IsTypeOf(right.GetPType(), PPrimitiveType.真偽値))
                        {
                            il.Emit(OpCodes.Br, andLabel);
                        }
                        else
                        {
                            il.Emit(OpCodes.Brfalse, endLabel);
                        }
                    }
                    else
                    {
                        il.Emit(OpCodes.Brtrue, endLabel);
                    }

                    il.Emit(OpCodes.Ldc_I4_1);
                    il.Emit(OpCodes.Br, andLabel);
                    il.MarkLabel(endLabel);
                    il.Emit(OpCodes.Ldc_I4_0);
                    il.MarkLabel(andLabel);
                }
                else if (valueType == WKTypes.Int || valueType == WKTypes.Long || valueType == WKTypes.Short)
                {
                    // ビット列積
                    this.EmitPhraseWithType(il, left, valueType, compileContext);
                    this.EmitPhraseWithType(il, right, valueType, compileContext);
                    // Integer types use a bitwise and, so 6 and 3 give 2.
                    il.Emit(OpCodes.And);
                }
                else
                {
                    return false;
                }
                return true;
            }
            else if (ty == PhraseTypes.排他的論理和演算子)
            {
                // xor is emitted only for primitive, non-decimal result types, with both operands
                // converted to that type.
                if (!valueType.IsPrimitive || isDecimal)
                {
                    return false;
                }
                this.EmitPhraseWithType(il, left, valueType, compileContext);
                this.EmitPhraseWithType(il, right, valueType, compileContext);
                il.Emit(OpCodes.Xor);
            }
            else if (ty == PhraseTypes.左シフト演算子 || ty == PhraseTypes.左シフト演算子句)
            {
                if (!valueType.IsPrimitive || isDecimal)
                {
                    return false;
                }
                // Float and double results shift as Int and Long, since shl and shr need integer
                // operands. The shift count is always converted to Int, so 1 shifted left by 3
                // gives 8.
                if (valueType == WKTypes.Float)
                {
                    valueType = WKTypes.Int;
                }
                else if (valueType == WKTypes.Double)
                {
                    valueType = WKTypes.Long;
                }
                this.EmitPhraseWithType(il, left, valueType, compileContext);
                this.EmitPhraseWithType(il, right, WKTypes.Int, compileContext);
                il.Emit(OpCodes.Shl);
            }
            else if (ty == PhraseTypes.右シフト演算子 || ty == PhraseTypes.右シフト演算子句)
            {
                if (!valueType.IsPrimitive || isDecimal)
                {
                    return false;
                }
                if (valueType == WKTypes.Float)
                {
                    valueType = WKTypes.Int;
                }
                else if (valueType == WKTypes.Double)
                {
                    valueType = WKTypes.Long;
                }
                this.EmitPhraseWithType(il, left, valueType, compileContext);
                this.EmitPhraseWithType(il, right, WKTypes.Int, compileContext);
                // shr is the signed shift, so the sign is kept. For example, -8 shifted right by 1
                // gives -4.
                il.Emit(OpCodes.Shr);
            }
            else if (opTok is Ast.ICompareOperator cOp)
            {
                // Comparison operators are recognised by their interface and compiled by the kind
                // given in CompareType.
                this.EmitComparison(il, compileContext, left, right, cOp.CompareType);
            }
            else
            {
                // Unknown operators return false, and the caller pushes null.
                return false;
            }
            return true;
        }
    }
}
