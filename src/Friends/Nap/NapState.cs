/*
 * Overall nap phases: active, timeout and complete; Unknown is the default.
 */
namespace Friends.Nap
{
	public enum NapState
	{
		Unknown,
		Active,
		Timeout,
		Complete
	}
}
