/*
 * Moves a soap bubble through the bath scene with its own velocity integration instead of the
 * physics engine. Each fixed step a free bubble falls under 2D gravity, while a bubble stuck to an
 * ISoapable is damped instead, and the transform is moved directly. Sticking reparents the bubble
 * to that object's transform, and a periodic check releases it once it slides downward out of the
 * object's bubble collider. Each enable resets velocity, the cached radius and a random lifetime.
 * When that lifetime passes or the bubble is no longer rendered visibly, it returns itself to the
 * sponge through the scene controller.
 */
using UnityEngine;
using System;

namespace Friends.Bath {
    public class BathSoapBubble : MonoBehaviour, IPooledObject {
        public float Damping {
            get {
                return m_damping;
            }
        }

        public bool IsStuckToObject {
            get {
                return (StuckToObject != null);
            }
        }

        int UpdateCounter {
            get;
            set;
        }

        /// <summary>
        /// Lazily cached as the renderer's half-width; any value of zero or less forces a
        /// re-measure. That is why OnEnable and the end of ScaleUpAsync set it to 0 after the scale
        /// may have changed.
        /// </summary>
        public float Radius {
            get {
                if(m_Radius <= 0) {
                    m_Radius = Renderer.bounds.extents.x;
                }
                return m_Radius;
            }
            protected set {
                m_Radius = value;
                m_RadiusSquared = value * value;
            }
        }

        /// <summary>
        /// Squares Radius on every read, so it also triggers the lazy re-measure.
        /// </summary>
        public float RadiusSquared {
            get {
                return Radius * Radius;
            }
        }

        public ISoapable StuckToObject {
            get {
                return m_StuckToObject;
            }
            // Reparents only on an actual change. Clearing moves the bubble to the root of its
            // current hierarchy, so it stops following the object.
            set {
                if(m_StuckToObject != value) {
                    m_StuckToObject = value;
                    if(m_StuckToObject == null) {
                        Transform.parent = Transform.root;
                    } else {
                        Transform.parent = m_StuckToObject.Transform;
                    }

                }
            }
        }

