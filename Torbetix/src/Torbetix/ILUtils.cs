/*
 * Extension helpers for ILGenerator that choose the most compact opcode when loading integer
 * constants and pick call or callvirt from a method's shape.
 */
using System.Reflection;
using System.Reflection.Emit;

namespace Torbetix
{
    /// <summary>
    /// IL生成を補助するクラス
    /// </summary>
    public static class ILUtils
    {
        /// <summary>
        /// 整数定数を読み込む命令を、最も短い形式で出力します。
        /// </summary>
        public static void EmitFastInt(this ILGenerator il, int value)
        {
            // The values -1 to 8 have one-byte opcodes with no operand, so 5 emits ldc.i4.5.
            switch (value)
            {
                case -1:
                    il.Emit(OpCodes.Ldc_I4_M1);
                    return;
                case 0:
                    il.Emit(OpCodes.Ldc_I4_0);
                    return;
                case 1:
                    il.Emit(OpCodes.Ldc_I4_1);
                    return;
                case 2:
                    il.Emit(OpCodes.Ldc_I4_2);
                    return;
                case 3:
                    il.Emit(OpCodes.Ldc_I4_3);
                    return;
                case 4:
                    il.Emit(OpCodes.Ldc_I4_4);
                    return;
                case 5:
                    il.Emit(OpCodes.Ldc_I4_5);
                    return;
                case 6:
                    il.Emit(OpCodes.Ldc_I4_6);
                    return;
                case 7:
                    il.Emit(OpCodes.Ldc_I4_7);
                    return;
                case 8:
                    il.Emit(OpCodes.Ldc_I4_8);
                    return;
            }
            // Other values that fit a signed byte, such as 100 or -100, use the two-byte short
            // form; anything else, such as 200, needs the five-byte ldc.i4.
            if (-128 <= value && value <= 127)
            {
                il.Emit(OpCodes.Ldc_I4_S, (sbyte)value);
            }
            else
            {
                il.Emit(OpCodes.Ldc_I4, value);
            }
        }

        /// <summary>
        /// メソッドの呼び出し命令を出力します。静的メソッドと値型のメソッドはcall、それ以外はcallvirtで呼び出します。
        /// </summary>
        public static void EmitCall(this ILGenerator il, MethodInfo method)
        {
            // A static method must be called with call, and a value type is sealed, so a method it
            // declares needs no virtual dispatch; callvirt on the rest dispatches virtually and
            // null-checks the receiver.
            if (method.IsStatic || method.DeclaringType.IsValueType)
            {
                il.Emit(OpCodes.Call, method);
            }
            else
            {
                il.Emit(OpCodes.Callvirt, method);
            }
        }
    }
}
