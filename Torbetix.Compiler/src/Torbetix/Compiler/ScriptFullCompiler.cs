/*
 * Turns parsed script constructs into CLR types with Reflection.Emit, in passes that share the
 * dictionaries keyed by syntax-tree nodes. DefineConstructType declares each type and registers
 * its TypeContext in constructBuilders and pendingConstructs. DefineConstructMembers then sets the
 * base type, interfaces and fields, and defines methods through DefineProcedureTypes and accessors
 * through DefineProperties, recording every MethodBuilder in procedureMethods. DefineConstruct
 * defines a construct's script base and interfaces first, then adds its events with backing fields
 * and its constructors. The constructor fills two dispatch tables that map phrase types to the
 * emitters for expressions and for statements.
 */
using a;
using App.Cli;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Compiler;

public sealed partial class ScriptFullCompiler
{
	/// <summary>
	/// Dispatch table from statement phrase types to their emitters, filled by InitProcedureSteps
	/// when the compiler is constructed.
	/// </summary>
	private DelegateList<StatementEmitter> procedureSteps;

	private ModuleBuilder moduleBuilder;

	private TypeBuilder mainClassBuilder;

	private TypeBuilder globalClassBuilder;

	private ILGenerator initIlGenerator;

	private ILGenerator initIl;

	private FieldBuilder HostField;

	private MethodBuilder mainMethod;

	private TypeBuilder currentTypeBuilder;

	private ProduireFile outputFile;

	/// <summary>
	/// DefineConstructMembers reads this before and after defining a construct's members and
	/// reports success only if it did not grow.
	/// </summary>
	private int errorCount;

	/// <summary>
	/// Backing delegate for the CompileError event; the accessors replace it with compare-and-swap
	/// loops rather than taking a lock.
	/// </summary>
	private CompileErrorHandler compileErrorHandler;

	private int nestedTypeCounter;

	private static MethodInfo delegateCombineMethod;

	private static MethodInfo delegateRemoveMethod;

	private DelegateList<PhraseEmitter> expressionSteps = new DelegateList<PhraseEmitter>();

	/// <summary>
	/// DefineProcedureTypes adds ordinary procedures and DefineProperties adds getters and setters;
	/// Dictionary.Add throws if the same procedure node is registered twice.
	/// </summary>
	private Dictionary<Torbetix.Ast.Procedure, MethodBuilder> procedureMethods = new Dictionary<Torbetix.Ast.Procedure, MethodBuilder>();

	/// <summary>
	/// Filled by DefineConstructType; DefineConstruct and DefineConstructMembers return early for a
	/// construct that has no entry here.
	/// </summary>
	private Dictionary<Torbetix.Ast.Construct, TypeContext> constructBuilders = new Dictionary<Torbetix.Ast.Construct, TypeContext>();

	private Dictionary<System.Type, Torbetix.TypeModel.PType> pluginTypeMap = new Dictionary<System.Type, Torbetix.TypeModel.PType>();

	/// <summary>
	/// Filled in DefineConstruct with one constructor for each はじめ procedure of a construct.
	/// </summary>
	private Dictionary<Torbetix.Ast.FixedProcedure, ConstructorBuilder> ProcedureConstructors = new Dictionary<Torbetix.Ast.FixedProcedure, ConstructorBuilder>();

	/// <summary>
	/// The parameterless constructor of a construct: either a はじめ that maps to no CLR parameters,
	/// or the public default one DefineConstruct adds when the construct has no はじめ.
	/// </summary>
	private Dictionary<Torbetix.Ast.Construct, ConstructorBuilder> ConstructConstructors = new Dictionary<Torbetix.Ast.Construct, ConstructorBuilder>();

	private Dictionary<Torbetix.TypeModel.PType, FieldBuilder> typeFields = new Dictionary<Torbetix.TypeModel.PType, FieldBuilder>();

	/// <summary>
	/// Type contexts in the order DefineConstructType declared them.
	/// </summary>
	private List<TypeContext> pendingConstructs = new List<TypeContext>();

	/// <summary>
	/// Keys are matched against a complement's particle text in DefineProcedureTypes; a hit gives
	/// the parameter that dedicated attribute, a miss falls back to the general particle attribute.
	/// </summary>
	private Dictionary<string, System.Type> attributeTypes = new Dictionary<string, System.Type>();

	private Dictionary<string, FieldBuilder> namedFields = new Dictionary<string, FieldBuilder>();

	private Dictionary<FieldBuilder, string[]> fieldNames = new Dictionary<FieldBuilder, string[]>();

	/// <summary>
	/// Maps each event node to the private delegate field that its emitted add and remove methods
	/// update.
	/// </summary>
	private Dictionary<Torbetix.Ast.ConstructEvent, FieldBuilder> eventFields = new Dictionary<Torbetix.Ast.ConstructEvent, FieldBuilder>();

	public CompileOptions Options = new CompileOptions();

	public ScriptFullCompiler()
	{
		// Both dispatch tables are built first, so every emitter is registered before the instance
		// is used.
		InitProcedureSteps();
		InitExpressionSteps();
		// attributeTypes is filled with Add, so two equal keys would throw here while the compiler
		// is being constructed.
		attributeTypes.Add(BuildStrings.aaf(), typeof(をAttribute));
		attributeTypes.Add(BuildStrings.aag(), typeof(へAttribute));
		// Two different particle texts map to the same attribute type, so a parameter marked with
		// either gets the same attribute.
		attributeTypes.Add(BuildStrings.aah(), typeof(へAttribute));
		attributeTypes.Add(BuildStrings.aai(), typeof(というAttribute));
		attributeTypes.Add(BuildStrings.aaj(), typeof(としてAttribute));
		attributeTypes.Add(BuildStrings.aak(), typeof(からAttribute));
		attributeTypes.Add(BuildStrings.aal(), typeof(までAttribute));
		attributeTypes.Add(BuildStrings.aam(), typeof(だけAttribute));
		attributeTypes.Add(BuildStrings.aan(), typeof(でAttribute));
		attributeTypes.Add(BuildStrings.aao(), typeof(がAttribute));
		attributeTypes.Add(BuildStrings.aap(), typeof(とAttribute));
		attributeTypes.Add(BuildStrings.aaq(), typeof(文字Attribute));
	}

