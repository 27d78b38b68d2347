/// <summary>
/// Adds notices for when a transition in or out starts; WorldMusicController begins its fades from
/// these.
/// </summary>
public interface ICurtainCallExtrasNotificationDelegate : ICurtainCallNotificationDelegate
{
	void TransitionInStart();
	void TransitionOutStart();
}
