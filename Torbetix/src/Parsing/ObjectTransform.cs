/*
 * Delegate type mapping one object value to another object value.
 */
namespace Parsing
{
	internal delegate object ObjectTransform(object value);
}
