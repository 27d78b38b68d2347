/*
 * Scene phases in the Birdhouse namespace: running, timeout, goodbye, complete; Unknown is the
 * default.
 */
namespace Friends.Birdhouse
{
	public enum SceneState
	{
		Unknown,
		Running,
		Timeout,
		Goodbye,
		Complete
	}
}
