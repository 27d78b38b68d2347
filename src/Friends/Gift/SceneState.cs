/*
 * Scene phases in the Gift namespace: running, timeout, goodbye, complete; Unknown is the default.
 */
namespace Friends.Gift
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
