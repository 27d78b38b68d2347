/// <summary>
/// Phases that WorldMusicController records while its coroutines fade the music in, hold it, or
/// fade it out.
/// </summary>
public enum WorldMusicState
{
	Stopped,
	FadeIn,
	Playing,
	FadeOut
}
