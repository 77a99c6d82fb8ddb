/*
 * Emits IL for expression phrases of the script language: dictionary and range literals, a loop
 * that gathers one result per source element into a new list, static-variable references, object
 * creation, property and member reads, and indexer and postfix accesses. Each Emit method takes
 * the ILGenerator, the phrase and the BlockContext, and most leave the phrase's value on the
 * evaluation stack. Nested phrases are compiled back through shared helpers such as
 * EmitPhraseWithType and EmitPhraseOrThrow. Dynamic lookups push the static host field and call
 * MemberGetter. Some methods register a loader with context.SetOwner so that the nested phrases
 * compiled after it can reach the current value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

using App.Cli;
using Torbetix.Ast;
using Torbetix.CoreLibrary;
using Torbetix.TypeModel;
using static Torbetix.TypeModel.PluginManager;

#pragma warning disable IDE1006 // 命名スタイル

namespace Torbetix.Compiler;

public sealed partial class ScriptFullCompiler
{
	/// <summary>辞書定数句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitDictionaryLiteral(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var dictPhrase = phrase as 辞書定数句;
		// The new dictionary is kept in a local so it can be reloaded as the receiver of each
		// setter call and again as the final result.
		var dictLocal = ilGen.DeclareLocal(WKTypes.辞書);
		// Every entry is stored through the indexer the dictionary type exposes for a string key,
		// and that indexer's property type decides what each value is converted to.
		var gtkv = PluginManager.GetProduireType(WKTypes.辞書).TryGetIndexerInfo([PluginManager.GetProduireType(WKTypes.文字列)],
			out var iidx) ? ResolveIndexerProperty(iidx) : null;
		var ctor = WKTypes.辞書.GetConstructor([])!;
		ilGen.Emit(OpCodes.Newobj, ctor);
		ilGen.Emit(OpCodes.Stloc, dictLocal);
		// Emits one load-receiver, load-key, load-value and setter-call sequence per entry. For a
		// two-entry literal, the same local receives two setter calls.
		for(int i = 0; i < dictPhrase.Values.Length; i++)
		{
			ilGen.Emit(OpCodes.Ldloc, dictLocal);
			// GetKeyString gives the key text when the key is fixed. Null means the key is an
			// expression, which is compiled and converted to String instead.
			var key = dictPhrase.GetKeyString(i);
			if(key == null)
			{
				EmitPhraseWithType(ilGen, dictPhrase.Keys[i], WKTypes.String, context);
			}
			else ilGen.Emit(OpCodes.Ldstr, key);
			EmitPhraseWithType(ilGen, dictPhrase.Values[i], gtkv!.PropertyType, context);
			ilGen.Emit(OpCodes.Callvirt, gtkv.GetSetMethod()!);
		}
		// The setter calls consume the receiver, so the dictionary is pushed once more to become
		// the expression's value.
		ilGen.Emit(OpCodes.Ldloc, dictLocal);
		return true;
	}

	/// <summary>反復句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitForEachLoop(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var itPhrase = (反復句)phrase;
		// If the context already holds a local for this phrase, that stored result is loaded and
		// the loop is not emitted again.
		if (context.TryGetLocal(phrase, out var cacheLocal))
		{
			ilGen.Emit(OpCodes.Ldloc, cacheLocal!);
			return true;
		}
		// resType is the type the whole phrase must produce. innerType is the element type of the
		// result list, taken from the per-element Inner phrase.
		var resType = GetSystemType(phrase.GetPType()!);
		var innerType = GetSystemType(itPhrase.Inner!.GetPType()!);
		// Results are gathered into 配列T constructed over innerType. The add call uses the first
		// overload the type model finds under the name が末尾追加する.
		var listType = WKTypes.配列T.MakeGenericType(innerType);
		ResolvePType(listType).TryGetMethodInfo("が末尾追加する", out 手順定義[] addProcs);
		var addProc = addProcs[0] as 外部手順定義;
		var resLocal = ilGen.DeclareLocal(listType);
		ilGen.Emit(OpCodes.Newobj, listType.GetConstructor([])!);
		ilGen.Emit(OpCodes.Stloc, resLocal);
		var aType = itPhrase.IteratorPhrase.ArrayPhrase.GetPType()!;
		var arlbType = GetSystemType(aType);
		var arryType = PTypeArray.GetElementType(aType);
		var itemType = GetSystemType(arryType);
		var gtor = typeof(IEnumerable<>).MakeGenericType(itemType);
		// When the element type is not Object and the source's CLR type implements IEnumerable<T>
		// of it, the generic interface is used and items need no cast. Otherwise the non-generic
		// IEnumerable is used and each item is unboxed or cast to itemType.
		bool arrayIsGenerics = itemType != WKTypes.Object && gtor.IsAssignableFrom(arlbType);
		var gtype = arrayIsGenerics ? gtor : typeof(IEnumerable);
		// The enumeration method is looked up by the name in RESERVED.IS_GuZu on the chosen
		// interface, and its return type becomes the enumerator local's type.
		var getEnumMethod = gtype.GetMethod(RESERVED.IS_GuZu)!;
		var enumType = typeof(IEnumerator);
		var enmroType = getEnumMethod.ReturnType;
		var enmLocal = ilGen.DeclareLocal(enmroType);
		var looplbl = ilGen.DefineLabel();
		var looplblcnt = ilGen.DefineLabel();
		var exitlbl = ilGen.DefineLabel();
		var it = itPhrase.IteratorPhrase;
		var varLocal = ilGen.DeclareLocal(itemType);
		EmitPhraseWithType(ilGen, it.ArrayPhrase, gtype, context);
		ilGen.Emit(OpCodes.Callvirt, getEnumMethod);
		ilGen.Emit(OpCodes.Stloc, enmLocal);
		// The test sits at the bottom. Control jumps first to looplblcnt, and looplbl marks the
		// body, so an empty source runs the body zero times.
		ilGen.Emit(OpCodes.Br, looplblcnt);
		ilGen.MarkLabel(looplbl);
		ilGen.Emit(OpCodes.Ldloc, enmLocal);
		// The current item is read through the property named by RESERVED.IS_GuZuNo_Soreo_Syotoku
		// on the enumerator's type.
		ilGen.Emit(OpCodes.Callvirt, enmroType.GetProperty(RESERVED.IS_GuZuNo_Soreo_Syotoku)!.GetGetMethod()!);
		if (!arrayIsGenerics) EmitUnboxOrCast(ilGen, itemType, true);
		ilGen.Emit(OpCodes.Stloc, varLocal);
		// Registers a loader for the current item as the context owner, so the Inner phrase
		// compiled below can obtain the item through the context.
		context.SetOwner((g, type, ctx) => g.Emit(OpCodes.Ldloc, varLocal));
		// The list is pushed before Inner so the add call finds the list beneath the element
		// value.
		ilGen.Emit(OpCodes.Ldloc, resLocal);
		if (itPhrase.Inner != null)
		{
			EmitPhraseWithType(ilGen, itPhrase.Inner, innerType, context);
			ilGen.Emit(OpCodes.Call, addProc!.MethodInfo);
		}
		ilGen.MarkLabel(looplblcnt);
		ilGen.Emit(OpCodes.Ldloc, enmLocal);
		// The advance method is called through non-generic IEnumerator, and a true result branches
		// back to the body.
		ilGen.Emit(OpCodes.Callvirt, enumType.GetMethod(RESERVED.IS_GuZuNo_Gusadame)!);
		ilGen.Emit(OpCodes.Brtrue, looplbl);
		ilGen.MarkLabel(exitlbl);
		ilGen.Emit(OpCodes.Ldloc, resLocal);
		// The built list is converted from listType to the phrase's declared result type.
		EmitConvertType(ilGen, resType, listType);
		return true;
	}

	/// <summary>
	/// Compiles no phrase of its own: it runs the body emitter stored in the context, passing a
	/// null type, and reports success.
	/// </summary>
	bool EmitDelegatedPhrase(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		context.GetBody().Invoke(ilGen, null, context);
		return true;
	}

	/// <summary>静的変数式のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitStaticVariable(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var stv = (静的変数式)phrase;
		// A type name compiles to a reference to that type's static value.
		if (stv.Inner is 種類字句 tname)
		{
			EmitStaticReference(ilGen, tname.ProduireType);
		}
		else
		{
			var innerType = stv.Inner.GetPType();
			// An inner value typed as PManagedStaticType is evaluated and passed as an Object to
			// the host method named by RESERVED.IS_Syuturyokusuru. Any other inner phrase compiles
			// to its source text as a string constant.
			if (innerType != null && innerType.ManagedType == typeof(PManagedStaticType))
			{
				EmitPhraseOrThrow(ilGen, stv.Inner, context);
				ilGen.Emit(OpCodes.Call, HostType.GetMethod(RESERVED.IS_Syuturyokusuru, [WKTypes.Object])!);
			}
			else ilGen.Emit(OpCodes.Ldstr, stv.ActualText);
		}
		return true;
	}

	/// <summary>範囲句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitRangeCreation(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var range = (範囲句)phrase;
		// Both bounds are converted to Int and pushed in order for the 範囲型 (Int, Int) constructor.
		// For a range from 1 to 5, the stack holds 1 then 5 before newobj.
		var ctor = typeof(範囲型).GetConstructor([WKTypes.Int, WKTypes.Int])!;
		EmitPhraseWithType(ilGen, range.Begin, WKTypes.Int, context);
		EmitPhraseWithType(ilGen, range.End, WKTypes.Int, context);
		ilGen.Emit(OpCodes.Newobj, ctor);
		return true;
	}

	/// <summary>
	/// Maps a type-model type to the CLR type used for storage. Null gives Object, and a type with
	/// a correspond type uses that type or else its managed type. Other types go through
	/// GetSystemType. IProduireValue is replaced by Object.
	/// </summary>
	Type ResolveClrType(PType type)
	{
		if (type == null) return WKTypes.Object;
		Type storeType;
		if (type is ICorrespondType correspd)
		{
			storeType = correspd.CorrespondType ?? type.ManagedType!;
		}
		else
		{
			storeType = GetSystemType(type);
		}
		if(storeType == WKTypes.IProduireValue) storeType = WKTypes.Object;
		return storeType!;
	}

	/// <summary>新規式のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	bool EmitCreateObject(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var newObj = (CreateObjectExpression)phrase;
		var namePhrase = newObj.NamePhrase;
		// When the target is a variable token, nested phrases can load that variable, converted to
		// the requested type, through the context owner.
		if (namePhrase is 変数字句)
			context.SetOwner((g, type, ctx) => EmitValueAs(g, namePhrase, type, ctx));
		var callExpr = newObj.CallExpr;
		var entrymi = callExpr.MethodInfo;
		bool isStaticCall = callExpr is StaticCallExpression;
		// The create path is kept only for a static call whose method is not declared on a wrapper
		// type. Every other call is compiled as an ordinary expression through MakeCode.
		if (entrymi != null && entrymi.DeclaringType.IsWarpperType) isStaticCall = false;
		if (isStaticCall)
		{
			var sInfo = callExpr.MethodInfo as 外部手順定義;
			// A static call that is not the special Create method is compiled as an ordinary
			// static call that returns the new object's type.
			if (sInfo == null || sInfo.SpecialType != SpecialMethods.Create)
			{
				return EmitStaticCall(ilGen, callExpr, newObj.GetPType()!, context);
			}
		}
		else
		{
			return MakeCode(ilGen, newObj, callExpr.Expression!, context, false);
		}
		PType? typeInfo = null;
		IPhrase? typeName;
		IPhrase[]? typeArgs = null;
		List<PType?> typeArgList = [];
		typeName = newObj.CreateTypePhrase;
		// The type to create comes from one of three phrase shapes: an attributed type name, a
		// parameterized type whose parameters become constructor arguments, or a plain type token.
		if (typeName is AttributedTypeNamePhrase attrType)
		{
			typeInfo = attrType.GetPType();
		}
		else if (typeName is ParameteredTypePhrase ptype)
		{
			typeInfo = ptype.ProduireType;
			var paramPhrase = ptype.ParameterPhrase;
			// A comma list yields several arguments and a single phrase yields one. A string
			// fragment is typed as String. Other arguments use their analysed type, which may be
			// null and is later mapped to Object.
			if (paramPhrase is カンマ列挙句 comma) typeArgs = comma.GetElements();
			else typeArgs = [paramPhrase];
			for (int i = 0; i < typeArgs.Length; i++)
			{
				if (typeArgs[i].PhraseType == PhraseTypes.文字列字句片) typeArgList.Add(ResolvePType(WKTypes.String));
				else
				{
					var at = typeArgs[i].GetPType();
					typeArgList.Add(at);
				}
			}
		}
		else if (typeName is IPTypeToken token)
		{
			typeInfo = token.ProduireType;
		}

		if (typeInfo == null)
		{
			ReportCompileError(RESERVED.ERR_CANNOT_ANALYZE_TYPEINFO, $"{typeName.ActualText}{RESERVED.IS_No_Unyaku_To_Tama_Unkaku_Duka}", context, newObj.Range);
			return false;
		}
		// A flexible array is replaced by its flex type before creation, so only non-array and
		// fixed-array types reach the abstract and instancing check.
		if (typeInfo.IsArray && ((PTypeArray)typeInfo).Kind == PTypeArray.ArrayKind.可変配列)
			typeInfo = ((PTypeArray)typeInfo).GetFlexType();
		else if (typeInfo.IsAbstract || !typeInfo.CanInstancing)
		{
			ReportCompileError(RESERVED.ERR_CANNOT_INSTANCING_ABSTACT_TYPE, $"{typeInfo.Name}{RESERVED.IS_Kaiyan_Uzu_La_Nai_In_Syinsyou_Sare_Sakusei_Sare}", context, newObj.Range);
			return false;
		}
		var localType = GetSystemType(typeInfo);
		if (localType.IsValueType)
		{
			if (namePhrase is IVariableToken vtoken && typeArgs == null)
			{
				var vinfo = vtoken.Variable;
				EmitVariableAddress(ilGen, vinfo, context);
				// A value-type variable created without arguments is zeroed in place with initobj;
				// no constructor runs, and false is returned.
				ilGen.Emit(OpCodes.Initobj, localType);
				return false;
			}
		}
		// Arrays built from a parameterized phrase go through EmitArrayCreation and need no
		// constructor, so a missing constructor falls back to a static call only for other types.
		var isArray = typeInfo.IsArray && typeName is ParameteredTypePhrase;
		var paramTypes = typeArgList.ToArray();
		// Constructor lookup uses the argument types gathered above. An empty list asks for the
		// parameterless constructor.
		var ctor = ResolveConstructor(typeInfo, paramTypes);
		if (ctor == null && !isArray)
		{
			return EmitStaticCall(ilGen, callExpr, newObj.GetPType()!, context);
		}

		// With no target, the new object stays on the stack as the value. With a variable target,
		// the initialization is emitted inside the variable assignment.
		if (namePhrase == null)
		{
			EmitObjectInitialization(ilGen, newObj, typeInfo, typeArgs, ctor, paramTypes, context);
			return true;
		}
		else if (namePhrase is IVariableToken variable)
		{
			var vinfo = variable.Variable;
			EmitVariableAssignment(ilGen, vinfo, t => EmitObjectInitialization(ilGen, newObj, typeInfo, typeArgs, ctor, paramTypes,
			context), context);
		}
		else ReportCompileError(RESERVED.ERR_INVALID_ASIGN, $"{namePhrase.ActualText}{RESERVED.IS_Tyokusetu_No_Tama_No_Dairyou_Ni_Ha_Dekizu_Ko_Uzu_Iriha}", context, newObj.Range);
		return false;
	}

	void EmitObjectInitialization(ILGenerator ilGen, CreateObjectExpression phrase, PType producer, IPhrase[]? args, ConstructorInfo? ctr, PType[] argTypes, BlockContext context)
	{
		var createPhrase = phrase.CreateTypePhrase;
		// Pushes a new instance, either an array from EmitArrayCreation or a constructor call. It
		// then applies attribute assignments and host setup through a local, and reloads that
		// local as the value.
		var targetType = GetSystemType(producer);
		if (producer.IsArray && createPhrase is ParameteredTypePhrase)
			EmitArrayCreation(ilGen, (PTypeArray)producer, targetType, (ParameteredTypePhrase)createPhrase, context);
		else
			EmitConstructorCall(ilGen, context, producer, args, ctr!, argTypes);
		// A local is needed when attributes must be stored into the new object or when the type
		// implements ISetHost. Otherwise the instance stays on the stack untouched.
		var needLocal = createPhrase is AttributedTypeNamePhrase || typeof(ISetHost).IsAssignableFrom(targetType);
		var ldLocal = needLocal ? ilGen.DeclareLocal(targetType) : null;
		if (needLocal) ilGen.Emit(OpCodes.Stloc, ldLocal!);
		if (createPhrase is AttributedTypeNamePhrase attTypeAttrs)
		{
			foreach (var attr in attTypeAttrs.Assigns.Phrases)
			{
				// Commas separating the assignments are skipped. Each attribute value assignment
				// stores into the new object through the local, and any other phrase is reported
				// as an error.
				if (attr is カンマ字句) continue;
				if (attr is 属性値代入句 attr2)
				{
					CompileVariableMetaStore(ilGen, ldLocal!, attr2.MemberName, attr2.AssignValue, context);
				}
				else ReportCompileError(RESERVED.ERR_CANT_FIND_ARTICLE_PROPERTY_TO_ASIGN, RESERVED.IS_Rekonsutorakuta + attr.ActualText + RESERVED.IS_Ha_Folder + attr.GetType().Name, context, attr.Range);
			}
		}
		if (typeof(ISetHost).IsAssignableFrom(targetType))
		{
			// ISetHost types receive the static host field through their setPreference(IreHost)
			// method, called on the local holding the new instance.
			var isperpa = targetType.GetMethod("setPreference", [typeof(IreHost)])!;
			ilGen.Emit(OpCodes.Ldloc, ldLocal!);
			ilGen.Emit(OpCodes.Ldsfld, HostField);
			ilGen.Emit(OpCodes.Call, isperpa);
		}
		if (needLocal) ilGen.Emit(OpCodes.Ldloc, ldLocal!);
	}

	static FixedProcedure? FindEntryProcedure(Construct con, PType[] targs)
	{
		// Asks the construct for entry code matching the argument types. Callers treat null as no
		// matching entry.
		return con.GetEntryCode(targs);
	}

	void EmitConstructorCall(ILGenerator ilGen, BlockContext context, PType producer, IPhrase[]? args, ConstructorInfo ctr, PType[] argTypes)
	{
		// For a Construct, argument types come from its matching entry procedure, counting only
		// single parameters. Otherwise they come from the reflected constructor. When a Construct
		// has no entry procedure, the arguments are dropped and newobj runs with none.
		Type[] paramTypes; if (producer is Construct construct)
		{
			var uni = FindEntryProcedure(construct, argTypes);
			if (uni == null) { args = null; paramTypes = []; }
			else
			{
				var tg = new List<Type>();
				foreach (IUserParameter up in uni!.Parameters)
				{
					if (up is UserSingleParameter usp) tg.Add(GetSystemType(usp.Variable.ValueType));
				}
				paramTypes = tg.ToArray();
			}
		}
		else
		{
			var targ = new List<Type>();
			foreach (var param in ctr!.GetParameters())
			{
				targ.Add(param.ParameterType);
			}
			paramTypes = targ.ToArray();
		}
		// Each argument is converted to the parameter type at the same index. For arguments 1 and
		// "a" against an (Int, String) parameter list, element 0 converts to Int and element 1 to
		// String.
		if (args != null) for (int i = 0; i < args.Length; i++)
		 {
			 EmitPhraseWithType(ilGen, args[i], paramTypes[i], context);
		 }
		ilGen.Emit(OpCodes.Newobj, ctr);
	}

	ConstructorInfo? ResolveConstructor(PType inType, PType[] cts)
	{
		// For a Construct, the constructor comes from ProcedureConstructors keyed by the matching
		// entry procedure. When there is no entry and no argument types, it comes from
		// ConstructConstructors. Otherwise the result is null.
		if (inType is Construct dApr)
		{
			var uni = FindEntryProcedure(dApr, cts);
			if (uni == null)
			{
				if (cts.Length == 0 && ConstructConstructors.TryGetValue(dApr, out var b)) return b;
			}
			else if (ProcedureConstructors.TryGetValue(uni!, out var b)) return b;
			return null;
		}
		else if (inType is PTypeArray type)
		{
			var iype = GetSystemType(inType);
			var tts = ResolveClrTypes(cts);
			// When the array's CLR type has a plugin mapping, the constructor is taken from the
			// generic template and bound to that type with TypeBuilder.GetConstructor. Otherwise
			// it is read from the type directly.
			return HasPluginMapping(iype) ? TypeBuilder.GetConstructor(iype, type.GenericsTemplate.GetConstructor(tts)!) : iype.GetConstructor(tts);
		}
		else if (inType is PTypePlugin pluginType)
		{
			// Plugin types try their managed type first, then fall back to the system type lookup
			// that all other types use.
			var pluginCtor = PTypeManaged.GetConstructor(pluginType.ManagedType!, ResolveClrTypes(cts));
			if (pluginCtor != null) return pluginCtor;
		}
		return PTypeManaged.GetConstructor(GetSystemType(inType), ResolveClrTypes(cts));
	}

	Type[] ResolveClrTypes(PType[] itp)
	{
		// Keeps the input's length and order, using Object for null entries.
		var res = new Type[itp.Length];
		for (int i = 0; i < res.Length; i++)
			if (itp[i] != null) res[i] = ResolveClrType(itp[i])!;
			else res[i] = WKTypes.Object;
		return res;
	}

	/// <summary>項目アクセス句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitPropertyRead(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var siv = (設定項目アクセス句)phrase;
		var phrMinfo = siv.PropertyInfo;
		// A single-host property is read dynamically: the host field, receiver and property name
		// go to MemberGetter. The object result is unboxed or cast to the managed type, then
		// converted to the value type.
		if (IsSingleHostInfo(siv.ReceiverPhrase, phrMinfo))
		{
			var sgetter = MemberGetter;
			ilGen.Emit(OpCodes.Ldsfld, HostField);
			EmitPhraseOrThrow(ilGen, siv.ReceiverPhrase, context);
			ilGen.Emit(OpCodes.Ldstr, phrMinfo.Name);
			ilGen.Emit(OpCodes.Callvirt, sgetter);
			EmitUnboxOrCast(ilGen, phrMinfo.ManagedType, true);
			var resultType = GetSystemType(phrMinfo.ValueType);
			EmitConvertType(ilGen, resultType, phrMinfo.ManagedType);
		}
		else if (phrMinfo is PPropertyInfoPlugin pplg)
		{
			MethodInfo ainfo;
			// A plugin property that has a corresponding property is read through that property's
			// getter, and the result is converted from the called getter's return type.
			if (GetCorrespondProperty(pplg) != null)
				ainfo = GetCorrespondProperty(pplg)!.GetGetMethod()!;
			else
				ainfo = pplg.PropertyInfo.GetGetMethod()!;
			// Instance getters need the receiver, converted to the declaring type, below the call.
			// Static getters take none.
			if (!ainfo.IsStatic)
				EmitValueAs(ilGen, siv.ReceiverPhrase, pplg.DeclaringType, context);
			ILUtils.EmitCall(ilGen, ainfo);
			var resultType = GetSystemType(phrMinfo.ValueType);
			EmitConvertType(ilGen, resultType, ainfo.ReturnType);
		}
		else if (phrMinfo is PPropertyInfoProcedure propproc)
		{
			// A procedure-backed property calls the method compiled for its getter procedure.
			var mi = GetProcedureMethod(propproc.GetterProcedure);
			if (!mi.IsStatic)
				EmitValueAs(ilGen, siv.ReceiverPhrase, phrMinfo.DeclaringType, context);
			ILUtils.EmitCall(ilGen, mi);
			var resultType = GetSystemType(phrMinfo.ValueType);
			EmitConvertType(ilGen, resultType, mi.ReturnType);
		}
		else if (phrMinfo is PPropertyInfoManaged pman)
		{
			// A managed property's getter result is left as returned, with no conversion to the
			// value type.
			var mi = pman.PropertyInfo.GetGetMethod()!;
			if (!mi.IsStatic)
				EmitValueAs(ilGen, siv.ReceiverPhrase, phrMinfo.DeclaringType, context);
			ILUtils.EmitCall(ilGen, mi);
		}
		else throw new InvalidOperationException();
		return true;
	}

	//この関数で明示キャストを行う
	void EmitValueAs(ILGenerator ilGen, IPhrase phrase, PType type, BlockContext context)
	{
		// Pushes a phrase's value in the form needed for the given type. Plugin types are stored
		// as their managed type and others as their system type.
		var itype = GetSystemType(type);
		var storeType = type is PTypePlugin ? type.ManagedType! : itype;
		// A variable whose type is a value type is pushed by address instead of by value.
		if (itype.IsValueType && phrase is IVariableToken vtkn)
		{
			var vinfo = vtkn.Variable;
			EmitVariableAddress(ilGen, vinfo, context);
			return;
		}
		if (type.IsWarpperType)
		{
			var ctor = GetCachedGenericMethod(type.ManagedType!);
			ilGen.Emit(OpCodes.Ldsfld, HostField);
			EmitPhraseOrThrow(ilGen, phrase, context);
			ilGen.Emit(OpCodes.Callvirt, ctor);
			return;
		}
		EmitPhraseOrThrow(ilGen, phrase, context);
		if (type.IsPrimitive)
		{
			var oldtype = GetPhraseType(phrase, context);
			// For primitive targets, a value not assignable to the storage type is constructed
			// into it. A value-type result is then spilled to a temporary, and its address is
			// pushed.
			if (!storeType.IsAssignableFrom(oldtype))
			{
				var enumType = phrase.GetPType();
				EmitCoreValueConstruction(ilGen, storeType, oldtype);
				if (storeType.IsValueType)
				{
					var tmpLocal = ilGen.DeclareLocal(storeType);
					ilGen.Emit(OpCodes.Stloc, tmpLocal);
					ilGen.Emit(OpCodes.Ldloca, tmpLocal);
				}
			}
		}
		else
		{
			var inType = phrase.GetPType();
			// A phrase with no analysed type is converted directly to the storage type.
			if (inType == null)
			{
				EmitValueConversion(ilGen, storeType);
				return;
			}
			var retType = GetPhraseType(phrase, context);
			// A different source type assignable to the target gets a checked cast. A target
			// assignable from the source is converted instead, and value-type results again go
			// through a temporary's address.
			if (!ReferenceEquals(inType, type) && inType.IsAssignable(type))
			{
				EmitTypeCheckCast(ilGen, storeType, retType);
			}
			else if (type.IsAssignable(inType))
			{
				EmitConvertType(ilGen, itype, retType);
				if (itype.IsValueType)
				{
					var tmpLocal = ilGen.DeclareLocal(storeType);
					ilGen.Emit(OpCodes.Stloc, tmpLocal);
					ilGen.Emit(OpCodes.Ldloca, tmpLocal);
				}
			}
			else
			{
				// Unrelated types are boxed if needed, converted to IProduireValue, then unboxed
				// or cast to the storage type.
				var productType = ResolveClrType(inType);
				EmitBoxIfValueType(ilGen, productType);
				EmitValueConversion(ilGen, WKTypes.IProduireValue);
				EmitUnboxOrCast(ilGen, storeType, true);
			}
		}
	}

	//ロード専用の翻訳
	bool EmitMemberRead(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var acc = (ObjectAccessPhrase)phrase;
		// Reads a member by name at run time: the host field, receiver value and the member's
		// source text go to MemberGetter, and its result is left as returned.
		ilGen.Emit(OpCodes.Ldsfld, HostField);
		EmitPhraseOrThrow(ilGen, acc.ReceiverPhrase, context);
		ilGen.Emit(OpCodes.Ldstr, acc.MemberPhrase.ActualText);
		ilGen.Emit(OpCodes.Callvirt, MemberGetter);
		return true;
	}

	/// <summary>補助名詞句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitOverloadedCall(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var ua = (BaseNounPhrase)phrase;
		// Ensures plugin fields exist for every overload of the verb in this source file, then
		// emits a dynamic call by the verb's short name with the receiver as argument.
		DefinePluginFields(ua.PVerb.Overloads, context.GetSourceFile());
		EmitNamedInvoke(ilGen, context, ua.PVerb.ShortName, ua.ReceiverPhrase);
		return true;
	}

	void EmitNamedInvoke(ILGenerator ilGen, BlockContext context, string name, IPhrase expr)
	{
		// After the closure scope setup, DynamicCallMethod receives argument 0, the name and the
		// phrase value, in that order.
		EmitClosureScope(ilGen, context);
		ilGen.Emit(OpCodes.Ldarg_0);
		ilGen.Emit(OpCodes.Ldstr, name);
		EmitPhraseOrThrow(ilGen, expr, context);
		ilGen.Emit(OpCodes.Call, DynamicCallMethod);
	}

	/// <summary>被数演算指標句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitMathIndexer(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var biIndex = (MathIndexerAccessPhrase)phrase;
		// The math form passes its function name as the receiver to EmitPhraseOperand. Only the
		// zero-indexer form below passes true as the final flag.
		return EmitPhraseOperand(ilGen, biIndex.FunctionName, biIndex.ParameterPhrase, biIndex.GetPType(), false, context);
	}

	/// <summary>指標アクセス句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitIndexerAccess(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var iaphr = (インデクサアクセス句)phrase;
		return EmitPhraseOperand(ilGen, iaphr.ReceiverPhrase, iaphr.MemberPhrase, iaphr.GetPType(), false, context);
	}

	bool EmitZeroIndexerAccess(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var zaphr = (零インデクサアクセス句)phrase;
		return EmitPhraseOperand(ilGen, zaphr.ReceiverPhrase, zaphr.MemberPhrase, zaphr.GetPType(), true, context);
	}

	/// <summary>後置アクセス句のコンパイルを行います。</summary>
	/// <param name="ilGen">コード生成器。</param>
	/// <param name="phrase">コンパイル対象の句。</param>
	/// <param name="context">コンパイル文脈。</param>
	/// <returns>コンパイルに成功したらtrue、失敗したらfalse。</returns>
	bool EmitPostfixAccess(ILGenerator ilGen, IPhrase phrase, BlockContext context)
	{
		var paphr = (過去後置アクセス句)phrase;
		string str = paphr.MemberPhrase.Text;
		// For the member texts in RESERVED.IS_Yukkuri_To and
		// RESERVED.IS_Gokuyukkuri_Yukkutimasite_Ne, the receiver value is pushed unchanged. Any
		// other member is read dynamically through MemberGetter by its source text.
		if (str == RESERVED.IS_Yukkuri_To || str == RESERVED.IS_Gokuyukkuri_Yukkutimasite_Ne) EmitPhraseOrThrow(ilGen, paphr.ReceiverPhrase, context);
		else
		{
			ilGen.Emit(OpCodes.Ldsfld, HostField);
			EmitPhraseOrThrow(ilGen, paphr.ReceiverPhrase, context);
			ilGen.Emit(OpCodes.Ldstr, paphr.MemberPhrase.ActualText);
			ilGen.Emit(OpCodes.Callvirt, MemberGetter);
		}
		return true;
	}
}
