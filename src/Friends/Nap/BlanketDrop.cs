/*
 * Which way a blanket drop goes, on or off; Unknown is the default.
 */
namespace Friends.Nap
{
	public enum BlanketDrop
	{
		Unknown,
		On,
		Off
	}
}
