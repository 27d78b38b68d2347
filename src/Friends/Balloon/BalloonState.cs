/*
 * Stages of a balloon, from idle through inflating, floating, deflating and popping.
 */
namespace Friends.Balloon
{
	public enum BalloonState
	{
		Unknown,
		Idle,
		Deflated, 
		Deflating, 
		DeflatingToIdle,
		Floating, 
		Inflated,
		Inflating,
		Pop
	}
}
