/*
 * Lets the player drag a bath toy with one touch and destroys the toy once it leaves view outside
 * the scene's safe area. OnEnable registers the toy with the touch dispatcher, makes it Current
 * and starts the visibility coroutine. OnTouchBegan claims a touch that lands inside the renderer
 * bounds. While that touch is held, FixedUpdate pulls the grabbed point toward the finger and
 * PreventFlip damps the tilt. Ending the touch as a tap plays the squirt animation and sound, and
 * OnDisable releases any held touch and unregisters.
 */
using UnityEngine;
using System.Collections;

using SagoTouch;
using SagoEngine;

using Touch = SagoTouch.Touch;

namespace Friends.Bath
{
	public class BathToy : MonoBehaviour, ISingleTouchObserver
	{
		[SerializeField]
		protected Camera m_Camera;

		[SerializeField]
		protected LayerMask m_LayerMask;

		[SerializeField]
		protected DragOffsetMode2D m_OffsetMode;

		[SerializeField]
		protected int m_Priority;

		[SerializeField, Range(0.0f, 1.0f)]
		protected float m_Response;

		[System.NonSerialized]
		protected AudioSource m_AudioSource;

		[System.NonSerialized]
		protected Buoyant m_Buoyant;
		
		[System.NonSerialized]
		protected MeshAnimator m_MeshAnimator;

		[System.NonSerialized]
		protected Renderer m_Renderer;

		[System.NonSerialized]
		protected Transform m_Transform;
		
		[System.NonSerialized]
		protected Rigidbody2D m_Rigidbody;

		/// <summary>
		/// Holds the most recently enabled toy; a disabling toy clears it only if it is still the
		/// current one.
		/// </summary>
		public static BathToy Current
		{
			get;

			protected set;
		}

		
		//--------------------------------------------------------------------------------
		// public properties
		//--------------------------------------------------------------------------------
		
		public AudioSource AudioSource
		{
			get
			{
				// The lookup runs on first access and the result is cached in the field.
				m_AudioSource = m_AudioSource ?? GetComponentInChildren<AudioSource>();
				return m_AudioSource;
			}
		}
		
		public Buoyant Buoyant
		{
			get
			{
				m_Buoyant = m_Buoyant ?? GetComponent<Buoyant>();
				return m_Buoyant;
			}
		}

		public virtual Camera Camera
		{
			get
			{
				// Falls back to the scene controller's camera when no camera was assigned.
				m_Camera = m_Camera ?? BathSceneController.Current.Camera;
				return m_Camera;
			}

			set
			{
				m_Camera = value;
			}
		}
		
		public virtual float DegreesRelativeToZero
		{
			get
			{
				// Rotates world right by the local rotation, so a toy turned 30 degrees about z
				// gives a = (0.87, 0.5); the cross product with b is -0.5, and the negated sign
				// makes the result +30, so counter-clockwise tilt is positive.
				Vector2 a = Quaternion.Euler(Transform.localEulerAngles) * Vector3.right; 
				Vector2 b = Vector3.right;

				//R = U1 × U2= (x1i + y1j) × (x2i + y2j) = x1 y2 (i × j) + y1 x2 (j × i) =(x1 y2 - y1 x2) (i × j) = (x1 y2 - y1 x2) K 
				//R = (x1 y2 - y1 x2) k, where k is the unit vector. Hence the scalar value or magnitude 
				//    of R is given as (x1 y2 - y1 x2).
				//    If R is positive then the rotation of A to B is anti-clockwise.
				//    If R is negative then the rotation of A to B is clock-wise.
				//    If R is equal to 0 then A and B are parallel.
				float sign = Mathf.Sign(a.x * b.y - a.y * b.x) * -1.0f;

				// Vector2.Angle is unsigned (0 to 180). At exactly 180 the cross product is 0,
				// Mathf.Sign(0) is 1, and the result is -180.
				float degrees = Vector2.Angle(b, a);

				return degrees * sign;
			}
		}

		public virtual bool IsDragging
		{
			get
			{
				return Touch != null;
			}
		}

		public virtual bool IsOffScreen
		{
			get
			{
				var pos = Camera.WorldToViewportPoint(Transform.position);
				// Only the horizontal viewport range counts; a toy above or below the view is not
				// off screen by this test.
				return pos.x < 0.0f || pos.x > 1.0f;
			}
		}

