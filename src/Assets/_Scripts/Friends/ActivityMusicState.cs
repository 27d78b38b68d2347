/// <summary>
/// The four phases an activity's music can be in: stopped, fading in, playing or fading out.
/// </summary>
public enum ActivityMusicState
{
	Stopped,
	FadeIn,
	Playing,
	FadeOut
}
