/*
 * Sparkle effect phases; Running comes first, so it is the default value.
 */
namespace Friends.Birdhouse
{
	public enum SparkleState
	{
		Running,
		Stopping,
		Stopped
	}
}