		public virtual bool IsDeactivating
		{
			get;

			protected set;
		}
		
		public virtual LayerMask LayerMask
		{
			get
			{
				return m_LayerMask;
			}

			set
			{
				m_LayerMask = value;
			}
		}

		public MeshAnimator MeshAnimator
		{
			get
			{
				m_MeshAnimator = m_MeshAnimator ?? GetComponentInChildren<MeshAnimator>();
				return m_MeshAnimator;
			}
		}

		public virtual Vector3 Offset
		{
			get;

			protected set;
		}

		public virtual DragOffsetMode2D OffsetMode
		{
			get
			{
				return m_OffsetMode;
			}

			set
			{
				m_OffsetMode = value;
			}
		}
		
		public virtual int Priority
		{
			get
			{
				return m_Priority;
			}

			set
			{
				m_Priority = value;
			}
		}
		
		public Renderer Renderer
		{
			get
			{
				m_Renderer = m_Renderer ?? GetComponentInChildren<Renderer>();
				return m_Renderer;
			}
		}
		
		public virtual float Response
		{
			get
			{
				return m_Response;
			}

			set
			{
				m_Response = value;
			}
		}
		
		public virtual Rigidbody2D Rigidbody
		{
			get
			{
				m_Rigidbody = m_Rigidbody ?? GetComponent<Rigidbody2D>();
				return m_Rigidbody;
			}
		}
		
		public virtual Touch Touch
		{
			get;

			protected set;
		}

		public virtual Transform Transform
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
		
		public enum DragOffsetMode2D
		{ 
			None,
			Touch
		}
		
		/// <summary>
		/// Goes through the cancel path, so a cancelled drag never squirts.
		/// </summary>
		public void Cancel()
		{
			if (IsDragging)
			{
				OnTouchCancelled(Touch);
			}
		}

		public virtual bool OnTouchBegan(Touch touch)
		{
			// A second touch is refused while one is held, and a toy that is deactivating takes no
			// touches.
			if (Camera != null &&
				Rigidbody != null &&
				Touch == null &&
				!IsDeactivating)
			{
				var position = CameraUtils.ScreenToWorldPoint(touch.Position, Transform, Camera);
				var bounds = Renderer.bounds;
				// The touch point is moved to the toy's own z so that depth does not affect the
				// bounds test.
				if (bounds.Contains(new Vector3(position.x, position.y, Transform.position.z)))
				{
					Touch = touch;
					Offset = GetOffset(position);
					OnDragBegan();
					return true;
				}
			}
			return false;
		}
		
		public virtual void OnTouchMoved(Touch touch)
		{
			OnDragMoved();
		}

		public virtual void OnTouchEnded(Touch touch)
		{
			if (touch == Touch)
			{
				OnDragEnded();
				Touch = null;
				Offset = Vector3.zero;

				// The drag state is cleared first, so a tap squirts only after the toy is
				// released.
				if (touch.IsTap)
				{
					Squirt ();
				}
			}
		}

		public virtual void OnTouchCancelled(Touch touch)
		{
			if (touch == Touch)
			{
				OnDragCancelled();
				Touch = null;
				Offset = Vector3.zero;
			}
		}

		public virtual void Reset()
		{
			// Unity calls Reset in the editor to set defaults; a mask of -1 sets every layer bit.
			LayerMask = -1;
			OffsetMode = DragOffsetMode2D.Touch;
			Response = 0.5f;
		}

		protected virtual void OnEnable()
		{
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Add(this, Priority, true);
			}

			MakeCurrent(this);

			StartCoroutine(CheckVisibilityAsync());
		}

