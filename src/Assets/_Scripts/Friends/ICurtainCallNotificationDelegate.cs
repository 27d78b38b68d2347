/// <summary>
/// Callbacks a delegate receives when a curtain transition into or out of a scene finishes.
/// </summary>
public interface ICurtainCallNotificationDelegate
{
	void TransitionInComplete();
	void TransitionOutComplete();
}
