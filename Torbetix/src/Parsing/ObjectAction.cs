/*
 * Delegate type for a void callback given a target object and a value.
 */
namespace Parsing
{
	internal delegate void ObjectAction(object target, object value);
}
