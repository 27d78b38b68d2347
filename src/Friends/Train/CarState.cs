// A car's ActivityItem.State (CarController's STATE_ constants) under the name the train scene uses.
namespace Friends.Train
{
	public static class CarState
	{
		public const int Hidden = 0;
		public const int Revealed = 1;
		public const int Grabbed = 2;
		/// <summary>
		/// Magnet and Connected must stay equal to CarController.STATE_MAGNET and STATE_CONNECTED.
		/// </summary>
		public const int Magnet = 3;
		public const int Connected = 4;
	}
}
