// A ball's ActivityItem.State (BallController's STATE_ constants) under the name the train scene uses.
namespace Friends.Train
{
	public static class BallState
	{
		public const int Grabbed = 2;
		/// <summary>
		/// Must stay equal to BallController.STATE_CONNECTED, which is 3.
		/// </summary>
		public const int Connected = 3;
	}
}
