/*
 * Compiles script statements into IL and coerces each phrase's value to the managed type the
 * consumer expects. EmitStatements walks a statement list and hands each statement to a registered
 * statement emitter or, failing that, a phrase emitter, then stores or pops any value left behind.
 * EmitPhraseWithType is the central coercion routine: it unwraps the phrase, compares its managed
 * type with the target (consulting pluginTypeMap through IsAssignableToMapped) and picks a
 * literal, enum, array, string, type-name, target, by-ref or general path. The static helpers
 * below it emit the actual boxes, casts, converter calls and constructors, caching reflected
 * generic methods and constructors per type in static dictionaries.
 */
using a;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using Torbetix.CoreLibrary;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System.Security.Cryptography;

namespace Torbetix.Compiler
{
	using App.Cli;

	public sealed partial class ScriptFullCompiler
	{
		/// <exception cref="InvalidOperationException" />
		internal void EmitStatements(ILGenerator il, StatementCollection statements, BlockContext context)
		{
			// The flag is reset so a terminator from an earlier list on the same context cannot
			// suppress this one; once any statement sets it, the remaining statements are skipped.
			context.IsTerminated = false;
			for (int i = 0; i < statements.Count; ++i)
			{
				IStatement statement = statements[i];
				if (context.IsTerminated) break;
				// Whitespace and newlines, period tokens, block-end statements and annotation
				// statements produce no IL.
				if (!PPhrase.IsWhiteSpaceNewLine(statement) && !(statement is 句点字句) && !(statement is ブロック終了文) && !(statement is アノテーション文))
				{
					#region Statement
					// Statement emitters take priority; the phrase table is consulted only when no
					// statement emitter is registered for the phrase type, and a type found in
					// neither table raises InvalidOperationException carrying the statement text.
					if (procedureSteps.TryGetValue(statement.PhraseType, out StatementEmitter statementEmitter))
					{
						statementEmitter(il, statement, context);
					}
					#endregion
					else
					{
						#region 句
						if (!expressionSteps.TryGetValue(statement.PhraseType, out PhraseEmitter phraseEmitter))
						{
							throw new InvalidOperationException("\"" + statement.Text + "\"が識別できないエラー");
						}
						else
						{
							// The phrase emitter reports whether it left a value on the evaluation
							// stack.
							Boolean hasValue = phraseEmitter(il, statement as IPhrase, context);
							if (hasValue)
							{
								// A value referred to by a later phrase is kept in a temporary
								// local, and a reload callback is handed to the context through
								// SetOwner; any other value is popped so the stack stays balanced
								// between statements.
								if (statement is IItReferedPhrase itPhrase && itPhrase.IsRefered)
								{
									var id = new LocalHolder();
									Type type = GetSystemType((statement as IPhrase).GetPType());
									id.Local = context.DefineTempLocal(il, type);
									il.Emit(OpCodes.Stloc, id.Local);
									context.SetOwner(new EmitCallback(id.EmitLoadFourthLocal));
								}
								else
								{
									il.Emit(OpCodes.Pop);
								}
							}
						}
						#endregion
					}
				}
			}
		}

		/// <summary>
		/// Walks nested containers recursively; only iteration phrases emit IL here, and every
		/// other phrase kind is skipped.
		/// </summary>
		private void EmitContainerStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			if (!(statement is PhraseContainer statements)) return;
			foreach (IPhrase phrase in statements.Phrases)
			{
				if (phrase is 反復句)
				{
					EmitIterationToLocal(il, phrase, context);
				}
				else if (phrase is PhraseContainer)
				{
					EmitContainerStatement(il, (IStatement)(phrase as PhraseContainer), context);
				}
			}
		}

		/// <summary>
		/// Only local variables emit IL. A reference-typed local gets an explicit null store, while
		/// value types keep their default and array or dictionary types receive no store here.
		/// </summary>
		private void EmitVariableDeclaration(ILGenerator il, IStatement statement, BlockContext context)
		{
			変数宣言句 phrase = statement as 変数宣言句;
			PVariable pvar = phrase.Variable;
			if (pvar is PLocalVariable)
			{
				#region 変数代入>>宣言
				LocalBuilder loc = EmitLocalDeclaration(il, phrase, context);
				PType val_type = phrase.Variable.ValueType;
				if (!IsArrayOrDictionaryType(val_type))
				{
					Type t = GetSystemType(val_type);
					if (!t.IsValueType)
					{
						il.Emit(OpCodes.Ldnull);
						il.Emit(OpCodes.Stloc, loc);
					}
				}
				#endregion
			}
		}

