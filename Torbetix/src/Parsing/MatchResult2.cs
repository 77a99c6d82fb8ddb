/*
 * Pairs a MatchState with the procedure definitions it applies to; Procedures is null in a default
 * value.
 */
namespace Parsing
{
	using Torbetix.TypeModel;

	internal struct MatchResult2
	{
		internal MatchState State;

		internal 手順定義[] Procedures;
	}
}
