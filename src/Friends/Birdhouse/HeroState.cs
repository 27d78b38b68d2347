/*
 * Hero reactions in the Birdhouse namespace; Unknown is the zero default.
 */
namespace Friends.Birdhouse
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