        public virtual Transform Transform {
            get {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        public float WaterSpeed {
            get {
                return m_waterSpeed;
            }
        }

        public void OnWaterDropHit() {
            // Subtracting from y pushes the bubble downward; repeated hits stack.
            Velocity -= new Vector2(0f, WaterSpeed);
        }

        public void RandomInitialSpeed() {
            // Gives a downward start between -0.25 × WaterSpeed and 0; with the default 0.25, that
            // is -0.0625 to 0.
            Velocity = new Vector2(0f, UnityEngine.Random.Range(-0.25f * WaterSpeed, 0f));
        }

        public void ScaleUp() {
            StartCoroutine(ScaleUpAsync());
        }

        protected virtual void Awake() {
            // Random start in 0..14 staggers the stuck check across bubbles so they don't all test
            // on the same step.
            UpdateCounter = UnityEngine.Random.Range(0, UPDATE_SKIP);
        }

        protected virtual void OnEnable() {
            Velocity = Vector2.zero;
            LifeEndTime = Time.time + UnityEngine.Random.Range(MaxDurationRange[0], MaxDurationRange[1]);
            Radius = 0f;
        }

        protected virtual void OnDisable() {
            // Writes the field directly, bypassing the setter, so a pooled bubble isn't reparented
            // while being disabled.
            m_StuckToObject = null;
        }

        protected virtual void Start() {
            if(IsSlowDevice && SlowPlatformMaterial) {
                GetComponentInChildren<MeshRenderer>().sharedMaterial = SlowPlatformMaterial;
            }
        }

        protected virtual void FixedUpdate() {
            if(IsStuckToObject) {
                // Per-step decay; with damping 0.5 and a 0.02 s step, velocity is multiplied by
                // 0.99 each step.
                Velocity *= 1f - Damping * Time.fixedDeltaTime;
            } else {
                Velocity += Physics2D.gravity * Time.fixedDeltaTime;
            }

            Transform.position += (Vector3)(Velocity * Time.fixedDeltaTime);

            // Counter increments only while stuck because of short-circuiting; its low four bits
            // equal 15 once every 16 stuck steps.
            if(IsStuckToObject && ((UpdateCounter++ & UPDATE_SKIP) == UPDATE_SKIP)) {
                // Releases the bubble only while it moves downward and its centre has left the
                // collider.
                if(Velocity.y < 0f && !StuckToObject.BubbleCollider.OverlapPoint(Transform.position)) {
                    StuckToObject = null;
                }
            }

            if((Time.time > LifeEndTime) || !Renderer.isVisible) {
                Destroy();
            }
        }

        public void Destroy() {
            // Stops ScaleUpAsync so it can't keep scaling a bubble that has gone back to the pool.
            StopAllCoroutines();
            BathSceneController.Sponge.DestroySoapBubble(this);
        }

        public void Destroy(float delay) {
            // Only schedules the pop; FixedUpdate performs it once Time.time passes LifeEndTime.
            LifeEndTime = Time.time + delay;
        }

        public void Destroy(float delayMin, float delayMax) {
            LifeEndTime = Time.time + UnityEngine.Random.Range(delayMin, delayMax);
        }

        public GameObjectPool GameObjectPool {
            get;
            set;
        }

        public virtual void Reset() {
            // Inspector defaults: lifetimes of 10 to 20 seconds.
            m_waterSpeed = 0.25f;
            m_damping = 0.5f;
            m_maxDurationRange = new Vector2(10f, 20f);
        }

        protected Vector2 MaxDurationRange {
            get {
                return m_maxDurationRange;
            }
        }

        protected Material SlowPlatformMaterial {
            get {
                return m_slowPlatformMaterial;
            }
        }

        private BathSceneController BathSceneController {
            get {
                m_BathSceneController = m_BathSceneController ?? GetComponentInParent<BathSceneController>();
                return m_BathSceneController;
            }
        }

        private Renderer Renderer {
            get {
                if(!m_Renderer) {
                    m_Renderer = GetComponentInChildren<Renderer>();
                }

                return m_Renderer;
            }
        }

        private Rigidbody2D Rigidbody {
            get {
                if(!m_Rigidbody) {
                    m_Rigidbody = GetComponentInChildren<Rigidbody2D>();
                }

                return m_Rigidbody;
            }
        }

        float InitialCleaningScale {
            get;
            set;
        }

        Vector2 Velocity {
            get;
            set;
        }

        float LifeEndTime {
            get;
            set;
        }

        bool IsSlowDevice {
            get {
                return false;
            }
        }

        System.Collections.IEnumerator ScaleUpAsync() {
            // Damped spring: each frame the scale velocity keeps 75% and gains 1/16 of the
            // remaining gap. After one second the scale snaps to the target.
            var targetScale = Transform.localScale;
            Transform.localScale = new Vector3(0.001f, 0.001f, 0.001f);

            var scaleVelocity = Vector3.zero;
            var endTime = Time.time + 1f;
            while(Time.time < endTime) {
                yield return null;
                scaleVelocity *= 0.75f;
                scaleVelocity += 0.0625f * (targetScale - Transform.localScale);
                Transform.localScale += scaleVelocity;
            }

            Transform.localScale = targetScale;
            // Forces Radius to re-measure at the final scale.
            Radius = 0f;
        }

        [SerializeField]
        [Tooltip("The downward velocity added to this bubble when hit by a water drop")]
        protected float m_waterSpeed;

        [Tooltip("How quickly this slows down when stuck on a char")]
        [Range(0f, 1f), SerializeField]
        protected float m_damping;

        [Tooltip("The bubble will pop after a random number of seconds in this range")]
        [SerializeField]
        protected Vector2 m_maxDurationRange;

        [Tooltip("A non-alpha material for better performance on older platforms")]
        [SerializeField]
        protected Material m_slowPlatformMaterial;

        /// <summary>
        /// Used as a bit mask, not a count; 15 is binary 1111, so stuck checks run every 16th step.
        /// </summary>
        const int UPDATE_SKIP = 15;
        [NonSerialized]
        protected Transform m_Transform;
        [NonSerialized]
        Renderer m_Renderer;
        [NonSerialized]
        BathSceneController m_BathSceneController;
        [NonSerialized]
        Rigidbody2D m_Rigidbody;
        [NonSerialized]
        private Bather m_StuckToBather;
        [NonSerialized]
        private ISoapable m_StuckToObject;
        [NonSerialized]
        private float m_Radius;
        [NonSerialized]
        private float m_RadiusSquared;
    }
}

/* EOF */
