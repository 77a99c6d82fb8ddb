/*
 * Nine parse stages with implicit values; Start is 0 and so the default.
 */
namespace Parsing
{
	internal enum ParseStage
	{
		Start,
		Resume,
		Middle,
		Pending,
		Finish,
		Close,
		Fail,
		Recover,
		Done
	}
}
