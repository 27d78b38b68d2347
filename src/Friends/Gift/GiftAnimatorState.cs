/*
 * Gift animation stages from stashed and idle through opening to opened.
 */
namespace Friends.Gift
{
	public enum GiftAnimatorState 
	{
		Unknown, 
		Stashed, 
		Idle, 
		Opening, 
		Opened
	}
}
