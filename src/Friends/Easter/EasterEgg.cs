/*
 * A tappable Easter egg that exists only while the Easter theme is on. Start enables the touch
 * area, which on first access is found or created, pointed at the main camera and wired to
 * OnTouchDown. Start then bounces the egg and starts bobbing when both bob settings are positive.
 * The first tap runs a timed sequence: bounce, burst effect, chick, hiding the egg, then clean-up
 * after four seconds.
 */
using UnityEngine;
using SagoTouch;
using SagoApp;
using System.Collections;

namespace Friends.Easter
{
    public class EasterEgg : MonoBehaviour
    {
        [Tooltip("Sky eggs bob up and down.  This is how many units up/down")]
        [SerializeField]
        protected float                 m_BobAmplitude;
        [Tooltip("Sky eggs bob up and down.  This is the rate in cycles/second")]
        [SerializeField]
        protected float                 m_BobFrequency;

        [Tooltip("Prefab that holds the FX that will be spawned when I'm tapped")]
        [SerializeField]
        protected GameObject            m_BurstPrefab;

        [Tooltip("Prefab that holds the chick that will be spawned when I'm tapped")]
        [SerializeField]
        protected GameObject            m_ChickPrefab;

        [System.NonSerialized]
        protected BounceScaleBehaviour  m_Bounce;
        [System.NonSerialized]
        protected MeshRenderer          m_MeshRenderer;
        [System.NonSerialized]
        protected TouchArea             m_TouchArea;
        [System.NonSerialized]
        protected Transform             m_Transform;

        public float BobAmplitude
        {
            get { return m_BobAmplitude; }
        }

        public float BobFrequency
        {
            get { return m_BobFrequency; }
        }

        public BounceScaleBehaviour Bounce
        {
            get
            {
                m_Bounce            = m_Bounce ?? GetComponent<BounceScaleBehaviour>();
                return m_Bounce;
            }
        }

        public GameObject BurstPrefab
        {
            get { return m_BurstPrefab; }
        }

        public GameObject ChickPrefab
        {
            get { return m_ChickPrefab; }
        }

        public MeshRenderer MeshRenderer
        {
            get
            {
                m_MeshRenderer  = m_MeshRenderer ?? GetComponentInChildren<MeshRenderer>();
                return m_MeshRenderer;
            }
        }

        /// <summary>
        /// First access fetches the TouchArea or adds one with these settings. It then always sets
        /// the main camera and points a TouchAreaObserver's touch-down at OnTouchDown; later reads
        /// return the cached area.
        /// </summary>
        public TouchArea TouchArea
        {
            get
            {
                if (!m_TouchArea)
                {
                    m_TouchArea            = GetComponent<TouchArea>();
                    if (!m_TouchArea)
                    {
                        m_TouchArea            = gameObject.AddComponent<TouchArea>();
                        m_TouchArea.TouchAnywhere = false;
                        m_TouchArea.UseRendererBounds = true;
                        m_TouchArea.UseUnboundTouches = false;
                        m_TouchArea.Priority = -1;
                    }
                    m_TouchArea.Camera     = Camera.main;

                    TouchAreaObserver observer = GetComponent<TouchAreaObserver>();
                    if (!observer)
                    {
                        observer                   = gameObject.AddComponent<TouchAreaObserver>();
                    }
                    observer.TouchDownDelegate = OnTouchDown;
                }
                return m_TouchArea;
            }
        }

        public virtual Transform Transform
        {
            get
            {
                m_Transform         = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        public bool WasTouched
        {
            get;
            protected set;
        }



        /// <summary>
        /// Zero bob settings turn bobbing off, since Start starts it only when both are positive.
        /// </summary>
        public virtual void Reset()
        {
            m_BobAmplitude          = 0;
            m_BobFrequency          = 0;
        }

        /// <summary>
        /// Outside the Easter theme the egg removes itself as soon as it wakes.
        /// </summary>
        protected virtual void Awake()
        {
            if (!Easter.IsEasterNow)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void Start()
        {
            TouchArea.enabled       = true;
            Bounce.Trigger();

            if (BobAmplitude > 0 && BobFrequency > 0)
            {
                StartCoroutine(UpdatePositionAsync());
            }
        }

        /// <summary>
        /// WasTouched makes later taps do nothing, and it also ends the bobbing loop.
        /// </summary>
        protected virtual void OnTouchDown(TouchArea touchArea, SagoTouch.Touch touch)
        {
            if (!WasTouched)
            {
                WasTouched      = true;
                StartCoroutine(TouchedAsync());
            }
        }

        /// <summary>
        /// Timeline from the tap: bounce at 0 s, burst at 0.125 s, and chick at 0.25 s together
        /// with hiding the egg and disabling touch. At 4.25 s the burst and the egg are destroyed;
        /// the chick is not destroyed here.
        /// </summary>
        protected IEnumerator TouchedAsync()
        {
            Bounce.Trigger();

            yield return new WaitForSeconds(0.125f);

            GameObject goBurst  = null;

            if (BurstPrefab)
            {
                Vector3 pos     = Transform.position;
                // The burst and the chick are spawned 0.1 lower in z than the egg.
                pos.z          -= 0.1f;
                goBurst         = Instantiate(BurstPrefab, pos, Quaternion.identity);
            }

            yield return new WaitForSeconds(0.125f);

            if (ChickPrefab)
            {
                Vector3 pos     = Transform.position;
                pos.z          -= 0.1f;
                Instantiate(ChickPrefab, pos, Quaternion.identity);
            }

            MeshRenderer.enabled= false;
            TouchArea.enabled   = false;

            yield return new WaitForSeconds(4f);
            
            if (goBurst)
            {
                Destroy(goBurst);
            }

            Destroy(gameObject);
        }

        /// <summary>
        /// Each egg scales its own frequency and amplitude by a random 0.8 to 1.25 and adds a phase
        /// offset, so eggs bob out of step; 2π turns cycles per second into radians. With amplitude
        /// 10, frequency 0.5 and both scales at 1, y swings ±10 around its starting height once
        /// every 2 s. y is rewritten from originalY every frame until the egg is touched.
        /// </summary>
        protected IEnumerator UpdatePositionAsync()
        {
            float originalY     = Transform.position.y;
            float freqScale     = 2 * Mathf.PI * Random.Range(0.8f, 1.25f);
            float offset        = Random.Range(0, 1 / BobFrequency);
            float ampScale      = Random.Range(0.8f, 1.25f);
            while (!WasTouched)
            {
                float sin       = ampScale * BobAmplitude * Mathf.Sin(Time.time * BobFrequency * freqScale + offset);
                Vector3 pos     = Transform.position;
                pos.y           = originalY + sin;
                Transform.position = pos;
                yield return null;
            }
        }
    }
}