		protected virtual void OnDisable()
		{
			StopAllCoroutines();

			ResignCurrent(this);

			// A held touch is ended, not cancelled, so a touch flagged as a tap can still squirt
			// here.
			if (Touch != null)
			{
				OnTouchEnded(Touch);
			}

			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Remove(this);
			}
		}

		protected virtual void FixedUpdate()
		{
			if (Camera != null &&
				Rigidbody != null &&
				Touch != null)
			{
				// Velocity Alignment
				var origin = Transform.TransformPoint(Offset);
				var target = CameraUtils.ScreenToWorldPoint(Touch.Position, Transform, Camera);
				var displacement = (Vector2)(target - origin);
				// Worked example: a displacement of 0.2 with Response 0.5 and a step of 0.02 s
				// gives rate 50 and a desired velocity of 5, which covers half the gap in one
				// step.
				var rate = 1.0f / Time.fixedDeltaTime;
				var desiredVelocity = displacement * Response * rate;
				var deltaVelocity = desiredVelocity - Rigidbody.velocity;
				// Force times step over mass equals deltaVelocity, so this force reaches the
				// desired velocity in exactly one physics step.
				var deltaForce = Rigidbody.mass * deltaVelocity * rate;
				Rigidbody.AddForce(deltaForce);
				PreventFlip ();
			}
		}
		
		//--------------------------------------------------------------------------------
		// private methods
		//--------------------------------------------------------------------------------
		
		protected static void MakeCurrent(BathToy instance)
		{
			Current = instance;
		}


		protected static void ResignCurrent(BathToy instance)
		{
			if (Current == instance)
			{
				Current = null;
			}
		}
		
		protected virtual IEnumerator CheckVisibilityAsync()
		{
			while (true)
			{
				if (!IsDragging)
				{
					// The check is repeated after two frames, so a toy that is only briefly out of
					// view is not removed.
					if (!Renderer.isVisible || IsOffScreen)
					{
						yield return null;
						yield return null;

						if (!IsDragging)
						{
							if (!Renderer.isVisible || IsOffScreen)
							{
								var b = BathSceneController.Current.ToySafeBounds;
								var y = Transform.position.y;
								// Toys above the top of the safe bounds are kept, so one thrown
								// upward can fall back.
								if (y < b.max.y)
								{
									if (!b.Contains((Vector2)Transform.position))
									{
										// The toy refuses touches and loses its collider, then it
										// is destroyed once the renderer stops being visible.
										IsDeactivating = true;
										
										GetComponent<Collider2D>().enabled = false;
										
										while (Renderer.isVisible)
										{
											yield return null;
										}
										
										Destroy(gameObject);
										
										yield break;
									}
								}
							}
						}
					}
				}
				yield return null;
			}
		}

		protected virtual void OnDragBegan()
		{
			if (Buoyant)
			{
				Buoyant.IsBeingDragged = true;
			}
		}

		protected virtual void OnDragMoved()
		{
		}

		protected virtual void OnDragEnded()
		{
			if (Buoyant)
			{
				Buoyant.IsBeingDragged = false;
			}
		}

		protected virtual void OnDragCancelled()
		{
			if (Buoyant)
			{
				Buoyant.IsBeingDragged = false;
			}
		}

		protected virtual Vector3 GetOffset(Vector3 position)
		{
			if (OffsetMode == DragOffsetMode2D.Touch)
			{
				// Stores the grab point in local space, so FixedUpdate pulls the toy by the spot
				// that was touched; in None mode the pivot is pulled.
				return Transform.InverseTransformPoint(position);
			}
			return Vector3.zero;
		}

		protected virtual bool CheckLayerMask(Component component)
		{
			// Tests the object's layer bit against the mask; layer 4 gives 1 << 4 = 16.
			return (LayerMask.value & (1 << component.gameObject.layer)) != 0;
		}

		protected virtual void Squirt()
		{
			// Taps are ignored while the animation plays, so the animation and sound do not
			// restart mid-squirt.
			if (!MeshAnimator.IsPlaying)
			{
				MeshAnimator.Play();
				AudioSource.Play();
			}
		}

		protected virtual void PreventFlip()
		{
			// Angle Alignment
			var degrees = DegreesRelativeToZero;
			var max = 30.0f;
			var min = 0.0f;
			// Tilt is mapped to a factor from 0 to 1 that is full at 30 degrees or more.
			var rate = Mathf.Clamp((Mathf.Abs(degrees) - min) / (max - min), 0.0f, 1.0f);
			var min2 = 0.0f;
			var max2  = 0.625f;
			var beta = Mathf.Lerp(min2, max2, rate);
			// Angular velocity is in degrees per second. At a 15 degree tilt with a 0.02 s step,
			// beta is 0.3125 and the velocity is -234.4, which removes about 4.7 degrees in one
			// step.
			Rigidbody.angularVelocity = ((degrees) / Time.fixedDeltaTime) * beta * -1.0f;
		}
	}
}
