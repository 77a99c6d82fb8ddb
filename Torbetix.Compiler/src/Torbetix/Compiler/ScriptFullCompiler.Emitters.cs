/*
 * Helpers that the statement and expression emitters call to write IL for smaller pieces: integer
 * index arrays with a 0/1 base shift, debug sequence points, stores into object members, indexers
 * and variables, value wrapping and number conversion, and event binding. Stores take an emitStore
 * callback that pushes the value only once the callee has set up the stack, so the receiver and
 * member name already sit below it. The member store and the event binding both load HostField
 * first and end with a call on it, so every push in between must follow that call's parameter
 * order.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using App.Cli;
using Torbetix.Ast;
using Torbetix.TypeModel;

namespace Torbetix.Compiler
{
	public sealed partial class ScriptFullCompiler
	{
		/// <summary>
		/// 句を指定の型で出力し、定数を足します。位置の0始まり・1始まりを合わせるのに使います。
		/// </summary>
		private void EmitPhraseWithOffset(ILGenerator il, IPhrase phrase, Type type, int offset, BlockContext scope)
		{
			EmitPhraseWithType(il, phrase, type, scope);
			if (offset == 0) return;
			// Add needs a constant of the same width as the value below it, so a long value gets
			// an 8-byte constant; every other type gets the constant from EmitFastInt.
			if (type == WKTypes.Long) il.Emit(OpCodes.Ldc_I8, (long)offset);
			else il.EmitFastInt(offset);
			il.Emit(OpCodes.Add);
		}

		/// <summary>
		/// 句の並びを整数の配列として出力します。ILモードでは0始まりの位置を1始まりに直します。
		/// </summary>
		private void EmitPhraseArray(ILGenerator il, IPhrase[] phrases, bool ilMode, BlockContext scope)
		{
			// Builds an int[] of the same length and fills each slot in order; Dup keeps the array
			// reference available for each store and leaves it on the stack at the end. Example:
			// phrases evaluating to 0 and 2 give {1, 3} in ilMode and {0, 2} otherwise. An empty
			// phrases array yields an empty int[].
			il.EmitFastInt(phrases.Length);
			il.Emit(OpCodes.Newarr, WKTypes.Int);
			for (int i = 0; i < phrases.Length; i++)
			{
				il.Emit(OpCodes.Dup);
				il.EmitFastInt(i);
				EmitPhraseWithOffset(il, phrases[i], WKTypes.Int, ilMode ? 1 : 0, scope);
				il.Emit(OpCodes.Stelem_I4);
			}
		}

		/// <summary>
		/// デバッグ情報を出力するとき、句の位置にシーケンスポイントを置きます。
		/// </summary>
		/// <param name="onlyStatement">trueのときは、文として置かれた句にだけ置きます。</param>
		private void MarkSequencePoint(ILGenerator il, BlockContext context, IPhrase phrase, bool onlyStatement)
		{
			// Nothing is marked unless PDB output is on, and the method also returns quietly when
			// there is no module context or no document writer for the source file.
			if (!this.Options.OutputPdb || phrase == null) return;
			if (onlyStatement && phrase is not IStatement) return;
			var writer = context.GetModuleContext()?.GetDocumentWriter(context.GetSourceFile());
			if (writer == null) return;
			CodeRange range = phrase.Range;
			// 位置のない句（空の句など）には置けません。
			if (range.IsEmpty || range.Start.LineNo <= 0 || range.End.LineNo < range.Start.LineNo) return;
			// 列は1始まりで、終わりの列は範囲の次の列です。同じ行では始まりより後ろにします。
			int endColumn = range.End.Row + 2;
			// Rows are treated as 0-based. Start row 4 and end row 9 on one line give columns 5 to
			// 11. When the end row lies before the start row on the same line, say start 7 and end
			// 3, the end column is raised to 9 so the range never runs backwards.
			if (range.End.LineNo == range.Start.LineNo) endColumn = Math.Max(endColumn, range.Start.Row + 2);
			il.MarkSequencePoint(writer, range.Start.LineNo, range.Start.Row + 1, range.End.LineNo, endColumn);
		}

		/// <summary>
		/// 入れ子のブロックに渡す、いまの手順のインスタンスを積みます。ブロックの中ではクロージャのフィールドから読み込みます。
		/// </summary>
		private void EmitClosureReference(ILGenerator il, DelegatingContext context)
		{
			// Pushes this, and when a GenericContext ancestor exists, replaces it with that
			// context's ClosureField read from this.
			var generic = context.FindAncestor<GenericContext>();
			il.Emit(OpCodes.Ldarg_0);
			if (generic != null)
			{
				il.Emit(OpCodes.Ldfld, generic.ClosureField);
			}
		}

		/// <summary>
		/// オブジェクトのメンバーへ値を格納します。受け手がローカルにあるときは、句はメンバー名です。
		/// ないときは、句はオブジェクトアクセス句で、受け手をその場で評価します。
		/// </summary>
		private void CompileFieldExpressionChainStore(ILGenerator il, LocalBuilder receiver, IPhrase phrase, Action<Type> emitStore, BlockContext context)
		{
			string memberName;
			// QualetroInvokeMethod receives host, receiver object, member name and value in that
			// order; emitStore is asked for object so the value fits that slot.
			il.Emit(OpCodes.Ldsfld, HostField);
			if (receiver != null)
			{
				il.Emit(OpCodes.Ldloc, receiver);
				// A value-type receiver local is boxed because the call takes the receiver as
				// object.
				EmitBoxIfValueType(il, receiver.LocalType);
				memberName = phrase.ActualText;
			}
			else
			{
				// Without a receiver local, the phrase must be an ObjectAccessPhrase; any other
				// phrase makes this cast throw InvalidCastException.
				var access = (ObjectAccessPhrase)phrase;
				EmitPhraseWithType(il, access.ReceiverPhrase, WKTypes.Object, context);
				memberName = access.MemberPhrase.ActualText;
			}
			il.Emit(OpCodes.Ldstr, memberName);
			emitStore(WKTypes.Object);
			il.Emit(OpCodes.Callvirt, QualetroInvokeMethod);
		}

		/// <summary>
		/// 関数形式の句（「A(3)」など）へ値を格納します。位置を使ってインデクサに設定します。
		/// </summary>
		private void CompileFunctionStyleExpression(ILGenerator il, IPhrase functionName, IPhrase parameter, bool ilMode, Action<Type> emitStore, BlockContext context)
		{
			// Pushes the target object, the position and the new value, all as object, then
			// whatever ILLoadType emits for ilMode, in the order QualetroSetValueMethod takes
			// them.
			EmitPhraseWithType(il, functionName, WKTypes.Object, context);
			EmitPhraseWithType(il, parameter, WKTypes.Object, context);
			emitStore(WKTypes.Object);
			ILLoadType(il, ilMode);
			il.EmitCall(QualetroSetValueMethod);
		}

		/// <summary>
		/// 対象の句へ内容の句の値を代入します。受け手のローカルがあるときは、対象はそのメンバー名です。
		/// </summary>
		private void CompileVariableMetaStore(ILGenerator il, LocalBuilder receiver, IPhrase target, IPhrase content, BlockContext context)
		{
			// The callback delays evaluating content until the callee has pushed everything before
			// the value, and it converts content to whatever type the callee asks for.
			Action<Type> store = t => EmitPhraseWithType(il, content, t, context);
			if (receiver != null) CompileFieldExpressionChainStore(il, receiver, target, store, context);
			else EmitPhrase(il, target, store, context);
		}

		/// <summary>
		/// 代入先の句へ値の句を代入します。
		/// </summary>
		private void EmitAssignment(ILGenerator il, IPhrase target, IPhrase value, BlockContext context)
		{
			CompileVariableMetaStore(il, null, target, value, context);
		}

		/// <summary>
		/// 変数へ値の句を代入します。
		/// </summary>
		private void EmitAssignment(ILGenerator il, PVariable variable, IPhrase value, BlockContext context)
		{
			// Same delay as above; the variable's own store decides which type is passed to the
			// callback.
			EmitVariableAssignment(il, variable, t => EmitPhraseWithType(il, value, t, context), context);
		}

		/// <summary>
		/// スタックの値を、なでしこの値（IProduireValue）に包みます。
		/// </summary>
		private static void EmitValueWrap(ILGenerator il, Type type)
		{
			// Value types are boxed first, so ConverterDefaultMethod always receives an object
			// reference.
			EmitBoxIfValueType(il, type);
			il.EmitCall(OpCodes.Call, ConverterDefaultMethod, null);
		}

		/// <summary>
		/// スタックのプリミティブ値を、対応する数値型の値にします。boxedがtrueなら数値インターフェイスのまま、
		/// falseなら数値型の構造体に取り出します。
		/// </summary>
		private static void EmitNumberConversion(ILGenerator il, Type type, bool boxed)
		{
			EmitValueWrap(il, type);
			if (boxed)
			{
				il.Emit(OpCodes.Castclass, WKTypes.数値);
				return;
			}
			// 値型の既定値を変換してみると、どの数値型になるかが分かります。
			Type numberType = type.IsValueType ? PConverter.CreateValue(Activator.CreateInstance(type)).GetType() : null;
			// For a value type whose converted default is a struct, Unbox_Any yields that struct.
			// For reference types, or when the converted default is a class, the wrapped reference
			// stays on the stack unchanged.
			if (numberType != null && numberType.IsValueType) il.Emit(OpCodes.Unbox_Any, numberType);
		}

		/// <summary>
		/// 関数形式で作る型の、実際に作られる型を返します。配列は具体的な配列の型になります。
		/// </summary>
		private Type GetSystemReferenceType(PType pt)
		{
			// Array types take the GetArrayManagedType path with its flag set; all other types use
			// GetSystemType.
			if (pt is PTypeArray array)
			{
				return GetArrayManagedType(array, true);
			}
			return GetSystemType(pt);
		}

		/// <summary>
		/// イベントに手順をハンドラとして結び付けます。受け手がnullのときは、いまのインスタンスのイベントです。
		/// </summary>
		private void EmitEventBinding(ILGenerator il, BlockContext context, IPhrase receiver, MethodBuilder handler, IPEvent pEvent)
		{
			// Pushes host, the event source (this when receiver is null), the event name, and a
			// ProduireEventHandler built from this and handler, matching the parameters of
			// QualetroCallSite.SetEvent.
			il.Emit(OpCodes.Ldsfld, HostField);
			if (receiver == null) il.Emit(OpCodes.Ldarg_0);
			else EmitPhraseWithType(il, receiver, WKTypes.Object, context);
			il.Emit(OpCodes.Ldstr, pEvent.Name);
			// The delegate target is the current instance, so handler must be an instance method
			// that can be called on this.
			il.Emit(OpCodes.Ldarg_0);
			il.Emit(OpCodes.Ldftn, handler);
			il.Emit(OpCodes.Newobj, typeof(ProduireEventHandler).GetConstructor([WKTypes.Object, typeof(IntPtr)])!);
			il.Emit(OpCodes.Callvirt, QualetroCallSiteType.GetMethod(nameof(QualetroCallSite.SetEvent))!);
		}

		/// <summary>
		/// 設定項目を、受け手の名前でホストから読み込む必要があるかを調べます。直接呼べない（動的な）設定項目と、
		/// 型の分からない受け手のときです。
		/// </summary>
		private static bool IsSingleHostInfo(IPhrase receiver, IPPropertyInfo info)
		{
			// Either condition alone is enough: a non-dynamic property on a receiver whose PType
			// is a variant still returns true.
			return info.IsDynamic || PType.IsVariant(receiver.GetPType());
		}

		/// <summary>
		/// プラグインの種類に対応する.NETの型があるとき、その型の同じ名前の設定項目を返します。ないときはnull。
		/// </summary>
		private static PropertyInfo GetCorrespondProperty(PPropertyInfoPlugin info)
		{
			// Returns null when the declaring type has no correspond type or when that type
			// already declares the property, so a result always comes from a different .NET type.
			// GetProperty itself returns null when no property of that name exists.
			Type correspond = (info.DeclaringType as ICorrespondType)?.CorrespondType;
			if (correspond == null || correspond == info.PropertyInfo.DeclaringType) return null;
			return correspond.GetProperty(info.PropertyInfo.Name);
		}
	}
}
