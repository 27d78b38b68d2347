// The engine motor's states: it starts only from Off (the default).
namespace Friends.Train
{
	public enum EngineMotorState
	{
		/// <summary>
		/// Off is the first member, value 0, so it is the default of an unassigned field.
		/// </summary>
		Off,
		Wait,
		Idle,
		On
	}
}
