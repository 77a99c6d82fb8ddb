/*
 * Emits IL that reads one element of an array that is already stored in the local Array, converted
 * to the type of the target being assigned. Index selects the element, and the caller advances it
 * between targets. EmitGetElementAlt chooses between a type indexer (Accessor) and a plain
 * range-checked element read. Each method takes the store type, which gives it the same shape as
 * the Action<Type> fields.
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
		/// 「取り出す」で、配列の要素を一つずつ変数へ代入するための状態です。配列はローカルに一度だけ格納されます。
		/// </summary>
		private sealed class ArrayAccessEmitter
		{
			internal ScriptFullCompiler Compiler;
			internal ILGenerator Generator;
			/// <summary>配列を預かるローカル。</summary>
			internal LocalBuilder Array;
			/// <summary>要素の型。</summary>
			internal Type ElementType;
			/// <summary>インデクサを持つ型のときの取得メソッド。それ以外はnull。</summary>
			internal MethodInfo Accessor;
			/// <summary>今の要素の位置（0から）。</summary>
			internal int Index;
			/// <summary>
			/// Delegate slots with the same Type-taking shape as the emit methods of this class.
			/// </summary>
			internal Action<Type> ElementEmitter;
			internal Action<Type> ValueEmitter;
			internal Action<Type> FallbackEmitter;

			/// <summary>
			/// 配列の要素を読み込みます。位置が配列の長さを超えるときは、格納先の型の既定値を積みます。
			/// </summary>
			internal void EmitBoundsCheckedElement(Type storeType)
			{
				var il = this.Generator;
				Label outOfRange = il.DefineLabel();
				Label end = il.DefineLabel();
				// Compares the length with Index. With length 2 and Index 2, ble jumps because 2
				// <= 2, so the target gets a default value instead of an IndexOutOfRangeException.
				il.Emit(OpCodes.Ldloc, this.Array);
				il.Emit(OpCodes.Ldlen);
				// ldlen yields a native unsigned integer; converting it to int32 makes the
				// comparison with the int constant use matching stack types.
				il.Emit(OpCodes.Conv_I4);
				il.EmitFastInt(this.Index);
				il.Emit(OpCodes.Ble, outOfRange);
				il.Emit(OpCodes.Ldloc, this.Array);
				il.EmitFastInt(this.Index);
				EmitElementAccess(il, this.ElementType, false);
				EmitConvertType(il, storeType, this.ElementType);
				il.Emit(OpCodes.Br, end);
				il.MarkLabel(outOfRange);
				// A value type gets its default by zeroing a temporary with initobj; a new local
				// is declared on every call.
				if (storeType.IsValueType)
				{
					var def = il.DeclareLocal(storeType);
					il.Emit(OpCodes.Ldloca, def);
					il.Emit(OpCodes.Initobj, storeType);
					il.Emit(OpCodes.Ldloc, def);
				}
				else
				{
					il.Emit(OpCodes.Ldnull);
				}
				il.MarkLabel(end);
			}

			/// <summary>
			/// インデクサで要素を読み込みます。インデクサは1から数えます。
			/// </summary>
			internal void EmitGetElement(Type storeType)
			{
				var il = this.Generator;
				il.Emit(OpCodes.Ldloc, this.Array);
				// The accessor counts from 1, so Index 0 is passed as 1.
				il.EmitFastInt(this.Index + 1);
				il.Emit(OpCodes.Callvirt, this.Accessor);
				EmitConvertType(il, storeType, this.ElementType);
			}

			/// <summary>
			/// 変数でない句への代入に使う読み込みです。配列の種類に合った読み込み方をします。
			/// </summary>
			internal void EmitGetElementAlt(Type storeType)
			{
				if (this.Accessor != null) this.EmitGetElement(storeType);
				else this.EmitBoundsCheckedElement(storeType);
			}
		}
	}
}
