/*
 * Seven ascending priority levels from Lowest = 0 to Highest = 6; Lowest is the default.
 */
namespace Parsing
{
	internal enum TokenPriority
	{
		Lowest,
		Low,
		Normal,
		Medium,
		High,
		Higher,
		Highest
	}
}
