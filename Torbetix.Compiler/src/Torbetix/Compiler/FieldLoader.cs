/*
 * Emits IL that reads the value field out of a wrapper object held in a local and converts it to
 * the requested store type.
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
		/// 変数名ラッパーのローカルから値のフィールドを読み込み、書き戻し先の型に変換して積みます。
		/// </summary>
		private sealed class FieldLoader
		{
			internal ILGenerator Generator;
			internal LocalConversion Field;
			internal FieldInfo FieldInfo;

			/// <summary>
			/// ラッパーの値を読み込み、格納先の型へ変換します。
			/// </summary>
			internal void EmitFieldLoad(Type storeType)
			{
				this.Generator.Emit(OpCodes.Ldloc, this.Field.Local);
				this.Generator.Emit(OpCodes.Ldfld, this.FieldInfo);
				// The conversion starts from Field.SourceType, not from the FieldInfo's own type,
				// so Field must describe the value the field holds.
				EmitConvertType(this.Generator, storeType, this.Field.SourceType);
			}
		}
	}
}
