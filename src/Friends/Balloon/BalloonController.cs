// Friends.Balloon.BalloonController: a balloon that is blown up while held; let go when full it floats away, held too long it pops, let go before it is full it whizzes off or shrinks back.
using UnityEngine;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Friends.Balloon
{
    /// <summary>
    /// Balloon state machine. Touches only set IsHeld; Update reads it each frame to grow, shrink
    /// or move the balloon, and every real state change makes the host and guest react.
    /// </summary>
    public class BalloonController : MonoBehaviour, ITouchAreaObserver
    {
        [Tooltip("The size of a balloon waiting to be blown up")]
        [SerializeField] protected float m_IdleSize;
        [Tooltip("The size of a full balloon")]
        [SerializeField] protected float m_InflatedSize;
        [Tooltip("Held past this size, the balloon pops")]
        [SerializeField] protected float m_PopSize;
        [Tooltip("How much the balloon grows or shrinks each second")]
        [SerializeField] protected float m_InflateSpeed;
        [Tooltip("How fast a full balloon floats up, or a deflating one whizzes around")]
        [SerializeField] protected float m_FlySpeed;

        [System.NonSerialized] protected BalloonState m_State;
        [System.NonSerialized] protected Transform m_Transform;

        public bool IsHeld { get; protected set; }

        public BalloonSceneController SceneController { get { return GetComponentInParent< BalloonSceneController >(); } }

        /// <summary>
        /// Scale is written uniformly, but Size reads only x.
        /// </summary>
        public float Size { get { return Transform.localScale.x; } protected set { Transform.localScale = Vector3.one * value; } }

        public virtual BalloonState State
        {
            get
            {
                return m_State;
            }
            // Reactions fire only on a real change, so assigning the same state again repeats
            // nothing.
            protected set
            {
                BalloonState oldState = m_State;
                BalloonState newState = value;

                if( oldState != newState )
                {
                    m_State = value;
                    OnStateDidChange( oldState, newState );
                }
            }
        }

        public BalloonTail Tail { get; protected set; }

        public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent< Transform >(); return m_Transform; } }

        /// <summary>
        /// Unity calls this when the component is added or reset in the editor, and it supplies the
        /// default tuning.
        /// </summary>
        public virtual void Reset()
        {
            m_IdleSize = 0.25f;
            m_InflatedSize = 1.0f;
            m_PopSize = 1.3f;
            m_InflateSpeed = 0.4f;
            m_FlySpeed = 2.0f;
        }

        void Awake()
        {
            // Needs a BalloonTail child, initialised here before Start attaches it.
            Tail = GetComponentInChildren< BalloonTail >();
            Tail.Init( this );
        }

        void Start()
        {
            Tail.Attach();
            Size = m_IdleSize;
            State = BalloonState.Idle;
        }

        void Update()
        {
            switch( State )
            {
                case BalloonState.Idle:
                    if( IsHeld )
                    {
                        State = BalloonState.Inflating;
                    }
                    break;
                case BalloonState.Inflating:
                    Size += m_InflateSpeed * Time.deltaTime;
                    if( !IsHeld )
                    {
                        // The release threshold is the midpoint of the idle and full sizes. With
                        // the defaults it is (0.25+1.0)/2 = 0.625: below that the balloon shrinks
                        // back to Idle, at or above it whizzes off.
                        State = Size < 0.5f * ( m_IdleSize + m_InflatedSize ) ? BalloonState.DeflatingToIdle : BalloonState.Deflating;
                    }
                    else if( Size >= m_InflatedSize )
                    {
                        State = BalloonState.Inflated;
                    }
                    break;
                case BalloonState.Inflated:
                    // A full balloon keeps growing while held. With the defaults it pops after
                    // (1.3-1.0)/0.4 = 0.75 s more.
                    Size += m_InflateSpeed * Time.deltaTime;
                    if( !IsHeld )
                    {
                        State = BalloonState.Floating;
                    }
                    else if( Size >= m_PopSize )
                    {
                        State = BalloonState.Pop;
                    }
                    break;
                case BalloonState.Floating:
                    Transform.position += Vector3.up * m_FlySpeed * Time.deltaTime;
                    // Once no camera sees it, the balloon detaches its tail and the friends react.
                    // Disabling the component keeps this from repeating during the 1 s before it
                    // is destroyed.
                    if( !GetComponent< Renderer >().isVisible )
                    {
                        Tail.Detatch();
                        // An even BalloonCount earns a high five, an odd one a celebration.
                        if( SceneController.BalloonCount % 2 == 0 )
                        {
                            React( hero => hero.HighFive() );
                        }
                        else
                        {
                            React( hero => hero.Celebrate() );
                        }
                        enabled = false;
                        Destroy( gameObject, 1.0f );
                    }
                    break;
                case BalloonState.Deflating:
                    Size -= 2.0f * m_InflateSpeed * Time.deltaTime;
                    // The heading turns 720 degrees a second around z, so the balloon spirals at
                    // three times the fly speed while shrinking at twice the inflate speed. With
                    // the defaults, going from 0.625 to 0.25 takes about 0.47 s.
                    Transform.position += Quaternion.Euler( 0.0f, 0.0f, 720.0f * Time.time ) * Vector3.up * 3.0f * m_FlySpeed * Time.deltaTime;
                    if( Size <= m_IdleSize )
                    {
                        State = BalloonState.Deflated;
                    }
                    break;
                case BalloonState.DeflatingToIdle:
                    // Clamped to the idle size, so the check below ends exactly at Idle.
                    Size = Mathf.Max( m_IdleSize, Size - 2.0f * m_InflateSpeed * Time.deltaTime );
                    if( Size <= m_IdleSize )
                    {
                        State = BalloonState.Idle;
                    }
                    break;
            }
        }

        protected void OnStateDidChange( BalloonState oldState, BalloonState newState )
        {
            switch( newState )
            {
                case BalloonState.Idle:
                case BalloonState.Inflated:
                    React( hero => hero.Puppet( this ) );
                    break;
                case BalloonState.Inflating:
                    React( hero => hero.Ooh() );
                    break;
                case BalloonState.Deflating:
                    React( hero => hero.Laugh() );
                    break;
                case BalloonState.Deflated:
                    Tail.Detatch();
                    Destroy( gameObject, 1.0f );
                    break;
                case BalloonState.Pop:
                    // A pop hides the balloon at once, while the object itself lasts 1 s more.
                    GetComponent< Renderer >().enabled = false;
                    Tail.Detatch();
                    React( hero => hero.Laugh() );
                    Destroy( gameObject, 1.0f );
                    break;
            }
        }

        private void React( System.Action< HeroController > reaction )
        {
            reaction( SceneController.Host );
            reaction( SceneController.Guest );
        }

        #region ITouchAreaObserver

        public void OnTouchDown( TouchArea touchArea, Touch touch )
        {
            IsHeld = true;
        }

        public void OnTouchUp( TouchArea touchArea, Touch touch )
        {
            IsHeld = false;
        }

        public void OnTouchEnter( TouchArea touchArea, Touch touch )
        {
        }

        public void OnTouchExit( TouchArea touchArea, Touch touch )
        {
        }

        /// <summary>
        /// A cancelled touch counts as a release, so the balloon floats or deflates just as if it
        /// had been let go.
        /// </summary>
        public void OnTouchCancelled( TouchArea touchArea, Touch touch )
        {
            IsHeld = false;
        }

        #endregion
    }
}
