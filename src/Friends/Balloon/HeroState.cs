/*
 * Hero reactions in the Balloon namespace; Unknown is the zero default.
 */
namespace Friends.Balloon
{
	public enum HeroState
	{
		Unknown,
		Celebrate,
		Goodbye,
		HighFive,
		Idle,
		Laugh,
		Ooh,
		Puppet
	}
}
