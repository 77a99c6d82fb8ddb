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
		/// 引数を宣言しないブロックの、引数配列を預かる一時ローカルです。
		/// </summary>
		private sealed class ArgumentState
		{
			internal LocalBuilder Local;

			/// <summary>
			/// 引数配列をスタックに積みます。
			/// </summary>
			internal void EmitLoadLocal(ILGenerator il, PType expectType, BlockContext body)
			{
				il.Emit(OpCodes.Ldloc, this.Local);
			}
		}
	}
}
