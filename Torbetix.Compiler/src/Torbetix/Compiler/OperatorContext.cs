/*
 * Holds the operator and both operands of one arithmetic call, and emits left-operator-right as
 * the store type through the owning compiler's EmitArithmetic, the helper ConditionState also
 * uses.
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
		/// 四則演算の手順呼び出しを、左辺への複合代入として出力するための状態です。
		/// </summary>
		private sealed class OperatorContext
		{
			internal ScriptFullCompiler Compiler;
			internal ILGenerator Generator;
			internal BlockContext Scope;
			internal OperatorTypes Operator;
			internal IPhrase Left;
			internal IPhrase Right;

			/// <summary>
			/// 左辺と右辺の演算結果を、格納先の型で積みます。
			/// </summary>
			internal void EmitOperator(Type storeType)
			{
				this.Compiler.EmitArithmetic(this.Generator, this.Scope, this.Left, this.Right, this.Operator, storeType);
			}
		}
	}
}
