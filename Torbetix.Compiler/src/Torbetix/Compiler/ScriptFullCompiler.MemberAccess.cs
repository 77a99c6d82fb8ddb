/*
 * Translates script phrase nodes into IL on the evaluation stack of the method being built. The
 * Load* methods share the shape (il, phrase, context) → bool that LoadUnknownWord and
 * LoadEnclosedPhrase call through a PhraseEmitter, and they return false when nothing usable was
 * emitted. Where a target is known at compile time they bind directly to a MethodInfo or
 * FieldBuilder, with fields taken from the constructBuilders map. Otherwise they fall back to
 * run-time calls on the closure scope, passing a name string and an object[] of arguments built by
 * EmitPhraseArrayLocal. The two *Access helpers pick the opcode for indirect and array-element
 * loads and stores by the element's type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using App.Cli;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Compiler;

public sealed partial class ScriptFullCompiler
{
	/// <summary>
	/// Expects an address on the stack, plus the value when storing, and picks the opcode by type.
	/// Int, long, short, float and double get their sized Ldind/Stind forms, other value types use
	/// Ldobj/Stobj with the type token, and everything else uses the _Ref form. For example, a long
	/// store emits Stind_I8.
	/// </summary>
	private void EmitIndirectAccess(ILGenerator il, Type type, bool store)
	{
		if (store)
		{
			if (type == WKTypes.Int)
			{
				il.Emit(OpCodes.Stind_I4);
			}
			else if (type == WKTypes.Long)
			{
				il.Emit(OpCodes.Stind_I8);
			}
			else if (type == WKTypes.Short)
			{
				il.Emit(OpCodes.Stind_I2);
			}
			else if (type == WKTypes.Float)
			{
				il.Emit(OpCodes.Stind_R4);
			}
			else if (type == WKTypes.Double)
			{
				il.Emit(OpCodes.Stind_R8);
			}
			else if (type.IsValueType)
			{
				il.Emit(OpCodes.Stobj, type);
			}
			else
			{
				il.Emit(OpCodes.Stind_Ref);
			}
		}
		else if (type == WKTypes.Int)
		{
			il.Emit(OpCodes.Ldind_I4);
		}
		else if (type == WKTypes.Long)
		{
			il.Emit(OpCodes.Ldind_I8);
		}
		else if (type == WKTypes.Short)
		{
			il.Emit(OpCodes.Ldind_I2);
		}
		else if (type == WKTypes.Float)
		{
			il.Emit(OpCodes.Ldind_R4);
		}
		else if (type == WKTypes.Double)
		{
			il.Emit(OpCodes.Ldind_R8);
		}
		else if (type.IsValueType)
		{
			il.Emit(OpCodes.Ldobj, type);
		}
		else
		{
			il.Emit(OpCodes.Ldind_Ref);
		}
	}

	private void EmitVariableFieldLoad(ILGenerator il, PVariable variable, BlockContext context)
	{
		// The cast to GenericContext throws if the context is of another kind; the captured field
		// is read from the object in argument 0.
		FieldBuilder field = ((GenericContext)context).DefineCapturedField(variable, this.GetSystemType(variable.ValueType));
		il.Emit(OpCodes.Ldarg_0);
		il.Emit(OpCodes.Ldfld, field);
	}

	private bool LoadTokenValue(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		// If the token has no script type, its source text is pushed as a plain string instead of
		// a type reference.
		種類字句 kindToken = phrase as 種類字句;
		PType pType = ((Token)kindToken).GetPType();
		if (pType == null)
		{
			il.Emit(OpCodes.Ldstr, ((Token)kindToken).ActualText);
		}
		else if (pType.IsStatic)
		{
			// When the static type is the one the current procedure belongs to, argument 0 already
			// holds its instance, so no static reference is needed.
			if (pType == context.GetProcedureType())
			{
				il.Emit(OpCodes.Ldarg_0);
			}
			else
			{
				this.EmitStaticReference(il, pType);
			}
		}
		else
		{
			// A non-static type is represented only by its name string.
			il.Emit(OpCodes.Ldstr, kindToken.ProduireType.Name);
		}
		return true;
	}

	private bool LoadFunctionStyle(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		ParameteredTypePhrase typePhrase = phrase as ParameteredTypePhrase;
		this.EmitFunctionStyleConstruct(il, context, typePhrase.FunctionName, typePhrase.GetElements());
		return true;
	}

	private bool LoadAttributedTypeName(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		AttributedTypeNamePhrase typeName = phrase as AttributedTypeNamePhrase;
		this.EmitAttributedType(il, context, typeName);
		return true;
	}

	private bool LoadDotNetType(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		ネット型名句 typeName = phrase as ネット型名句;
		// The system type's token is passed to GetInstanceManaged, and whatever that returns
		// becomes the argument of CreateManagedStaticType, so the two calls must stay in this
		// order.
		MethodInfo constructor = typeof(PTypeManaged).GetMethod(nameof(PTypeManaged.GetInstanceManaged));
		EmitTypeToken(il, this.GetSystemType(typeName.ProduireType));
		il.Emit(OpCodes.Call, constructor);
		il.Emit(OpCodes.Call, typeof(RuntimeHelper).GetMethod(nameof(RuntimeHelper.CreateManagedStaticType)));
		return true;
	}

	private void EmitAttributedType(ILGenerator il, BlockContext context, AttributedTypeNamePhrase typeName)
	{
		// Names and values go into parallel lists, and only 属性値代入句 entries are kept, so index i in
		// both lists always refers to the same assignment.
		初期属性値列挙句 assigns = typeName.Assigns;
		IPTypeToken typeToken = typeName.TypeToken;
		List<string> list = new List<string>();
		List<IPhrase> list2 = new List<IPhrase>();
		foreach (IPhrase phrase in ((PhraseContainer)assigns).Phrases)
		{
			if (phrase is 属性値代入句)
			{
				属性値代入句 assign = phrase as 属性値代入句;
				list.Add(assign.MemberName.ActualText);
				list2.Add(assign.AssignValue);
			}
		}
		// Both arrays are parked in locals before the scope is pushed, so the final call sees the
		// scope first, then (for named types) the type text, the name array and the value array.
		this.EmitArrayLiteral(il, WKTypes.String, list.ToArray());
		LocalBuilder localBuilder = il.DeclareLocal(WKTypes.ArrayString);
		il.Emit(OpCodes.Stloc, localBuilder);
		ILUtils.EmitFastInt(il, list.Count);
		il.Emit(OpCodes.Newarr, WKTypes.Object);
		for (int i = 0; i < list2.Count; i++)
		{
			IPhrase phrase2 = list2[i];
			il.Emit(OpCodes.Dup);
			ILUtils.EmitFastInt(il, i);
			// An assignment with no value phrase leaves a null slot instead of skipping the index,
			// which keeps the two arrays aligned.
			if (phrase2 != null)
			{
				this.EmitPhraseWithType(il, phrase2, WKTypes.Object, context);
			}
			else
			{
				il.Emit(OpCodes.Ldnull);
			}
			il.Emit(OpCodes.Stelem_Ref);
		}
		LocalBuilder localBuilder2 = il.DeclareLocal(WKTypes.ArrayObject);
		il.Emit(OpCodes.Stloc, localBuilder2);
		this.EmitClosureScope(il, (DelegatingContext)context);
		// With a resolved type token, the generic scope initializer is instantiated on the system
		// type; otherwise the type is looked up at run time by the phrase's full text.
		if (typeToken != null)
		{
			Type type = this.GetSystemType(typeToken.ProduireType);
			il.Emit(OpCodes.Ldloc, localBuilder);
			il.Emit(OpCodes.Ldloc, localBuilder2);
			il.EmitCall(OpCodes.Callvirt, ScopeInitWithArrayMethod.MakeGenericMethod(type), null);
		}
		else
		{
			il.Emit(OpCodes.Ldstr, typeName.ActualText);
			il.Emit(OpCodes.Ldloc, localBuilder);
			il.Emit(OpCodes.Ldloc, localBuilder2);
			il.EmitCall(OpCodes.Callvirt, ScopeInitNamedArrayMethod, null);
		}
	}

	private void EmitTypeLoad(ILGenerator il, BlockContext context, PType pType)
	{
		Type type = this.GetSystemType(pType);
		this.EmitClosureScope(il, (DelegatingContext)context);
		// Null stands in for the argument array, so the type is initialized with no arguments.
		il.Emit(OpCodes.Ldnull);
		il.EmitCall(OpCodes.Call, ScopeInitArrayMethod.MakeGenericMethod(type), null);
	}

	private void EmitPhraseInvocation(ILGenerator il, BlockContext context, IPhrase target, IPhrase[] parameters)
	{
		// The argument array is built and stored before the scope is pushed, so the scope ends up
		// directly below the type text and the array.
		LocalBuilder localBuilder = this.EmitPhraseArrayLocal(il, context, parameters);
		this.EmitClosureScope(il, (DelegatingContext)context);
		if (target is IPTypeToken)
		{
			Type type = this.GetSystemType((target as IPTypeToken).ProduireType);
			il.Emit(OpCodes.Ldloc, localBuilder);
			il.EmitCall(OpCodes.Call, ScopeInitArrayMethod.MakeGenericMethod(type), null);
		}
		else
		{
			il.Emit(OpCodes.Ldstr, target.ActualText);
			il.Emit(OpCodes.Ldloc, localBuilder);
			il.EmitCall(OpCodes.Call, ScopeInitNamedMethod, null);
		}
	}

	/// <summary>
	/// Returns a local holding an object[] with one slot per phrase and leaves the stack as it
	/// found it. For three phrases it emits newarr object[3], then Dup, index, value, Stelem_Ref
	/// for each slot, with Dup keeping the array reference available for the next slot.
	/// </summary>
	private LocalBuilder EmitPhraseArrayLocal(ILGenerator il, BlockContext context, IPhrase[] phrases)
	{
		ILUtils.EmitFastInt(il, phrases.Length);
		il.Emit(OpCodes.Newarr, WKTypes.Object);
		for (int i = 0; i < phrases.Length; i++)
		{
			IPhrase phrase = phrases[i];
			il.Emit(OpCodes.Dup);
			ILUtils.EmitFastInt(il, i);
			// A double-quoted phrase is stored as its literal text here, not evaluated;
			// LoadEnclosedPhrase evaluates its inner phrase instead.
			if (phrase is DoubleQuotedPhrase)
			{
				il.Emit(OpCodes.Ldstr, phrase.ActualText);
			}
			else if (phrase != null)
			{
				this.EmitPhraseWithType(il, phrase, WKTypes.Object, context);
			}
			else
			{
				il.Emit(OpCodes.Ldnull);
			}
			il.Emit(OpCodes.Stelem_Ref);
		}
		LocalBuilder localBuilder = il.DeclareLocal(WKTypes.ArrayObject);
		il.Emit(OpCodes.Stloc, localBuilder);
		return localBuilder;
	}

	private void EmitFunctionStyleConstruct(ILGenerator il, BlockContext context, IPhrase name, IPhrase[] parameters)
	{
		// Pushing the scope before building the arguments is fine here because the helper leaves
		// its array in a local, and the constructor then takes (scope, name, object[]) in that
		// order.
		this.EmitClosureScope(il, (DelegatingContext)context);
		LocalBuilder localBuilder = this.EmitPhraseArrayLocal(il, context, parameters);
		il.Emit(OpCodes.Ldstr, name.ActualText);
		il.Emit(OpCodes.Ldloc, localBuilder);
		il.Emit(OpCodes.Newobj, typeof(PFunctionStyle).GetConstructor(new Type[3] { ConstructScopeILType, WKTypes.String, WKTypes.ArrayObject }));
	}

	private bool LoadUnknownWord(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		未知語字句 unknownWord = phrase as 未知語字句;
		// An unresolved word still pushes null so the stack stays balanced, reports the error and
		// returns true so emission of the surrounding code can continue.
		if (unknownWord.ActualPhrase == null)
		{
			this.EmitNullPush(il);
			this.ReportCompileError(a.BuildStrings.UnknownWordCode(), a.BuildStrings.NameOpen() + ((IStatement)phrase).Text + a.BuildStrings.UnknownWordMessageEnd(), (EmitContext)context, ((Token)unknownWord).Range);
			return true;
		}
		PhraseEmitter emitter = this.FindPhraseEmitter(unknownWord.ActualPhrase);
		if (emitter == null)
		{
			// False means no emitter handles the resolved phrase kind.
			return false;
		}
		return emitter(il, unknownWord.ActualPhrase, context);
	}

	private bool LoadEnclosedPhrase(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		DoubleQuotedPhrase doubleQuotedPhrase = phrase as DoubleQuotedPhrase;
		// The enclosing quotes are dropped and the inner phrase is emitted through whichever
		// emitter handles its kind.
		PhraseEmitter emitter = this.FindPhraseEmitter(((囲い句)doubleQuotedPhrase).ActualPhrase);
		if (emitter == null)
		{
			return false;
		}
		return emitter(il, ((囲い句)doubleQuotedPhrase).ActualPhrase, context);
	}

	private bool LoadMathFunction(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		MathFunctionStylePhrase mathFunctionStylePhrase = phrase as MathFunctionStylePhrase;
		IPhrase functionName = mathFunctionStylePhrase.FunctionName;
		// Expressions and variables used as a function name are applied to the parameter phrase as
		// an operand; type tokens construct an object; any other name must resolve to a verb.
		if (functionName is IExpressionPhrase || functionName is 変数字句)
		{
			this.EmitPhraseOperand(il, mathFunctionStylePhrase.FunctionName, mathFunctionStylePhrase.ParameterPhrase, mathFunctionStylePhrase.GetPType(), false, context);
		}
		else if (functionName is IPTypeToken)
		{
			this.EmitFunctionStyleConstruct(il, context, functionName, mathFunctionStylePhrase.GetElements());
		}
		else
		{
			IPhrase namePhrase = functionName;
			動詞語 verb;
			if (namePhrase is 動詞字句)
			{
				verb = (namePhrase as 動詞字句).Verb;
			}
			else
			{
				// A plain name is looked up by short name in the verb list referenced by the
				// current source file.
				context.GetSourceFile().References.VerbList.TryGetVerbShort(namePhrase.ActualText, out verb);
			}
			if (verb == null)
			{
				this.ReportCompileError(a.BuildStrings.UnknownVerbCode(), a.BuildStrings.NameOpen() + namePhrase.ActualText + a.BuildStrings.UnknownVerbMessageEnd(), (EmitContext)context, ((ICodeElement)namePhrase).Range);
				return false;
			}
			// Plugin fields for every overload of the verb are defined before the named invoke is
			// emitted.
			this.DefinePluginFields(verb.Overloads, context.GetSourceFile());
			this.EmitNamedInvoke(il, context, verb.ShortName, mathFunctionStylePhrase.ParameterPhrase);
		}
		return true;
	}

	private bool LoadFieldAccess(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		フィールドアクセス句 fieldAccess = phrase as フィールドアクセス句;
		フィールド変数定義 fieldVariable = fieldAccess.FieldVariable;
		TypeContext typeContext = this.constructBuilders[fieldVariable.DeclaringType as Construct];
		// A static field needs no receiver; an instance field first evaluates the receiver phrase,
		// and Ldfld consumes that object.
		if (fieldVariable.IsStatic)
		{
			FieldBuilder fieldBuilder = typeContext.FindField(fieldVariable);
			il.Emit(OpCodes.Ldsfld, fieldBuilder);
		}
		else if (!fieldVariable.DeclaringType.IsGlobalClass)
		{
			this.EmitPhraseOrThrow(il, fieldAccess.ReceiverPhrase, context);
			FieldBuilder fieldBuilder2 = typeContext.FindField(fieldVariable);
			il.Emit(OpCodes.Ldfld, fieldBuilder2);
		}
		return true;
	}

	private bool LoadPropertyAccess(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		IPPropertyInfo pPropertyInfo = (phrase as 設定項目名字句)!.PropertyInfo;
		// A write-only property is reported and yields false, with nothing pushed.
		if (!pPropertyInfo.CanRead)
		{
			this.ReportCompileError(a.BuildStrings.UnreadablePropertyCode(), a.BuildStrings.PropertyNameOpen() + pPropertyInfo.Name + a.BuildStrings.UnreadablePropertyMessageEnd(), (EmitContext)context, ((ICodeElement)phrase).Range);
			return false;
		}
		if (pPropertyInfo.IsDynamic)
		{
			// The host is pushed first because MemberGetter is called virtually on it with the
			// receiver and the property name as arguments; EmitPluginType then converts the result
			// to the property's value type.
			il.Emit(OpCodes.Ldsfld, this.HostField);
			// The current procedure's construct being assignable to the declaring type means
			// argument 0 can serve as the receiver.
			if (pPropertyInfo.DeclaringType.IsAssignable(context.GetProcedure().Construct))
			{
				il.Emit(OpCodes.Ldarg_0);
			}
			else
			{
				this.EmitStaticReference(il, pPropertyInfo.DeclaringType);
			}
			il.Emit(OpCodes.Ldstr, pPropertyInfo.Name);
			il.Emit(OpCodes.Callvirt, MemberGetter);
			this.EmitPluginType(il, pPropertyInfo.ValueType, true);
		}
		else
		{
			MethodInfo methodInfo;
			if (pPropertyInfo is PPropertyInfoPlugin)
			{
				PPropertyInfoPlugin pPropertyInfoPlugin = pPropertyInfo as PPropertyInfoPlugin;
				// A plugin property reads through its own getter.
				methodInfo = pPropertyInfoPlugin.PropertyInfo.GetGetMethod();
			}
			else if (pPropertyInfo is PPropertyInfoProcedure)
			{
				methodInfo = this.GetProcedureMethod((pPropertyInfo as PPropertyInfoProcedure)!.GetterProcedure);
			}
			else
			{
				// Property kinds other than plugin, procedure and managed are not handled and
				// yield false.
				if (!(pPropertyInfo is PPropertyInfoManaged))
				{
					return false;
				}
				methodInfo = (pPropertyInfo as PPropertyInfoManaged).PropertyInfo.GetGetMethod();
			}
			// Static getters take no receiver. For instance getters the receiver is argument 0
			// when the current construct fits, a wrapper instance for wrapper types, and the
			// type's static reference otherwise.
			if (!methodInfo!.IsStatic)
			{
				if (pPropertyInfo.DeclaringType.IsAssignable(context.GetProcedure().Construct))
				{
					il.Emit(OpCodes.Ldarg_0);
				}
				else if (pPropertyInfo.DeclaringType.IsWarpperType)
				{
					this.EmitReceiverInstance(il, null, null, pPropertyInfo.DeclaringType, context);
				}
				else
				{
					this.EmitStaticReference(il, pPropertyInfo.DeclaringType);
				}
			}
			ILUtils.EmitCall(il, methodInfo);
			Type type = this.GetSystemType(pPropertyInfo.ValueType);
			// The getter's return type can differ from the declared value type, so the result is
			// converted to the latter.
			EmitConvertType(il, type, methodInfo.ReturnType);
		}
		return true;
	}

	private bool LoadFieldName(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		IPField field = (phrase as フィールド名字句)!.FieldInfo;
		if (field is フィールド変数定義)
		{
			TypeContext typeContext = this.constructBuilders[field.DeclaringType as Construct];
			// The receiver is pushed even for a static field; Ldsfld does not consume it, so it is
			// popped before the load.
			if (field.DeclaringType.IsAssignable(context.GetProcedure().Construct))
			{
				il.Emit(OpCodes.Ldarg_0);
			}
			else
			{
				this.EmitStaticReference(il, field.DeclaringType);
			}
			フィールド変数定義 fieldVariable = field as フィールド変数定義;
			if (fieldVariable!.IsStatic)
			{
				FieldBuilder fieldBuilder = typeContext.FindField(fieldVariable);
				il.Emit(OpCodes.Pop);
				il.Emit(OpCodes.Ldsfld, fieldBuilder);
			}
			else
			{
				FieldBuilder fieldBuilder2 = typeContext.FindField(fieldVariable);
				il.Emit(OpCodes.Ldfld, fieldBuilder2);
			}
		}
		else
		{
			// Fields that are not script field definitions are produced through a receiver
			// instance of the field's value type.
			this.EmitReceiverInstance(il, null, null, field.ValueType, context);
		}
		return true;
	}

	private bool LoadMemberName(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		メンバ名字句 memberName = phrase as メンバ名字句;
		// A member name with a resolved phrase is evaluated; otherwise its text is pushed as a
		// string.
		if (memberName.ActualPhrase != null)
		{
			this.EmitPhraseOrThrow(il, memberName.ActualPhrase, context);
		}
		else
		{
			il.Emit(OpCodes.Ldstr, phrase.ActualText);
		}
		return true;
	}

	private bool LoadTypicalFunction(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		TypicalFunctionStylePhrase functionPhrase = phrase as TypicalFunctionStylePhrase;
		// Static binding applies only when the function name is a verb token and overload
		// resolution on the parameter phrases picks one procedure. The declaring type's static
		// reference is pushed before the arguments, and a value-type result is boxed so the caller
		// always gets an object.
		if (((FunctionStyleBasePhrase)functionPhrase).FunctionName is 動詞字句 verbToken && Torbetix.TypeModel.OverloadCollection.TryGetMethodInfoSimple(verbToken.Verb.Overloads, functionPhrase.Parameters, false, out 手順定義 selected))
		{
			MethodInfo methodInfo = this.GetProcedureMethod(selected);
			this.EmitStaticReference(il, selected.DeclaringType);
			this.EmitArgumentsForParameters(il, context, functionPhrase.Parameters, methodInfo.GetParameters());
			ILUtils.EmitCall(il, methodInfo);
			EmitBoxIfValueType(il, methodInfo.ReturnType);
			return true;
		}
		// Without a selected overload, the call is made at run time by the function's name text
		// with the arguments packed into an object[].
		LocalBuilder localBuilder = this.EmitPhraseArrayLocal(il, context, functionPhrase.Parameters);
		this.EmitClosureScope(il, (DelegatingContext)context);
		il.Emit(OpCodes.Ldstr, ((FunctionStyleBasePhrase)functionPhrase).FunctionName.ActualText);
		il.Emit(OpCodes.Ldloc, localBuilder);
		il.Emit(OpCodes.Callvirt, ScopeInvokeStringMethod);
		return true;
	}

	/// <summary>
	/// Maps each procedure kind to the MethodInfo to call: script procedures go through the
	/// Procedure overload, external and .NET procedures carry their own MethodInfo, and any other
	/// kind yields null.
	/// </summary>
	private MethodInfo GetProcedureMethod(手順定義 procedure)
	{
		if (procedure is Procedure)
		{
			return this.GetProcedureMethod(procedure as Procedure);
		}
		if (procedure is 外部手順定義)
		{
			return (procedure as 外部手順定義).MethodInfo;
		}
		if (procedure is ドットネット手順定義)
		{
			return (procedure as ドットネット手順定義).MethodInfo;
		}
		return null;
	}

	private bool LoadReceiverFunction(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		TypicalReceiverFunctionStylePhrase receiverPhrase = phrase as TypicalReceiverFunctionStylePhrase;
		// The stack order is scope, receiver boxed to object, function name, and then the argument
		// array.
		this.EmitClosureScope(il, (DelegatingContext)context);
		this.EmitPhraseWithType(il, receiverPhrase.Receiver, WKTypes.Object, context);
		il.Emit(OpCodes.Ldstr, ((FunctionStyleBasePhrase)receiverPhrase).FunctionName.ActualText);
		IPhrase[] parameters = receiverPhrase.Parameters;
		// No parameters pass null rather than an empty array.
		if (parameters.Length != 0)
		{
			LocalBuilder localBuilder = this.EmitPhraseArrayLocal(il, context, parameters);
			il.Emit(OpCodes.Ldloc, localBuilder);
		}
		else
		{
			il.Emit(OpCodes.Ldnull);
		}
		il.Emit(OpCodes.Callvirt, ScopeInvokeObjectMethod);
		return true;
	}

	private bool LoadDotNetClassicStyle(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		DotNetClassicStylePhrase classicPhrase = phrase as DotNetClassicStylePhrase;
		IPhrase receiver = classicPhrase.Receiver;
		if (classicPhrase.Selected is ドットネット手順定義 dotNetProcedure)
		{
			// The receiver is evaluated only for instance methods; static .NET methods take their
			// arguments alone.
			if (!dotNetProcedure.IsStatic)
			{
				this.EmitPhraseOrThrow(il, receiver, context);
			}
			Type type = this.GetSystemType(receiver.GetPType());
			MethodInfo methodInfo = dotNetProcedure.MethodInfo;
			this.EmitArgumentsForParameters(il, context, classicPhrase.Parameters, methodInfo.GetParameters());
			this.EmitMethodCall(il, type, methodInfo);
			// A void method leaves nothing on the stack, which is reported as false.
			return methodInfo.ReturnType != typeof(void);
		}
		// Without a selected .NET procedure, the phrase is compiled as a run-time receiver call.
		return this.LoadReceiverFunction(il, classicPhrase, context);
	}

	private void EmitMethodCall(ILGenerator il, Type receiverType, MethodInfo method)
	{
		// Static methods use Call. Non-virtual instance methods use Call only when the receiver's
		// type is assignable from the declaring type; every other instance call uses Callvirt,
		// which also null-checks the receiver. For example, a non-virtual method declared on the
		// receiver's own type gets Call.
		if (method.IsStatic)
		{
			il.Emit(OpCodes.Call, method);
		}
		else if (!method.IsVirtual && receiverType != null && receiverType.IsAssignableFrom(method.DeclaringType))
		{
			il.Emit(OpCodes.Call, method);
		}
		else if (method.IsVirtual)
		{
			il.Emit(OpCodes.Callvirt, method);
		}
		else
		{
			il.Emit(OpCodes.Callvirt, method);
		}
	}

	private void EmitArgumentsForParameters(ILGenerator il, BlockContext context, IPhrase[] arguments, ParameterInfo[] parameters)
	{
		// The loop stops at the shorter of the two lengths: extra arguments are not emitted, and
		// missing trailing parameters get nothing pushed. Each argument is converted to its
		// parameter's type, and a null phrase pushes null.
		for (int i = 0; i < arguments.Length && i < parameters.Length; i++)
		{
			IPhrase phrase = arguments[i];
			if (phrase != null)
			{
				this.EmitPhraseWithType(il, phrase, parameters[i].ParameterType, context);
			}
			else
			{
				il.Emit(OpCodes.Ldnull);
			}
		}
	}

	private bool LoadArrayPhrase(ILGenerator il, IPhrase phrase, BlockContext context)
	{
		配列句 arrayPhrase = phrase as 配列句;
		this.EmitArrayCreation(il, context, arrayPhrase);
		return true;
	}

	private void EmitArrayCreation(ILGenerator il, BlockContext context, 配列句 arrayPhrase)
	{
		PTypeArray arrayPType = arrayPhrase.ArrayPType;
		this.GetSystemType(arrayPType);
		Type type;
		// With no array type, or one with no element type, elements are held as object.
		if (arrayPType != null)
		{
			type = this.GetSystemType(arrayPType.ElementPType);
		}
		else
		{
			type = WKTypes.Object;
		}
		Type type2 = ((arrayPType == null || arrayPType.ElementPType == null) ? WKTypes.Object : type);
		// An empty literal emits no element array here, so the managed array type's parameterless
		// constructor is looked up and Newobj consumes nothing from the stack; the 配列 branch below
		// pushes an empty object[] instead.
		bool flag = arrayPhrase.ActualPhrases.Length == 0;
		if (!flag)
		{
			this.EmitTypedArgumentArray(il, context, arrayPhrase.ActualPhrases, type2);
		}
		ConstructorInfo constructorInfo;
		// Script value elements and elements whose type is still being built go into a 配列 built
		// from an object[]. Other element types use the managed array type's constructor: object[]
		// for object elements, otherwise T[]. For example, three int phrases emit int[3] and then
		// the int[] constructor.
		if (type2 == WKTypes.IProduireValue || type2 is TypeBuilder)
		{
			if (flag)
			{
				this.EmitTypedArgumentArray(il, context, arrayPhrase.ActualPhrases, WKTypes.Object);
			}
			constructorInfo = WKTypes.配列.GetConstructor([WKTypes.ArrayObject]);
		}
		else
		{
			Type type3 = this.GetArrayManagedType(arrayPType, true);
			if (flag)
			{
				constructorInfo = type3.GetConstructor(Type.EmptyTypes);
			}
			else
			{
				constructorInfo = ((type2 == WKTypes.Object) ? type3.GetConstructor([WKTypes.ArrayObject]) : type3.GetConstructor([type2.MakeArrayType()]));
			}
		}
		il.Emit(OpCodes.Newobj, constructorInfo);
	}

	private void EmitTypedArgumentArray(ILGenerator il, BlockContext context, IPhrase[] phrases, Type elementType)
	{
		// Object arrays box each element and store it with Stelem_Ref; typed arrays convert each
		// value to the element type and let EmitElementAccess pick the store opcode.
		bool flag = elementType == WKTypes.Object;
		ILUtils.EmitFastInt(il, phrases.Length);
		il.Emit(OpCodes.Newarr, elementType);
		for (int i = 0; i < phrases.Length; i++)
		{
			IPhrase phrase = phrases[i];
			il.Emit(OpCodes.Dup);
			ILUtils.EmitFastInt(il, i);
			if (phrase == null)
			{
				// A missing phrase stores null directly.
				il.Emit(OpCodes.Ldnull);
				il.Emit(OpCodes.Stelem_Ref);
			}
			else if (flag)
			{
				this.EmitPhraseWithType(il, phrase, WKTypes.Object, context);
				il.Emit(OpCodes.Stelem_Ref);
			}
			else
			{
				this.EmitPhraseWithType(il, phrase, elementType, context);
				EmitElementAccess(il, elementType, true);
			}
		}
	}

	/// <summary>
	/// Emits an array element load or store, with the array, index and, when storing, the value
	/// already on the stack. Only the five listed primitives get sized opcodes; other value types
	/// are stored with Stelem and the type token, and every other case uses the _Ref form.
	/// </summary>
	internal static void EmitElementAccess(ILGenerator il, Type type, bool store)
	{
		if (store)
		{
			if (type == WKTypes.Int)
			{
				il.Emit(OpCodes.Stelem_I4);
			}
			else if (type == WKTypes.Long)
			{
				il.Emit(OpCodes.Stelem_I8);
			}
			else if (type == WKTypes.Short)
			{
				il.Emit(OpCodes.Stelem_I2);
			}
			else if (type == WKTypes.Float)
			{
				il.Emit(OpCodes.Stelem_R4);
			}
			else if (type == WKTypes.Double)
			{
				il.Emit(OpCodes.Stelem_R8);
			}
			else if (type.IsValueType)
			{
				il.Emit(OpCodes.Stelem, type);
			}
			else
			{
				// Reference element types are stored with Stelem_Ref.
				il.Emit(OpCodes.Stelem_Ref);
			}
		}
		else if (type == WKTypes.Int)
		{
			il.Emit(OpCodes.Ldelem_I4);
		}
		else if (type == WKTypes.Long)
		{
			il.Emit(OpCodes.Ldelem_I8);
		}
		else if (type == WKTypes.Short)
		{
			il.Emit(OpCodes.Ldelem_I2);
		}
		else if (type == WKTypes.Float)
		{
			il.Emit(OpCodes.Ldelem_R4);
		}
		else if (type == WKTypes.Double)
		{
			il.Emit(OpCodes.Ldelem_R8);
		}
		else
		{
			il.Emit(OpCodes.Ldelem_Ref);
		}
	}
}
