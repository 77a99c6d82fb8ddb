/*
 * Carries what one 増やす or 減らす sentence needs. It emits the target plus or minus the amount as a
 * value of the store type by passing Plus or Minus to the owning compiler's EmitArithmetic, the
 * same helper OperatorContext uses. The result is then assigned back to the target.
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
		/// 「増やす」「減らす」を、対象への加算・減算の代入として出力するための状態です。
		/// </summary>
		private sealed class ConditionState
		{
			internal ScriptFullCompiler Compiler;
			internal ILGenerator Generator;
			internal BlockContext Scope;
			/// <summary>増やすときはtrue、減らすときはfalse。</summary>
			internal bool IsAddition;
			internal IPhrase Target;
			internal bool HasSecondPhrase;
			/// <summary>「だけ」で示された増減の量。</summary>
			internal IPhrase SecondPhrase;
			internal Sentence Sentence;
			internal bool HasFormer;

			/// <summary>
			/// 対象に増減の量を足した（引いた）値を、格納先の型で積みます。
			/// </summary>
			internal void EmitStepValue(Type storeType)
			{
				this.Compiler.EmitArithmetic(this.Generator, this.Scope, this.Target, this.SecondPhrase, this.IsAddition ? OperatorTypes.Plus : OperatorTypes.Minus, storeType);
			}
		}
	}
}
