/*
 * Delegate type for a void callback taking a target, an argument array and a value.
 */
namespace Parsing
{
	internal delegate void ObjectArrayAction(object target, object[] args, object value);
}
