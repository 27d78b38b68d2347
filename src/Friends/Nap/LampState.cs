/*
 * Whether the lamp is on or off; Unknown is the default value.
 */
namespace Friends.Nap
{
	public enum LampState
	{
		Unknown,
		On,
		Off
	}
}
