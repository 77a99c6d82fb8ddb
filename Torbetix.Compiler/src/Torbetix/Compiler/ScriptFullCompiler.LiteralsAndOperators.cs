/*
 * Turns expression phrases (arithmetic, signed and negated forms, comparisons, casts, literals and
 * variable references) into IL through an ILGenerator. Each phrase emitter leaves its value on the
 * evaluation stack. The boolean ones return true once they have emitted code. Statically typed
 * numeric and decimal operands get direct opcodes or Decimal method calls. Variant, interface and
 * unmatched operands go through run-time helper methods that take the operator code as an int.
 * Variable loads and address loads share one lookup order: captured closure variables first, then
 * arguments, fields and locals, with locals defined on first use.
 */
using App.Cli;
using Torbetix;
using Torbetix.Ast;
using Torbetix.TypeModel;
using System;
using System.Collections.Immutable;
using System.Diagnostics.SymbolStore;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime;
using System.Security.Cryptography;
using SysType = System.Type;

#nullable enable
namespace Torbetix.Compiler
{
	public sealed partial class ScriptFullCompiler
	{
		/// <summary>
		/// Emits both operands converted to type and then the operator, and always returns true.
		/// For a non-primitive, non-decimal type, Plus and Minus go to EmitOperatorCall. Multiply
		/// and Divide instead recurse with Double, which takes the primitive path, and then convert
		/// back when type is 数値.
		/// </summary>
		private bool EmitArithmetic(ILGenerator mi, BlockContext context, IPhrase left, IPhrase right, OperatorTypes op, SysType type)
		{
			bool isDecimal = type == WKTypes.Decimal;

			switch (op)
			{
				case OperatorTypes.Plus:
					if (isDecimal || type.IsPrimitive)
					{
						EmitPhraseWithType(mi, left, type, context);
						EmitPhraseWithType(mi, right, type, context);

						if (isDecimal)
						{
							// Decimal has no IL arithmetic opcode, so the operation is a call to
							// the Decimal method named by the VMLocale entry, with both decimals
							// already on the stack.
							mi.Emit(
								OpCodes.Call,
								WKTypes.Decimal.GetMethod(VMLocale.引数数の組合せが異なります0.ToString())
								);
						}
						else if (type.IsPrimitive)
						{
							mi.Emit(OpCodes.Add);
						}
					}
					else
					{
						EmitOperatorCall(mi, op, left, right, type, context);
					}
					break;
				case OperatorTypes.Minus:
					if (isDecimal || type.IsPrimitive)
					{
						EmitPhraseWithType(mi, left, type, context);
						EmitPhraseWithType(mi, right, type, context);

						if (isDecimal)
						{
							mi.Emit(
								OpCodes.Call,
								WKTypes.Decimal.GetMethod(VMLocale.引数数の組合せが異なります1.ToString())
								);
						}
						else if (type.IsPrimitive)
						{
							mi.Emit(OpCodes.Sub);
						}
					}
					else
					{
						EmitOperatorCall(mi, op, left, right, type, context);
					}
					break;
				case OperatorTypes.Multiply:
					if (isDecimal || type.IsPrimitive)
					{
						EmitPhraseWithType(mi, left, type, context);
						EmitPhraseWithType(mi, right, type, context);

						if (isDecimal)
						{
							mi.Emit(
								OpCodes.Call,
								WKTypes.Decimal.GetMethod(VMLocale.引数数の組合せが異なります2.ToString())
								);
						}
						else if (type.IsPrimitive)
						{
							mi.Emit(OpCodes.Mul);
						}
					}
					else
					{
						// Recursing with Double always reaches the primitive branch, so this
						// cannot loop; the operands are evaluated as doubles and multiplied with
						// Mul.
						EmitArithmetic(mi, context, left, right, op, WKTypes.Double);

						if (type == WKTypes.数値)
						{
							EmitValueConversion(mi, WKTypes.Double);
						}
					}
					break;
				case OperatorTypes.Divide:
					if (isDecimal || type.IsPrimitive)
					{
						EmitPhraseWithType(mi, left, type, context);
						EmitPhraseWithType(mi, right, type, context);

						if (isDecimal)
						{
							mi.Emit(
								OpCodes.Call,
								WKTypes.Decimal.GetMethod(VMLocale.引数数の組合せが異なります3.ToString())
								);
						}
						else if (type.IsPrimitive)
						{
							mi.Emit(OpCodes.Div);
						}
					}
					else
					{
						EmitArithmetic(mi, context, left, right, op, WKTypes.Double);

						if (type == WKTypes.数値)
						{
							EmitValueConversion(mi, WKTypes.Double);
						}
					}
					break;
			}
			return true;
		}