		private void EmitBlockStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			ブロック句 phrase = statement as ブロック句;
			// The block's statements are emitted under an InlineBlockContext that wraps the
			// current context, so EmitStatements resets termination on the new context rather than
			// the outer one.
			var id = new InlineBlockContext(context);
			EmitStatements(il, phrase.Statements, id);
		}

		/// <summary>
		/// A null type yields false.
		/// </summary>
		private static Boolean IsArrayOrDictionaryType(PType type)
		{
			return type != null && (type is PTypeArray || type.ManagedType == WKTypes.配列 || type.ManagedType == WKTypes.辞書);
		}

		private void EmitUnwrappedPhraseAs(ILGenerator il, IPhrase phrase, Type targetType, BlockContext context)
		{
			// For an ordinal phrase only its Index is converted and emitted; the receiver is
			// dropped.
			if (phrase.PhraseType == PhraseTypes.序数詞句)
			{
				phrase = (phrase as 序数詞句).Index;
			}
			this.EmitPhraseWithType(il, phrase, targetType, context);
		}

		private void EmitPhraseAsPType(ILGenerator il, IPhrase phrase, PType targetType, BlockContext context)
		{
			// With no target type the phrase is emitted unchanged.
			if (targetType == null)
			{
				EmitPhraseOrThrow(il, phrase, context);
				return;
			}

			Type managedType = GetSystemType(targetType);
			this.EmitPhraseWithType(il, phrase, managedType, context);
		}

		private void EmitPhraseWithType(ILGenerator il, IPhrase phrase, Type targetType, BlockContext context)
		{
			// GetActual unwraps the phrase; a null result pushes null and stops.
			phrase = PPhrase.GetActual(phrase);
			if (phrase == null)
			{
				EmitNullPush(il);
				return;
			}

			// A generic parameter has no concrete type to convert to at compile time, so the value
			// is pushed unchanged.
			if (targetType == null || targetType.IsGenericParameter)
			{
				EmitPhraseOrThrow(il, phrase, context);
				return;
			}

			PType phrasePType = phrase.GetPType();
			Type phraseManagedType = this.GetPhraseType(phrase, context);
			// True when the phrase's type is not assignable to the target, allowing for plugin
			// mappings; later branches use it to decide whether a conversion is emitted, and the
			// array path recomputes it.
			Boolean stackIsBreak = !this.IsAssignableToMapped(targetType, phraseManagedType);

			if (phrase is 数値字句 numeric)
			{
				#region NumericPhrase
				this.EmitNumericLiteralAs(il, numeric, targetType, 0, context);
				return;
				#endregion
			}

			#region Enum
			// Enum handling applies only to enum targets that are not plugin-mapped.
			if (!this.HasPluginMapping(targetType) && targetType.IsEnum)
			{
				Type valueType = PConverter.GetEnumType(targetType);

				// An enum member name is resolved at compile time with Enum.Parse; on failure a
				// compile error is reported and 0 is emitted so emission can carry on.
				if (phrase is 列挙体名字句 enumMemberPhrase)
				{
					#region EnumMemberPhrase
					Int32 value;
					try
					{
						value = (Int32)Enum.Parse(enumMemberPhrase.EnumPType.ManagedType, phrase.ActualText);
					}
					catch (ArgumentException e)
					{
						this.ReportCompileError(BuildStrings.abr(), e.Message, context, phrase.Range);
						// 便宜上のエラー復帰
						value = 0;
					}
					ILUtils.EmitFastInt(il, value);

					return;
					#endregion
				}

				if (phrase is IExpressionPhrase || phrase is TerminalToken || phrase is NullPhrase)
				{
					if (valueType != null)
					{
						// A member-name phrase is treated as constant text and converted at
						// compile time.
						if (phrase is メンバ名字句)
						{
							Int32 value;
							try
							{
								value = (Int32)PConverter.EnumFromString(targetType, phrase.ActualText);
							}
							catch (ProduireException e)
							{
								this.ReportCompileError(BuildStrings.abs(), e.Message, context, phrase.Range);
								// 便宜上のエラー復帰
								value = 0;
							}
							ILUtils.EmitFastInt(il, value);

							return;
						}

						// A phrase that already has the enum type, such as an enum variable, needs
						// no conversion.
						if (phraseManagedType == targetType)
						{
							#region 列挙体の変数など
							EmitPhraseOrThrow(il, phrase, context);
							return;
							#endregion
						}

						// Otherwise the conversion happens at runtime: the type token is pushed
						// first, then the phrase as a string, and the PConverter method consumes
						// both before the result is unboxed to the enum.
						EmitTypeToken(il, targetType);

						EmitPhraseWithType(il, phrase, WKTypes.String, context);
						il.Emit(OpCodes.Call, PConverterType.GetMethod(BuildStrings.abt()));
						il.Emit(OpCodes.Unbox_Any, targetType);
					}
					else
					{
						// Enum構造を持っていない型に列挙体が渡されようとしてるとき
						this.EmitPhraseWithType(il, phrase, WKTypes.Int, context);
					}
					return;
				}
				else
				{
					// Any other phrase kind has its literal text converted to the enum at compile
					// time, with the same 0 fallback on error.
					Int32 value;
					try
					{
						value = (Int32)PConverter.EnumFromString(targetType, phrase.ActualText);
					}
					catch (ProduireException e)
					{
						this.ReportCompileError(BuildStrings.abs(), e.Message, context, phrase.Range);
						// 便宜上のエラー復帰
						value = 0;
					}
					ILUtils.EmitFastInt(il, value);

					return;
				}
			}
			#endregion

			// For IEnumerable targets a conversion is emitted only when the phrase type is not
			// already assignable.
			if (targetType == typeof(IEnumerable))
			{
				EmitPhraseOrThrow(il, phrase, context);
				if (!targetType.IsAssignableFrom(phraseManagedType)) EmitConvertType(il, targetType, phraseManagedType);
			}
			else if (phrasePType is PTypeArray || (phrasePType != null && phrasePType.IsArray))
			{
				// Phrases whose script type is an array take this path; flag marks object and
				// object-array targets.
				配列句 array;
				Boolean flag;
				if (phrase is 配列句)
				{
					array = phrase as 配列句;
					flag = targetType == WKTypes.ArrayObject || targetType == WKTypes.Object;
					Type type = PTypeArray.GetElementType(targetType);
					// An empty array literal leaves the element array unbuilt unless the target is
					// an object, an object array or a managed array, because the parameterless constructor is chosen
					// further down.
					Boolean filled = array.ActualPhrases.Length == 0;
					if (!filled || flag || targetType.IsArray) this.EmitTypedArgumentArray(il, context, array.ActualPhrases, type);

					// A managed array target is satisfied by the element array itself, so no
					// further conversion is needed.
					if (targetType.IsArray)
					{
						#region 配列 as 実際の型
						stackIsBreak = false;
						#endregion
					}
					else if (!flag)
					{
						#region 明確な型

						Type type_real = targetType;
						// An abstract target cannot be constructed, so a concrete array type is
						// derived from the phrase's own array type: a variant element type gives a
						// variant array of the target's element type, anything else gives the flex
						// type.
						if (targetType.IsAbstract && phrasePType is PTypeArray pArray)
						{
							#region 配列型が指定されているパターン
							PTypeArray array2;
							if (PType.IsVariant(pArray.ElementPType))
							{
								array2 = PTypeArray.GetInstance(type, PTypeArray.ArrayKind.Variant);
							}
							else
							{
								array2 = PTypeArray.GetFlexType(pArray);
							}
							type_real = array2.ManagedType;
							#endregion
						}

						Type[] types;
						// The general 配列 built from object[] is the fallback for IProduireValue or
						// 配列 targets, IProduireValue elements, elements still being built as
						// TypeBuilder, or targets not assignable to 配列形; an object element type
						// also uses object[], and any other element type uses a typed array.
						if (targetType == WKTypes.IProduireValue || targetType == WKTypes.配列 || type == WKTypes.IProduireValue || type is TypeBuilder || !IsAssignableToMapped(WKTypes.配列形, targetType))
						{
							#region 配列として対応する
							type_real = WKTypes.配列;
							types = new Type[] { WKTypes.ArrayObject };
							#endregion
						}
						else if (type == WKTypes.Object)
						{
							#region Any
							types = new Type[] { WKTypes.ArrayObject };
							#endregion
						}
						else
						{
							#region 固定型
							types = new Type[] { type.MakeArrayType() };
							#endregion
						}
						// Example: a three-item literal for a typed collection builds the element
						// array and passes it to a one-argument constructor, but an empty literal
						// builds nothing and uses the parameterless constructor.
						if (filled)
						{
							#region Empty
							types = Type.EmptyTypes;
							#endregion
						}

						ConstructorInfo info_constructor_array;
						// A plugin-mapped type is treated as a generic instantiation, so the
						// constructor is found on its generic definition and bound through
						// TypeBuilder.GetConstructor.
						if (HasPluginMapping(type_real))
						{
							ConstructorInfo info;
							info = type_real.GetGenericTypeDefinition().GetConstructor(types);
							info_constructor_array = TypeBuilder.GetConstructor(type_real, info);
						}
						else
						{
							info_constructor_array = type_real.GetConstructor(types);
						}
						il.Emit(OpCodes.Newobj, info_constructor_array);

						// Recomputed against the type actually constructed, which may differ from
						// the target.
						stackIsBreak = !this.IsAssignableToMapped(targetType, type_real);
						#endregion
					}
					else if (targetType == WKTypes.Object)
					{
						#region Object[]に
						ConstructorInfo info_constructor_array = WKTypes.配列.GetConstructor(new Type[] { WKTypes.ArrayObject });
						il.Emit(OpCodes.Newobj, info_constructor_array);
						#endregion
					}
				}
				else
				{
					// A non-literal array phrase is pushed as is; only a plain object target
					// suppresses the conversion below.
					flag = targetType == WKTypes.Object;
					EmitPhraseOrThrow(il, phrase, context);
				}

				// A variant target is only wrapped, and only for typed phrases; any other target
				// is converted when its script type accepts the phrase's type, otherwise a compile
				// error is reported and no conversion is emitted.
				if (stackIsBreak)
				{
					if (PType.IsVariant(targetType))
					{
						if (this.IsTypedPhrase(phrase))
						{
							EmitValueConversion(il, phraseManagedType);
						}
					}
					else if (!flag)
					{
						if (this.ResolvePType(targetType).CanConvertFrom(phrasePType))
						{
							EmitConvertType(il, targetType, phraseManagedType);
						}
						else
						{
							this.ReportCompileError(BuildStrings.abu(), PType.GetFriendlyName(phrase.GetPType()) + "の値は" + PType.GetFriendlyName(targetType) + "に変換できません", context, phrase.Range);
						}
					}
				}
			}
			else if (targetType.IsArray)
			{
				// A non-array value headed for a managed array: IProduireValue values use
				// EmitConvertType, and anything else is wrapped and then unwrapped to the array
				// type.
				EmitPhraseOrThrow(il, phrase, context);
				if (phraseManagedType != targetType)
				{
					if (WKTypes.IProduireValue.IsAssignableFrom(phraseManagedType))
					{
						EmitConvertType(il, targetType, phraseManagedType);
					}
					else
					{
						EmitValueConversion(il, phraseManagedType);
						EmitUnwrapValue(il, targetType);
					}
				}
			}
			else
			{
				// A plain value going to an IProduireValue target is handed entirely to
				// ILLoadType.
				if (!WKTypes.IProduireValue.IsAssignableFrom(phraseManagedType) && WKTypes.IProduireValue.IsAssignableFrom(targetType))
				{
					this.ILLoadType(il, phrase, targetType, context);
					return;
				}

				// A value-type target that the phrase is not assignable to is always converted
				// explicitly.
				if (targetType.IsValueType & stackIsBreak)
				{
					#region 値型
					EmitPhraseOrThrow(il, phrase, context);
					EmitConvertType(il, targetType, phraseManagedType);
					return;
					#endregion
				}

				// For string targets a 無字句 is pushed unchanged, an IProduireValue is unwrapped,
				// and any other value goes through EmitConvertType.
				if (targetType == WKTypes.String || targetType == typeof(PLiteral))
				{
					#region 文字列 or 文字列リテラルに変換する場合
					if (phrase is 無字句)
					{
						EmitPhraseOrThrow(il, phrase, context);
					}
					else if (phraseManagedType == WKTypes.IProduireValue)
					{
						this.EmitPhraseOrThrow(il, phrase, context);
						EmitUnwrapValue(il, targetType);
					}
					else
					{
						EmitPhraseOrThrow(il, phrase, context);
						EmitConvertType(il, targetType, phraseManagedType);
					}
					return;
					#endregion
				}

				if (targetType == typeof(PTypeName))
				{
					PhraseTypes type = phrase.PhraseType;
					if (type == PhraseTypes.ParameteredType)
					{
						#region 型表現
						ParameteredTypePhrase typePhrase = phrase as ParameteredTypePhrase;
						if (typePhrase.ParameterPhrase != null)
						{
							EmitPhraseInvocation(il, context, typePhrase.TypeToken, typePhrase.GetElements());
						}
						else
						{
							EmitTypeLoad(il, context, typePhrase.GetPType());
						}
						#endregion
					}
					else if (type == PhraseTypes.AttributedTypeName)
					{
						AttributedTypeNamePhrase attributedPhrase = phrase as AttributedTypeNamePhrase;
						EmitAttributedType(il, context, attributedPhrase);
					}
					else if (type == PhraseTypes.種類字句)
					{
						EmitTypeLoad(il, context, phrase.GetPType());
					}
					else
					{
						#region 普通の型・型PType
						// A type name that is not a type phrase is resolved at runtime from the
						// closure scope and the name text; the cast requires the context to be a
						// DelegatingContext.
						this.EmitClosureScope(il, (DelegatingContext)context);
						EmitPhraseWithType(il, phrase, WKTypes.String, context);
						il.Emit(OpCodes.Ldnull); // flag
						il.EmitCall(OpCodes.Call, ScopeInitNamedMethod, null);
						#endregion
					}

					return;
				}

				if (targetType == typeof(PTarget))
				{
					#region target系
					// Receiver then index (or member) are pushed in that order to fill the two
					// object parameters of the PTargetRuntime constructor.
					if (phrase is 主序数詞句 mainOrdinal)
					{
						this.EmitPhraseOrThrow(il, mainOrdinal.ReceiverPhrase, context);
						this.EmitPhraseOrThrow(il, mainOrdinal.Index, context);
					}
					else if (phrase is ObjectAccessPhrase access)
					{
						this.EmitPhraseOrThrow(il, access.ReceiverPhrase, context);
						this.EmitPhraseOrThrow(il, access.MemberPhrase, context);
					}

					il.Emit(OpCodes.Newobj, typeof(PTargetRuntime).GetConstructor(new Type[] { WKTypes.Object, WKTypes.Object }));
					return;
					#endregion
				}

				// Matches a by-reference parameter whose element type is the phrase's type; only
				// script argument variables are loaded through ArgumentEmitter.IlArg with their
				// index, and everything else is emitted as a plain value.
				if (targetType.IsByRef && phraseManagedType != null && targetType == phraseManagedType.MakeByRefType())
				{
					#region 参照呼び出しの引数
					if (phrase is IVariableToken token)
					{
						PVariable pvar = token.Variable;
						if (pvar is PArgVariable argVariable)
						{
							short index = context.FindArgument(argVariable);
							ArgumentEmitter.IlArg(il, index);
						}
						else
						{
							EmitPhraseOrThrow(il, phrase, context);
							return;
						}
					}
					else
					{
						EmitPhraseOrThrow(il, phrase, context);
						return;
					}
					#endregion
					return;
				}

				// A compile error is reported, with nothing emitted, only when neither side is
				// variant, the types are not assignable, the target cannot be parsed from a string
				// and the source is not an array form.
				if (!PType.IsVariant(phraseManagedType) && !PType.IsVariant(targetType) && !targetType.IsAssignableFrom(phraseManagedType) && !PConverter.CanConvertFromString(targetType) && !WKTypes.配列形.IsAssignableFrom(phraseManagedType))
				{
					this.ReportCompileError(BuildStrings.abw(), PType.GetFriendlyName(phrase.GetPType()) + "の値は" + PType.GetFriendlyName(targetType) + "に変換できません", context, phrase.Range);
					return;
				}

				// Constant-value names, and type tokens not assignable to the target, are pushed
				// and then parsed as text into the target type.
				if (phrase is 定数値名字句 || (phrase is 種類字句 && !targetType.IsAssignableFrom(phraseManagedType)))
				{
					EmitPhraseOrThrow(il, phrase, context);
					EmitParseString(il, targetType);
				}
				else
				{
					if (phrase is 主序数詞句 mainOrdinal2)
					{
						EmitOrdinalReceiver(il, context, mainOrdinal2);
					}
					else if (phrase is 序数詞句)
					{
						序数詞句 ord = phrase as 序数詞句;
						EmitPhraseOrThrow(il, ord.Index, context);
					}
					else
					{
						EmitPhraseOrThrow(il, phrase, context);
					}

					// Value types bound for object or an interface are boxed here and finished;
					// enums skip this and fall through.
					if (targetType == WKTypes.Object || targetType.IsInterface)
					{
						if (phraseManagedType.IsValueType && !phraseManagedType.IsEnum)
						{
							il.Emit(OpCodes.Box, phraseManagedType);
							return;
						}
					}

					// Further conversion is needed only when the types are not assignable and the
					// phrase is not 無字句.
					if (!targetType.IsAssignableFrom(phraseManagedType) && !(phrase is 無字句))
					{
						if (WKTypes.IProduireValue.IsAssignableFrom(phraseManagedType))
						{
							// A core value converts directly when the target is a value type or
							// the plugin manager has a converter for it.
							if (targetType.IsValueType || PluginManager.TryGetConverter(targetType, out _))
							{
								EmitConvertType(il, targetType, phraseManagedType);
								return;
							}
						}
						if (stackIsBreak)
						{
							// Enum型以外でのunboxingを実施
							if (phraseManagedType == WKTypes.IProduireValue)
							{
								EmitUnwrapValue(il, targetType);
							}
							else if (phraseManagedType == WKTypes.Object)
							{
								EmitConvertType(il, targetType, phraseManagedType);
							}
							else
							{
								EmitTypeCheckCast(il, targetType, phraseManagedType);
							}
						}
						else if (phrase is CreateObjectExpression && (phrase as CreateObjectExpression).CallExpr is DynamicCallExpression)
						{
							EmitConvertType(il, targetType, phraseManagedType);
						}
					}
				}
			}
		}

		private Boolean HasPluginMapping(Type type)
		{
			return this.pluginTypeMap.ContainsKey(type);
		}

		/// <summary>
		/// A mapped target compares the source's script type against the mapping; a mapped source
		/// (with a non-object target) compares the other way; otherwise reflection decides, so an
		/// object target always accepts.
		/// </summary>
		private Boolean IsAssignableToMapped(Type targetType, Type sourceType)
		{
			PType mappedTarget;
			if (this.pluginTypeMap.TryGetValue(targetType, out mappedTarget))
			{
				return this.ResolvePType(sourceType).IsAssignable(mappedTarget);
			}

			if (targetType != WKTypes.Object && this.pluginTypeMap.TryGetValue(sourceType, out PType pType))
			{
				return this.ResolvePType(targetType).IsAssignable(pType);
			}

			return targetType.IsAssignableFrom(sourceType);
		}

		/// <summary>
		/// Untyped phrases are pushed as is with no conversion.
		/// </summary>
		private void EmitPhraseIfTyped(ILGenerator il, IPhrase phrase, Type targetType, BlockContext context)
		{
			if (this.IsTypedPhrase(phrase))
			{
				this.EmitPhraseWithType(il, phrase, targetType, context);
			}
			else
			{
				EmitPhraseOrThrow(il, phrase, context);
			}
		}

		/// <summary>
		/// Loads the closure object through this method's argument 0: directly from the context's
		/// closure field when there is no GenericContext ancestor, otherwise first through that
		/// ancestor's closure field.
		/// </summary>
		private void EmitClosureScope(ILGenerator il, DelegatingContext context)
		{
			GenericContext scope = context.FindAncestor<GenericContext>();
			if (scope == null)
			{
				#region Current
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldfld, context.FindClosureField());
				#endregion
			}
			else
			{
				#region 親スコープ
				il.Emit(OpCodes.Ldarg_0);
				il.Emit(OpCodes.Ldfld, scope.ClosureField);
				il.Emit(OpCodes.Ldfld, context.FindClosureField());
				#endregion
			}
		}

		private void EmitBoxPType(ILGenerator il, PType type)
		{
			Type managedType = GetSystemType(type);
			EmitBoxIfValueType(il, managedType);
		}

		private static void EmitBoxIfValueType(ILGenerator il, Type type)
		{
			if (type.IsValueType)
			{
				il.Emit(OpCodes.Box, type);
			}
		}

		private static void EmitValueConversion(ILGenerator il, Type type)
		{
			#region GetDataObject<T>()
			// An object is already in the form this wrapping expects, so nothing is emitted;
			// IProduireValue uses the default converter, and any other type uses the generic
			// method instantiated for it.
			if (type == WKTypes.Object)
			{
				return;
			}
			else if (type == WKTypes.IProduireValue)
			{
				il.EmitCall(OpCodes.Call, ConverterDefaultMethod, null);
				return;
			}

			il.EmitCall(OpCodes.Call, GetGenericBoxMethod(type), null);
			#endregion
		}

		/// <summary>
		/// 指定された型同士に対して、トランスフォーマーが必要かどうか調べ、必要な場合はトランスフォーマーを適用する。
		/// </summary>
		private static void EmitConvertType(ILGenerator il, Type targetType, Type sourceType)
		{
			// The order of checks matters. Example: for Int32 to Double, once the earlier checks
			// do not match, IsWideningPrimitive holds and EmitUnboxOrCast emits conv.r8.
			if (targetType == WKTypes.Object)
			{
				if (sourceType.IsValueType)
				{
					EmitBoxIfValueType(il, sourceType);
				}
				return;
			}
			if (targetType == sourceType)
			{
				return;
			}

			// String sources use dedicated converters for Int32, Int64 and Double, and general
			// string parsing for every other target.
			if (sourceType == WKTypes.String)
			{
				#region CSharpValue >> string.*
				if (targetType == WKTypes.Int)
				{
					il.EmitCall(OpCodes.Call, ConverterStringLiteralMethod, null);
				}
				else if (targetType == WKTypes.Long)
				{
					il.EmitCall(OpCodes.Call, ConverterParseStringMethod, null);
				}
				else if (targetType == WKTypes.Double)
				{
					il.EmitCall(OpCodes.Call, ConverterFromStringMethod, null);
				}
				else
				{
					EmitParseString(il, targetType);
				}
				#endregion
				return;
			}
			if (targetType == WKTypes.String)
			{
				if (sourceType.IsValueType)
				{
					EmitBoxIfValueType(il, sourceType);
				}
				il.EmitCall(OpCodes.Call, ConverterToObjectMethod, null);
				return;
			}
			else if (WKTypes.IProduireValue.IsAssignableFrom(targetType))
			{
				EmitCoreValueConstruction(il, targetType, sourceType);
				return;
			}
			else if (targetType.IsAssignableFrom(sourceType))
			{
				if (sourceType.IsValueType)
				{
					EmitBoxIfValueType(il, sourceType);
				}
				return;
			}

			// A number-object source converts through its ToXxx method when one exists; otherwise
			// it falls through to the primitive and generic paths.
			if (WKTypes.数値.IsAssignableFrom(sourceType))
			{
				MethodInfo info = GetValueConversionMethod(sourceType, targetType);
				if (info != null)
				{
					ILUtils.EmitCall(il, info);
					return;
				}
			}

			if (IsWideningPrimitive(targetType, sourceType))
			{
				EmitUnboxOrCast(il, targetType, false);
			}
			else if (IsNumericPrimitive(targetType) && IsNumericPrimitive(sourceType))
			{
				EmitUnboxOrCast(il, targetType, false);
			}
			else if (IsNumericPrimitive(targetType) && sourceType == WKTypes.Char)
			{
				// Char to a number goes through text: the boxed char is converted to string and
				// then parsed by EmitTypeCheckCast into the numeric target.
				if (sourceType.IsValueType) EmitBoxIfValueType(il, sourceType);
				il.EmitCall(OpCodes.Call, ConverterToObjectMethod, null);
				EmitTypeCheckCast(il, targetType, WKTypes.String);
				return;
			}
			else
			{
				if (sourceType.IsValueType)
				{
					EmitBoxIfValueType(il, sourceType);
				}
				if (targetType == WKTypes.Int)
				{
					il.EmitCall(OpCodes.Call, ConverterToStringObjectMethod, null);
				}
				else if (targetType == WKTypes.Long)
				{
					il.EmitCall(OpCodes.Call, ConverterParseObjectMethod, null);
				}
				else
				{
					il.EmitCall(OpCodes.Call, GetGenericBoxMethod(targetType), null);
				}
			}
		}

		/// <summary>
		/// 開始型から型として変換する
		/// </summary>
		/// <param name="sourceType">開始型</param>
		/// <param name="targetType">対象型</param>
		/// <returns>対象型への変換メソッド</returns>
		private static MethodInfo GetValueConversionMethod(Type sourceType, Type targetType)
		{
			// Finds a parameterless ToXxx instance method on the source; it returns null for
			// unsupported targets or missing methods, and the caller then falls back.
			if (targetType == WKTypes.Int)
			{
				return sourceType.GetMethod("ToInt32", Type.EmptyTypes);
			}
			else if (targetType == WKTypes.Long)
			{
				return sourceType.GetMethod("ToInt64", Type.EmptyTypes);
			}
			else if (targetType == WKTypes.Float)
			{
				return sourceType.GetMethod("ToSingle", Type.EmptyTypes);
			}
			else if (targetType == WKTypes.Double)
			{
				return sourceType.GetMethod("ToDouble", Type.EmptyTypes);
			}
			else if (targetType == WKTypes.Decimal)
			{
				return sourceType.GetMethod("ToDecimal", Type.EmptyTypes);
			}

			return null;
		}

		/// <summary>
		/// 対象型から開始型として変換する
		/// </summary>
		/// <param name="targetType">開始型</param>
		/// <param name="sourceType">対象型</param>
		private static void EmitCoreValueConstruction(ILGenerator il, Type targetType, Type sourceType)
		{
			// Targets that are not IProduireValue emit nothing.
			if (!WKTypes.IProduireValue.IsAssignableFrom(targetType))
			{
				return;
			}

			// Each known core wrapper maps to a primitive; the value is first converted to that
			// primitive and then wrapped with the one-argument constructor. Example: target 整数
			// from String converts to Int32 and then calls new 整数(Int32).
			Type corrected;
			if (targetType == WKTypes.文字列)
			{
				corrected = WKTypes.String;
			}
			else if (targetType == typeof(CoreLibrary.真偽値))
			{
				corrected = WKTypes.Boolean;
			}
			else if (targetType == typeof(CoreLibrary.短整数))
			{
				corrected = WKTypes.Short;
			}
			else if (targetType == typeof(CoreLibrary.整数))
			{
				corrected = WKTypes.Int;
			}
			else if (targetType == typeof(CoreLibrary.長整数))
			{
				corrected = WKTypes.Long;
			}
			else if (targetType == typeof(CoreLibrary.浮動小数))
			{
				corrected = WKTypes.Float;
			}
			else if (targetType == typeof(CoreLibrary.倍浮動小数))
			{
				corrected = WKTypes.Double;
			}
			else if (targetType == typeof(CoreLibrary.固定小数))
			{
				corrected = WKTypes.Decimal;
			}
			else
			{
				if (targetType.IsAssignableFrom(sourceType))
				{
					#region そのまま
					if (sourceType.IsValueType && !targetType.IsValueType)
					{
						EmitBoxIfValueType(il, sourceType);
					}

					return;
					#endregion
				}

				if (targetType == WKTypes.数値)
				{
					#region 数値型
					EmitNumberValue(il, sourceType, !targetType.IsValueType);
					return;
					#endregion
				}
				else if (WKTypes.配列形.IsAssignableFrom(targetType))
				{
					#region 配列系
					// An array-form target prefers a static From(source) method, then a
					// constructor taking the source, and finally generic wrapping.
					MethodInfo method = targetType.GetMethod("From", new Type[] { sourceType });
					if (method != null)
					{
						il.Emit(OpCodes.Call, method);
						return;
					}
					else
					{
						// 後方互換
						ConstructorInfo info = targetType.GetConstructor(new Type[] { sourceType });
						if (info != null)
						{
							il.Emit(OpCodes.Newobj, info);
							return;
						}
						else
						{
							EmitValueConversion(il, targetType);
							return;
						}
					}
					#endregion
				}
				else
				{
					if (sourceType.IsValueType)
					{
						EmitBoxIfValueType(il, sourceType);
					}
					EmitValueConversion(il, targetType);
					return;
				}
			}
			EmitConvertType(il, corrected, sourceType);

			ConstructorInfo info_2 = GetCachedConstructor(targetType, corrected);
			il.Emit(OpCodes.Newobj, info_2);
		}

		/// <summary>
		/// Keyed by the target type alone, which holds here because each wrapper type always pairs
		/// with the same primitive; a missing constructor is cached as null too.
		/// </summary>
		private static ConstructorInfo GetCachedConstructor(Type type, Type argumentType)
		{
			ConstructorInfo info;
			if (!ConstructorCache.TryGetValue(type, out info))
			{
				info = type.GetConstructor(new Type[] { argumentType });
				ConstructorCache[type] = info;
			}
			return info;
		}

		private static Boolean IsWideningPrimitive(Type targetType, Type sourceType)
		{
			return (sourceType == WKTypes.Int && targetType == WKTypes.Long) ||
				(sourceType == WKTypes.Int && targetType == WKTypes.Double) ||
				(sourceType == WKTypes.Long && targetType == WKTypes.Double) ||
				(sourceType == WKTypes.Float && targetType == WKTypes.Double);
		}

		private static MethodInfo GetGenericBoxMethod(Type type)
		{
			#region CSharpValue.AsDataObject<T>()
			MethodInfo info;
			// Each generic instantiation is built once per type and reused from the cache.
			if (!ConvertMethodCache.TryGetValue(type, out info))
			{
				info = ConverterTypeFlagMethod.MakeGenericMethod(new Type[] { type });
				ConvertMethodCache[type] = info;
			}
			return info;
			#endregion
		}

		private static MethodInfo GetCachedGenericMethod(Type type)
		{
			MethodInfo info;
			if (!ParseMethodCache.TryGetValue(type, out info))
			{
				info = QualetroObjectInvokeMethod.MakeGenericMethod(new Type[] { type });
				ParseMethodCache[type] = info;
			}
			return info;
		}

		private void EmitPluginType(ILGenerator il, PType targetPType, Boolean unbox)
		{
			// A non-primitive plugin type is cast to its corresponding type, falling back to its
			// managed type; plugin and array types never unbox, so value types get conversion
			// opcodes instead.
			if (targetPType is PTypePlugin pType && !pType.IsPrimitive)
			{
				#region プラグインの型であるとき
				Type type = pType.CorrespondType;
				if (type == null)
				{
					type = pType.ManagedType;
				}
				EmitUnboxOrCast(il, type, false);
				return;
				#endregion
			}
			else if (targetPType is PTypeArray pArray)
			{
				#region 配列型であるとき
				Type type = this.GetArrayManagedType(pArray, false);
				EmitUnboxOrCast(il, type, false);
				return;
				#endregion
			}

			EmitUnboxOrCast(il, this.GetSystemType(targetPType), unbox);
		}

		private static void EmitTypeCheckCast(ILGenerator il, Type targetType, Type sourceType)
		{
			// String sources are parsed, value types bound for object are boxed, assignable types
			// need nothing, and any other reference-typed source holds a boxed value that is
			// unboxed.
			if (sourceType == WKTypes.String)
			{
				EmitParseString(il, targetType);
			}
			else if (targetType == WKTypes.Object && sourceType.IsValueType)
			{
				EmitBoxIfValueType(il, sourceType);
			}
			else if (targetType.IsAssignableFrom(sourceType))
			{
			}
			else
			{
				EmitUnboxOrCast(il, targetType, !sourceType.IsValueType);
			}
		}

		private static void EmitUnboxOrCast(ILGenerator il, Type type, Boolean unbox)
		{
			// Value types are unboxed when asked; otherwise only Boolean, Int32, Int64, Int16,
			// Single and Double get a conversion opcode, and other value types emit nothing.
			// Reference types are cast, except object.
			if (type.IsValueType)
			{
				if (unbox)
				{
					il.Emit(OpCodes.Unbox_Any, type);
				}
				else if (type == WKTypes.Boolean)
				{
					il.Emit(OpCodes.Conv_I4);
				}
				else if (type == WKTypes.Int)
				{
					il.Emit(OpCodes.Conv_I4);
				}
				else if (type == WKTypes.Long)
				{
					il.Emit(OpCodes.Conv_I8);
				}
				else if (type == WKTypes.Short)
				{
					il.Emit(OpCodes.Conv_I2);
				}
				else if (type == WKTypes.Float)
				{
					il.Emit(OpCodes.Conv_R4);
				}
				else if (type == WKTypes.Double)
				{
					il.Emit(OpCodes.Conv_R8);
				}
			}
			else if (type != WKTypes.Object)
			{
				il.Emit(OpCodes.Castclass, type);
			}
		}
	}
}
