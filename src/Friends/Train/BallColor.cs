/*
 * The three ball colours; Blue comes first, so it is the default value.
 */
namespace Friends.Train
{
	public enum BallColor
	{
		Blue,
		Purple,
		Red
	}
}
