/*
 * Four lookup modes with no explicit values, so Exact is 0 and the default.
 */
namespace Parsing
{
	internal enum LookupMode
	{
		Exact,
		Partial,
		Prefix,
		Suffix
	}
}
