/*
 * Holds the compiler and the 使う文 whose 対象 is emitted wherever the statement's target is referenced
 * as それ; both fields must be set before EmitUsingTarget is called.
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
		/// 「使う」文の対象を、「それ」として参照されたときに出力します。
		/// </summary>
		private sealed class UseStatementState
		{
			internal ScriptFullCompiler Compiler;
			internal 使う文 UsingStatement;

			/// <summary>
			/// 対象の句を、求められた型で出力します。
			/// </summary>
			internal void EmitUsingTarget(ILGenerator il, PType expectType, BlockContext body)
			{
				// A null expectType emits the target in its own type; otherwise it is converted to
				// the expected PType.
				if (expectType == null) this.Compiler.EmitPhraseOrThrow(il, this.UsingStatement.対象, body);
				else this.Compiler.EmitPhraseAsPType(il, this.UsingStatement.対象, expectType, body);
			}
		}
	}
}