		/// <summary>
		/// Variant operands defer the operator to run time. The host field, the operator code, left
		/// and right are pushed in that order to match QualetroOperatorMethod's parameters.
		/// </summary>
		private void EmitOperatorCall(ILGenerator il, OperatorTypes op, IPhrase left, IPhrase right, SysType resultType, BlockContext context)
		{
			PType leftPType = left.GetPType();
			PType rightPType = right.GetPType();

			if (PType.IsVariant(leftPType) || PType.IsVariant(rightPType))
			{
				il.Emit(OpCodes.Ldsfld, this.HostField);
				il.EmitFastInt((int)op);
				EmitPhraseOrThrow(il, left, context);
				EmitPhraseOrThrow(il, right, context);
				il.Emit(OpCodes.Call, QualetroOperatorMethod);
				return;
			}

			// A matching operator defined on the left operand's type is called directly as an
			// external method, with each operand emitted in its own managed type. Its return value
			// is then converted from the method's declared return type to the system type of the
			// operator's result type.
			if (leftPType.TryGetOperator(op, rightPType, out var lpool))
			{
				EmitPhraseWithType(il, left, leftPType.ManagedType, context);
				EmitPhraseWithType(il, right, rightPType.ManagedType, context);

				MethodInfo method = ((外部手順定義)lpool).MethodInfo;

				il.EmitCall(method);
				SysType type = this.GetSystemType(lpool.ReturnValueType);
				EmitConvertType(il, type, method.ReturnType);
			}
			else
			{
				// With no operator found, the phrase falls back to double arithmetic. The double
				// is converted when the requested result is 数値 and boxed when it is Object, so the
				// stack matches resultType in those two cases.
				this.EmitArithmetic(il, context, left, right, op, WKTypes.Double);

				if (resultType == WKTypes.数値)
				{
					EmitValueConversion(il, WKTypes.Double);
				}
				if (resultType == WKTypes.Object)
				{
					EmitBoxIfValueType(il, WKTypes.Double);
				}
			}
		}

