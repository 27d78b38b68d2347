/*
 * Whether the nap blanket is on or off; Unknown is the default value.
 */
namespace Friends.Nap
{
	public enum BlanketState
	{
		Unknown,
		On,
		Off
	}
}
