/// <summary>
/// Callbacks a listener receives once a door has finished closing or opening.
/// </summary>
public interface IDoorTransitionListener
{
	void DoorCloseComplete();
	void DoorOpenComplete();
}