	/// <summary>
	/// Several phrase types share one emitter: 丸囲い句 and 四角囲い句 both go to EmitEnclosedPhrase, and
	/// 自分代名詞字句, ThisPronounContextToken and これ代名詞字句 all go to EmitThisLoad.
	/// </summary>
	private void InitExpressionSteps()
	{
		expressionSteps = new DelegateList<PhraseEmitter>();
		expressionSteps.Add(PhraseTypes.丸囲い句, new PhraseEmitter(EmitEnclosedPhrase));
		expressionSteps.Add(PhraseTypes.四角囲い句, new PhraseEmitter(EmitEnclosedPhrase));
		expressionSteps.Add(PhraseTypes.文字列字句片, new PhraseEmitter(EmitTextLiteral));
		expressionSteps.Add(PhraseTypes.文字列定数句, new PhraseEmitter(EmitTextLiteral));
		expressionSteps.Add(PhraseTypes.NumberTokenInt, new PhraseEmitter(EmitIntLiteral));
		expressionSteps.Add(PhraseTypes.NumberTokenLong, new PhraseEmitter(EmitLongLiteral));
		expressionSteps.Add(PhraseTypes.NumberTokenFloat, new PhraseEmitter(EmitFloatLiteral));
		expressionSteps.Add(PhraseTypes.NumberTokenDouble, new PhraseEmitter(EmitDoubleLiteral));
		expressionSteps.Add(PhraseTypes.NumberTokenDecimal, new PhraseEmitter(EmitDecimalLiteral));
		expressionSteps.Add(PhraseTypes.二項演算式, new PhraseEmitter(EmitBinaryOperation));
		expressionSteps.Add(PhraseTypes.符号付き句, new PhraseEmitter(EmitSignedExpression));
		expressionSteps.Add(PhraseTypes.ブロック句, new PhraseEmitter(EmitBlockPhrase));
		expressionSteps.Add(PhraseTypes.ParameteredBlock, new PhraseEmitter(EmitParameteredBlockPhrase));
		expressionSteps.Add(PhraseTypes.判断冒頭句, new PhraseEmitter(EmitConditionHeadPhrase));
		expressionSteps.Add(PhraseTypes.否定条件句, new PhraseEmitter(EmitNegatedCondition));
		expressionSteps.Add(PhraseTypes.日本語条件句, new PhraseEmitter(EmitJapaneseCondition));
		expressionSteps.Add(PhraseTypes.末尾付き日本語条件句, new PhraseEmitter(EmitJapaneseCondition));
		expressionSteps.Add(PhraseTypes.CompareCallExpression, new PhraseEmitter(MakeCodeCompareCall));
		expressionSteps.Add(PhraseTypes.TypeOfCondition, new PhraseEmitter(EmitTypeOfCheck));
		expressionSteps.Add(PhraseTypes.複文条件句, new PhraseEmitter(EmitCompoundCondition));
		expressionSteps.Add(PhraseTypes.キャスト句, new PhraseEmitter(EmitCast));
		expressionSteps.Add(PhraseTypes.自分代名詞字句, new PhraseEmitter(EmitThisLoad));
		expressionSteps.Add(PhraseTypes.ThisPronounContextToken, new PhraseEmitter(EmitThisLoad));
		expressionSteps.Add(PhraseTypes.これ代名詞字句, new PhraseEmitter(EmitThisLoad));
		// なし and ItPronounContextToken are both emitted by EmitDynamicPhrase.
		expressionSteps.Add(PhraseTypes.なし, new PhraseEmitter(EmitDynamicPhrase));
		expressionSteps.Add(PhraseTypes.ItPronounContextToken, new PhraseEmitter(EmitDynamicPhrase));
		expressionSteps.Add(PhraseTypes.無字句, new PhraseEmitter(EmitNullLiteral));
		expressionSteps.Add(PhraseTypes.真値字句, new PhraseEmitter(EmitTrueLiteral));
		expressionSteps.Add(PhraseTypes.偽値字句, new PhraseEmitter(EmitFalseLiteral));
		// バツ字句 shares EmitFalseLiteral with 偽値字句, so both produce the same false value.
		expressionSteps.Add(PhraseTypes.バツ字句, new PhraseEmitter(EmitFalseLiteral));
		expressionSteps.Add(PhraseTypes.連結文字列句, new PhraseEmitter(EmitLiteralText));
		expressionSteps.Add(PhraseTypes.定型句, new PhraseEmitter(EmitLinkedPhrase));
		// 変数宣言句 is registered in this table and in procedureSteps; the table that is consulted
		// decides which emitter runs.
		expressionSteps.Add(PhraseTypes.変数宣言句, new PhraseEmitter(EmitVariableDeclaration));
		expressionSteps.Add(PhraseTypes.変数字句, new PhraseEmitter(EmitVariableReference));
		expressionSteps.Add(PhraseTypes.特別変数字句, new PhraseEmitter(EmitSpecialVariable));
		expressionSteps.Add(PhraseTypes.種類字句, new PhraseEmitter(LoadTokenValue));
		expressionSteps.Add(PhraseTypes.ParameteredType, new PhraseEmitter(LoadFunctionStyle));
		expressionSteps.Add(PhraseTypes.AttributedTypeName, new PhraseEmitter(LoadAttributedTypeName));
		expressionSteps.Add(PhraseTypes.ネット型名句, new PhraseEmitter(LoadDotNetType));
		expressionSteps.Add(PhraseTypes.MathFunctionStyle, new PhraseEmitter(LoadMathFunction));
		expressionSteps.Add(PhraseTypes.フィールドアクセス句, new PhraseEmitter(LoadFieldAccess));
		expressionSteps.Add(PhraseTypes.設定項目名字句, new PhraseEmitter(LoadPropertyAccess));
		expressionSteps.Add(PhraseTypes.フィールド名字句, new PhraseEmitter(LoadFieldName));
		expressionSteps.Add(PhraseTypes.メンバ名字句, new PhraseEmitter(LoadMemberName));
		expressionSteps.Add(PhraseTypes.TypicalFunctionStyle, new PhraseEmitter(LoadTypicalFunction));
		expressionSteps.Add(PhraseTypes.TypicalReceiverFunctionStyle, new PhraseEmitter(LoadReceiverFunction));
		expressionSteps.Add(PhraseTypes.DotNetClassicStyle, new PhraseEmitter(LoadDotNetClassicStyle));
		expressionSteps.Add(PhraseTypes.未知語字句, new PhraseEmitter(LoadUnknownWord));
		// ひらがな字句 is handled as an unknown word, the same way as 未知語字句.
		expressionSteps.Add(PhraseTypes.ひらがな字句, new PhraseEmitter(LoadUnknownWord));
		expressionSteps.Add(PhraseTypes.DoubleQuoted, new PhraseEmitter(LoadEnclosedPhrase));
		expressionSteps.Add(PhraseTypes.反復句, new PhraseEmitter(EmitForEachLoop));
		expressionSteps.Add(PhraseTypes.それ代名詞字句, new PhraseEmitter(EmitDelegatedPhrase));
		expressionSteps.Add(PhraseTypes.静的変数式, new PhraseEmitter(EmitStaticVariable));
		expressionSteps.Add(PhraseTypes.範囲句, new PhraseEmitter(EmitRangeCreation));
		expressionSteps.Add(PhraseTypes.配列句, new PhraseEmitter(LoadArrayPhrase));
		expressionSteps.Add(PhraseTypes.辞書定数句, new PhraseEmitter(EmitDictionaryLiteral));
		expressionSteps.Add(PhraseTypes.CreateObjectExpression, new PhraseEmitter(EmitCreateObject));
		expressionSteps.Add(PhraseTypes.ObjectAccess, new PhraseEmitter(EmitMemberRead));
		expressionSteps.Add(PhraseTypes.BaseNoun, new PhraseEmitter(EmitOverloadedCall));
		expressionSteps.Add(PhraseTypes.設定項目アクセス句, new PhraseEmitter(EmitPropertyRead));
		expressionSteps.Add(PhraseTypes.MathIndexerAccessPhrase, new PhraseEmitter(EmitMathIndexer));
		expressionSteps.Add(PhraseTypes.インデクサアクセス句, new PhraseEmitter(EmitIndexerAccess));
		expressionSteps.Add(PhraseTypes.零インデクサアクセス句, new PhraseEmitter(EmitZeroIndexerAccess));
		expressionSteps.Add(PhraseTypes.過去後置アクセス句, new PhraseEmitter(EmitPostfixAccess));
		expressionSteps.Add(PhraseTypes.ParticalCallExpression, new PhraseEmitter(EmitParticlePhrase));
		expressionSteps.Add(PhraseTypes.OrdinalVerb, new PhraseEmitter(EmitOrdinalVerbPhrase));
		expressionSteps.Add(PhraseTypes.序数詞句, new PhraseEmitter(EmitOrdinalPhrase));
		expressionSteps.Add(PhraseTypes.ComplementBaseNoun, new PhraseEmitter(EmitComplementBasePhrase));
		expressionSteps.Add(PhraseTypes.StaticCallExpression, new PhraseEmitter(EmitDefaultPhrase));
		// In expression position a Sentence goes to EmitSequencePhrase; as a statement,
		// procedureSteps sends it to EmitExpressionStatement instead.
		expressionSteps.Add(PhraseTypes.Sentence, new PhraseEmitter(EmitSequencePhrase));
		expressionSteps.Add(PhraseTypes.DynamicCallExpression, new PhraseEmitter(MakeCodeResolvedDynamicCall));
		expressionSteps.Add(PhraseTypes.動詞字句, new PhraseEmitter(MakeCodeNoArgsCall));
		expressionSteps.Add(PhraseTypes.動詞名詞化, new PhraseEmitter(MakeCodeNoArgsCall));
		// Parse errors and incomplete statements share EmitInvalidPhrase.
		expressionSteps.Add(PhraseTypes.ParseError, new PhraseEmitter(EmitInvalidPhrase));
		expressionSteps.Add(PhraseTypes.IncompleteStatement, new PhraseEmitter(EmitInvalidPhrase));
		expressionSteps.Add(PhraseTypes.RuntimeValuePhrase, new PhraseEmitter(EmitUnsupportedPhrase));
		expressionSteps.Add(PhraseTypes.複文句, new PhraseEmitter(EmitFormerThenValue));
		expressionSteps.Add(PhraseTypes.MultipleParticleDummy, new PhraseEmitter(EmitMultipleParticleArray));
	}