		/// <summary>
		/// Handles a prefix sign or operator on a single expression. It returns false without
		/// emitting anything for an unknown prefix, or when the operand type does not fit the
		/// operator.
		/// </summary>
		private bool EmitSignedExpression(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			符号付き句 prefixed = (符号付き句)phrase;
			IPhrase expression = prefixed.Expr;
			SysType type = this.GetPhraseType(expression, context);
			// Object and 数値 operands have no fixed numeric type, so below they are treated as
			// Double for sign operators and Int for bitwise and logical not.
			bool autoDoubled = type == WKTypes.Object || type == WKTypes.数値;

			switch (prefixed.Prefix.PhraseType)
			{
				case PhraseTypes.減算演算子:
					if (type == WKTypes.Decimal)
					{
						EmitPhraseOrThrow(mi, expression, context);
						mi.Emit(OpCodes.Call, WKTypes.Decimal.GetMethod("Negate"));
					}
					else if (autoDoubled)
					{
						// Negation is done by multiplying by -1 in the operand's type. For these
						// loosely typed operands the result is -1.0 * value, which is then passed
						// to EmitNumberValue with the Double type.
						mi.Emit(OpCodes.Ldc_R8, -1.0);
						EmitPhraseWithType(mi, prefixed.Expr, WKTypes.Double, context);
						mi.Emit(OpCodes.Mul);
						EmitNumberValue(mi, WKTypes.Double, true);
					}
					else
					{
						// The -1 constant must match the operand's stack type for Mul. Long pushes
						// -1L and Float pushes -1f, and every other type pushes an int -1: for an
						// Int operand 5 this yields -1 * 5 = -5.
						if (type == WKTypes.Long)
						{
							mi.Emit(OpCodes.Ldc_I8, -1L);
						}
						else if (type == WKTypes.Float)
						{
							mi.Emit(OpCodes.Ldc_R4, -1f);
						}
						else if (type == WKTypes.Double)
						{
							mi.Emit(OpCodes.Ldc_R8, -1.0);
						}
						else
						{
							mi.EmitFastInt(-1);
						}

						EmitPhraseWithType(mi, prefixed.Expr, type, context);
						mi.Emit(OpCodes.Mul);
					}
					break;
				// Unary plus only converts the operand and emits no operator.
				case PhraseTypes.加算演算子:
					if (autoDoubled)
					{
						type = WKTypes.Double;
					}
					EmitPhraseWithType(mi, prefixed.Expr, type, context);
					break;
				case PhraseTypes.波字句:
					if (autoDoubled)
					{
						type = WKTypes.Int;
					}
					// Bitwise not is emitted only for Int and Long, using the Not opcode; any
					// other type returns false before the operand is emitted.
					if (type == WKTypes.Int || type == WKTypes.Long)
					{
						EmitPhraseWithType(mi, expression, type, context);
						mi.Emit(OpCodes.Not);
					}
					else
					{
						return false;
					}
					break;
				case PhraseTypes.否定論理演算子:
					if (autoDoubled)
					{
						type = WKTypes.Int;
					}
					if (type == WKTypes.Boolean || type == WKTypes.Int)
					{
						// Logical not compares the operand with zero: 0 gives 1 and any nonzero
						// value gives 0, so booleans and ints share one path.
						EmitPhraseWithType(mi, expression, WKTypes.Int, context);
						mi.Emit(OpCodes.Ldc_I4_0);
						mi.Emit(OpCodes.Ceq);
					}
					else
					{
						return false;
					}
					break;
				default:
					return false;
			}

			return true;
		}

		private bool EmitNegatedCondition(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			否定条件句 condition = (否定条件句)phrase;

			// Condition negation uses the same compare-with-zero pattern on the inner condition
			// loaded as Int.
			EmitPhraseWithType(mi, condition.式句, WKTypes.Int, context);
			mi.Emit(OpCodes.Ldc_I4_0);
			mi.Emit(OpCodes.Ceq);
			return true;
		}

		private bool EmitTypeOfCheck(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			TypeOfCondition condition = (TypeOfCondition)phrase;

			// The left value is passed through the generic box method for Object before Isinst.
			// Isinst leaves the object cast to the target type, or null, rather than a 0/1 value.
			EmitPhraseOrThrow(mi, condition.LeftPhrase, context);
			mi.EmitCall(OpCodes.Call, GetGenericBoxMethod(WKTypes.Object), null);
			mi.Emit(OpCodes.Isinst, GetSystemType(condition.RightPhrase.GetPType()));
			return true;
		}

		private bool EmitCompoundCondition(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			複文条件句 condition = (複文条件句)phrase;

			EmitComparison(mi, context, condition.Former, condition.RightPhrase, condition.CompareType);
			return true;
		}

		private bool EmitCast(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			キャスト句 cast = (キャスト句)phrase;

			EmitPhraseAsPType(mi, cast.Expression, cast.CastPType, context);
			return true;
		}

		private bool EmitJapaneseCondition(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			日本語条件句 crossCondition = (日本語条件句)phrase;

			OperatorTypes op;

			// A Japanese condition with a trailing part takes its comparison operator from that
			// part; without one it means equality.
			if (crossCondition is 末尾付き日本語条件句 cross)
			{
				op = cross.末尾.CompareType;
			}
			else
			{
				op = OperatorTypes.Equal;
			}

			this.EmitComparison(mi, context, crossCondition.左辺, crossCondition.右辺, op);
			return true;
		}

