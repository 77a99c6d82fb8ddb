/*
 * Emits IL for indexed reads and for calls to script, plugin and .NET procedures.
 * EmitPhraseOperand loads an element from a typed array, through a matching indexer, or through a
 * dynamic lookup helper. EmitStaticCall sends special external methods to fast paths such as
 * numeric operators, and otherwise hands the call to EmitProcedureCall. EmitProcedureCall
 * evaluates any preceding compound phrase first and works out the receiver. It then pre-evaluates
 * by-ref argument storage, loads the instance and one value per parameter in declaration order,
 * makes the call, converts the result and writes back by-ref values. EmitStoredCompoundPhrase
 * shares state with later steps by registering its temp-local loader on the scope through
 * SetOwner.
 */
using a;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using App.Cli;
using Renvanor;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Compiler
{
	public sealed partial class ScriptFullCompiler
	{
		/// <summary>
		/// Returns true after leaving the element value on the stack. It returns false only when
		/// the index is a ComplementContainer, after reporting a compile error and emitting
		/// nothing.
		/// </summary>
		private bool EmitPhraseOperand(ILGenerator il, IPhrase target, IPhrase? index, PType valueType, bool ilMode, BlockContext scope)
		{
			// A null index throws before any IL is emitted.
			if (index == null)
			{
				throw new ProduireException(BuildStrings.aee(), BuildStrings.aef());
			}
			var type = target.GetPType();
			if (type != null)
			{
				if (type is PTypeArray arrayPType)
				{
					Type process = this.GetArrayManagedType(arrayPType, false);
					// An index of PType 長整数 selects long, and any other index selects int. The
					// choice decides which indexer overload is looked up and how wide the IL-mode
					// +1 constant is.
					bool indexByLong = PType.IsTypeOf(index.GetPType(), PPrimitiveType.長整数);
					Type indexType = indexByLong ? WKTypes.Long : WKTypes.Int;
					// The target is loaded first so that it sits beneath the indices on the
					// evaluation stack.
					this.EmitPhraseIfTyped(il, target, process, scope);
					var kind = arrayPType.Kind;
					if (index is カンマ列挙句 komma列挙句)
					{
						IPhrase[] phrases = komma列挙句.GetElements();
						// For a comma list, the element type depends on how many indices are
						// given. A null element PType makes the element type IProduireValue.
						var elementPType = arrayPType.GetElementPType(phrases.Length);
						Type elementType;
						if (elementPType == null)
						{
							elementType = WKTypes.IProduireValue;
						}
						else if (elementPType is PTypeArray)
						{
							elementType = elementPType.ManagedType;
						}
						else if (elementPType.IsPrimitive)
						{
							elementType = this.ResolveClrType(elementPType);
						}
						else
						{
							elementType = elementPType.ManagedType;
						}

						Type methodType;
						if (kind == PTypeArray.ArrayKind.ProduireArray)
						{
							// The backing field is cast to a CLR array of matching rank; for
							// example, two indices over int elements give int[,].
							Type arrayType = elementType.MakeArrayType(phrases.Length);
							FieldInfo fieldInfo = ((PType)arrayPType).ManagedType.GetField(BuildStrings.acj())!;
							il.Emit(OpCodes.Ldfld, fieldInfo);
							il.Emit(OpCodes.Castclass, arrayType);
							// The offset is 0 in IL mode and -1 otherwise, so a script index of 1
							// becomes CLR index 0 outside IL mode.
							int ind = ilMode ? 0 : -1;
							for (int j = 0; j < phrases.Length; j++)
							{
								EmitPhraseWithOffset(il, phrases[j], WKTypes.Int, ind, scope);
							}
							MethodInfo addMethod = arrayType.GetMethod(BuildStrings.aeg(), BindingFlags.Instance | BindingFlags.Public)!;
							il.Emit(OpCodes.Callvirt, addMethod);
							// The getter's return type is recorded so that a conversion is emitted
							// only when it differs from the element type.
							methodType = addMethod.ReturnType;
						}
						else
						{
							// Arrays of any other kind pack the indices into an array and call a
							// helper that returns IProduireValue.
							this.EmitPhraseArray(il, phrases, ilMode, scope);
							il.EmitCall(ArrayGetByIndicesMethod);
							methodType = WKTypes.IProduireValue;
						}

						if (methodType != elementType)
						{
							EmitConvertType(il, elementType, methodType);
						}
					}
					else
					{
						// Indexer Property方式に置き換え
						var elementPType = arrayPType.ElementPType;
						var elementType = GetSystemType(elementPType);

						EmitPhraseWithType(il, index, indexType, scope);
						if (ilMode)
						{
							// ILモードの場合は配列は0スタートだけど、
							// こちらは自然数+1で読み込む
							if (indexByLong)
							{
								// The constant must match the index width, so Add never mixes
								// int64 and int32; for example, index 0 in IL mode becomes 1.
								il.Emit(OpCodes.Ldc_I8, 1L);
							}
							else
							{
								il.Emit(OpCodes.Ldc_I4_1);
							}
							il.Emit(OpCodes.Add);
						}

						// There are three strategies: a helper for 配列形, an indexer on the generic
						// template for plugin-mapped types, and otherwise an indexer found on the
						// managed type itself.
						if (process == WKTypes.配列形)
						{
							il.EmitCall(ArrayGetByIndexMethod);
						}
						else if (HasPluginMapping(process))
						{
							// The indexer getter is found on GenericsTemplate and then bound to
							// the constructed type with TypeBuilder.GetMethod.
							var methodInfo = TypeBuilder.GetMethod(process, FindIndexerProperty(arrayPType.GenericsTemplate, new Type[] { indexType })!.GetGetMethod()!)!;

							il.Emit(OpCodes.Callvirt, methodInfo);
							// When the getter returns a generic parameter, the real type is the
							// process's type argument at that position; a getter returning T at
							// position 0 on a type constructed with int compares int against
							// elementType.
							int genericInd = methodInfo.ReturnType.IsGenericParameter ? methodInfo.ReturnType.GenericParameterPosition : -1;
							if ((genericInd < 0 ? methodInfo.ReturnType : process.GenericTypeArguments[genericInd]) != elementType)
							{
								EmitConvertType(il, elementType, methodInfo.ReturnType);
							}
						}
						else
						{
							var methodInfo = FindIndexerProperty(process, new Type[] { indexType })!.GetGetMethod()!;
							il.Emit(OpCodes.Callvirt, methodInfo);
							if (methodInfo.ReturnType != elementType)
							{
								EmitConvertType(il, elementType, methodInfo.ReturnType);
							}
						}
					}
					return true;
				}
				var indexType2 = index.GetPType();
				// For targets that are not arrays, the type is asked for an indexer that accepts
				// the index's PType. Only plugin and managed indexer infos resolve to a
				// PropertyInfo.
				if (type != null && type.TryGetIndexerInfo(new PType[] { indexType2 }, out var indexerInfo) && ResolveIndexerProperty(indexerInfo) is PropertyInfo pro)
				{
					var method = pro!.GetGetMethod()!;

					EmitValueAs(il, target, type, scope);

					// インデックスは複数あってもよい
					var indexes = pro.GetIndexParameters();
					// The same single index phrase is emitted once for each index parameter of the
					// property.
					for (int j = 0; j < indexes.Length; j++)
					{
						EmitPhraseWithType(il, index, indexes[j].ParameterType, scope);
					}

					il.Emit(OpCodes.Callvirt, method);

					// The result is converted to the indexer's declared value type when the
					// getter's CLR return type differs.
					Type typ = GetSystemType(indexerInfo.ValueType);
					if (method.ReturnType != typ)
					{
						EmitConvertType(il, typ, method.ReturnType);
					}
					return true;
				}
			}
			// This point is reached when the target has no PType, or no array or indexer path
			// applied.
			if (index is ComplementContainer)
			{
				this.ReportCompileError(BuildStrings.aeh(), target.ActualText + BuildStrings.aei(), scope, target.Range);
				return false;
			}
			// For a dynamic multi-index read, the target is loaded as 配列形 and the indices go to
			// the same helper used for non-native arrays.
			if (index is カンマ列挙句 komma列挙句2)
			{
				this.EmitPhraseIfTyped(il, target, WKTypes.配列形, scope);
				IPhrase[] phrases2 = komma列挙句2.GetElements();
				this.EmitPhraseArray(il, phrases2, ilMode, scope);
				il.EmitCall(ArrayGetByIndicesMethod);
			}
			else
			{
				// For a dynamic single-index read, the target, the index and the ilMode flag are
				// pushed in that order for QualetroGetValueMethod. Its result is then converted to
				// the requested valueType.
				EmitPhraseOrThrow(il, target, scope);

				this.EmitPhraseOrThrow(il, index, scope);
				ILLoadType(il, ilMode);
				il.EmitCall(QualetroGetValueMethod);

				var objType = this.GetSystemType(valueType);
				var convMethodType = QualetroGetValueMethod.ReturnType;
				if (convMethodType != objType)
				{
					EmitConvertType(il, objType, convMethodType);
				}
			}

			return true;
		}

		/// <summary>
		/// ドットネット型の情報を置き換える関数
		/// </summary>
		private PropertyInfo? ResolveIndexerProperty(IPIndexerInfo info)
		{
			// Any other indexer info kind gives null, so the caller's pattern match fails and
			// emission falls through to the dynamic paths.
			if (info is PPropertyInfoPlugin propertyInfoPlugin)
			{
				return propertyInfoPlugin.PropertyInfo;
			}
			if (info is PPropertyInfoManaged propertyInfoManaged)
			{
				return propertyInfoManaged.PropertyInfo;
			}

			return null;
		}

		/// <summary>
		/// インデクサー・プロパティ、IndexerPropertyを名前・型で取得
		/// </summary>
		private PropertyInfo? FindIndexerProperty(Type type, Type[] indexerType)
		{
			// Searches under the fixed indexer name returned by BuildStrings.zk.
			return FindIndexerPropertyByName(BuildStrings.zk(), type, indexerType);
		}

		/// <summary>
		/// インデクサー・プロパティ、IndexerPropertyを名前・型で取得
		/// </summary>
		private static PropertyInfo? FindIndexerPropertyByName(string name, Type type, Type[] indexerType)
		{
			PropertyInfo? propertyInfo = null;

			var propertys = type.GetProperties();
			foreach (var item in propertys)
			{
				if (item.Name != name) { continue; }
				var plist = item.GetIndexParameters();
				// del counts the index parameters still unmatched, and a property is accepted only
				// when it reaches 0. Item(int) with {int} goes from 1 to 0 and matches, but
				// Item(long) with {int} stays at 1, because reflection does not treat long as
				// assignable from int.
				int del = plist.Length;
				// Only the first min(parameter count, supplied count) positions are compared. A
				// property with more parameters than the supplied types can never reach 0, while
				// extra supplied types are ignored.
				for (int i = 0; i < plist.Length && i < indexerType.Length; i++)
				{
					if (plist[i].ParameterType.IsAssignableFrom(indexerType[i]))
					{
						del--;
					}
				}

				if (del == 0)
				{
					propertyInfo = item;
					// The first qualifying property in GetProperties order wins.
					break;
				}
			}

			return propertyInfo;
		}

		private bool EmitOrdinalVerbPhrase(ILGenerator il, IPhrase phrase, BlockContext scope)
		{
			var method = (phrase as OrdinalVerbPhrase)!;
			// The phrase is passed to MakeCode as both the call and the expression.
			return this.MakeCode(il, method, method, scope, false);
		}

		private bool EmitOrdinalPhrase(ILGenerator il, IPhrase phrase, BlockContext scope)
		{
			// An ordinal phrase compiles to nothing but its Index expression.
			var op = (phrase as 序数詞句)!.Index;
			EmitPhraseOrThrow(il, op, scope);

			return true;
		}

		private bool EmitComplementBasePhrase(ILGenerator il, IPhrase phrase, BlockContext scope)
		{
			var method = (phrase as ComplementBaseNounPhrase)!;
			return this.MakeCode(il, method, method, scope, false);
		}

		private bool EmitFormerThenValue(ILGenerator il, IPhrase phrase, BlockContext scope)
		{
			// The compound expression is stored in a temp first; NullPhrase.Instance is then
			// emitted and converted to this phrase's PType.
			this.EmitStoredCompoundPhrase(il, phrase, scope);
			IPhrase paramSentence = NullPhrase.Instance;
			EmitPhraseAsPType(il, paramSentence, phrase.GetPType(), scope);
			return true;
		}

		private bool EmitMultipleParticleArray(ILGenerator il, IPhrase phrase, BlockContext scope)
		{
			var mulPhrase = (phrase as MultipleParticleDummyPhrase)!;
			// Each sub-phrase is boxed into an object[], and that array is passed to the 配列
			// constructor.
			this.EmitTypedArgumentArray(il, scope, mulPhrase.Phrases, WKTypes.Object);
			var ctr = WKTypes.配列.GetConstructor(new[] { WKTypes.ArrayObject })!;
			il.Emit(OpCodes.Newobj, ctr);
			return true;
		}

		private void EmitStoredCompoundPhrase(ILGenerator il, IPhrase phrase, BlockContext scope)
		{
			var ore = new LocalHolder();
			var pre = (phrase as 複文句)!;
			// The expression is evaluated before its temp local is declared, using the type
			// GetPhraseType gives. It is stored immediately, so nothing else can sit above it on
			// the stack.
			EmitPhraseOrThrow(il, pre.Expression, scope);
			var type = this.GetPhraseType(pre.Expression, scope);
			ore.Local = scope.DefineTempLocal(il, type);
			il.Emit(OpCodes.Stloc, ore.Local);
			// Registers a loader for this local on the scope, so later emission can read the
			// stored value.
			scope.SetOwner(ore.EmitLoadFourthLocal);
		}

		private bool EmitDefaultPhrase(ILGenerator il, IPhrase phrase, BlockContext scope)
		{
			return this.EmitStaticCall(il, phrase, null, scope);
		}

		private bool EmitStaticCall(ILGenerator il, IPhrase phrase, PType? valueType, BlockContext scope)
		{
			StaticCallExpression method = (phrase as StaticCallExpression)!;
			bool result = false;

			手順定義 procedure = method.MethodInfo;
			// The special paths return false once they have emitted code. When a fast path
			// declines, for example Addition with a boolean left operand, the switch breaks and a
			// normal call is emitted.
			if (procedure is 外部手順定義 メソッド情報)
			{
				switch (メソッド情報.SpecialType)
				{
					case SpecialMethods.Extract:
						MakeArrayCallRaggedArrayIL(il, method, scope);
						return false;
					case SpecialMethods.Increase:
						if (FastMakeCode(il, method, scope, true))
						{
							return false;
						}
						break;
					case SpecialMethods.Decrease:
						if (FastMakeCode(il, method, scope, false))
						{
							return false;
						}
						break;
					case SpecialMethods.Addition:
						if (EmitOperatorCall(il, OperatorTypes.Plus, method, scope))
						{
							return false;
						}
						break;
					case SpecialMethods.Subtraction:
						if (EmitOperatorCall(il, OperatorTypes.Minus, method, scope))
						{
							return false;
						}
						break;
					case SpecialMethods.Multiply:
						if (EmitOperatorCall(il, OperatorTypes.Multiply, method, scope))
						{
							return false;
						}
						break;
					case SpecialMethods.Division:
						if (this.EmitOperatorCall(il, OperatorTypes.Divide, method, scope))
						{
							return false;
						}
						break;
				}

				bool isReceiver = true;
				if ((メソッド情報.MethodInfo.Attributes & MethodAttributes.Private) == MethodAttributes.Private)
				{
					// 汎用型向けにプライベートメソッドは探さない
					isReceiver = false;
				}
				else if (メソッド情報.DeclaringType!.IsWarpperType)
				{
					// ラッパー型にもアクセスしなくてよい
					isReceiver = false;
				}

				if (isReceiver)
				{
					result = EmitProcedureCall(il, method, valueType, scope);
				}
				else
				{
					// Calls that skip receiver lookup go through MakeCode, and a successful result
					// is then adapted with the declared ReturnValueType.
					result = MakeCode(il, method, method.Expression, scope, false);

					if (result)
					{
						EmitPluginType(il, メソッド情報.ReturnValueType, true);
					}
				}
			}
			else
			{
				result = EmitProcedureCall(il, method, valueType, scope);
			}

			return result;
		}

		private bool EmitOperatorCall(ILGenerator il, OperatorTypes operatorType, StaticCallExpression call, BlockContext scope)
		{
			var ore = new OperatorContext();
			ore.Compiler = this;
			ore.Generator = il;
			ore.Scope = scope;
			ore.Operator = operatorType;

			IPrototypeExpression pEpr = call.Expression;
			実補語定義? complement;
			// Operands are chosen by particle: へ/を for Plus and Multiply, から/を for Minus, and を/で
			// for Divide. The complement looked up is the one that carries the right operand.
			if (ore.Operator == OperatorTypes.Plus || ore.Operator == OperatorTypes.Multiply)
			{
				pEpr.TryGetPhrase(PParticle.へ, out ore.Left);
				pEpr.TryGetPhrase(PParticle.を, out ore.Right);
				complement = call.MethodInfo.FindComplement(PParticle.を) as 実補語定義;
			}
			else if (ore.Operator == OperatorTypes.Minus)
			{
				pEpr.TryGetPhrase(PParticle.から, out ore.Left);
				pEpr.TryGetPhrase(PParticle.を, out ore.Right);
				complement = call.MethodInfo.FindComplement(PParticle.を) as 実補語定義;
			}
			else if (ore.Operator == OperatorTypes.Divide)
			{
				pEpr.TryGetPhrase(PParticle.を, out ore.Left);
				pEpr.TryGetPhrase(PParticle.で, out ore.Right);
				complement = call.MethodInfo.FindComplement(PParticle.で) as 実補語定義;
			}
			else
			{
				return false;
			}

			// If a required right operand is missing, the sentence's Former phrase is used, or
			// NullPhrase.Instance when there is none.
			if (complement != null && complement.IsEssential && ore.Right == null)
			{
				ore.Right = pEpr is Sentence sentence && sentence.Former != null ? sentence.Former : NullPhrase.Instance;
			}

			var lType = ore.Left.GetPType();
			// A boolean left operand is never handled here, so the caller falls back to a normal
			// method call.
			if (lType != null && lType.PrimitiveType == PPrimitiveType.真偽値)
			{
				return false;
			}

			var rType = ore.Right.GetPType();

			// The inline operator is emitted only when both sides are numeric and the right
			// operand is number-assignable to the left. ore.EmitOperator is supplied as the
			// callback to EmitPhrase.
			if (lType != null && lType.IsNumberType && rType != null && rType.IsNumberType && PType.IsNumberAssignable(lType, rType))
			{
				EmitPhrase(ore.Generator, ore.Left, ore.EmitOperator, ore.Scope);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns meth.HasReturnValue after emitting the whole call sequence, including any
		/// conversion and by-ref write-backs.
		/// </summary>
		private bool EmitProcedureCall(ILGenerator il, ProcedureCallExpression call, PType? valueType, BlockContext scope)
		{
			手順定義 meth = call.MethodInfo;
			IPrototypeExpression pe = call.Expression;
			// When no valueType is given, the call's own PType sets the CLR type that the return
			// value is converted to.
			if (valueType == null) valueType = call.GetPType();
			Type retType = GetSystemType(valueType);

			Sentence? baseSentence = ((IProcedurePrototype)pe).BaseSentence;
			bool hasFormer = baseSentence != null && baseSentence.Former != null;
			// The preceding compound phrase is evaluated and stored before any receiver or
			// argument, so it runs first.
			if (hasFormer)
			{
				this.EmitStoredCompoundPhrase(il, baseSentence!.Former!, scope);
			}

			MarkSequencePoint(il, scope, call, false);

			bool needSelfWarping = false;
			IPhrase? rec;
			if (pe is IReceiverExpression ire)
			{
				rec = ire.Receiver;
			}
			else
			{
				rec = null;
			}

			// With no explicit receiver, it is taken from the phrase bound to the self
			// complement's particle. Ordinal and attributive forms unwrap to their receiver
			// phrase. If there is no such phrase but a Former exists, the instance is later built
			// from NullPhrase.Instance.
			if (rec == null)
			{
				if (meth.レシーバ補語 is ISelfComplement iwc)
				{
					if (pe.TryGetPhrase(((実補語定義型)iwc).Particle, out rec))
					{
						if (iwc is SelfOrdinalComplement soc && rec is 主序数詞句 soph)
						{
							rec = soph.ReceiverPhrase;
						}
						else if (iwc is SelfAttributiveIndicatorComplement saic && rec is ObjectAccessPhrase oap)
						{
							rec = oap.ReceiverPhrase;
						}
					}
					else if (hasFormer)
					{
						needSelfWarping = true;
					}
				}
			}

			if (meth is 外部手順定義 mi && rec != null)
			{
				var soDecl = GetSystemType(rec.GetPType()!);
				var miDecl = mi.MethodInfo.DeclaringType!;
				// This runs when the method's generic declaring type shares a definition with the
				// receiver's type but is not assignable from it, meaning different type arguments.
				if (miDecl.IsGenericType && soDecl.IsGenericType && !miDecl.IsAssignableFrom(soDecl) && miDecl.GetGenericTypeDefinition() == soDecl.GetGenericTypeDefinition())
				{
					PType back = PluginManager.GetProduireType(soDecl);

					// The method is remapped by position: the method at index 3 of its declaring
					// type's Methods becomes element 3 of the receiver type's Methods.
					int count = 0;
					foreach (手順定義 mic in mi.DeclaringType!.Methods)
					{
						if ((外部手順定義)mic == mi)
						{
							meth = ((List<手順定義>)back.Methods)[count];
							break;
						}
						count++;
					}
				}
			}

			var priComplement = meth.Complements;
			EmitNode?[]? varStoreHelpers = null;

			// First pass: by-ref storage is pre-evaluated for each real complement with a phrase.
			// The helper array is allocated only when needed and indexed by complement position so
			// the second pass can find each entry.
			for (int j = 0; j < priComplement.Length; j++)
			{
				var parInfo = priComplement[j];

				if (parInfo is ISelfComplement) { continue; }
				if (parInfo is 実補語定義 実補語定義)
				{
					if (pe.TryGetPhrase(実補語定義.Particle, out var ph))
					{
						var b = this.MakeCodeLoadArgumentData(il, ph, 実補語定義.ManagedValueType, 実補語定義.IsByRef, false, scope);
						if (b != null)
						{
							varStoreHelpers ??= new EmitNode?[priComplement.Length];
							varStoreHelpers[j] = b;
						}
					}
				}
			}

			if (varStoreHelpers != null)
			{
				// The pre-evaluated storage code is emitted before the instance and arguments are
				// pushed.
				MakeCode(il, varStoreHelpers!, scope);
			}

			var declType = meth.DeclaringType!;
			MethodInfo? methodInfo = meth switch
			{
				外部手順定義 pmi => pmi.MethodInfo,
				Procedure pm => GetProcedureMethod(pm),
				ドットネット手順定義 ep => ep.MethodInfo,
				_ => null,
			};

			// An instance is loaded in one of four ways: this (or the closure field inside a
			// GenericContext) for the current procedure type, a static reference for a global
			// class, the receiver phrase, or a value built from NullPhrase. If none applies, an
			// error is reported and no instance is pushed.
			if (!methodInfo!.IsStatic)
			{
				if (rec == null && declType.IsAssignable(scope.GetProcedureType()))
				{
					var ba = ((DelegatingContext)scope).FindAncestor<GenericContext>();
					if (ba != null)
					{
						il.Emit(OpCodes.Ldarg_0);
						il.Emit(OpCodes.Ldfld, ba.ClosureField);
					}
					else
					{
						il.Emit(OpCodes.Ldarg_0);
					}
				}
				else if (declType.IsGlobalClass)
				{
					EmitStaticReference(il, declType);
				}
				else if (rec != null)
				{
					if (declType is PTypePlugin pt)
					{
						EmitValueAs(il, rec, pt, scope);
					}
					else
					{
						EmitPhraseAsPType(il, rec, declType, scope);
					}
				}
				else if (needSelfWarping)
				{
					EmitValueAs(il, NullPhrase.Instance, declType, scope);
				}
				else
				{
					ReportCompileError(BuildStrings.aej(), BuildStrings.aek(), scope, call.Range);
				}
			}

			// Second pass: one value per parameter is pushed in declaration order, so stack order
			// matches the CLR signature. Self complements of other phrase shapes push nothing
			// here, because the check below excludes ISelfComplement.
			for (int j = 0; j < priComplement.Length; j++)
			{
				var pci = priComplement[j];
				if (pci is PScopeParameter)
				{
					EmitClosureScope(il, (DelegatingContext)scope);
				}
				else if (pci is IreHostParameter)
				{
					il.Emit(OpCodes.Ldsfld, HostField);
				}
				else if (pci is RevisionParameter)
				{
					ILUtils.EmitFastInt(il, scope.GetSourceFile().IreRevision);
				}
				else if (pci is ISimpleComplement sci)
				{
					pe.TryGetPhrase(sci, out IPhrase phrase);
					if (sci.ParameterPType != null)
					{
						EmitPhraseAsPType(il, phrase, sci.ParameterPType, scope);
					}
					else
					{
						EmitPhraseWithType(il, phrase, sci.ParameterType, scope);
					}
				}
				else if (pci is ISelfComplement selfComplement && pe.TryGetPhrase(selfComplement, out var sp))
				{
					if (pci is SelfOrdinalComplement soc && sp is 主序数詞句 soph)
					{
						EmitPhraseWithType(il, soph.Index, soc.ManagedValueType, scope);
						continue;
					}
					else if (pci is SelfAttributiveIndicatorComplement saic && sp is ObjectAccessPhrase oap)
					{
						EmitPhraseWithType(il, oap.MemberPhrase, saic.ManagedValueType, scope);
						continue;
					}
				}

				if (pci is 実補語定義 実補語定義 && pci is not ISelfComplement)
				{
					// A missing argument, or a null phrase for an optional complement, is filled
					// in. It becomes the Former-based value for a required complement, the default
					// value or zero for value types, and null otherwise.
					if (pe.TryGetPhrase(実補語定義.Particle, out var ph) == false || (実補語定義.IsEssential == false && ph == null))
					{
						var ca = 実補語定義.ManagedValueType;
						if (hasFormer && 実補語定義.IsEssential)
						{
							IPhrase paramSentence = NullPhrase.Instance;
							EmitUnwrappedPhraseAs(il, paramSentence, 実補語定義.ManagedValueType, scope);
						}
						else if (ca?.IsValueType ?? false)
						{
							var rc = 実補語定義.GetDefaultValue();
							if (rc != null)
							{
								ILLoadType(il, rc);
							}
							else
							{
								if (EmitPrimitiveConstant(il, ca, 0d) == false)
								{
									// Ldc_I4_0 is used when EmitPrimitiveConstant cannot produce a
									// zero constant for the value type.
									il.Emit(OpCodes.Ldc_I4_0);
								}
							}
						}
						else
						{
							il.Emit(OpCodes.Ldnull);
						}
					}
					else
					{
						if (varStoreHelpers != null && varStoreHelpers[j] != null)
						{
							var b = varStoreHelpers[j]!;
							if (b is LocalNode cn)
							{
								// By-ref parameters receive the address of the pre-evaluated
								// storage, and all others receive its value.
								if (実補語定義.IsByRef)
								{
									il.Emit(OpCodes.Ldloca, cn.Local);
								}
								else
								{
									il.Emit(OpCodes.Ldloc, cn.Local);
								}
							}
							else if (b is FieldNode cp)
							{
								il.Emit(OpCodes.Ldarg_0);
								if (実補語定義.IsByRef)
								{
									il.Emit(OpCodes.Ldflda, cp.Field);
								}
								else
								{
									il.Emit(OpCodes.Ldfld, cp.Field);
								}
							}
							else if (b is ArgumentNode co)
							{
								// An argument that is already by-ref is loaded as is, which passes
								// the existing pointer through instead of taking the address of
								// the pointer.
								if (実補語定義.IsByRef && !co.Argument.IsByRef)
								{
									il.Emit(OpCodes.Ldarga, co.Index);
								}
								else
								{
									ArgumentEmitter.IlArg(il, co.Index);
								}
							}
						}
						else if (実補語定義 is 外部実補語定義)
						{
							// External complements convert to ManagedValueType, while the rest
							// resolve the CLR type from ParamType.
							EmitUnwrappedPhraseAs(il, ph!, 実補語定義.ManagedValueType, scope);
						}
						else
						{
							EmitUnwrappedPhraseAs(il, ph!, GetSystemType(実補語定義.ParamType), scope);
						}
					}
				}
			}

			if (meth is Procedure && (meth as Procedure)!.Kind == Procedure.ProcedureKinds.EventHandle)
			{
				// Event-handler procedures take two extra arguments after the complements, and
				// both are passed as null.
				il.Emit(OpCodes.Ldnull);
				il.Emit(OpCodes.Ldnull);
			}

			if (rec != null)
			{
				Type iJap = this.GetSystemType(rec.GetPType()!);
				// Calls with a receiver go through EmitMethodCall with the receiver's CLR type,
				// and the rest are emitted directly.
				EmitMethodCall(il, iJap, methodInfo!);
			}
			else
			{
				il.EmitCall(methodInfo!);
			}

			if (meth.HasReturnValue)
			{
				if (retType != methodInfo!.ReturnType)
				{
					EmitConvertType(il, retType, methodInfo.ReturnType);
				}

				//否定なら取り出して否定させる
				if (retType == WKTypes.Boolean && (pe as IVerbTokenOwner)!.動詞字句.IsNegative)
				{
					// Negation compares with 0, so true (1) becomes 0 and false (0) becomes 1.
					il.Emit(OpCodes.Ldc_I4_0);
					il.Emit(OpCodes.Ceq);
				}

				if (varStoreHelpers != null)
				{
					// The return value is parked in a new local so that by-ref write-backs can
					// run, then reloaded so it ends up on top of the stack.
					var v = il.DeclareLocal(retType);
					il.Emit(OpCodes.Stloc, v);
					EmitWriteBacks(il, scope, varStoreHelpers!);
					il.Emit(OpCodes.Ldloc, v);
				}
			}
			else
			{
				if (varStoreHelpers != null)
				{
					EmitWriteBacks(il, scope, varStoreHelpers!);
				}
			}

			return meth.HasReturnValue;
		}
	}
}
