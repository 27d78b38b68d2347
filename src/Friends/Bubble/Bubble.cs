/*
 * A pooled bubble that starts attached (kinematic and untouchable) and floats free with physics
 * after BreakOff. Reinitialize, also run on every enable, restores the attached state. BreakOff
 * launches the bubble, turns it toward its velocity and picks a lifetime. While free, Update
 * wobbles and smooths its scale. It returns the bubble to the scene's wand through Destroy when
 * the lifetime ends, the bubble leaves view or it reaches the table after half a second. Touching
 * a free bubble destroys it and notifies both heroes.
 */
using System;
using UnityEngine;
using SagoTouch;


namespace Friends.Bubble
{
	public class Bubble : MonoBehaviour, IPooledObject
	{
        /// <summary>
        /// x and y are the minimum and maximum lifetime in seconds after BreakOff; Reset defaults
        /// them to 10 and 20.
        /// </summary>
        [Tooltip("The bubble will pop after a random number of seconds in this range")]
        [SerializeField] protected Vector2 m_maxDurationRange;
        [SerializeField] protected GameObject m_CounterRotateObject;
        [System.NonSerialized] protected Transform m_CounterRotateTransform;

        public Color Color { get; set; }

        public Transform CounterRotateTransform
        {
            get
            {
                if (!m_CounterRotateTransform && m_CounterRotateObject)
                {
                    m_CounterRotateTransform = m_CounterRotateObject.GetComponent<Transform>();
                }

                return m_CounterRotateTransform;
            }
        }

        [System.NonSerialized] private bool m_IsFree;
        public bool IsFree
        {
            get
            {
                return m_IsFree;
            }

            // Setting this also enables or disables the touch area, creating it through the
            // TouchArea getter on first use.
            protected set
            {
                m_IsFree = value;
                TouchArea.enabled = value;
            }
        }

        public float Radius
        {
            get
            {
                // Half the world-space width of the renderer bounds, so it follows the current
                // scale and rotation.
                return Renderer.bounds.extents.x;
            }
        }

        public float RadiusSquared
        {
            get
            {
                float localRadius = Radius;
                return localRadius * localRadius;
            }
        }

        [System.NonSerialized] private MeshRenderer m_Renderer;
        public MeshRenderer Renderer
        {
            get
            {
                m_Renderer = m_Renderer ?? GetComponentInChildren<MeshRenderer>();

                return m_Renderer;
            }
        }

        [System.NonSerialized] private Rigidbody2D m_Rigidbody;
        public Rigidbody2D Rigidbody
        {
            get
            {
                m_Rigidbody = m_Rigidbody ?? GetComponentInChildren<Rigidbody2D>();

                return m_Rigidbody;
            }
        }

        public Vector3 Scale
        {
            get
            {
                return Transform.localScale;
            }

            set
            {
                Transform.localScale = value;
            }
        }

        public float TargetRadius { get; set; }

        /// <summary>
        /// Uniform scale equal to TargetRadius, for example TargetRadius 1 gives (1, 1, 1).
        /// </summary>
        public Vector3 TargetScale
        {
            get
            {
                return new Vector3(TargetRadius, TargetRadius, TargetRadius);
            }
        }

        [NonSerialized] protected TouchArea m_TouchArea;
        /// <summary>
        /// On the first read, this adds a TouchArea if none exists, using the main camera,
        /// renderer-bounds hits and priority 10. In every case, it hooks OnTouchDown into a
        /// TouchAreaObserver, adding that observer if missing.
        /// </summary>
        public virtual TouchArea TouchArea
        {
            get
            {
                if (!m_TouchArea)
                {
                    m_TouchArea = gameObject.GetComponent<TouchArea>();

                    if (!m_TouchArea)
                    {
                        m_TouchArea = gameObject.AddComponent<TouchArea>();
                        m_TouchArea.Camera = Camera.main;
                        m_TouchArea.TouchAnywhere = false;
                        m_TouchArea.UseRendererBounds = true;
                        m_TouchArea.UseUnboundTouches = false;
                        m_TouchArea.Priority = 10;
                    }

                    TouchAreaObserver observer = gameObject.GetComponent<TouchAreaObserver>();

                    if (!observer)
                    {
                        observer = gameObject.AddComponent<TouchAreaObserver>();
                    }

                    observer.TouchDownDelegate = OnTouchDown;
                }

                return m_TouchArea;
            }
        }

        [NonSerialized] protected Transform m_Transform;
        public virtual Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();

