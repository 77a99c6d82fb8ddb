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
		/// 文として使われた句の値を一時ローカルに預かり、後の句が「それ」として読み込めるようにします。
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
