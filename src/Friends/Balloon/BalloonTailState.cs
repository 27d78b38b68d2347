/*
 * Whether a balloon's tail is attached or Detatched; Unknown is the default.
 */
namespace Friends.Balloon
{
	public enum BalloonTailState
	{
		Unknown,
		Attached,
		Detatched
	}
}
