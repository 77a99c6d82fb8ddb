/*
 * Emits a load of one local followed by a conversion from the local's declared type (LocalType) to
 * the requested store type, so no separate source type is kept.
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
		/// ローカルの値を、格納先の型に変換して積みます。
		/// </summary>
		private sealed class LocalConverter
		{
			internal ILGenerator Generator;
			internal LocalBuilder Local;

			/// <summary>
			/// ローカルを読み込み、格納先の型へ変換します。
			/// </summary>
			internal void EmitLocalConvert(Type storeType)
			{
				this.Generator.Emit(OpCodes.Ldloc, this.Local);
				EmitConvertType(this.Generator, storeType, this.Local.LocalType);
			}
		}
	}
}
