/*
 * Truncating long division: -7 by 2 gives quotient -3, remainder -1.
 */
namespace Parsing;

internal class LongMath
{
	internal static long DivideWithRemainder(long dividend, long divisor, out long remainder)
	{
		long result = dividend / divisor;
		remainder = dividend - divisor * result;
		return result;
	}
}