		/// <summary>
		/// Picks a comparison strategy from the operands' PTypes in order: numeric, then string,
		/// then single-character equality, then a null literal on either side, enums, matching
		/// IComparable types, and finally the run-time object operator helper.
		/// </summary>
		private void EmitComparison(ILGenerator mi, BlockContext context, IPhrase leftPhrase, IPhrase rightPhrase, OperatorTypes op)
		{
			PType left = leftPhrase.GetPType(), right = rightPhrase.GetPType();

			if (PType.IsNumber(left) || PType.IsNumber(right))
			{
				// Chooses the type both sides are compared in. If one side is a string the other
				// side's type is used: a string compared with a number becomes a numeric
				// comparison. A 単一文字 side overrides that choice, and the result is then merged
				// with the right operand's type.
				PType num = left;

				if (PType.IsStringType(left))
				{
					num = right;
				}
				else if (PType.IsStringType(right))
				{
					num = left;
				}

				if (PType.IsTypeOf(left, PPrimitiveType.単一文字))
				{
					num = left;
				}
				else if (PType.IsTypeOf(right, PPrimitiveType.単一文字))
				{
					num = right;
				}

				if (num is not null)
				{
					num = PType.MergeType(num, right)!;
				}

				SysType type = this.GetSystemType(num);

				// Interface-typed comparisons cannot use opcodes, so both values are loaded as
				// IProduireValue. The operator code is pushed last, after the operands, for
				// OperatorValueMethod.
				if (type == WKTypes.IProduireValue || type.IsInterface)
				{
					EmitPhraseWithType(mi, leftPhrase, WKTypes.IProduireValue, context);
					EmitPhraseWithType(mi, rightPhrase, WKTypes.IProduireValue, context);
					mi.EmitFastInt((int)op);
					mi.EmitCall(OpCodes.Call, OperatorValueMethod, null);
					return;
				}

				if (PType.IsVariant(type))
				{
					EmitPhraseOrThrow(mi, leftPhrase, context);
					EmitPhraseOrThrow(mi, rightPhrase, context);
					mi.EmitFastInt((int)op);
					mi.EmitCall(OpCodes.Call, OperatorObjectMethod, null);
					return;
				}

				// 数値 is compared as Double so that EmitCompareResult can use plain ceq/cgt/clt.
				if (type == WKTypes.数値)
				{
					type = WKTypes.Double;
				}
				EmitPhraseWithType(mi, leftPhrase, type, context);
				EmitPhraseWithType(mi, rightPhrase, type, context);
				EmitCompareResult(mi, op);
				return;
			}

			else if (PType.IsStringType(left) || PType.IsStringType(right))
			{
				EmitPhraseWithType(mi, leftPhrase, WKTypes.String, context);
				EmitPhraseWithType(mi, rightPhrase, WKTypes.String, context);
				EmitCompareOpcodes(mi, op);
				return;
			}
			else if (op == OperatorTypes.Equal || op == OperatorTypes.NotEqual)
			{
				if (PType.IsTypeOf(left, PPrimitiveType.単一文字) && PType.IsTypeOf(right, PPrimitiveType.単一文字))
				{
					EmitPhraseWithType(mi, leftPhrase, WKTypes.Boolean, context);
					EmitPhraseWithType(mi, rightPhrase, WKTypes.Boolean, context);

					if (op == OperatorTypes.Equal)
					{
						mi.Emit(OpCodes.Ceq);
					}
					else if (op == OperatorTypes.NotEqual)
					{
						mi.Emit(OpCodes.Ceq);
						mi.Emit(OpCodes.Ldc_I4_0);
						mi.Emit(OpCodes.Ceq);
					}
					return;
				}
			}

			// Comparing against a null literal loads null and compares references with ceq.
			if (((ICodeElement)leftPhrase).PhraseType == PhraseTypes.無字句)
			{
				mi.Emit(OpCodes.Ldnull);
				EmitPhraseOrThrow(mi, rightPhrase, context);
				mi.Emit(OpCodes.Ceq);
				return;
			}

			if (((ICodeElement)rightPhrase).PhraseType == PhraseTypes.無字句)
			{
				EmitPhraseOrThrow(mi, leftPhrase, context);
				mi.Emit(OpCodes.Ldnull);
				mi.Emit(OpCodes.Ceq);
				return;
			}

			SysType leftType = this.GetSystemType(leftPhrase.GetPType());
			SysType rightType = this.GetSystemType(rightPhrase.GetPType());

			if (op == OperatorTypes.Equal || op == OperatorTypes.NotEqual)
			{
				if (leftType.IsEnum && rightType.IsEnum)
				{
					EmitPhraseWithType(mi, leftPhrase, leftType, context);
					EmitPhraseWithType(mi, rightPhrase, rightType, context);
					if (op == OperatorTypes.Equal)
					{
						mi.Emit(OpCodes.Ceq);
						return;
					}
					else if (op == OperatorTypes.NotEqual)
					{
						mi.Emit(OpCodes.Ceq);
						mi.Emit(OpCodes.Ldc_I4_0);
						mi.Emit(OpCodes.Ceq);
						return;
					}
				}
			}

			// Same-typed IComparable values are compared through CompareTo, and the int result is
			// compared with 0. For example, a CompareTo result of -1 with SmallerThan gives
			// clt(-1, 0) = 1.
			if (leftType == rightType && typeof(IComparable).IsAssignableFrom(leftType))
			{
				EmitPhraseWithType(mi, leftPhrase, typeof(IComparable), context);
				EmitPhraseOrThrow(mi, rightPhrase, context);
				mi.EmitCall(typeof(IComparable).GetMethod("CompareTo"));
				mi.Emit(OpCodes.Ldc_I4_0);
				EmitCompareResult(mi, op);
				return;
			}

			// Fallback for any other pair: both values go to OperatorObjectMethod with the
			// operator code, which returns the result at run time.
			EmitPhraseOrThrow(mi, leftPhrase, context);
			EmitPhraseOrThrow(mi, rightPhrase, context);
			mi.EmitFastInt((int)op);
			mi.EmitCall(OpCodes.Call, OperatorObjectMethod, null);
		}

