/*
 * Exposes a soapable object's transform and the 2D collider used for its bubbles.
 */
namespace Friends.Bath
{
	public interface ISoapable
	{
		UnityEngine.Transform Transform
		{
			get;
		}

		UnityEngine.Collider2D BubbleCollider
		{
			get;
		}
	}
}
