/*
 * Stages of a bird, from hidden through appear and tweet to complete; Unknown is the default.
 */
namespace Friends.Birdhouse
{
	public enum BirdState
	{
		Unknown,
		Hidden,
		Appear,
		Tweet,
		Complete
	}
}