		/// <summary>
		/// Expects two strings on the stack. Equal and NotEqual call their own helper methods.
		/// Ordering operators call StringOperatorMethod and compare its int result with 0, with
		/// &gt;= built as "not less than" and &lt;= as "not greater than".
		/// </summary>
		private static void EmitCompareOpcodes(ILGenerator il, OperatorTypes op)
		{
			if (op == OperatorTypes.Equal)
			{
				il.Emit(OpCodes.Call, StringCompareMethod);
			}
			else if (op == OperatorTypes.NotEqual)
			{
				il.Emit(OpCodes.Call, StringCompareOtherMethod);
			}
			else
			{
				il.Emit(OpCodes.Call, StringOperatorMethod);
				il.Emit(OpCodes.Ldc_I4_0);

				switch (op)
				{
					case OperatorTypes.LargerThan:
						il.Emit(OpCodes.Cgt);
						break;
					case OperatorTypes.LargerEqual:
						il.Emit(OpCodes.Clt);
						il.Emit(OpCodes.Ldc_I4_0);
						il.Emit(OpCodes.Ceq);
						break;
					case OperatorTypes.SmallerThan:
						il.Emit(OpCodes.Clt);
						break;
					case OperatorTypes.SmallEqual:
						il.Emit(OpCodes.Cgt);
						il.Emit(OpCodes.Ldc_I4_0);
						il.Emit(OpCodes.Ceq);
						break;
				}
			}
		}
		/// <summary>
		/// Expects two values of one comparable stack type and leaves 0 or 1. The IL has no single
		/// opcode for !=, &gt;= or &lt;=, so these are built as ceq, clt or cgt followed by a
		/// compare with 0. For example, 3 &gt;= 5 gives clt = 1 and then ceq with 0 = 0.
		/// </summary>
		private static void EmitCompareResult(ILGenerator il, OperatorTypes op)
		{
			switch (op)
			{
				case OperatorTypes.Equal:
					il.Emit(OpCodes.Ceq);
					break;
				case OperatorTypes.NotEqual:
					il.Emit(OpCodes.Ceq);
					il.Emit(OpCodes.Ldc_I4_0);
					il.Emit(OpCodes.Ceq);
					break;
				case OperatorTypes.LargerThan:
					il.Emit(OpCodes.Cgt);
					break;
				case OperatorTypes.LargerEqual:
					il.Emit(OpCodes.Clt);
					il.Emit(OpCodes.Ldc_I4_0);
					il.Emit(OpCodes.Ceq);
					break;
				case OperatorTypes.SmallerThan:
					il.Emit(OpCodes.Clt);
					break;
				case OperatorTypes.SmallEqual:
					il.Emit(OpCodes.Cgt);
					il.Emit(OpCodes.Ldc_I4_0);
					il.Emit(OpCodes.Ceq);
					break;
			}
		}

