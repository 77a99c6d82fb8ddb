/*
 * Keeps a temporary local holding a value computed once, and lets later code push it again with
 * one ldloc, without any conversion.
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
		/// 句の値や引数配列を一時ローカルに預かり、後の句が読み込めるようにします。
		/// </summary>
		private sealed class LocalHolder
		{
			internal LocalBuilder Local;

			/// <summary>
			/// 預かった値をスタックに積みます。
			/// </summary>
			internal void EmitLoadFourthLocal(ILGenerator il, PType expectType, BlockContext body)
			{
				il.Emit(OpCodes.Ldloc, this.Local);
			}
		}
	}
}
