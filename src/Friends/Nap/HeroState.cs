/*
 * Hero states in the Nap namespace: idle, idle-to-sleep, sleep and yawn.
 */
namespace Friends.Nap
{
	public enum HeroState
	{
		Unknown,
		Idle,
		IdleToSleep,
		Sleep,
		Yawn
	}
}
