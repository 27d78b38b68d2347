// A car motor's states: it starts only from Off (the default).
namespace Friends.Train
{
	public enum CarMotorState
	{
		/// <summary>
		/// Off is value 0, so a car's MotorState starts as Off.
		/// </summary>
		Off,
		Wait,
		Idle,
		On
	}
}
