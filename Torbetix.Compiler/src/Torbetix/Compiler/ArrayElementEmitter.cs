/*
 * Emits IL that loads the Index-th entry of the argument array, passed as argument 2, and converts
 * it to the declared parameter's type; the caller sets Index for each parameter in turn.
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
		/// ブロックの呼び出しメソッドを組み立てる間の状態です。宣言された引数を、引数配列の要素から順に代入します。
		/// </summary>
		private sealed class ArrayElementEmitter
		{
			internal ScriptFullCompiler Compiler;
			internal ILGenerator Generator;
			/// <summary>今の引数の位置（0から）。</summary>
			internal int Index;
			internal Action<Type> ElementConverter;

			/// <summary>
			/// 引数配列（第2引数）の要素を読み込み、引数の型に変換します。
			/// </summary>
			internal void EmitArgumentElement(Type storeType)
			{
				this.Generator.Emit(OpCodes.Ldarg_2);
				this.Generator.EmitFastInt(this.Index);
				// Ldelem_Ref reads the element as an object reference, so EmitValueConversion has
				// to turn it into the target type.
				this.Generator.Emit(OpCodes.Ldelem_Ref);
				EmitValueConversion(this.Generator, storeType);
			}
		}
	}
}