		/// <summary>
		/// Emits only the comparison step for operands already on the stack, chosen by their shared
		/// type. For types outside string, the numeric primitives, enums and IProduireValue it
		/// emits nothing.
		/// </summary>
		private void EmitOperatorForType(ILGenerator mi, SysType type, OperatorTypes op)
		{
			if (type == WKTypes.String)
			{
				EmitCompareOpcodes(mi, op);
			}
			else if (IsNumericPrimitive(type) || type.IsEnum)
			{
				EmitCompareResult(mi, op);
			}
			else if (type == WKTypes.IProduireValue)
			{
				mi.EmitFastInt((int)op);
				mi.EmitCall(OpCodes.Call, OperatorValueMethod, null);
			}
		}

		/// <summary>
		/// Short, Int, Long, Double and Float are the only types accepted here; Decimal and other
		/// primitives are excluded.
		/// </summary>
		private static bool IsNumericPrimitive(SysType type)
		{
			return type == WKTypes.Short || type == WKTypes.Int || type == WKTypes.Long || type == WKTypes.Double || type == WKTypes.Float;
		}

		private bool EmitTextLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			mi.Emit(OpCodes.Ldstr, phrase.ActualText);
			return true;
		}

		//--------------------------------------------------------------------------------
		// 数値リテラル
		//--------------------------------------------------------------------------------

