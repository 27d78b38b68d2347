/*
 * Read-only data a floating body supplies: density, outline points, 2D rigidbody, area, and
 * whether it is being dragged.
 */
namespace Friends.Bath
{
	public interface IBuoyant
	{
		float Density
		{
			get;
		}

		UnityEngine.Vector2[] ShapePoints
		{
			get;
		}

		UnityEngine.Rigidbody2D Rigidbody
		{
			get;
		}

		float ShapeArea
		{
			get;
		}

		bool IsBeingDragged
		{
			get;
		}
	}
}
