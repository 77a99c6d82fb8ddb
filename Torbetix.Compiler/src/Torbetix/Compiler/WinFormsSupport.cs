/*
 * Emits calls to System.Windows.Forms.Application for program start. The type is looked up by name
 * while the compiler runs, so nothing is emitted where that assembly cannot be loaded.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace Torbetix.Compiler;

/// <summary>
/// ウィンドウを使うプログラムの開始時の準備を出力します。System.Windows.Forms がない環境では何も出力しません。
/// </summary>
internal static class WinFormsSupport
{
	/// <summary>
	/// Type.GetType returns null instead of throwing when the assembly is not found, and both
	/// emitters check for that.
	/// </summary>
	private static readonly Type ApplicationType = Type.GetType("System.Windows.Forms.Application, System.Windows.Forms");

	/// <summary>
	/// 最初のウィンドウを作る前に、文字の描画方法を既定のものに決めます。
	/// </summary>
	internal static void EmitOnStaThreadAppStart(ILGenerator il)
	{
		MethodInfo method = ApplicationType?.GetMethod("SetCompatibleTextRenderingDefault", new[] { typeof(bool) });
		if (method == null) return;
		il.Emit(OpCodes.Ldc_I4_0);
		il.Emit(OpCodes.Call, method);
	}

	/// <summary>
	/// visualStyles が真のとき、ウィンドウの部品に視覚スタイルを使います。
	/// </summary>
	internal static void EmitOnDefaultAppStart(ILGenerator il, bool visualStyles)
	{
		MethodInfo method = ApplicationType?.GetMethod("EnableVisualStyles", Type.EmptyTypes);
		if (!visualStyles || method == null) return;
		il.Emit(OpCodes.Call, method);
	}
}
