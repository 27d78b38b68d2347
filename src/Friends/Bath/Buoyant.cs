using UnityEngine;

namespace Friends.Bath
{
	// What the water lifts: the toy's box collider in world space, and how deep it rests in the water.
	public class Buoyant : MonoBehaviour, IBuoyant
	{
		/// <summary>
		/// Water divides by Density, so the lower bound keeps buoyancy finite. The lift equals the
		/// weight when the submerged share equals Density.
		/// </summary>
		[SerializeField, Range(0.01f, 1.0f)]
		protected float m_Density;

		[System.NonSerialized]
		protected BoxCollider2D m_Collider;

		[System.NonSerialized]
		protected Rigidbody2D m_Rigidbody;

		[System.NonSerialized]
		protected Transform m_Transform;

		
		//--------------------------------------------------------------------------------
		// public properties
		//--------------------------------------------------------------------------------
		
		public BoxCollider2D Collider
		{
			get
			{
				m_Collider = m_Collider ?? GetComponent<BoxCollider2D>();
				return m_Collider;
			}
		}

		// Density: the part of the body under water at rest.
		public float Density
		{
			get
			{
				return m_Density;
			}
		}

		public bool IsBeingDragged
		{
			get;

			set;
		}

		public Rigidbody2D Rigidbody
		{
			get
			{
				m_Rigidbody = m_Rigidbody ?? GetComponent<Rigidbody2D>();
				return m_Rigidbody;
			}
		}

		// ShapeArea: the area of ShapePoints.
		public float ShapeArea
		{
			get
			{
				Vector2[] points = ShapePoints;
				float area = 0.0f;
				for (int i = 0; i < points.Length; i++)
				{
					Vector2 a = points[i];
					Vector2 b = points[(i + 1) % points.Length];
					area += a.x * b.y - a.y * b.x;
				}
				// Shoelace sum; Abs makes the result independent of winding. A 2 by 1 box gives 2.
				return Mathf.Abs(area) * 0.5f;
			}
		}

		// ShapePoints: the collider's corners in world space, counter-clockwise.
		public Vector2[] ShapePoints
		{
			get
			{
				Vector2 min = Collider.offset - Collider.size * 0.5f;
				Vector2 max = Collider.offset + Collider.size * 0.5f;
				// The order min-min, max-min, max-max, min-max is counter-clockwise only while the
				// transform doesn't mirror. The clipping in Water treats the left side of each
				// edge as inside.
				return new Vector2[] {
					Transform.TransformPoint(new Vector3(min.x, min.y, 0.0f)),
					Transform.TransformPoint(new Vector3(max.x, min.y, 0.0f)),
					Transform.TransformPoint(new Vector3(max.x, max.y, 0.0f)),
					Transform.TransformPoint(new Vector3(min.x, max.y, 0.0f))
				};
			}
		}

		public Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}

		
		//--------------------------------------------------------------------------------
		// public methods
		//--------------------------------------------------------------------------------
		
		public virtual void Reset()
		{
			m_Density = 0.5f;
		}
	}
}
