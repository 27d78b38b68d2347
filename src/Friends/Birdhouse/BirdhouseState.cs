/*
 * Birdhouse progression from nails through reveal, bird and react to complete.
 */
namespace Friends.Birdhouse
{
	public enum BirdhouseState
	{
		Unknown,
		Nails,
		Reveal,
		Bird,
		React,
		Complete
	}
}