                return m_Transform;
            }
        }

        protected bool IsTouchingTable
        {
            get
            {
                return BubbleSceneController.Current.TableCollisionBounds.Contains(Transform.position);
            }
        }

        protected float LifeEndTime { get; set; }

        protected Vector2 MaxDurationRange
        {
            get
            {
                return m_maxDurationRange;
            }
        }

        [System.NonSerialized]
        private Vector3 m_ScaleVelocity;

        protected float SpawnTime { get; set; }

        /// <summary>
        /// The size is applied immediately with no growth, and the body is made kinematic with zero
        /// velocity. Setting IsFree false turns touch off until release.
        /// </summary>
        public void Reinitialize(float targetRadius, Color col)
        {
            Renderer.enabled = true;
            Color = col;
            Transform.localEulerAngles = Vector3.zero;
            Rigidbody.velocity = Vector2.zero;
            Rigidbody.isKinematic = true;
            TargetRadius = targetRadius;
            Scale = TargetScale;
            IsFree = false;
        }

        public void BreakOff(Vector2 baseVelocity)
        {
            // Ignored when the bubble is already free, so a second release cannot reset its
            // lifetime.
            if (!IsFree)
            {
                IsFree = true;
                // Keeps the size the bubble had when released as the target that Update smooths
                // toward.
                TargetRadius = Scale.x;
                Transform.Translate(0, 0, -0.125f);
                // Points the bubble along its velocity: (0, 1) gives 90°, and (-1, 0) gives 180°.
                Vector3 localVelocityRotation = new Vector3(0, 0, Mathf.Rad2Deg * Mathf.Atan2(baseVelocity.y, baseVelocity.x));

                Transform.localEulerAngles = localVelocityRotation;
                Rigidbody.isKinematic = false;
                Rigidbody.velocity = baseVelocity;
                LifeEndTime = Time.time + UnityEngine.Random.Range(MaxDurationRange[0], MaxDurationRange[1]);
                SpawnTime = Time.time;
            }
        }

        public GameObjectPool GameObjectPool { get; set; }

        public void Destroy()
        {
            BubbleSceneController.Current.Wand.DestroyBubble(this, this.GameObjectPool, false);
        }

        // Use this for initialization
        public virtual void Reset()
		{
			m_maxDurationRange = new Vector2( 10f, 20f );
		}

        /// <summary>
        /// Each time the pool enables the bubble, it resets to radius 1, white and attached.
        /// </summary>
        protected virtual void OnEnable()
		{
			Reinitialize( 1.0f, Color.white );
		}

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnTouchDown(TouchArea touchArea, SagoTouch.Touch touch)
        {
            if (IsFree)
            {
                Destroy();
                BubbleSceneController.Current.Guest.BubblePopped(this);
                BubbleSceneController.Current.Host.BubblePopped(this);
            }
        }

        // Update is called once per frame
        protected virtual void Update()
		{
            if ( CounterRotateTransform ) 
            {
				// For a rotation only about z, as BreakOff sets, this cancels the bubble's
				// rotation so the child stays level.
				CounterRotateTransform.localEulerAngles = -Transform.eulerAngles;
			}

            if (IsFree)
            {
                if(BubbleSceneController.Current == null)
                {
                    return;
                }

                Vector3 previousRealScale = Scale;
                Vector2 wobbleTimeRange = new Vector2(0.2f, 5.0f);
                float timeSinceSpawn = Time.time - SpawnTime;

                // From 0.2 s to 5 s after release, the bubble wobbles at 1 Hz with amplitude
                // 0.0625, fading linearly to 0. Width is scaled by 1 + w and height by 1 - w/2. At
                // 1.25 s, t = 1.05/4.8 ≈ 0.219 and sin(2π·1.25) = 1, so w ≈ 0.049, giving width
                // ×1.049 and height ×0.976.
                if (timeSinceSpawn >= wobbleTimeRange[0] && timeSinceSpawn <= wobbleTimeRange[1])
                {
                    float t = Mathf.InverseLerp(wobbleTimeRange[0], wobbleTimeRange[1], timeSinceSpawn);
                    float strength = 0.0625f;
                    float variableStrength = strength * (1 - t);
                    float wobble = variableStrength * UnityEngine.Mathf.Sin(2 * UnityEngine.Mathf.PI * timeSinceSpawn);

                    float tModifier = 1 + wobble;
                    float pModifier = 1 - 0.5f * wobble;

                    previousRealScale = Vector3.Scale(previousRealScale, new Vector3(tModifier, pModifier, 1));
                }

                // Pulls the wobbled scale back toward TargetScale with 0.05 s smoothing;
                // m_ScaleVelocity carries the damping state between frames.
                Scale = Vector3.SmoothDamp(previousRealScale, TargetScale, ref m_ScaleVelocity, 0.05f);

                if (Time.time > LifeEndTime || !Renderer.isVisible)
                {
                    Destroy();
                }
                else if (IsTouchingTable && timeSinceSpawn > 0.5f)
                {
                    // Destroy if we get near the table
                    Destroy();
                }
            }
            
        }
	}
}
