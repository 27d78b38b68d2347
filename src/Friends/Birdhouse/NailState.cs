/*
 * Stages of a nail: idle, driven, complete or inactive; Unknown is the default.
 */
namespace Friends.Birdhouse
{
	public enum NailState
	{
		Unknown,
		Idle,
		Drive,
		Complete,
		Inactive
	}
}
