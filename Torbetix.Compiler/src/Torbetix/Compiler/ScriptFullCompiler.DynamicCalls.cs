/*
 * Emits IL for script procedure calls. It handles unpacking an array into several variables, a
 * fast numeric path, and loading literals and phrases as core value types. It also builds argument
 * locals before a call, emits the call itself through the scope's Invoke method, and writes
 * changed argument values back afterwards. EmitCallArguments fills the TempLocal, BackingField and
 * ResultLocal slots of an EmitState, and EmitExecuteCall reads them, so it must run first.
 * MakeCodeLoadArgumentData chooses a node per argument: MakeCode fills those nodes before the call
 * and EmitWriteBacks copies them back after it.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;

using App.Cli;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Compiler
{
    public sealed partial class ScriptFullCompiler
    {
        #region ILテンプレート
        /// <summary>
        /// Loads an array-like value, keeps it in a local, and assigns its elements to the phrases
        /// of the と complement in order. The first phrase gets element 0, the second element 1, and
        /// so on. If the と complement is neither an array phrase nor a multiple-particle dummy, the
        /// method returns after storing the array and assigns nothing.
        /// </summary>
        private void MakeArrayCallRaggedArrayIL(ILGenerator ilGenerator, ProcedureCallExpression value, BlockContext currentCodeblock)
        {
            // The emitter carries the array local, element type, accessor and current index that
            // the element callbacks read while each assignment is emitted.
            var emitter = new ArrayAccessEmitter();
            emitter.Generator = ilGenerator;
            emitter.Compiler = this;

            var prototype = value.Expression;
            var baseSentence = (prototype as IProcedurePrototype).BaseSentence;
            Type arrayType;
            if (baseSentence != null && baseSentence.Former != null)
            {
                // When the call hangs off an earlier sentence, that sentence's stored result is
                // the array, so its type is taken from the block's return type instead of from a
                // phrase.
                EmitStoredCompoundPhrase(emitter.Generator, baseSentence.Former, currentCodeblock);
                EmitPhraseOrThrow(emitter.Generator, NullPhrase.Instance, currentCodeblock);
                arrayType = currentCodeblock.GetReturnType();
            }
            else
            {
                IPhrase phrase;
                (prototype as IComplementOwner).TryGetPhrase(PParticle.を, out phrase);
                EmitPhraseOrThrow(emitter.Generator, phrase, currentCodeblock);
                arrayType = GetPhraseType(phrase, currentCodeblock);
            }

            emitter.Accessor = null;
            // Three shapes are handled. A CLR array is read by element. A class value is read
            // through its single-int indexer getter, and the getter's return type becomes the
            // element type. Any other value is cast to an object array.
            if (arrayType.IsArray)
            {
                emitter.Array = emitter.Generator.DeclareLocal(arrayType);
                emitter.ElementType = arrayType.GetElementType();
            }
            else if (WKTypes.IProduireClass.IsAssignableFrom(arrayType))
            {
                // 配列形 is swapped for 配列 before the local is declared, so the indexer is looked up
                // on 配列.
                if (arrayType == WKTypes.配列形)
                    arrayType = WKTypes.配列;
                emitter.Array = emitter.Generator.DeclareLocal(arrayType);
                emitter.Accessor = FindIndexerProperty(arrayType, new[] { WKTypes.Int }).GetGetMethod();
                emitter.ElementType = emitter.Accessor.ReturnType;
            }
            else
            {
                arrayType = WKTypes.ArrayObject;
                emitter.ElementType = WKTypes.Object;
                emitter.Array = emitter.Generator.DeclareLocal(arrayType);
                // This converts the value still on the stack to object[] so the Stloc below
                // matches the local's type.
                EmitUnboxOrCast(emitter.Generator, arrayType, true);
            }

            // The array is stored once so each element read can reload it from the local instead
            // of re-evaluating the source phrase.
            emitter.Generator.Emit(OpCodes.Stloc, emitter.Array);

            IPhrase waPhrase;
            (prototype as IComplementOwner).TryGetPhrase(PParticle.と, out waPhrase);

            IPhrase[] enumerable;

            if (waPhrase is 配列句)
                enumerable = (waPhrase as 配列句).ActualPhrases;
            else if (waPhrase is MultipleParticleDummyPhrase)
                enumerable = (waPhrase as MultipleParticleDummyPhrase).Phrases;
            else
                return;

            // Index is read by the emitter callbacks during each assignment and advances for every
            // phrase, handled or not, so positions stay aligned with the phrase list.
            emitter.Index = 0;
            foreach (var phrase in enumerable)
            {
                var copiedPhrase = phrase;

                // Quoted or unresolved phrases are unwrapped first so a variable inside them is
                // recognised as an assignment target.
                FixPhrase(ref copiedPhrase);
                var variableToken = (copiedPhrase as IVariableToken);
                if (variableToken != null)
                {
                    if (arrayType.IsArray)
                    {
                        // Each callback delegate is created on first use, cached on the emitter
                        // and reused for later elements. Which callback is used depends on whether
                        // the array is a CLR array or read through an indexer.
                        EmitVariableAssignment(emitter.Generator, variableToken.Variable, emitter.ElementEmitter ?? (emitter.ElementEmitter = emitter.EmitBoundsCheckedElement), currentCodeblock);
                    }
                    else if (emitter.Accessor != null)
                    {
                        EmitVariableAssignment(emitter.Generator, variableToken.Variable, emitter.ValueEmitter ?? (emitter.ValueEmitter = emitter.EmitGetElement), currentCodeblock);
                    }
                }
                else
                {
                    // Phrases that are not variables are emitted with the fallback element emitter
                    // supplying the value.
                    EmitPhrase(emitter.Generator, copiedPhrase, emitter.FallbackEmitter ?? (emitter.FallbackEmitter = emitter.EmitGetElementAlt), currentCodeblock);
                }

                emitter.Index++;
            }
        }
        /// <summary>
        /// Tries the fast numeric path and returns false, emitting nothing, whenever it does not
        /// apply. It needs a を target and a だけ amount whose types are both known and
        /// number-assignable. A 真偽値 target is refused. On success it emits the target with the
        /// state's step-value callback, and comparisonMode is passed through as IsAddition.
        /// </summary>
        private bool FastMakeCode(ILGenerator ilGenerator, ProcedureCallExpression value, BlockContext currentCodeblock, bool comparisonMode)
        {
            var state = new ConditionState();
            state.Compiler = this;
            state.Generator = ilGenerator;
            state.Scope = currentCodeblock;
            state.IsAddition = comparisonMode;

            var prototype = value.Expression;
            if (!(prototype as IComplementOwner).TryGetPhrase(PParticle.を, out state.Target))
                return false;

            state.HasSecondPhrase = (prototype as IComplementOwner).TryGetPhrase(PParticle.だけ, out state.SecondPhrase);

            state.Sentence = (prototype as IProcedurePrototype).BaseSentence;
            state.HasFormer = !state.HasSecondPhrase && (state.Sentence != null && state.Sentence.Former != null);

            PType type0 = state.Target.GetPType();
            // Targets of primitive type 真偽値 are rejected, and the caller falls back to the general
            // call path.
            if (type0 != null && type0.PrimitiveType == PPrimitiveType.真偽値)
                return false;
            // Without a だけ phrase this stays null, which makes the check below return false.
            TypeModel.PType type1 = state.HasSecondPhrase ? state.SecondPhrase.GetPType() : null;
            if (type0 == null || type1 == null || !PType.IsNumberAssignable(type0, type1))
                return false;
            EmitPhrase(state.Generator, state.Target, state.EmitStepValue, state.Scope);
            return true;
        }

        /// <summary>
        /// Pushes the object holding this context's variables. A generic context uses argument 1, a
        /// context with a closure field uses its closure scope, and any other context uses the
        /// static host field.
        /// </summary>
        private void ILLoadVariable(ILGenerator ilGenerator, DelegatingContext iVariable)
        {
            if (iVariable is GenericContext)
            {
                ilGenerator.Emit(OpCodes.Ldarg_1);
            }
            else if (iVariable.FindClosureField() != null)
            {
                EmitClosureScope(ilGenerator, iVariable);
            }
            else
            {
                ilGenerator.Emit(OpCodes.Ldsfld, this.HostField);
            }
        }

        /// <summary>
        /// Pushes a phrase's value converted to typeToLoad. Literal tokens are wrapped at once into
        /// their core library type through a cached one-argument constructor; Single and Double
        /// both become 浮動小数 but through different overloads. EmitCoreValueConstruction then
        /// converts from that core type to typeToLoad.
        /// </summary>
        private void ILLoadType(ILGenerator ilGenerator, IPhrase token, Type typeToLoad, BlockContext currentCodeblock)
        {
            Type type;
            if (token is 文字列定数句)
            {
                var token2 = (token as 文字列定数句);
                type = WKTypes.文字列;

                ilGenerator.Emit(OpCodes.Ldstr, token2.ActualText);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.String));
            }
            else if (token is 真値字句)
            {
                type = typeof(Torbetix.CoreLibrary.真偽値);

                ilGenerator.Emit(OpCodes.Ldc_I4_1);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.Boolean));
            }
            else if (token is 偽値字句)
            {
                type = typeof(Torbetix.CoreLibrary.真偽値);

                ilGenerator.Emit(OpCodes.Ldc_I4_0);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.Boolean));
            }
            else if (token is 数値字句<Int32>)
            {
                var token2 = (token as 数値字句<Int32>);
                type = typeof(Torbetix.CoreLibrary.整数);

                // EmitFastInt picks a compact constant opcode for the Int32 value.
                ILUtils.EmitFastInt(ilGenerator, token2.NumberValue);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.Int));
            }
            else if (token is 数値字句<Int64>)
            {
                var token2 = (token as 数値字句<Int64>);
                type = typeof(Torbetix.CoreLibrary.長整数);

                ilGenerator.Emit(OpCodes.Ldc_I8, token2.NumberValue);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.Long));
            }
            else if (token is 数値字句<Single>)
            {
                var token2 = (token as 数値字句<Single>);
                type = typeof(Torbetix.CoreLibrary.浮動小数);

                ilGenerator.Emit(OpCodes.Ldc_R4, token2.NumberValue);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.Float));
            }
            else if (token is 数値字句<Double>)
            {
                var token2 = (token as 数値字句<Double>);
                type = typeof(Torbetix.CoreLibrary.浮動小数);

                ilGenerator.Emit(OpCodes.Ldc_R8, token2.NumberValue);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.Double));
            }
            else if (token is 数値字句<Decimal>)
            {
                var token2 = (token as 数値字句<Decimal>);
                type = typeof(Torbetix.CoreLibrary.固定小数);

                EmitDecimalConstant(ilGenerator, token2.NumberValue);
                ilGenerator.Emit(OpCodes.Newobj, GetCachedConstructor(type, WKTypes.Decimal));
            }
            else if (token is 無字句)
            {
                // A 無字句 pushes a null literal typed as Object and then goes through core value
                // construction like the literals.
                type = WKTypes.Object;
                EmitNullLiteral(ilGenerator, token, currentCodeblock);
            }
            else
            {
                // Other phrases are typed by GetPhraseType. After the value is emitted, the method
                // either returns early with a conversion or continues to core value construction.
                type = GetPhraseType(token, currentCodeblock);

                if (type.IsValueType)
                    EmitPhraseOrThrow(ilGenerator, token, currentCodeblock);
                else
                    EmitPhraseOrThrow(ilGenerator, token, currentCodeblock);

                // A value typed only as Object is converted straight to typeToLoad, and core
                // construction is skipped.
                if (type == WKTypes.Object)
                {
                    EmitValueConversion(ilGenerator, typeToLoad);
                    return;
                }
                // For a numeric target the last argument tells the conversion whether the target
                // is a reference type.
                if (WKTypes.数値.IsAssignableFrom(typeToLoad))
                {
                    EmitNumberConversion(ilGenerator, type, !typeToLoad.IsValueType);
                    return;
                }
                // Plain CLR values are wrapped as IProduireValue. If that is the requested type
                // the method stops; otherwise construction continues from IProduireValue.
                if (!WKTypes.IProduireValue.IsAssignableFrom(type))
                {
                    EmitValueWrap(ilGenerator, type);
                    if (typeToLoad == WKTypes.IProduireValue)
                        return;

                    type = WKTypes.IProduireValue;
                }
            }

            EmitCoreValueConstruction(ilGenerator, typeToLoad, type);
        }
        /// <summary>
        /// Pushes a boxed CLR constant as a raw IL constant. Example: true pushes int 1 and false
        /// pushes int 0. Any type not listed, including null, pushes int 0.
        /// </summary>
        private static void ILLoadType(ILGenerator ilGenerator, object label)
        {
            if (label is Int32)
                ILUtils.EmitFastInt(@ilGenerator, (Int32)label);
            else if (label is Int64)
                ilGenerator.Emit(OpCodes.Ldc_I8, (Int64)label);
            else if (label is Single)
                ilGenerator.Emit(OpCodes.Ldc_R4, (Single)label);
            else if (label is Double)
                ilGenerator.Emit(OpCodes.Ldc_R8, (Double)label);
            else if (label is String)
                ilGenerator.Emit(OpCodes.Ldstr, ((String)label));
            else if (label is Boolean)
                ILUtils.EmitFastInt(ilGenerator, ((Boolean)label) == true ? 1 : 0);
            else
                ilGenerator.Emit(OpCodes.Ldc_I4_0);
        }
        #endregion


        #region 値を生成
        /// <summary>
        /// Fills the locals of argument nodes before a call. Only conversion, dispatch,
        /// literal-reference and typed-copy nodes emit code here. Null entries and nodes of other
        /// kinds are skipped, since they point at storage that already exists.
        /// </summary>
        private void MakeCode(ILGenerator ilGenerator, EmitNode[] lArguments, BlockContext currentCodeblock)
        {
            foreach (var argToken in lArguments)
            {
                if (argToken is LocalConversion)
                {
                    this.MakeCode(ilGenerator, (argToken as LocalConversion), currentCodeblock);
                }
                else if (argToken is LocalDispatch)
                {
                    var arrayToken = argToken as LocalDispatch;

                    // Each element conversion is built into its own local first, so the array
                    // below can be filled by reloading those locals.
                    foreach (var conversion in arrayToken.Conversions)
                    {
                        this.MakeCode(ilGenerator, conversion, currentCodeblock);
                    }

                    // Builds a PVariableNameIL array of the conversion count. Dup keeps the array
                    // on the stack through each Stelem_Ref. Example: two conversions give a
                    // length-2 array with slots 0 and 1 filled from their locals.
                    ILUtils.EmitFastInt(ilGenerator, arrayToken.Conversions.Count);
                    ilGenerator.Emit(OpCodes.Newarr, typeof(PVariableNameIL));

                    for (int i = 0; i < arrayToken.Conversions.Count; i++)
                    {
                        var loc = arrayToken.Conversions[i];
                        ilGenerator.Emit(OpCodes.Dup);
                        ILUtils.EmitFastInt(ilGenerator, i);
                        ilGenerator.Emit(OpCodes.Ldloc, loc.Local);
                        ilGenerator.Emit(OpCodes.Stelem_Ref);
                    }

                    ilGenerator.Emit(OpCodes.Stloc, arrayToken.Local);
                }
                else if (argToken is LocalReference)
                {
                    var array = argToken as LocalReference;

                    var docks_Literal = array.Phrase;
                    // A missing phrase becomes an empty PLiteral rather than a null text.
                    ilGenerator.Emit(OpCodes.Ldstr, docks_Literal == null ? String.Empty : docks_Literal.ActualText);
                    ilGenerator.Emit(OpCodes.Newobj, typeof(PLiteral).GetConstructor(new[] { WKTypes.String }));
                    ilGenerator.Emit(OpCodes.Stloc, array.Local);
                }
                else if (argToken is LocalTypedCopy)
                {
                    var array = argToken as LocalTypedCopy;

                    EmitPhraseWithType(ilGenerator, array.Phrase, array.ElementType, currentCodeblock);
                    ilGenerator.Emit(OpCodes.Stloc, array.Local);
                }
            }
        }
        /// <summary>
        /// Builds one variable-name wrapper. Its constructor takes the closure scope, a name text
        /// and a value. Variables, object accesses and indexer accesses pass their source text and
        /// value. Constants pass an empty name with their value. Anything else passes its text, or
        /// empty when there is no phrase, with a null value.
        /// </summary>
        private void MakeCode(ILGenerator ilGenerator, LocalConversion array, BlockContext currentCodeblock)
        {
            var docks_Literal = array.Phrase;
            FixPhrase(ref docks_Literal);
            EmitClosureScope(ilGenerator, currentCodeblock);
            if (docks_Literal is IVariableToken || docks_Literal is ObjectAccessPhrase || docks_Literal is MathIndexerAccessPhrase)
            {
                ilGenerator.Emit(OpCodes.Ldstr, docks_Literal.ActualText);
                EmitPhraseWithType(ilGenerator, docks_Literal, array.SourceType, currentCodeblock);
            }
            else if (docks_Literal is IConstantPhrase)
            {
                ilGenerator.Emit(OpCodes.Ldstr, String.Empty);
                EmitPhraseWithType(ilGenerator, docks_Literal, array.SourceType, currentCodeblock);
            }
            else
            {
                ilGenerator.Emit(OpCodes.Ldstr, docks_Literal == null ? String.Empty : docks_Literal.ActualText);
                ilGenerator.Emit(OpCodes.Ldnull);
            }
            ConstructorInfo findConstructor;
            // A generic type closed over a TypeBuilder cannot be asked for its constructors
            // directly. In that case TypeBuilder.GetConstructor maps the first constructor of the
            // generic definition, which is taken to be the three-argument one.
            if (array.SourceType is TypeBuilder)
            {
                var constructors = array.TargetType.GetGenericTypeDefinition().GetConstructors();

                findConstructor = TypeBuilder.GetConstructor(array.TargetType, constructors[0]);
            }
            else
                findConstructor = array.TargetType.GetConstructor(new[] { ConstructScopeILType, WKTypes.String, array.SourceType });

            ilGenerator.Emit(OpCodes.Newobj, findConstructor);
            ilGenerator.Emit(OpCodes.Stloc, array.Local);
        }
        /// <summary>
        /// Unwraps a double-quoted phrase and then an unknown token to their resolved phrases. The
        /// two checks run in order, so a quoted phrase holding an unknown token is unwrapped twice.
        /// A null ActualPhrase leaves the phrase unchanged.
        /// </summary>
        private void FixPhrase(ref IPhrase docks_Literal)
        {
            if (docks_Literal is DoubleQuotedPhrase)
            {
                var dou = docks_Literal as DoubleQuotedPhrase;

                if (dou.ActualPhrase != null)
                    docks_Literal = dou.ActualPhrase;
            }
            if (docks_Literal is IUnknownToken)
            {
                var dou = docks_Literal as IUnknownToken;

                if (dou.ActualPhrase != null)
                    docks_Literal = dou.ActualPhrase;
            }
        }
        /// <summary>
        /// A bare verb is wrapped in a prototype bound to the block's procedure type and compiled
        /// through the general non-dynamic call path.
        /// </summary>
        private bool MakeCodeNoArgsCall(ILGenerator ilGenerator, IPhrase value, BlockContext currentCodeblock)
        {
            var verb = value as 動詞字句;
            var prototype = new NoArgsPrototypePhrase(verb, currentCodeblock.GetProcedureType());
            return MakeCode(ilGenerator, verb, prototype, currentCodeblock, false);
        }
        /// <summary>
        /// If a method was already bound, it is called directly; otherwise the general non-dynamic
        /// path is used.
        /// </summary>
        private bool MakeCodeResolvedDynamicCall(ILGenerator ilGenerator, IPhrase value, BlockContext currentCodeblock)
        {
            var dV = value as DynamicCallExpression;
            if (dV.MethodInfo != null)
                return EmitProcedureCall(ilGenerator, dV, (PType)null, currentCodeblock);
            return MakeCode(ilGenerator, dV, dV.Expression, currentCodeblock, false);
        }
        /// <summary>
        /// Chooses how an argument for parameter type desType is prepared. A null type, a 反復後置句 or
        /// a StaticCallExpression returns null. A PVariableName parameter, or literal mode when any
        /// value is accepted, gives a conversion, and a PVariableName array gives a dispatch. An
        /// enum in literal mode takes a literal reference. When any value is accepted, existing
        /// storage of exactly desType is reused, and otherwise a typed copy is made.
        /// </summary>
        private EmitNode MakeCodeLoadArgumentData(ILGenerator ilGenerator, IPhrase phrase, Type desType, bool acceptsAnyValue, bool isLiteralMode, BlockContext currentCodeBlock)
        {
            if (desType == null)
                return null;

            if (phrase is 反復後置句)
            {
                return null;
            }
            else if (phrase is StaticCallExpression)
            {
                return null;
            }
            else if (typeof(PVariableName).IsAssignableFrom(desType) || isLiteralMode & acceptsAnyValue)
            {
                return CreateLocalConversion(ilGenerator, phrase, currentCodeBlock);
            }
            else if (typeof(PVariableName[]).IsAssignableFrom(desType))
            {
                return CreateLocalDispatch(ilGenerator, phrase, desType, currentCodeBlock);
            }
            else if (isLiteralMode && desType.IsEnum)
            {
                // Only literal phrases that are not variables get a literal reference; any other
                // phrase falls through to the null at the end.
                if (!(phrase is IVariableToken) && (phrase is ILiteralPhrase))
                    return new LocalReference(ilGenerator.DeclareLocal(typeof(PLiteral)), phrase);
            }
            else if (acceptsAnyValue)
            {
                if (phrase is IVariableToken)
                {
                    var computalbeToken = (phrase as IVariableToken).Variable;

                    if (computalbeToken is PLocalVariable)
                    {
                        var compiledToken = computalbeToken as PLocalVariable;
                        LocalBuilder lo;
                        // A local is reused only when its type equals desType exactly. Such reused
                        // nodes are neither filled in MakeCode nor written back.
                        if (currentCodeBlock.TryFindLocal(compiledToken, out lo) && lo.LocalType == desType)
                        {
                            return new LocalTyped(lo, phrase, desType);
                        }
                    }
                    else if (computalbeToken is PArgVariable)
                    {
                        var compiledToken = computalbeToken as PArgVariable;

                        if (this.GetSystemType((compiledToken as PVariable).ValueType) == desType)
                        {
                            var paramV = currentCodeBlock.FindArgument(compiledToken);
                            return new ArgumentNode(compiledToken, paramV, phrase);
                        }
                    }
                    else if (computalbeToken is フィールド変数定義)
                    {
                        var compiledToken = computalbeToken as フィールド変数定義;
                        var field = currentCodeBlock.FindField(compiledToken);

                        if (field != null && field.FieldType == desType)
                        {
                            return new FieldNode(field, phrase);
                        }
                    }
                }
                // The fallback copy is filled by MakeCode before the call and stored back into the
                // phrase by EmitWriteBacks after it.
                return new LocalTypedCopy(ilGenerator.DeclareLocal(desType), phrase, desType);
            }
            return null;
        }
        /// <summary>
        /// The local's type is the open wrapper type closed over the phrase's CLR type; for example
        /// an Int32 phrase gives the wrapper instantiated with Int32.
        /// </summary>
        private LocalConversion CreateLocalConversion(ILGenerator ilGenerator, IPhrase phrase, BlockContext currentCodeBlock)
        {
            FixPhrase(ref phrase);

            Type normallyType = GetPhraseType(phrase, currentCodeBlock);

            var classType = PVariableNameILOpenType.MakeGenericType(new[] { normallyType });

            return new LocalConversion(ilGenerator.DeclareLocal(classType), phrase, normallyType, classType);
        }
        /// <summary>
        /// An array phrase yields one conversion per element. Any other phrase reports a compile
        /// error but still returns the empty dispatch, so code generation goes on with a
        /// zero-length array.
        /// </summary>
        private EmitNode CreateLocalDispatch(ILGenerator ilGenerator, IPhrase phrase, Type desType, BlockContext currentCodeBlock)
        {
            var tempTokenMetaData = new LocalDispatch(ilGenerator.DeclareLocal(typeof(PVariableNameIL).MakeArrayType()), phrase);

            if (phrase is 配列句)
            {
                foreach (var item in (phrase as 配列句).ActualPhrases)
                {
                    var arg = CreateLocalConversion(ilGenerator, item, currentCodeBlock);
                    tempTokenMetaData.Conversions.Add(arg);
                }
            }
            else
            {
                ReportCompileError(String.Empty, a.BuildStrings.aen(), currentCodeBlock, ((ICodeElement)phrase).Range);
            }

            return tempTokenMetaData;
        }

        #region 比較演算
        /// <summary>
        /// Compiles a comparison verb to a direct comparison. If either side is missing, the
        /// general call path is used instead. Verbs outside the four mapped groups return false
        /// without emitting anything.
        /// </summary>
        private bool MakeCodeCompareCall(ILGenerator ilGenerator, IPhrase value, BlockContext currentCodeblock)
        {
            var callExpression = value as CompareCallExpression;
            if (callExpression.LeftPhrase == null || callExpression.RightPhrase == null)
                return MakeCode(ilGenerator, callExpression, callExpression.Expression, currentCodeblock, false);

            OperatorTypes type;
            var operatorCall = callExpression.VerbType;
            if (operatorCall == ReservedVerbs.等しい)
                type = OperatorTypes.Equal;
            else if (operatorCall == ReservedVerbs.満たす)
                type = OperatorTypes.NotEqual;
            else if (operatorCall == ReservedVerbs.大きい || operatorCall == ReservedVerbs.超える)
                type = OperatorTypes.LargerThan;
            else if (operatorCall == ReservedVerbs.小さい)
                type = OperatorTypes.SmallerThan;
            else
                return false;

            EmitComparison(ilGenerator, currentCodeblock, callExpression.LeftPhrase, callExpression.RightPhrase, type);

            // A negative verb inverts the result by comparing it with 0: 1 becomes 0 and 0 becomes
            // 1.
            if (callExpression.動詞字句.IsNegative)
            {
                ilGenerator.Emit(OpCodes.Ldc_I4_0);
                ilGenerator.Emit(OpCodes.Ceq);
            }

            return true;
        }
        #endregion
        #endregion


        #region 値を読み込む
        /// <summary>
        /// Pushes the arguments of the scope's Invoke method in this order: the closure scope, the
        /// target or null, the verb's short name, the literal string array, the identifier string
        /// array, the object argument array and the dynamic flag. With a continuation, true and the
        /// block body follow, and the eight-parameter overload is chosen instead of the
        /// six-parameter one.
        /// </summary>
        private void EmitExecuteCall(ILGenerator ilGenerator, IPhrase target, EmitState state, 動詞字句 verb, BlockContext currentCodeblock, bool hasContinuation, bool isDynamic)
        {
            EmitClosureScope(ilGenerator, currentCodeblock);
            if (target != null)
                EmitPhraseOrThrow(ilGenerator, target, currentCodeblock);
            else
                ilGenerator.Emit(OpCodes.Ldnull);

            ilGenerator.Emit(OpCodes.Ldstr, verb.Verb.ShortName);

            var tempLocal = state.TempLocal;
            if (tempLocal != null)
                ilGenerator.Emit(OpCodes.Ldloc, tempLocal);
            else
                ilGenerator.Emit(OpCodes.Ldnull);

            var backingField = state.BackingField;
            if (backingField != null)
                ilGenerator.Emit(OpCodes.Ldsfld, backingField);
            else
                ilGenerator.Emit(OpCodes.Ldnull);

            var resultLocal = state.ResultLocal;
            if (resultLocal != null)
                ilGenerator.Emit(OpCodes.Ldloc, resultLocal);
            else
                ilGenerator.Emit(OpCodes.Ldnull);

            if (isDynamic)
                ilGenerator.Emit(OpCodes.Ldc_I4_1);
            else
                ilGenerator.Emit(OpCodes.Ldc_I4_0);

            if (hasContinuation)
            {
                ilGenerator.Emit(OpCodes.Ldc_I4_1);
                EmitBlockBody(ilGenerator, currentCodeblock);
            }

            MethodInfo method;
            if (hasContinuation)
                method = GetExecutePSummonAsyncMethod();
            else
                method = GetExecutePSummonMethod();
            ilGenerator.Emit(OpCodes.Callvirt, method);
        }

        /// <summary>
        /// The body callback emits the continuation value itself. With no body, null is pushed so
        /// the argument count still matches the overload.
        /// </summary>
        private static void EmitBlockBody(ILGenerator ilGenerator, BlockContext currentCodeblock)
        {
            if (currentCodeblock.GetBody() != null)
            {
                currentCodeblock.GetBody().Invoke(ilGenerator, null, currentCodeblock);
                return;
            }
            ilGenerator.Emit(OpCodes.Ldnull);
        }

        /// <summary>
        /// Runs after the call to copy argument values back into their sources. It handles
        /// conversions, the conversions inside each dispatch, and typed copies. Literal references
        /// and reused storage are left alone.
        /// </summary>
        private void EmitWriteBacks(ILGenerator ilGenerator, BlockContext currentCodeblock, EmitNode[] lArguments)
        {
            foreach (var data in lArguments)
            {
                if (data is LocalConversion)
                {
                    EmitWriteBack(ilGenerator, currentCodeblock, data as LocalConversion);
                }
                else if (data is LocalDispatch)
                {
                    foreach (var conversion in (data as LocalDispatch).Conversions)
                    {
                        EmitWriteBack(ilGenerator, currentCodeblock, conversion);
                    }
                }
                else if (data is LocalTypedCopy)
                {
                    var copy = data as LocalTypedCopy;
                    EmitPhraseToLocal(ilGenerator, copy.Phrase, copy.Local, currentCodeblock);
                }
            }
        }

        /// <summary>
        /// Reads the value field of the conversion object and stores it into the source. The source
        /// may be a variable, an object-access chain or a function-style expression; other phrase
        /// kinds, such as constants, get no write-back.
        /// </summary>
        private void EmitWriteBack(ILGenerator ilGenerator, BlockContext currentCodeblock, LocalConversion conversion)
        {
            var loader = new FieldLoader();
            loader.Generator = ilGenerator;
            loader.Field = conversion;
            IPhrase phrase = loader.Field.Phrase;
            FixPhrase(ref phrase);
            Action<Type> emitLoad;
            // As with the constructor, a type closed over a TypeBuilder needs TypeBuilder.GetField
            // to map the field of its generic definition.
            if (loader.Field.SourceType is TypeBuilder)
            {
                FieldInfo genericField = loader.Field.TargetType.GetGenericTypeDefinition().GetField(a.BuildStrings.aeo());
                loader.FieldInfo = TypeBuilder.GetField(loader.Field.TargetType, genericField);
            }
            else
            {
                loader.FieldInfo = loader.Field.Local.LocalType.GetField(a.BuildStrings.aeo());
            }
            emitLoad = loader.EmitFieldLoad;
            if (phrase is IVariableToken)
            {
                var variable = (phrase as IVariableToken).Variable;
                EmitVariableAssignment(loader.Generator, variable, emitLoad, currentCodeblock);
                return;
            }
            if (phrase is ObjectAccessPhrase)
            {
                CompileFieldExpressionChainStore(loader.Generator, (LocalBuilder)null, phrase, emitLoad, currentCodeblock);
                return;
            }
            if (phrase is MathFunctionStylePhrase)
            {
                var functionPhrase = phrase as MathFunctionStylePhrase;
                CompileFunctionStyleExpression(loader.Generator, functionPhrase.FunctionName, functionPhrase.ParameterPhrase, false, emitLoad, currentCodeblock);
            }
        }

        /// <summary>
        /// Prepares the three argument arrays in state, setting each slot to null when it has
        /// nothing. Literals go into a string array local and identifiers into a static string
        /// array field. Phrases go into an object array local, and entry i of lArguments replaces
        /// phrase i when present. EmitExecuteCall later reloads these slots.
        /// </summary>
        private void EmitCallArguments(ILGenerator ilGenerator, BlockContext currentCodeblock, IPrototypeExpression prototype, ref EmitState state, EmitNode[] lArguments)
        {
            if (state.Literals != null && state.Literals.Count > 0)
            {
                object[] literals = state.Literals.ToArray();
                EmitArrayLiteral(ilGenerator, WKTypes.String, literals);
                state.TempLocal = ilGenerator.DeclareLocal(WKTypes.ArrayString);
                ilGenerator.Emit(OpCodes.Stloc, state.TempLocal);
            }
            else
            {
                state.TempLocal = null;
            }

            if (state.Identifiers.Count > 0)
                state.BackingField = GetStringArrayField(ilGenerator, state.Identifiers.ToArray());
            else
                state.BackingField = null;

            if (state.Phrases.Count > 0)
            {
                // Argument locals must be filled before the array is built, because the loop below
                // reads them.
                if (lArguments != null)
                    MakeCode(ilGenerator, lArguments, currentCodeblock);

                ILUtils.EmitFastInt(ilGenerator, state.Phrases.Count);
                ilGenerator.Emit(OpCodes.Newarr, WKTypes.Object);
                for (int i = 0; i < state.Phrases.Count; i++)
                {
                    var phrase = state.Phrases[i];
                    ilGenerator.Emit(OpCodes.Dup);
                    ILUtils.EmitFastInt(ilGenerator, i);
                    if (lArguments != null && lArguments[i] != null)
                    {
                        var node = lArguments[i];
                        if (node is LocalNode)
                        {
                            var local = (node as LocalNode).Local;
                            ilGenerator.Emit(OpCodes.Ldloc, local);
                            // Value-type locals are boxed because the array's elements are object.
                            EmitBoxIfValueType(ilGenerator, local.LocalType);
                        }
                    }
                    else if (phrase is 主序数詞句)
                    {
                        var ordinal = phrase as 主序数詞句;
                        // Under an ordinal verb prototype, the receiver and index are passed raw
                        // to PTargetRuntime. Otherwise they become a POrdinalReceiver that also
                        // carries the measure word.
                        if (prototype is OrdinalVerbPhrase)
                        {
                            EmitPhraseOrThrow(ilGenerator, ordinal.ReceiverPhrase, currentCodeblock);
                            EmitPhraseOrThrow(ilGenerator, ordinal.Index, currentCodeblock);
                            ilGenerator.Emit(OpCodes.Newobj, typeof(PTargetRuntime).GetConstructor(new[] { WKTypes.Object, WKTypes.Object }));
                        }
                        else
                        {
                            EmitOrdinalReceiver(ilGenerator, currentCodeblock, ordinal);
                        }
                    }
                    else if (phrase is 序数詞句)
                    {
                        EmitOrdinal(ilGenerator, currentCodeblock, phrase as 序数詞句);
                    }
                    else if (phrase != null)
                    {
                        EmitPhraseOrThrow(ilGenerator, phrase, currentCodeblock);
                    }
                    else
                    {
                        ilGenerator.Emit(OpCodes.Ldnull);
                    }
                    ilGenerator.Emit(OpCodes.Stelem_Ref);
                }
                // The filled array is kept in a local so EmitExecuteCall can push it after the
                // scope, target and name.
                state.ResultLocal = ilGenerator.DeclareLocal(WKTypes.ArrayObject);
                ilGenerator.Emit(OpCodes.Stloc, state.ResultLocal);
                return;
            }
            state.ResultLocal = null;
        }

        /// <summary>
        /// Builds a POrdinalReceiver from the receiver and index, both converted to IProduireValue,
        /// plus the measure word.
        /// </summary>
        private void EmitOrdinalReceiver(ILGenerator ilGenerator, BlockContext currentCodeblock, 主序数詞句 ordinal)
        {
            EmitPhraseWithType(ilGenerator, ordinal.ReceiverPhrase, WKTypes.IProduireValue, currentCodeblock);
            EmitPhraseWithType(ilGenerator, ordinal.Index, WKTypes.IProduireValue, currentCodeblock);
            ilGenerator.Emit(OpCodes.Ldstr, ordinal.MeasureWord);
            ilGenerator.Emit(OpCodes.Newobj, typeof(POrdinalReceiver).GetConstructor(new[] { WKTypes.IProduireValue, WKTypes.IProduireValue, WKTypes.String }));
        }

        /// <summary>
        /// Builds a POrdinal from an index converted to IProduireValue and the measure word,
        /// without a receiver.
        /// </summary>
        private void EmitOrdinal(ILGenerator ilGenerator, BlockContext currentCodeblock, 序数詞句 ordinal)
        {
            EmitPhraseWithType(ilGenerator, ordinal.Index, WKTypes.IProduireValue, currentCodeblock);
            ilGenerator.Emit(OpCodes.Ldstr, ordinal.MeasureWord);
            ilGenerator.Emit(OpCodes.Newobj, typeof(POrdinal).GetConstructor(new[] { WKTypes.IProduireValue, WKTypes.String }));
        }
        #endregion


        #region MethodInfoの取得
        /// <summary>
        /// Looks up the six-parameter Invoke overload once and caches it in a static field for
        /// later calls.
        /// </summary>
        private static MethodInfo GetExecutePSummonMethod()
        {
            if (delegateCombineMethod == null)
                delegateCombineMethod = ConstructScopeILType.GetMethod(Properties.Resources.Invoke, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new[] { WKTypes.Object, WKTypes.String, WKTypes.ArrayString, WKTypes.ArrayString, WKTypes.ArrayObject, WKTypes.Boolean }, null);
            return delegateCombineMethod;
        }
        /// <summary>
        /// Caches the eight-parameter Invoke overload, which adds the continuation flag and the
        /// body object.
        /// </summary>
        private static MethodInfo GetExecutePSummonAsyncMethod()
        {
            if (delegateRemoveMethod == null)
                delegateRemoveMethod = ConstructScopeILType.GetMethod(Properties.Resources.Invoke, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, new[] { WKTypes.Object, WKTypes.String, WKTypes.ArrayString, WKTypes.ArrayString, WKTypes.ArrayObject, WKTypes.Boolean, WKTypes.Boolean, WKTypes.Object }, null);
            return delegateRemoveMethod;
        }

        #endregion


        #region  動的呼出
        /// <summary>
        /// Same as the resolved path's fallback, but passes true so the call is compiled as
        /// dynamic.
        /// </summary>
        private bool MakeCodeDynamicCall(ILGenerator ilGenerator, IPhrase value, BlockContext currentCodeblock)
        {
            var dV = value as DynamicCallExpression;
            return MakeCode(ilGenerator, dV, dV.Expression, currentCodeblock, true);
        }
        #endregion
    }
}