	/// <summary>
	/// ブロック句 and 変数宣言句 also appear in expressionSteps; the statement versions registered here take
	/// over when a phrase stands as a statement.
	/// </summary>
	private void InitProcedureSteps()
	{
		procedureSteps = new DelegateList<StatementEmitter>();
		procedureSteps.Add(PhraseTypes.Sentence, new StatementEmitter(EmitExpressionStatement));
		procedureSteps.Add(PhraseTypes.NoArgsProcedureCallExpression, new StatementEmitter(EmitProcedureCallStatement));
		procedureSteps.Add(PhraseTypes.もし文, new StatementEmitter(EmitIfStatement));
		procedureSteps.Add(PhraseTypes.繰り返し文, new StatementEmitter(EmitRepeatStatement));
		procedureSteps.Add(PhraseTypes.TryCatchStatement, new StatementEmitter(EmitTryStatement));
		procedureSteps.Add(PhraseTypes.分岐文, new StatementEmitter(EmitSelectStatement));
		procedureSteps.Add(PhraseTypes.変数宣言句, new StatementEmitter(EmitVariableDeclaration));
		procedureSteps.Add(PhraseTypes.ブロック句, new StatementEmitter(EmitBlockStatement));
		procedureSteps.Add(PhraseTypes.対象限定文, new StatementEmitter(EmitRestrictedStatement));
		procedureSteps.Add(PhraseTypes.返す文, new StatementEmitter(EmitReturnStatement));
		procedureSteps.Add(PhraseTypes.抜け出す文, new StatementEmitter(EmitBreakStatement));
		procedureSteps.Add(PhraseTypes.続ける文, new StatementEmitter(EmitContinueStatement));
		procedureSteps.Add(PhraseTypes.変える文, new StatementEmitter(EmitChangeStatement));
		procedureSteps.Add(PhraseTypes.使う文, new StatementEmitter(EmitUseStatement));
		procedureSteps.Add(PhraseTypes.RaiseEventStatement, new StatementEmitter(EmitRaiseEventStatement));
		procedureSteps.Add(PhraseTypes.参照する文, new StatementEmitter(EmitReferStatement));
		// Comments, whitespace, single-line comments and annotations all go to EmitNoOpStatement.
		procedureSteps.Add(PhraseTypes.コメント字句, new StatementEmitter(EmitNoOpStatement));
		procedureSteps.Add(PhraseTypes.空白字句, new StatementEmitter(EmitNoOpStatement));
		procedureSteps.Add(PhraseTypes.一行コメント字句, new StatementEmitter(EmitNoOpStatement));
		procedureSteps.Add(PhraseTypes.アノテーション文, new StatementEmitter(EmitNoOpStatement));
		procedureSteps.Add(PhraseTypes.GenerateIncomplete, new StatementEmitter(EmitIncompleteStatement));
	}

	public event CompileErrorHandler CompileError
	{
		add
		{
			// Lock-free add: read the current delegate, combine the new handler with it, and
			// publish the result only if the field still holds what was read.
			CompileErrorHandler current = compileErrorHandler;
			CompileErrorHandler previous;
			do
			{
				previous = current;
				CompileErrorHandler combined = (CompileErrorHandler)System.Delegate.Combine(previous, value);
				// CompareExchange returns the field's value before the exchange. If another thread
				// changed it in the meantime, that newer value differs from previous and the loop
				// retries with it.
				current = System.Threading.Interlocked.CompareExchange(ref compileErrorHandler, combined, previous);
			}
			while (current != previous);
		}
		remove
		{
			// Same retry loop as add but with Delegate.Remove. Removing a handler that is not in
			// the list leaves the list unchanged, and removing the last one stores null.
			CompileErrorHandler current = compileErrorHandler;
			CompileErrorHandler previous;
			do
			{
				previous = current;
				CompileErrorHandler removed = (CompileErrorHandler)System.Delegate.Remove(previous, value);
				current = System.Threading.Interlocked.CompareExchange(ref compileErrorHandler, removed, previous);
			}
			while (current != previous);
		}
	}

