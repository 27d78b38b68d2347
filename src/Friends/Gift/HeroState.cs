/*
 * Hero reactions in the Gift namespace, which add Open to the shared set.
 */
namespace Friends.Gift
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
		Open,
		Puppet
	}
}
