/*
 * Emits IL for script statements and call expressions: expression and procedure-call statements,
 * もし文 branches, every kind of 繰り返し文, try/catch and 分岐文, plus the argument gathering for verb calls
 * and constant and number conversions. Each branch body is emitted in a fresh InlineBlockContext,
 * so termination is tracked per body. The if and select emitters share EmitCaseStatements, so a
 * finished case jumps to one common end label. Loops give their context a StartLabel marked after
 * the loop and an EndLabel marked before the step or test; exit and continue jumps land on these.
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

namespace Torbetix.Compiler
{
	public sealed partial class ScriptFullCompiler
	{
		#region 文
		/// <summary>
		/// 文として書かれた原型文を、値を捨てる呼出しとして出力します。
		/// </summary>
		private void EmitExpressionStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			// The return value tells whether a value was left on the stack; if so it is popped so
			// the statement leaves the stack balanced.
			if (this.EmitSequencePhrase(il, statement as IPhrase, context))
			{
				il.Emit(OpCodes.Pop);
			}
		}

		/// <summary>
		/// 引数のない手順呼出しを出力します。戻り値は捨てます。
		/// </summary>
		private void EmitProcedureCallStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			// The cast assumes a NoArgsProcedureCallExpression; any other statement gives null
			// here and a NullReferenceException on Procedure.
			Procedure procedure = (statement as NoArgsProcedureCallExpression).Procedure;
			MethodBuilder method = this.GetProcedureMethod(procedure);
			if (!method.IsStatic)
			{
				// 同じ種類の手順は自分自身に、他の種類の手順はその種類の実体に対して呼び出します。
				if (procedure.Construct == context.GetProcedure().Construct)
				{
					il.Emit(OpCodes.Ldarg_0);
				}
				else
				{
					this.EmitStaticReference(il, procedure.Construct);
				}
			}
			ILUtils.EmitCall(il, method);
			// A void method leaves nothing, so Pop is emitted only for methods that return a
			// value.
			if (method.ReturnType != typeof(void))
			{
				il.Emit(OpCodes.Pop);
			}
		}

		/// <summary>
		/// もし文を出力します。最初に成り立った場合だけを実行し、どれも成り立たないときは「違えば」を実行します。
		/// </summary>
		private void EmitIfStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			もし文 ifStatement = statement as もし文;
			// Cases are tested in order. A failing test jumps to that case's nextLabel, and a body
			// that runs to completion jumps to endLabel, which skips later cases and the else
			// part. NotCondition reverses the branch, so that body runs when the condition is
			// false.
			Label endLabel = il.DefineLabel();
			foreach (CaseIf caseIf in ifStatement.CaseList)
			{
				Label nextLabel = il.DefineLabel();
				this.EmitPhraseWithType(il, caseIf.Condition, WKTypes.Boolean, context);
				il.Emit(caseIf.NotCondition ? OpCodes.Brtrue : OpCodes.Brfalse, nextLabel);
				this.EmitCaseStatements(il, caseIf.Statements, context, endLabel);
				il.MarkLabel(nextLabel);
			}
			// The else part is reached only by falling past the last nextLabel, and it needs no
			// jump of its own because endLabel follows directly.
			if (ifStatement.ElseCase != null)
			{
				var inner = new InlineBlockContext(context);
				this.EmitStatements(il, ifStatement.ElseCase.Statements, inner);
			}
			il.MarkLabel(endLabel);
		}

		/// <summary>
		/// 成り立った場合の文を内側のブロックとして出力し、そこで終わらなければ終わりのラベルへ飛びます。
		/// </summary>
		private void EmitCaseStatements(ILGenerator il, StatementCollection statements, BlockContext context, Label endLabel)
		{
			var inner = new InlineBlockContext(context);
			this.EmitStatements(il, statements, inner);
			// When the inner body is already terminated, control never reaches this point, so no
			// Br is added.
			if (!inner.IsTerminated)
			{
				il.Emit(OpCodes.Br, endLabel);
			}
		}

		/// <summary>
		/// 繰り返し文を出力します。抜け出す文は StartLabel へ、続ける文は EndLabel へ飛びます。
		/// </summary>
		private void EmitRepeatStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			// Bodies come before their test: control first jumps to testLabel, and the test jumps
			// back to bodyLabel, so a loop whose test fails at once runs zero times.
			繰り返し文 loop = statement as 繰り返し文;
			var inner = new InlineBlockContext(context);
			// StartLabel is marked only after the whole loop at the end of this method, so a jump
			// to it leaves the loop. EndLabel is marked just before the step or test, so a jump to
			// it begins the next round.
			inner.StartLabel = il.DefineLabel();
			inner.EndLabel = il.DefineLabel();
			Label testLabel = il.DefineLabel();
			Label bodyLabel = il.DefineLabel();
			switch (loop.ForLoopType)
			{
				case 繰り返し文.ForTypes.Count:
				case 繰り返し文.ForTypes.ToNumber:
					{
						// 開始値は省略すると1、増減数は省略すると1です。
						LocalBuilder counter = il.DeclareLocal(WKTypes.Long);
						LocalBuilder step = il.DeclareLocal(WKTypes.Long);
						LocalBuilder end = il.DeclareLocal(WKTypes.Long);
						this.EmitLongOrDefault(il, loop.InitValue, 1L, context);
						il.Emit(OpCodes.Stloc, counter);
						this.EmitLongOrDefault(il, loop.Steps, 1L, context);
						// A non-zero CountBound multiplies the step; for example, step 1 with
						// CountBound 2 gives a step of 2.
						if (loop.CountBound != 0)
						{
							il.Emit(OpCodes.Ldc_I8, (long)loop.CountBound);
							il.Emit(OpCodes.Mul);
						}
						il.Emit(OpCodes.Stloc, step);
						if (loop.ForLoopType == 繰り返し文.ForTypes.ToNumber)
						{
							// 終了値まで (終了値を含む) 繰り返すので、一つ先を終わりとします。
							this.EmitLongOrDefault(il, loop.EndValue, 0L, context);
							// Example: 1 to 5 with step 1 gives end 6, so counter takes 1 to 5.
							// With step 2 the end is 7 and counter takes 1, 3 and 5. From 5 to 1
							// with step -1 the end is 0 and counter counts down from 5 to 1.
							il.Emit(OpCodes.Ldloc, step);
							il.Emit(OpCodes.Add);
						}
						else
						{
							// A count loop ends at start + count × step. Start 1, count 3 and step
							// 1 give end 4, so the body runs for 1, 2 and 3. A count of 0 makes
							// end equal to start, so there are no rounds.
							il.Emit(OpCodes.Ldloc, counter);
							this.EmitLongOrDefault(il, loop.LoopCount, 0L, context);
							il.Emit(OpCodes.Ldloc, step);
							il.Emit(OpCodes.Mul);
							il.Emit(OpCodes.Add);
						}
						il.Emit(OpCodes.Stloc, end);
						il.Emit(OpCodes.Br, testLabel);
						il.MarkLabel(bodyLabel);
						// The count variable is set from the long counter at the top of each
						// round, converted to the variable's type; a CountVariable that is not an
						// IVariableToken is never assigned.
						if (loop.CountVariable is IVariableToken countToken)
						{
							this.EmitVariableAssignment(il, countToken.Variable, t =>
							{
								il.Emit(OpCodes.Ldloc, counter);
								EmitConvertType(il, t, WKTypes.Long);
							}, inner);
						}
						this.EmitStatements(il, loop.Statements, inner);
						il.MarkLabel(inner.EndLabel);
						// The step comes after inner.EndLabel, so a continue from the body still
						// advances the counter.
						il.Emit(OpCodes.Ldloc, counter);
						il.Emit(OpCodes.Ldloc, step);
						il.Emit(OpCodes.Add);
						il.Emit(OpCodes.Stloc, counter);
						il.MarkLabel(testLabel);
						// 増減数が負のときは減りながら終わりまで進みます。
						Label downLabel = il.DefineLabel();
						// A step of 0 or more repeats while counter < end, and a negative step
						// repeats while counter > end; when either test fails, control reaches
						// inner.StartLabel and leaves the loop.
						il.Emit(OpCodes.Ldloc, step);
						il.Emit(OpCodes.Ldc_I8, 0L);
						il.Emit(OpCodes.Blt, downLabel);
						il.Emit(OpCodes.Ldloc, counter);
						il.Emit(OpCodes.Ldloc, end);
						il.Emit(OpCodes.Blt, bodyLabel);
						il.Emit(OpCodes.Br, inner.StartLabel);
						il.MarkLabel(downLabel);
						il.Emit(OpCodes.Ldloc, counter);
						il.Emit(OpCodes.Ldloc, end);
						il.Emit(OpCodes.Bgt, bodyLabel);
						break;
					}
				case 繰り返し文.ForTypes.While:
				case 繰り返し文.ForTypes.Until:
				case 繰り返し文.ForTypes.Infinity:
					{
						il.Emit(OpCodes.Br, testLabel);
						il.MarkLabel(bodyLabel);
						this.EmitStatements(il, loop.Statements, inner);
						il.MarkLabel(inner.EndLabel);
						il.MarkLabel(testLabel);
						// A null Condition is handled like Infinity, and such a loop is left only
						// by a jump or return from its body. While repeats while the condition is
						// true and Until repeats while it is false; both test before the first
						// round.
						if (loop.ForLoopType == 繰り返し文.ForTypes.Infinity || loop.Condition == null)
						{
							il.Emit(OpCodes.Br, bodyLabel);
						}
						else
						{
							this.EmitPhraseWithType(il, loop.Condition, WKTypes.Boolean, context);
							il.Emit(loop.ForLoopType == 繰り返し文.ForTypes.While ? OpCodes.Brtrue : OpCodes.Brfalse, bodyLabel);
						}
						break;
					}
				case 繰り返し文.ForTypes.Each:
					{
						// 配列などの項目を一つずつ出力先の変数に入れて繰り返します。
						LocalBuilder enumerator = il.DeclareLocal(typeof(IEnumerator));
						// The collection is evaluated once as IEnumerable and its enumerator is
						// kept in a local; MoveNext at the test decides each round, including the
						// first.
						this.EmitPhraseWithType(il, loop.IterateArray, typeof(IEnumerable), context);
						il.Emit(OpCodes.Callvirt, typeof(IEnumerable).GetMethod(nameof(IEnumerable.GetEnumerator)));
						il.Emit(OpCodes.Stloc, enumerator);
						il.Emit(OpCodes.Br, testLabel);
						il.MarkLabel(bodyLabel);
						if (loop.CountVariable is IVariableToken itemToken)
						{
							// Current is read as object and converted to the item variable's type
							// on every round.
							this.EmitVariableAssignment(il, itemToken.Variable, t =>
							{
								il.Emit(OpCodes.Ldloc, enumerator);
								il.Emit(OpCodes.Callvirt, typeof(IEnumerator).GetProperty(nameof(IEnumerator.Current)).GetGetMethod());
								EmitConvertType(il, t, WKTypes.Object);
							}, inner);
						}
						this.EmitStatements(il, loop.Statements, inner);
						il.MarkLabel(inner.EndLabel);
						il.MarkLabel(testLabel);
						il.Emit(OpCodes.Ldloc, enumerator);
						il.Emit(OpCodes.Callvirt, typeof(IEnumerator).GetMethod(nameof(IEnumerator.MoveNext)));
						il.Emit(OpCodes.Brtrue, bodyLabel);
						break;
					}
			}
			il.MarkLabel(inner.StartLabel);
		}

		/// <summary>
		/// 句を長整数として積みます。句がないときは既定値を積みます。
		/// </summary>
		private void EmitLongOrDefault(ILGenerator il, IPhrase phrase, long defaultValue, BlockContext context)
		{
			// Lets an omitted start, step, end or count fall back to a fixed default.
			if (phrase == null)
			{
				il.Emit(OpCodes.Ldc_I8, defaultValue);
				return;
			}
			this.EmitPhraseWithType(il, phrase, WKTypes.Long, context);
		}

		/// <summary>
		/// 克服する文を出力します。エラーが起きると、エラー情報を変数に入れてから克服部分を実行します。
		/// </summary>
		private void EmitTryStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			TryCatchStatement tryStatement = statement as TryCatchStatement;
			// Any Exception from the try statements is caught. The catch block begins with the
			// exception object on the stack, so it is stored at once and the stack is empty for
			// the statements that follow.
			il.BeginExceptionBlock();
			this.EmitStatements(il, tryStatement.TryStatements, new InlineBlockContext(context));
			il.BeginCatchBlock(typeof(Exception));
			LocalBuilder exception = il.DeclareLocal(typeof(Exception));
			il.Emit(OpCodes.Stloc, exception);
			PVariable errorVariable = tryStatement.ErrorVariable;
			var inner = new InlineBlockContext(context);
			// With an error variable, the exception is turned into エラー情報 through
			// RuntimeHelper.CreateErrorInfo and stored before the catch statements run; without
			// one, the exception stays only in the local.
			if (errorVariable != null)
			{
				this.EmitVariableAssignment(il, errorVariable, t =>
				{
					il.Emit(OpCodes.Ldloc, exception);
					il.Emit(OpCodes.Call, typeof(RuntimeHelper).GetMethod(nameof(RuntimeHelper.CreateErrorInfo)));
					EmitConvertType(il, t, typeof(エラー情報));
				}, inner);
			}
			this.EmitStatements(il, tryStatement.CatchStatements, inner);
			il.EndExceptionBlock();
		}

		/// <summary>
		/// 分岐文を出力します。分岐対象は一度だけ評価し、最初に一致した場合だけを実行します。
		/// </summary>
		private void EmitSelectStatement(ILGenerator il, IStatement statement, BlockContext context)
		{
			分岐文 switchStatement = statement as 分岐文;
			// Compare takes two IProduireValue operands and an OperatorTypes; each case's operator
			// is pushed as its int value.
			MethodInfo compare = typeof(PConverter).GetMethod(nameof(PConverter.Compare), new[] { WKTypes.IProduireValue, WKTypes.IProduireValue, typeof(OperatorTypes) });
			// The switch expression is evaluated once into a local, so every case compares against
			// the same value and any side effects happen only once.
			LocalBuilder target = il.DeclareLocal(WKTypes.IProduireValue);
			this.EmitPhraseWithType(il, switchStatement.Expression, WKTypes.IProduireValue, context);
			il.Emit(OpCodes.Stloc, target);
			Label endLabel = il.DefineLabel();
			foreach (IStatement item in switchStatement.Statements)
			{
				// Only SwitchCase items are treated as cases; other statements in the list are not
				// emitted.
				if (!(item is SwitchCase switchCase))
				{
					continue;
				}
				Label bodyLabel = il.DefineLabel();
				Label nextLabel = il.DefineLabel();
				// 読点で並べた値は、どれか一つが一致すれば成り立ちます。
				IEnumerable<IPhrase> values = switchCase.CasePhrase is カンマ列挙句 comma ? comma.Phrases : new[] { switchCase.CasePhrase };
				foreach (IPhrase value in values)
				{
					// Separator tokens inside a カンマ列挙句 are skipped, so only the listed values are
					// compared. A case listing 1 and 2 compares the target with 1, then with 2,
					// and jumps to the body on the first match.
					if (value.PhraseType == PhraseTypes.カンマ字句)
					{
						continue;
					}
					il.Emit(OpCodes.Ldloc, target);
					this.EmitPhraseWithType(il, value, WKTypes.IProduireValue, context);
					ILUtils.EmitFastInt(il, (int)switchCase.CompareOperator);
					il.Emit(OpCodes.Call, compare);
					il.Emit(OpCodes.Brtrue, bodyLabel);
				}
				// When no value matches, control skips the body; a case with no values at all
				// therefore never runs.
				il.Emit(OpCodes.Br, nextLabel);
				il.MarkLabel(bodyLabel);
				this.EmitCaseStatements(il, switchCase.Statements, context, endLabel);
				il.MarkLabel(nextLabel);
			}
			if (switchStatement.ElseCase != null)
			{
				this.EmitStatements(il, switchStatement.ElseCase.Statements, new InlineBlockContext(context));
			}
			il.MarkLabel(endLabel);
		}
		#endregion

		#region 呼出し
		/// <summary>
		/// 原型文を出力します。前置きの句があるときは、その値を残してから呼び出します。
		/// </summary>
		private bool EmitSequencePhrase(ILGenerator il, IPhrase phrase, BlockContext context)
		{
			// The phrase is assumed to be a Sentence. Its Former part is emitted before the call
			// expression, and the call's result decides whether a value was left.
			Sentence sentence = phrase as Sentence;
			if (sentence.Former != null)
			{
				this.EmitStoredCompoundPhrase(il, sentence.Former, context);
			}
			return this.EmitPhraseOrThrow(il, sentence.CallExpression, context);
		}

		/// <summary>
		/// 助詞付きの呼出式を出力します。
		/// </summary>
		private bool EmitParticlePhrase(ILGenerator il, IPhrase phrase, BlockContext context)
		{
			ParticalCallExpression call = phrase as ParticalCallExpression;
			return this.MakeCode(il, call, call.Expression, context, false);
		}

		/// <summary>
		/// 原型から助詞・形式補語・引数の句を集めて、実行時の ConstructScopeIL.Invoke の呼出しを出力します。
		/// 戻り値 (object) をスタックに残します。
		/// </summary>
		private bool MakeCode(ILGenerator il, IPhrase phrase, IPrototypeExpression prototype, BlockContext context, bool isDynamic)
		{
			// The verb token comes from the prototype, or from the phrase when the prototype has
			// none; it may still be null.
			動詞字句 verb = prototype.動詞字句;
			if (verb == null && phrase is IVerbTokenOwner owner)
			{
				verb = owner.動詞字句;
			}
			// Identifiers holds particle names with the matching argument phrase at the same index
			// in Phrases, and Literals holds formal complement names.
			EmitState state = new EmitState();
			state.Identifiers = new List<string>();
			state.Literals = new List<string>();
			state.Phrases = new List<IPhrase>();
			string[] particles = prototype.GetParticleNames();
			if (particles != null)
			{
				foreach (string particle in particles)
				{
					state.Identifiers.Add(particle);
					// Whatever TryGetPhrase leaves in argument is added even when no phrase is
					// found, so Identifiers and Phrases always keep the same length and order.
					prototype.TryGetPhrase(PParticle.Create(particle), out IPhrase argument);
					state.Phrases.Add(argument);
				}
			}
			if (prototype is PhraseContainer container)
			{
				this.CollectFormalComplements(container, state.Literals);
			}
			this.EmitCallArguments(il, context, prototype, ref state, null);
			// Only a レシーバ呼出句 supplies a receiver; for any other prototype, target is null.
			IPhrase target = (prototype as レシーバ呼出句)?.Receiver;
			// 前置きの句 (複文句) の値は、部分呼出しの最後の値として渡します。
			Sentence baseSentence = prototype.BaseSentence;
			// A continuation is passed only when the base sentence has a Former part and the
			// context has a body.
			bool hasContinuation = baseSentence != null && baseSentence.Former != null && context.GetBody() != null;
			this.EmitExecuteCall(il, target, state, verb, context, hasContinuation, isDynamic);
			// Always returns true, telling callers that a value was left on the stack.
			return true;
		}

		/// <summary>
		/// 形式補語の名前部分を出現順に集めます。
		/// </summary>
		private void CollectFormalComplements(PhraseContainer container, List<string> names)
		{
			// Recurses into nested ComplementContainer items, so complements at any depth are
			// listed in source order; other phrases are ignored.
			foreach (IPhrase item in container.Phrases)
			{
				if (item is 形式補語字句)
				{
					names.Add(item.ActualText);
				}
				else if (item is ComplementContainer inner)
				{
					this.CollectFormalComplements(inner, names);
				}
			}
		}
		#endregion

		#region 値の変換
		/// <summary>
		/// 反復句を先に評価して一時変数に入れ、後の句から読み直せるようにします。
		/// </summary>
		private void EmitIterationToLocal(ILGenerator il, IPhrase phrase, BlockContext context)
		{
			// The value left by EmitForEachLoop is stored in a local typed from the phrase's PType
			// and registered on context, so later phrases can read the local.
			this.EmitForEachLoop(il, phrase, context);
			LocalBuilder local = il.DeclareLocal(this.GetSystemType(phrase.GetPType()));
			il.Emit(OpCodes.Stloc, local);
			context.RegisterLocal(phrase, local);
		}

		/// <summary>
		/// 数値の字句を指定の型で積みます。基本型ならその型の定数として、そうでなければ変換して積みます。
		/// </summary>
		private void EmitNumericLiteralAs(ILGenerator il, 数値字句 numeric, Type targetType, double adjust, BlockContext context)
		{
			// The literal is emitted as is when its type matches and adjust is 0. Otherwise a
			// constant of the target type is emitted when EmitPrimitiveConstant supports that
			// type, and as a last resort the literal is emitted in its own type and then
			// converted. Example: literal 4 with adjust -1 and target int pushes 3.
			Type literalType = this.GetPhraseType(numeric, context);
			if (literalType == targetType && adjust == 0)
			{
				this.EmitPhraseOrThrow(il, numeric, context);
				return;
			}
			if (EmitPrimitiveConstant(il, targetType, numeric.ToDouble() + adjust))
			{
				return;
			}
			this.EmitPhraseOrThrow(il, numeric, context);
			EmitConvertType(il, targetType, literalType);
		}

		/// <summary>
		/// 句の型がわかっているかどうかを返します。
		/// </summary>
		private bool IsTypedPhrase(IPhrase phrase)
		{
			return phrase.GetPType() != null;
		}

		/// <summary>
		/// 値を指定の型の定数として積みます。積めない型のときは何も出力せず false を返します。
		/// </summary>
		private static bool EmitPrimitiveConstant(ILGenerator il, Type type, double value)
		{
			// Integer targets truncate toward zero through the int cast, so 2.9 becomes 2 and -2.9
			// becomes -2. Byte, short, char and similar types are pushed as int32, the form the
			// evaluation stack holds them in.
			if (type == WKTypes.Int || type == WKTypes.Short || type == typeof(byte) || type == typeof(sbyte) || type == typeof(ushort) || type == WKTypes.Char)
			{
				ILUtils.EmitFastInt(il, (int)value);
			}
			else if (type == typeof(uint))
			{
				// uint values above int.MaxValue are pushed with the same bits as an int, so
				// 4294967295 becomes the int32 -1.
				ILUtils.EmitFastInt(il, unchecked((int)(uint)value));
			}
			else if (type == WKTypes.Long || type == typeof(ulong))
			{
				il.Emit(OpCodes.Ldc_I8, (long)value);
			}
			else if (type == WKTypes.Float)
			{
				il.Emit(OpCodes.Ldc_R4, (float)value);
			}
			else if (type == WKTypes.Double)
			{
				il.Emit(OpCodes.Ldc_R8, value);
			}
			else if (type == WKTypes.Boolean)
			{
				// Any non-zero value becomes true (1), and 0 becomes false.
				ILUtils.EmitFastInt(il, value != 0 ? 1 : 0);
			}
			else if (type == WKTypes.Decimal)
			{
				EmitDecimalConstant(il, (decimal)value);
			}
			else
			{
				// For any other type nothing is emitted, so the caller can fall back to converting
				// the evaluated literal.
				return false;
			}
			return true;
		}

		/// <summary>
		/// スタック上の IProduireValue を指定の型に変換します。
		/// </summary>
		private static void EmitUnwrapValue(ILGenerator il, Type targetType)
		{
			// Selects the ConvertTo overload that has one type parameter and takes an
			// IProduireValue, then closes it over targetType.
			MethodInfo method = typeof(PConverter).GetMethod(nameof(PConverter.ConvertTo), 1, new[] { WKTypes.IProduireValue });
			il.Emit(OpCodes.Call, method.MakeGenericMethod(targetType));
		}

		/// <summary>
		/// スタック上の文字列を指定の型に変換します。
		/// </summary>
		private static void EmitParseString(ILGenerator il, Type targetType)
		{
			// Same approach, using the overload that takes a string.
			MethodInfo method = typeof(PConverter).GetMethod(nameof(PConverter.ConvertTo), 1, new[] { WKTypes.String });
			il.Emit(OpCodes.Call, method.MakeGenericMethod(targetType));
		}

		/// <summary>
		/// スタック上の値を数値型の値にします。基本型の数はその数の値型で包みます。
		/// </summary>
		private static void EmitNumberValue(ILGenerator il, Type sourceType, bool box)
		{
			Type coreType = null;
			// Each primitive number type maps to its own number type, which is constructed from
			// the raw value; for example, a long on the stack becomes a 長整数.
			if (sourceType == WKTypes.Int) coreType = typeof(整数);
			else if (sourceType == WKTypes.Long) coreType = typeof(長整数);
			else if (sourceType == WKTypes.Short) coreType = typeof(短整数);
			else if (sourceType == WKTypes.Float) coreType = typeof(浮動小数);
			else if (sourceType == WKTypes.Double) coreType = typeof(倍浮動小数);
			else if (sourceType == WKTypes.Decimal) coreType = typeof(固定小数);
			if (coreType != null)
			{
				il.Emit(OpCodes.Newobj, GetCachedConstructor(coreType, sourceType));
				// A struct number type is boxed only when box is true; class number types are
				// already references.
				if (box && coreType.IsValueType)
				{
					il.Emit(OpCodes.Box, coreType);
				}
				return;
			}
			// Types outside the map are boxed when requested and then converted to 数値 by
			// EmitValueConversion.
			if (box && sourceType.IsValueType)
			{
				EmitBoxIfValueType(il, sourceType);
			}
			EmitValueConversion(il, WKTypes.数値);
		}

		/// <summary>
		/// 受け手の実体を積みます。一時変数があればそれを、句があればその値を、どちらもなければ型の共有の実体を積みます。
		/// </summary>
		private void EmitReceiverInstance(ILGenerator il, IPhrase phrase, LocalBuilder local, PType type, BlockContext context)
		{
			// Priority is the local first, then the phrase, then the type's shared instance.
			if (local != null)
			{
				il.Emit(OpCodes.Ldloc, local);
			}
			else if (phrase != null)
			{
				this.EmitValueAs(il, phrase, type, context);
			}
			else
			{
				this.EmitStaticReference(il, type);
			}
		}
		#endregion
	}
}