	/// <summary>
	/// <paramref name="construct"/> に対してイベント情報を処理します。
	/// </summary>
	/// <param name="construct">対象の構造型</param>
	private void DefineConstruct(Torbetix.Ast.Construct construct)
	{
		// Only constructs declared through DefineConstructType have a TypeContext; any other
		// construct is skipped here.
		if (!constructBuilders.TryGetValue(construct, out var value))
		{
			return;
		}
		// IsEmitted is set only at the very end, so a construct reached again through another
		// derived type gets its events and constructors just once.
		if (value.IsEmitted)
		{
			return;
		}
		Torbetix.TypeModel.PType inheritType = construct.InheritType;
		// The script base construct and the implemented script constructs are defined first, so
		// their constructors and event fields exist before this type's.
		if (inheritType is Torbetix.Ast.Construct construct2)
		{
			DefineConstruct(construct2);
		}
		if (construct.Implements is not null)
		{
			foreach (Torbetix.TypeModel.PType item in construct.Implements)
			{
				if (item is Torbetix.Ast.Construct construct3)
				{
					DefineConstruct(construct3);
				}
			}
		}
		// Interfaces get no events and no constructors, and they return before IsEmitted is set.
		if (construct.IsInterface)
		{
			return;
		}
		TypeBuilder s = value.Builder;
		if (construct.Events is not null)
		{
			foreach (Torbetix.TypeModel.IPEvent item2 in construct.Events)
			{
				// Each event is cast to ConstructEvent, so any other IPEvent implementation throws
				// InvalidCastException here.
				Torbetix.Ast.ConstructEvent eventInfo = (Torbetix.Ast.ConstructEvent)item2;
				// Every event uses ProduireEventHandler as its delegate type, and its backing
				// field is a private field with the event's own name.
				System.Type returnType = typeof(ProduireEventHandler);
				EventBuilder eventBuilder = s.DefineEvent(eventInfo.Name, System.Reflection.EventAttributes.None, returnType);
				FieldBuilder backingFieldBuilder = s.DefineField(eventInfo.Name, returnType, FieldAttributes.Private);
				MethodBuilder addBuilder = DefineEventAdder(s, eventInfo, backingFieldBuilder, returnType);
				eventBuilder.SetAddOnMethod(addBuilder);
				MethodBuilder removeBuilder = DefineEventRemover(s, eventInfo, backingFieldBuilder, returnType);
				eventBuilder.SetRemoveOnMethod(removeBuilder);
				eventFields.Add(eventInfo, backingFieldBuilder);
			}
		}
		// Records whether any はじめ constructor was defined; that decides below whether a default
		// constructor is added.
		bool flag = false;
		foreach (Torbetix.Ast.ICodeElement item3 in construct.CodeList)
		{
			// Only FixedProcedure entries of kind はじめ become constructors; everything else in
			// CodeList is ignored here.
			if (!(item3 is Torbetix.Ast.FixedProcedure fp) || fp.Kind != Torbetix.Ast.Procedure.ProcedureKinds.はじめ)
			{
				continue;
			}
			// Visibility sits in the low bits of MethodAttributes. FamANDAssem is 2 and Family is
			// 4, so their OR is 6, the value of Public; a Protected はじめ narrows this to Family
			// alone.
			MethodAttributes methodAttributes = MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig;
			if (((Torbetix.TypeModel.手順定義)fp).Modifier == Torbetix.Ast.AccessModifiers.Protected)
			{
				methodAttributes = MethodAttributes.Family;
			}
			List<System.Type> list = new List<System.Type>();
			// Only UserSingleParameter entries add a CLR parameter type, so the constructor can
			// have fewer parameters than fp.Parameters lists.
			foreach (Torbetix.Ast.IUserParameter parameter in fp.Parameters)
			{
				if (parameter is Torbetix.Ast.UserSingleParameter usp)
				{
					list.Add(GetSystemType(((Torbetix.Ast.PVariable)usp.Variable).ValueType));
				}
			}
			ConstructorBuilder constructorBuilder = s.DefineConstructor(methodAttributes, CallingConventions.Standard, list.ToArray());
			constructorBuilder.InitLocals = true;
			ProcedureConstructors.Add(fp, constructorBuilder);
			// A はじめ that maps to no CLR parameters is also recorded as the construct's
			// parameterless constructor.
			if (list.Count == 0)
			{
				ConstructConstructors.Add(construct, constructorBuilder);
			}
			flag = true;
		}
		// With no はじめ at all, the type still gets a public parameterless constructor, so such a
		// construct also gets an entry in ConstructConstructors.
		if (!flag)
		{
			ConstructorBuilder constructorBuilder2 = s.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, System.Type.EmptyTypes);
			constructorBuilder2.InitLocals = true;
			ConstructConstructors.Add(construct, constructorBuilder2);
		}
		value.IsEmitted = true;
	}

	/// <summary>
	/// Emits a retry loop for the add accessor. It loads the field into local 0, copies it to local
	/// 1, and combines local 1 with the argument into local 2. It then exchanges the field from
	/// local 1 to local 2 and stores the returned value in local 0, repeating while that value
	/// differs from local 1.
	/// </summary>
	private MethodBuilder DefineEventAdder(TypeBuilder typeBuilder, Torbetix.Ast.ConstructEvent constructEvent, FieldBuilder field, System.Type handlerType)
	{
		// FamANDAssem combined with Family equals Public (6), so the accessor is public,
		// hide-by-sig and special-named, as event accessors are.
		MethodBuilder methodBuilder = typeBuilder.DefineMethod("add_" + constructEvent.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName);
		methodBuilder.SetParameters(handlerType);
		ILGenerator iLGenerator = methodBuilder.GetILGenerator();
		LocalBuilder local = iLGenerator.DeclareLocal(handlerType);
		LocalBuilder local2 = iLGenerator.DeclareLocal(handlerType);
		LocalBuilder local3 = iLGenerator.DeclareLocal(handlerType);
		LocalBuilder local4 = iLGenerator.DeclareLocal(typeof(bool));
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldfld, field);
		iLGenerator.Emit(OpCodes.Stloc, local);
		Label label = iLGenerator.DefineLabel();
		iLGenerator.MarkLabel(label);
		iLGenerator.Emit(OpCodes.Ldloc, local);
		iLGenerator.Emit(OpCodes.Stloc, local2);
		iLGenerator.Emit(OpCodes.Ldloc, local2);
		iLGenerator.Emit(OpCodes.Ldarg_1);
		// Combine is typed on System.Delegate, so Castclass restores handlerType before the result
		// is stored in a typed local.
		iLGenerator.Emit(OpCodes.Call, typeof(System.Delegate).GetMethod("Combine", new System.Type[2]
		{
			typeof(System.Delegate),
			typeof(System.Delegate)
		}));
		iLGenerator.Emit(OpCodes.Castclass, handlerType);
		iLGenerator.Emit(OpCodes.Stloc, local3);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldflda, field);
		iLGenerator.Emit(OpCodes.Ldloc, local3);
		iLGenerator.Emit(OpCodes.Ldloc, local2);
		// The loop below overwrites this result with the first generic CompareExchange it finds,
		// closed over handlerType; the exact-signature lookup stands only if no generic overload
		// exists.
		MethodInfo method = typeof(System.Threading.Interlocked).GetMethod("CompareExchange", new System.Type[3]
		{
			handlerType.MakeByRefType(),
			handlerType,
			handlerType
		});
		System.Reflection.MethodInfo[] methods = typeof(System.Threading.Interlocked).GetMethods();
		foreach (System.Reflection.MethodInfo methodInfo in methods)
		{
			if (methodInfo.Name == "CompareExchange" && methodInfo.IsGenericMethod)
			{
				method = methodInfo.MakeGenericMethod(handlerType);
				break;
			}
		}
		iLGenerator.Emit(OpCodes.Call, method);
		iLGenerator.Emit(OpCodes.Stloc, local);
		iLGenerator.Emit(OpCodes.Ldloc, local);
		iLGenerator.Emit(OpCodes.Ldloc, local2);
		// Comparing the equality result with 0 negates it, so local 3 is true when the exchange
		// found a different value. Brtrue_S then jumps back to the label to retry.
		iLGenerator.Emit(OpCodes.Ceq);
		iLGenerator.Emit(OpCodes.Ldc_I4_0);
		iLGenerator.Emit(OpCodes.Ceq);
		iLGenerator.Emit(OpCodes.Stloc, local4);
		iLGenerator.Emit(OpCodes.Ldloc, local4);
		iLGenerator.Emit(OpCodes.Brtrue_S, label);
		iLGenerator.Emit(OpCodes.Ret);
		return methodBuilder;
	}

	/// <summary>
	/// Emits the remove accessor with the same compare-and-swap loop as DefineEventAdder, but with
	/// Delegate.Remove in place of Combine.
	/// </summary>
	private MethodBuilder DefineEventRemover(TypeBuilder typeBuilder, Torbetix.Ast.ConstructEvent constructEvent, FieldBuilder field, System.Type handlerType)
	{
		MethodBuilder methodBuilder = typeBuilder.DefineMethod("remove_" + constructEvent.Name, MethodAttributes.FamANDAssem | MethodAttributes.Family | MethodAttributes.HideBySig | MethodAttributes.SpecialName);
		methodBuilder.SetParameters(constructEvent.EventHandlerType);
		ILGenerator iLGenerator = methodBuilder.GetILGenerator();
		LocalBuilder local = iLGenerator.DeclareLocal(handlerType);
		LocalBuilder local2 = iLGenerator.DeclareLocal(handlerType);
		LocalBuilder local3 = iLGenerator.DeclareLocal(handlerType);
		LocalBuilder local4 = iLGenerator.DeclareLocal(typeof(bool));
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldfld, field);
		iLGenerator.Emit(OpCodes.Stloc, local);
		Label label = iLGenerator.DefineLabel();
		iLGenerator.MarkLabel(label);
		iLGenerator.Emit(OpCodes.Ldloc, local);
		iLGenerator.Emit(OpCodes.Stloc, local2);
		iLGenerator.Emit(OpCodes.Ldloc, local2);
		iLGenerator.Emit(OpCodes.Ldarg_1);
		iLGenerator.Emit(OpCodes.Call, typeof(System.Delegate).GetMethod("Remove", new System.Type[2]
		{
			typeof(System.Delegate),
			typeof(System.Delegate)
		}));
		iLGenerator.Emit(OpCodes.Castclass, handlerType);
		iLGenerator.Emit(OpCodes.Stloc, local3);
		iLGenerator.Emit(OpCodes.Ldarg_0);
		iLGenerator.Emit(OpCodes.Ldflda, field);
		iLGenerator.Emit(OpCodes.Ldloc, local3);
		iLGenerator.Emit(OpCodes.Ldloc, local2);
		MethodInfo method = typeof(System.Threading.Interlocked).GetMethod("CompareExchange", new System.Type[3]
		{
			handlerType.MakeByRefType(),
			handlerType,
			handlerType
		});
		System.Reflection.MethodInfo[] methods = typeof(System.Threading.Interlocked).GetMethods();
		foreach (System.Reflection.MethodInfo methodInfo in methods)
		{
			if (methodInfo.Name == "CompareExchange" && methodInfo.IsGenericMethod)
			{
				method = methodInfo.MakeGenericMethod(handlerType);
				break;
			}
		}
		iLGenerator.Emit(OpCodes.Call, method);
		iLGenerator.Emit(OpCodes.Stloc, local);
		iLGenerator.Emit(OpCodes.Ldloc, local);
		// Ldloc_1 reads the second declared local, which holds the value the exchange expected to
		// find in the field.
		iLGenerator.Emit(OpCodes.Ldloc_1);
		iLGenerator.Emit(OpCodes.Ceq);
		iLGenerator.Emit(OpCodes.Ldc_I4_0);
		iLGenerator.Emit(OpCodes.Ceq);
		iLGenerator.Emit(OpCodes.Stloc, local4);
		iLGenerator.Emit(OpCodes.Ldloc, local4);
		iLGenerator.Emit(OpCodes.Brtrue_S, label);
		iLGenerator.Emit(OpCodes.Ret);
		return methodBuilder;
	}

	/// <summary>
	/// For each PropertyProcedure, defines get_ and set_ methods and a CLR property that links
	/// them. Each accessor's ProcedureContext is added to the type's procedure list, and its method
	/// is recorded in procedureMethods.
	/// </summary>
	internal void DefineProperties(List<Torbetix.Ast.PropertyProcedure> properties, TypeContext definedType)
	{
		TypeBuilder t = definedType.Builder;
		List<ProcedureContext> propList = definedType.GetProcedures();
		foreach (Torbetix.Ast.PropertyProcedure item in properties)
		{
			MethodAttributes attributes = ToMethodAttributes(item.Modifier);
			// Non-private accessors outside the global class are virtual, and abstract as well
			// when the property belongs to an interface.
			if (item.Modifier != Torbetix.Ast.AccessModifiers.Private && !((Torbetix.TypeModel.PType)item.Construct).IsGlobalClass)
			{
				if (((Torbetix.TypeModel.PType)item.Construct).IsInterface)
				{
					attributes |= MethodAttributes.Abstract;
				}
				attributes |= MethodAttributes.Virtual;
			}
			// The property type starts as the declared value type; the getter branch below can
			// replace it.
			System.Type returnType = GetSystemType(item.ValueType);
			// Still empty when the getter is defined, so the getter takes no parameters; only the
			// setter adds its value parameter to this list.
			List<System.Type> parameterTypes = new List<System.Type>();
			if (item.Getter is not null)
			{
				Torbetix.Ast.Procedure getter = item.Getter;
				// A getter without a declared return type returns object, unless a base property
				// supplies a type below.
				if (((Torbetix.TypeModel.手順定義)getter).ReturnValueType is null)
				{
					returnType = WKTypes.Object;
				}
				ProcedureContext item2 = new ProcedureContext(getter, definedType);
				propList.Add(item2);
				attributes |= MethodAttributes.SpecialName;
				if (((Torbetix.TypeModel.PType)getter.Construct).InheritType is not null)
				{
					// The base property is looked up by the getter's verb name. An undeclared
					// getter takes that property's type. A declared type the base property cannot
					// accept is reported as an error, and the getter gets a new slot instead of
					// overriding.
					if (((Torbetix.TypeModel.PType)getter.Construct).InheritType.TryGetPropertyInfo(getter.VerbName, out IPPropertyInfo ipPropertyInfo))
					{
						if (((Torbetix.TypeModel.手順定義)getter).ReturnValueType is null)
						{
							returnType = GetSystemType(ipPropertyInfo.ValueType);
						}
						else if (ipPropertyInfo.ValueType is not null && !ipPropertyInfo.ValueType.IsAssignable(((Torbetix.TypeModel.手順定義)getter).ReturnValueType))
						{
							ReportCompileError(BuildStrings.abn(), BuildStrings.aba() + ((Torbetix.TypeModel.IPMemberInfo)ipPropertyInfo).Name + BuildStrings.abo(), definedType, getter.Range);
							attributes |= MethodAttributes.NewSlot;
						}
					}
					else
					{
						// No matching base property, or no base type at all, means the getter
						// starts a new virtual slot rather than overriding.
						attributes |= MethodAttributes.NewSlot;
					}
				}
				else
				{
					attributes |= MethodAttributes.NewSlot;
				}
				// The getter is named "get_" plus its UniqueName and returns returnType.
				MethodBuilder methodBuilder = t.DefineMethod("get_" + ((Torbetix.TypeModel.手順定義)getter).UniqueName, attributes, returnType, parameterTypes.ToArray());
				methodBuilder.InitLocals = true;
				procedureMethods.Add(getter, methodBuilder);
			}
			// attributes is shared with the getter, so flags the getter added, such as NewSlot,
			// carry over to the setter.
			if (item.Setter is not null)
			{
				Torbetix.Ast.Procedure setter = item.Setter;
				attributes |= MethodAttributes.SpecialName;
				ProcedureContext item3 = new ProcedureContext(setter, definedType);
				propList.Add(item3);
				if (((Torbetix.TypeModel.PType)setter.Construct).InheritType is not null)
				{
					if (!((Torbetix.TypeModel.PType)setter.Construct).InheritType.TryGetPropertyInfo(setter.VerbName, out var _))
					{
						attributes |= MethodAttributes.NewSlot;
					}
				}
				else
				{
					attributes |= MethodAttributes.NewSlot;
				}
				// The setter's single parameter type is taken from the setter's ReturnValueType.
				parameterTypes.Add(GetSystemType(((Torbetix.TypeModel.手順定義)setter).ReturnValueType));
				// The special variable 値 is bound to argument 1, because argument 0 is the
				// instance.
				Torbetix.Ast.PArgVariable specialVariable = setter.GetSpecialVariable("値", true);
				item3.ArgumentIndices.Add(specialVariable, 1);
				MethodBuilder methodBuilder2 = t.DefineMethod("set_" + ((Torbetix.TypeModel.手順定義)setter).UniqueName, attributes, typeof(void), parameterTypes.ToArray());
				methodBuilder2.InitLocals = true;
				procedureMethods.Add(setter, methodBuilder2);
			}
			if (((Torbetix.TypeModel.PType)item.Construct).InheritType is not null && ((Torbetix.TypeModel.PType)item.Construct).InheritType.TryGetPropertyInfo(item.Name, out IPPropertyInfo info) && info.ValueType is null)
			{
				returnType = GetSystemType(info.ValueType);
			}
			// The property has no index parameters; its accessors are attached only after both
			// have been defined and registered.
			PropertyBuilder propertyBuilder = t.DefineProperty(item.Name, PropertyAttributes.None, returnType, System.Type.EmptyTypes);
			if (item.Getter is not null)
			{
				propertyBuilder.SetGetMethod(GetProcedureMethod(item.Getter));
			}
			if (item.Setter is not null)
			{
				propertyBuilder.SetSetMethod(GetProcedureMethod(item.Setter));
			}
		}
	}

	/// <summary>
	/// 種類を出力する型を宣言し、その TypeContext を登録します。メンバは、全ての種類の型が宣言された後に
	/// DefineConstructMembers が定義します。
	/// </summary>
	/// <param name="construct">宣言する種類</param>
	/// <param name="module">型を置くモジュール</param>
	/// <param name="pc">型の外側の文脈</param>
	/// <param name="mainClassName">型の名前空間になる出力名</param>
	private void DefineConstructType(Torbetix.Ast.Construct construct, ModuleBuilder module, ModuleContext pc, string mainClassName)
	{
		// Every construct type is public, implements IProduireClass and carries 種類, as the global
		// class does, so the program's plugin loader registers it by its own name at run time.
		TypeAttributes typeAttributes = TypeAttributes.Public;
		System.Type parent = null;
		if (construct.IsInterface)
		{
			// Interfaces are abstract; structs are sealed, sequentially laid out and derive from
			// System.ValueType. Classes keep a null parent here, so DefineType uses System.Object
			// until DefineConstructMembers sets a script base.
			typeAttributes |= TypeAttributes.Interface | TypeAttributes.Abstract;
		}
		else if (construct.IsStruct)
		{
			typeAttributes |= TypeAttributes.Sealed | TypeAttributes.SequentialLayout;
			parent = typeof(System.ValueType);
		}
		else if (construct.IsAbstract)
		{
			typeAttributes |= TypeAttributes.Abstract;
		}
		// The type is nested by name under the output name; for mainClassName "Prog" and construct
		// "Dog" the full name is "Prog.Dog".
		TypeBuilder typeBuilder = module.DefineType(mainClassName + "." + construct.Name, typeAttributes, parent);
		typeBuilder.AddInterfaceImplementation(typeof(IProduireClass));
		typeBuilder.SetCustomAttribute(new CustomAttributeBuilder(typeof(種類Attribute).GetConstructor(System.Type.EmptyTypes), new object[0]));
		TypeContext typeContext = new TypeContext(construct, pc, typeBuilder);
		// A class keeps its scope object in its own field, which the constructor fills before the
		// user statements run; structs and interfaces have none.
		if (!construct.IsInterface && !construct.IsStruct)
		{
			typeContext.SetClosureField(typeBuilder.DefineField("＃＃＿発火", ConstructScopeILType, FieldAttributes.Private));
		}
		// constructBuilders is keyed by the construct node, so declaring the same construct twice
		// makes Add throw.
		constructBuilders.Add(construct, typeContext);
		pendingConstructs.Add(typeContext);
	}

	/// <summary>
	/// 種類の継承元と実装する型、フィールド、手順、設定項目を定義します。
	/// </summary>
	/// <param name="construct">対象の種類</param>
	/// <returns>新しいエラーなく定義できたかどうか</returns>
	private bool DefineConstructMembers(Torbetix.Ast.Construct construct)
	{
		// Constructs without a TypeContext are not built by this compiler, so nothing fails.
		if (!constructBuilders.TryGetValue(construct, out TypeContext typeContext))
		{
			return true;
		}
		// Snapshot of the error count; the method returns true only if no errors were reported
		// while these members were defined.
		int errors = errorCount;
		TypeBuilder typeBuilder = typeContext.Builder;
		// Every type is declared by now, so a base or interface from another file resolves to its
		// TypeBuilder. A base that maps to an interface is left to the interface list.
		if (construct.InheritType is not null && !construct.IsInterface && !construct.IsStruct)
		{
			System.Type parent = GetSystemType(construct.InheritType);
			if (!parent.IsInterface)
			{
				typeBuilder.SetParent(parent);
			}
		}
		if (construct.Implements is not null)
		{
			foreach (Torbetix.TypeModel.PType item in construct.Implements)
			{
				// Implemented types that do not map to a CLR interface are skipped without an
				// error.
				System.Type interfaceType = GetSystemType(item);
				if (interfaceType.IsInterface)
				{
					typeBuilder.AddInterfaceImplementation(interfaceType);
				}
			}
		}
		// Interfaces get no fields. FieldVariables keep their own static flag, while
		// StaticVariables are always defined as static.
		if (!construct.IsInterface)
		{
			foreach (Torbetix.Ast.フィールド変数定義 field in construct.FieldVariables)
			{
				DefineConstructField(typeContext, field, field.IsStatic);
			}
			foreach (Torbetix.Ast.フィールド変数定義 field in construct.StaticVariables)
			{
				DefineConstructField(typeContext, field, true);
			}
		}
		// Ordinary procedures are defined before property accessors, and both add their contexts
		// to the same procedure list of typeContext.
		DefineProcedureTypes(construct.GetProcedures(), typeContext);
		DefineProperties(construct.PropertyProcedures, typeContext);
		return errorCount == errors;
	}

	/// <summary>
	/// スクリプトのアクセス修飾子を、手順のCLRの可視性に変えます。ほかの修飾子は Public のままです。
	/// </summary>
	private static MethodAttributes ToMethodAttributes(Torbetix.Ast.AccessModifiers modifier)
	{
		// Protected maps to Family only, so such a method is visible to derived types but not to
		// the rest of the assembly.
		switch (modifier)
		{
		case Torbetix.Ast.AccessModifiers.Private:
			return MethodAttributes.Private;
		case Torbetix.Ast.AccessModifiers.Internal:
			return MethodAttributes.Assembly;
		case Torbetix.Ast.AccessModifiers.Protected:
			return MethodAttributes.Family;
		}
		return MethodAttributes.Public;
	}

	/// <summary>
	/// 種類のフィールドを定義し、その種類の文脈から引けるよう登録します。
	/// </summary>
	private void DefineConstructField(TypeContext definedType, Torbetix.Ast.フィールド変数定義 field, bool isStatic)
	{
		// Field visibility follows the same mapping as ToMethodAttributes, written out for
		// FieldAttributes; modifiers not listed stay Public.
		FieldAttributes fieldAttributes = FieldAttributes.Public;
		switch (field.Modifier)
		{
		case Torbetix.Ast.AccessModifiers.Private:
			fieldAttributes = FieldAttributes.Private;
			break;
		case Torbetix.Ast.AccessModifiers.Internal:
			fieldAttributes = FieldAttributes.Assembly;
			break;
		case Torbetix.Ast.AccessModifiers.Protected:
			fieldAttributes = FieldAttributes.Family;
			break;
		}
		if (isStatic)
		{
			fieldAttributes |= FieldAttributes.Static;
		}
		FieldBuilder fieldBuilder = definedType.Builder.DefineField(field.Name, GetSystemType(field.ValueType), fieldAttributes);
		// Static and instance fields go into separate maps of the type context, keyed by the field
		// node, so each field can later be found by its node.
		if (isStatic)
		{
			definedType.StaticFields.Add(field, fieldBuilder);
		}
		else
		{
			definedType.InstanceFields.Add(field, fieldBuilder);
		}
	}

	/// <summary>
	/// 手順ごとに、種類の型へメソッドを定義し、本体を後で出力できるよう手順の文脈を登録します。
	/// </summary>
	/// <param name="procedures">定義する手順の一覧</param>
	/// <param name="definedType">手順を持つ種類の文脈</param>
	private void DefineProcedureTypes(Torbetix.Ast.Procedure[] procedures, TypeContext definedType)
	{
		Torbetix.Ast.Construct construct = definedType.ConstructNode;
		TypeBuilder t = definedType.Builder;
		List<ProcedureContext> procList = definedType.GetProcedures();
		foreach (Torbetix.Ast.Procedure procedure in procedures)
		{
			// はじめ becomes a constructor in DefineConstruct (for the global class, the file's entry
			// code), and 終わり becomes the finalizer in EmitFinallyMethod.
			if (procedure.Kind == Torbetix.Ast.Procedure.ProcedureKinds.はじめ || procedure.Kind == Torbetix.Ast.Procedure.ProcedureKinds.終わり)
			{
				continue;
			}
			// Script access modifiers map to CLR visibility as for properties.
			MethodAttributes attributes = ToMethodAttributes(procedure.Modifier);
			attributes |= MethodAttributes.HideBySig;
			// Non-private procedures outside the global class are virtual, abstract in an interface.
			// A procedure overrides one of the same unique name in a script base type and otherwise
			// starts a new slot.
			if (procedure.Modifier != Torbetix.Ast.AccessModifiers.Private && !construct.IsGlobalClass)
			{
				if (construct.IsInterface)
				{
					attributes |= MethodAttributes.Abstract;
				}
				attributes |= MethodAttributes.Virtual;
				bool overrides = false;
				// Only a script base construct is searched. When the base is not a Construct,
				// overrides stays false and the method starts a new slot.
				if (construct.InheritType is Torbetix.Ast.Construct baseConstruct)
				{
					foreach (Torbetix.TypeModel.手順定義 baseProcedure in baseConstruct.Methods)
					{
						if (baseProcedure.UniqueName == procedure.UniqueName)
						{
							overrides = true;
							break;
						}
					}
				}
				if (!overrides)
				{
					attributes |= MethodAttributes.NewSlot;
				}
			}
			// Getters always give a value, as EmitProcedureBodies expects; no declared type is object.
			System.Type returnType = typeof(void);
			// Other procedures return void unless HasReturnValue is set.
			if (procedure.Kind == Torbetix.Ast.Procedure.ProcedureKinds.Getter || procedure.HasReturnValue)
			{
				returnType = GetSystemType(procedure.ReturnValueType);
			}
			ProcedureContext procedureContext = new ProcedureContext(procedure, definedType);
			List<System.Type> parameterTypes = new List<System.Type>();
			List<Torbetix.Ast.IVariableParameter> parameters = new List<Torbetix.Ast.IVariableParameter>();
			// Null complements count as none, which gives no CLR parameters and no formal name
			// parts.
			Torbetix.TypeModel.IComplement[] complements = procedure.Complements ?? new Torbetix.TypeModel.IComplement[0];
			if (procedure.Kind == Torbetix.Ast.Procedure.ProcedureKinds.EventHandle)
			{
				// An event handler takes the (sender, e) pair of the event delegate; 発生元 and イベント
				// read those arguments, since index 0 is the instance.
				parameterTypes.Add(WKTypes.Object);
				parameterTypes.Add(typeof(System.EventArgs));
				Torbetix.Ast.PArgVariable sender = procedure.GetSpecialVariable("発生元", false);
				if (sender is not null)
				{
					procedureContext.ArgumentIndices.Add(sender, 1);
				}
				Torbetix.Ast.PArgVariable eventArgs = procedure.GetSpecialVariable("イベント", false);
				if (eventArgs is not null)
				{
					procedureContext.ArgumentIndices.Add(eventArgs, 2);
				}
			}
			else
			{
				// Every complement that holds a variable is one CLR parameter, in complement order,
				// which is the order calls push their arguments. Receiver and formal complements
				// take none.
				foreach (Torbetix.TypeModel.IComplement complement in complements)
				{
					if (complement is Torbetix.Ast.IVariableParameter variableParameter)
					{
						Torbetix.Ast.PArgVariable variable = variableParameter.Variable;
						System.Type parameterType = GetSystemType(variable.ValueType);
						if (variable.IsByRef)
						{
							// By-reference variables become managed-reference parameters, so
							// writes in the callee reach the caller's storage.
							parameterType = parameterType.MakeByRefType();
						}
						parameterTypes.Add(parameterType);
						parameters.Add(variableParameter);
						// Indices are counted after the Add, so they start at 1. For complements
						// of a variable, a formal and a variable, the two variables get argument
						// indices 1 and 2; the formal adds only a name part below.
						procedureContext.ArgumentIndices.Add(variable, (short)parameterTypes.Count);
					}
				}
			}
			MethodBuilder methodBuilder = t.DefineMethod(procedure.UniqueName, attributes, returnType, parameterTypes.ToArray());
			methodBuilder.InitLocals = true;
			// Particles go on the parameters and the receiver on the method, so the compiled type
			// is read back at run time with the same complements.
			for (int i = 0; i < parameters.Count; i++)
			{
				// DefineParameter positions are 1-based, with position 0 for the return value, so
				// i + 1 matches parameterTypes[i].
				ParameterBuilder parameterBuilder = methodBuilder.DefineParameter(i + 1, ParameterAttributes.None, parameters[i].Variable.Name);
				if (parameters[i] is 実補語定義型 real && real.Particle is not null)
				{
					// A particle with its own attribute type uses it; any other particle is named
					// through 助詞.
					if (attributeTypes.TryGetValue(real.Particle.Text, out System.Type attributeType))
					{
						parameterBuilder.SetCustomAttribute(new CustomAttributeBuilder(attributeType.GetConstructor(System.Type.EmptyTypes), new object[0]));
					}
					else
					{
						parameterBuilder.SetCustomAttribute(new CustomAttributeBuilder(ParticleAttributeConstructor, new object[] { real.Particle.Text }));
					}
				}
			}
			if (procedure.レシーバ補語 is 実補語定義型 receiver && receiver.Particle is not null)
			{
				methodBuilder.SetCustomAttribute(new CustomAttributeBuilder(SelfAttributeConstructor, new object[] { receiver.Particle.Text }));
			}
			// Formal complements are listed before the verb in 手順名, the order the plugin loader
			// reads them back; event handlers are named with their 時 suffix.
			string verb = procedure.Verb;
			if (procedure.Kind == Torbetix.Ast.Procedure.ProcedureKinds.EventHandle)
			{
				verb += Torbetix.Ast.Procedure.EventProcedureSuffix;
			}
			List<string> names = new List<string>();
			foreach (Torbetix.TypeModel.IComplement complement in complements)
			{
				if (complement is Torbetix.TypeModel.形式補語定義 formal)
				{
					names.Add(formal.NamePart);
				}
			}
			if (names.Count > 0)
			{
				// For formal name parts "A" and "B" and verb "V" the name array is ["A", "B",
				// "V"]. Without formal parts, a noun-form procedure gets the noun attribute and
				// any other procedure gets the verb attribute.
				names.Add(verb);
				methodBuilder.SetCustomAttribute(new CustomAttributeBuilder(ProcedureNameAttributeConstructor, new object[] { names.ToArray() }));
			}
			else if (procedure.IsNounForm)
			{
				methodBuilder.SetCustomAttribute(new CustomAttributeBuilder(NounProcedureAttributeConstructor, new object[] { verb }));
			}
			else
			{
				methodBuilder.SetCustomAttribute(new CustomAttributeBuilder(VerbAttributeConstructor, new object[] { verb }));
			}
			// Interface procedures are recorded in procedureMethods like all others, but get no
			// ProcedureContext in the procedure list.
			procedureMethods.Add(procedure, methodBuilder);
			// Interface methods have no body to emit.
			if (!construct.IsInterface)
			{
				procList.Add(procedureContext);
			}
		}
	}
}
