/*
 * Delegate type that calls on a target with an argument array and returns an object.
 */
namespace Parsing
{
	internal delegate object ObjectInvoker(object target, object[] args);
}