		private bool EmitIntLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			数値字句<int> nnn = (数値字句<int>)phrase;
			mi.EmitFastInt(nnn.NumberValue);
			return true;
		}

		private bool EmitLongLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			数値字句<Int64> nnn = (数値字句<Int64>)phrase;
			mi.Emit(OpCodes.Ldc_I8, nnn.NumberValue);
			return true;
		}

		private bool EmitFloatLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			数値字句<float> nnn = (数値字句<float>)phrase;
			mi.Emit(OpCodes.Ldc_R4, nnn.NumberValue);
			return true;
		}

		private bool EmitDoubleLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			数値字句<double> nnn = (数値字句<double>)phrase;
			mi.Emit(OpCodes.Ldc_R8, nnn.NumberValue);
			return true;
		}

		private bool EmitDecimalLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			数値字句<decimal> nnn = (数値字句<decimal>)phrase;
			EmitDecimalConstant(mi, nnn.NumberValue);
			return true;
		}

		/// <summary>
		/// Rebuilds a decimal constant at run time from Decimal.GetBits: three 32-bit mantissa
		/// words, then the sign from bit 31 and the scale from bits 16-23 of the flags word. For
		/// 1.5m the bits are {15, 0, 0, 0x00010000}, so this emits new decimal(15, 0, 0, false, 1).
		/// </summary>
		private static void EmitDecimalConstant(ILGenerator il, decimal value)
		{
			Int32[] parts = Decimal.GetBits(value);
			ILLoadType(il, (object)parts[0]);
			ILLoadType(il, (object)parts[1]);
			ILLoadType(il, (object)parts[2]);
			int sign = (parts[3] >> 31) & 1;
			int scale = (parts[3] >> 16) & 0xff;

			if (sign == 0)
			{
				il.Emit(OpCodes.Ldc_I4_0);
			}
			else
			{
				il.Emit(OpCodes.Ldc_I4_1);
			}

			ILLoadType(il, (object)scale);
			il.Emit(OpCodes.Newobj, WKTypes.Decimal.GetConstructor(new SysType[] { WKTypes.Int, WKTypes.Int, WKTypes.Int, WKTypes.Boolean, typeof(Byte) }));
		}

		//--------------------------------------------------------------------------------
		// 値クエリ
		//--------------------------------------------------------------------------------

		private bool EmitThisLoad(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			// Loads argument 0, which is the instance in an instance method.
			mi.Emit(OpCodes.Ldarg_0);
			return true;
		}

		/// <summary>
		/// A NullPhrase emits the enclosing block body, and otherwise the context's body hook is
		/// called with a null phrase. With neither available, it pushes null so the expression
		/// still yields one value, and it reports a compile error at the phrase's range.
		/// </summary>
		private bool EmitDynamicPhrase(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			if (phrase is NullPhrase)
			{
				EmitBlockBody(mi, context);
				return true;
			}

			if (context.GetBody() is { } hook)
			{
				hook(mi, null, context);
				return true;
			}
			else
			{
				EmitNullPush(mi);
				ReportCompileError(VMLocale.式の指し先がnullのオブジェクトを返却しました10.ToString(), VMLocale.__3ac58094b90e8ec4cf1b623017.ToString(), (EmitContext)context, ((ICodeElement)phrase).Range);
				return true;
			}
		}

		private void EmitNullPush(ILGenerator mi)
		{
			mi.Emit(OpCodes.Ldnull);
		}

		private bool EmitNullLiteral(ILGenerator mi, IPhrase phrase, BlockContext context) //nil
		{
			mi.Emit(OpCodes.Ldnull);
			return true;
		}

		private bool EmitTrueLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			mi.Emit(OpCodes.Ldc_I4_1);
			return true;
		}

		private bool EmitFalseLiteral(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			mi.Emit(OpCodes.Ldc_I4_0);
			return true;
		}

		private bool EmitVerbatimText(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			mi.Emit(OpCodes.Ldstr, phrase.ActualText);
			return true;
		}

		private bool EmitLiteralText(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			mi.Emit(OpCodes.Ldstr, phrase.ActualText);
			return true;
		}

		private bool EmitLinkedPhrase(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			定型句 knownTypedLiteral = (定型句)phrase;
			EmitPhraseOrThrow(mi, knownTypedLiteral.LinkedPhrase, context);
			return true;
		}

		private bool EmitVariableReference(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			PVariable variable = ((IVariableToken)phrase).Variable;
			this.EmitLoadVariable(mi, variable, context);
			return true;
		}

		private bool EmitVariableDeclaration(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			// Declares the variable and then leaves a default value on the stack. That value is a
			// zero constant of the variable's type when EmitPrimitiveConstant can emit one, and
			// null otherwise.
			変数宣言句 declare = (変数宣言句)phrase;
			this.EmitLocalDeclaration(mi, declare, context);
			SysType type = GetSystemType(declare.Variable.ValueType);

			if (!EmitPrimitiveConstant(mi, type, 0.0))
			{
				mi.Emit(OpCodes.Ldnull);
			}

			return true;
		}

		private bool EmitSpecialVariable(ILGenerator mi, IPhrase phrase, BlockContext context)
		{
			特別変数字句 specialQuery = (特別変数字句)phrase;
			// Special variables are looked up on the enclosing procedure by the phrase's text,
			// with false passed as the second argument.
			PVariable variable = context.GetProcedure().GetSpecialVariable(specialQuery.ActualText, false);
			this.EmitLoadVariable(mi, variable, context);
			return true;
		}

		//--------------------------------------------------------------------------------
		// 値宣言
		//--------------------------------------------------------------------------------

		private LocalBuilder EmitLocalDeclaration(ILGenerator mi, 変数宣言句 declare, BlockContext context)
		{
			LocalBuilder localBuilder;

			if (declare.Variable is PLocalVariable localVar)
			{
				localBuilder = context.DefineLocal(mi, this.GetSystemType(localVar.ValueType), localVar);
				if (Options.OutputPdb)
				{
					localBuilder.SetLocalSymInfo(localVar.Name);
				}
			}
			else
			{
				localBuilder = null;
			}

			PType pType = declare.Variable.ValueType;

			if (pType is not null && IsArrayOrDictionaryType(pType))
			{
				EmitVariableInitializer(mi, declare.Variable, context);
			}

			return localBuilder;
		}

		/// <summary>
		/// Pushes a variable's value. A variable that the enclosing GenericContext reports as
		/// requiring capture is read from the closure before any other rule applies.
		/// </summary>
		private void EmitLoadVariable(ILGenerator mi, PVariable variable, BlockContext context)
		{
			GenericContext pool = ((DelegatingContext)context).FindAncestor<GenericContext>();

			if (pool != null && pool.RequiresCapture(variable))
			{
				this.EmitVariableFieldLoad(mi, variable, pool);
				return;
			}

			if (variable is PArgVariable arg)
			{
				short value = context.FindArgument(arg);
				ArgumentEmitter.IlArg(mi, value);

				// A by-ref argument holds an address, so the value is read through
				// EmitIndirectAccess with the argument's system type.
				if (arg.IsByRef)
				{
					this.EmitIndirectAccess(mi, this.GetSystemType(arg.ValueType), false);
				}
			}
			else if (variable is フィールド変数定義 prop)
			{
				FieldBuilder build = context.FindField(prop);

				if (prop.IsStatic)
				{
					mi.Emit(OpCodes.Ldsfld, build);
				}
				else if (pool != null)
				{
					mi.Emit(OpCodes.Ldarg_0);
					mi.Emit(OpCodes.Ldfld, pool.ClosureField);
					mi.Emit(OpCodes.Ldfld, build);
					pool.CaptureVariable(prop);
				}
				else
				{
					mi.Emit(OpCodes.Ldarg_0);
					mi.Emit(OpCodes.Ldfld, build);
				}
			}
			else if (variable is PLocalVariable local)
			{
				// A local that has not been defined in this context yet is defined on first load,
				// so reading before any declaration still gets a valid slot.
				if (context.TryFindLocal(local, out var pv))
				{
					mi.Emit(OpCodes.Ldloc, context.FindLocal(local));
				}
				else
				{
					pv = context.DefineLocal(mi, this.GetSystemType(local.ValueType), local);
					if (Options.OutputPdb)
					{
						pv.SetLocalSymInfo(local.Name);
					}
					mi.Emit(OpCodes.Ldloc, pv);
				}
			}
			else
			{
				throw new Exception(VMLocale.他言語のモジュールのアクセスは不可能18.ToString());
			}
		}

		/// <summary>
		/// Pushes a variable's address instead of its value, in the same lookup order as
		/// EmitLoadVariable. An argument that FindArgument reports as -1 pushes null.
		/// </summary>
		private void EmitVariableAddress(ILGenerator mi, PVariable variable, BlockContext context)
		{
			GenericContext pool = ((DelegatingContext)context).FindAncestor<GenericContext>();

			if (pool != null && pool.RequiresCapture(variable))
			{
				this.EmitVariableFieldLoad(mi, variable, pool);
			}
			else if (variable is PArgVariable arg)
			{
				short value = context.FindArgument(arg);

				if (value == -1)
				{
					mi.Emit(OpCodes.Ldnull);
				}
				else if (arg.IsByRef)
				{
					mi.Emit(OpCodes.Ldarg, value);
				}
				else
				{
					mi.Emit(OpCodes.Ldarga, value);
				}
			}
			else if (variable is フィールド変数定義 prop)
			{
				FieldBuilder build = context.FindField(prop);

				if (prop.IsStatic)
				{
					mi.Emit(OpCodes.Ldsflda, build);
				}
				else if (pool != null)
				{
					mi.Emit(OpCodes.Ldarg_0);
					mi.Emit(OpCodes.Ldfld, pool.ClosureField);
					mi.Emit(OpCodes.Ldflda, build);
					pool.CaptureVariable(prop);
				}
				else
				{
					mi.Emit(OpCodes.Ldarg_0);
					mi.Emit(OpCodes.Ldflda, build);
				}
			}
			else if (variable is PLocalVariable local)
			{
				if (context.TryFindLocal(local, out var pv))
				{
					mi.Emit(OpCodes.Ldloca, context.FindLocal(local));
				}
				else
				{
					pv = context.DefineLocal(mi, this.GetSystemType(local.ValueType), local);
					if (Options.OutputPdb)
					{
						pv.SetLocalSymInfo(local.Name);
					}
					mi.Emit(OpCodes.Ldloca, pv);
				}
			}
			else
			{
				throw new Exception(VMLocale.他言語のモジュールのアクセスは不可能18.ToString());
			}
		}
	}
}
#nullable restore
