/*
 * Four sequential values from None = 0 to Tertiary = 3, with no Flags attribute applied.
 */
namespace Parsing
{
	internal enum ScanFlags
	{
		None,
		Primary,
		Secondary,
		Tertiary
	}
}
