/*
 * Six scope kinds with implicit values; Unknown is 0, so an unset value reads as Unknown.
 */
namespace Parsing
{
	internal enum ScopeKind
	{
		Unknown,
		Local,
		Global,
		Shared,
		Private,
		Public
	}
}
