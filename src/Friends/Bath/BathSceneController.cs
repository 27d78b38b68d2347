/*
 * Runs a bath session. It spawns one toy at a time, tracks player input, and after a period of
 * inactivity has both bathers say goodbye before leaving through the home button. State goes
 * Playing, then Exiting, then Exit; any interaction while Exiting cancels the goodbyes and returns
 * to Playing. The static Current points at the enabled instance, so other scripts can report input
 * through Interaction(). The host's goodbye-complete callback moves the scene to Exit.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Friends.Buttons;

namespace Friends.Bath
{
    public class BathSceneController : MonoBehaviour
    {
        public enum BathSceneControllerState
        {
            Unknown,
            Playing,
            Exiting,
            Exit
        }

        [Tooltip("How long to wait after inactivity before timing out")]
        [SerializeField] protected float m_InactivityTimeout;
        /// <summary>
        /// Zero or below makes CanTimeout always false, so the scene never times out on its own.
        /// </summary>
        [Tooltip("The minimum number of actions required before timing out is possible"), Range(-1, 10)]
        [SerializeField] protected int m_MinimumActionCount;
        [Tooltip("The various bath toys are children of this.  Copies will be spawned as needed.")]
        [SerializeField] protected GameObject m_ToysRoot;
        [Tooltip("Toys in or above this area are safe")]
        [SerializeField] protected Bounds m_ToySafeBounds;
        
        [System.NonSerialized] protected Camera m_Camera;
        [System.NonSerialized] protected Bather m_Guest;
        [System.NonSerialized] protected Bather m_Host;
        [System.NonSerialized] protected BathSceneControllerState m_State;
        [System.NonSerialized] protected Transform m_Transform;

        /// <summary>
        /// Set by the most recently enabled instance. It is cleared only when that same instance
        /// disables.
        /// </summary>
        public static BathSceneController Current { get; protected set; }
        
        public virtual Camera Camera { get { m_Camera = m_Camera ?? GetComponentInChildren< Camera >(); return m_Camera; } }
        
        /// <summary>
        /// Guest and Host are found under objects named "Guests" and "Hosts", then cached.
        /// </summary>
        public virtual Bather Guest { get { m_Guest = m_Guest ?? GameObject.Find( "Guests" ).GetComponentInChildren< Bather >(); return m_Guest; } }
        
        public virtual Bather Host { get { m_Host = m_Host ?? GameObject.Find( "Hosts" ).GetComponentInChildren< Bather >(); return m_Host; } }
        
        public virtual HomeButtonFriends HomeButtonFriends { get { return FindObjectOfType< HomeButtonFriends >(); } }
        
        public float InactivityTimeout { get { return m_InactivityTimeout; } }
        
        public int MinimumActionCount { get { return m_MinimumActionCount; } }
        
        public BathSponge Sponge { get { return BathSponge.Current; } }
        
        public virtual BathSceneControllerState State
        {
            get
            {
                return m_State;
            }
            protected set
            {
                BathSceneControllerState oldState = m_State;
                BathSceneControllerState newState = value;
                
                if( oldState != newState )
                {
                    OnStateWillChange( oldState, newState );
                    m_State = value;
                    OnStateDidChange( oldState, newState );
                }
            }
        }
        
        public GameObject ToysRoot { get { return m_ToysRoot; } }
        
        public Bounds ToySafeBounds { get { return m_ToySafeBounds; } }
        
        public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent< Transform >(); return m_Transform; } }

        /// <summary>
        /// In Playing, this resets the inactivity clock and counts major actions. In Exiting, any
        /// interaction, major or not, cancels both goodbyes and returns to Playing. Other states
        /// ignore it.
        /// </summary>
        static public void Interaction( bool major = false )
        {
            if( Current )
            {
                if( Current.State == BathSceneControllerState.Playing )
                {
                    Current.LastInteractionTime = Time.time;
                    
                    if( major )
                    {
                        Current.ActionCount++;
                    }
                }
                else if( Current.State == BathSceneControllerState.Exiting )
                {
                    Current.Guest.CancelGoodbye();
                    Current.Host.CancelGoodbye();
                    Current.State = BathSceneControllerState.Playing;
                }
            }
        }
        
        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor. These are the
        /// inspector defaults.
        /// </summary>
        public virtual void Reset()
        {
            m_InactivityTimeout = 5.0f;
            m_MinimumActionCount = 1;
            
            m_ToySafeBounds.SetMinMax( new Vector3( -1.0f, -1.0f, -1.0f ), Vector3.one );
        }

        protected virtual void Start()
        {
            Host.GoodbyeCompleteAction = OnActivityComplete;
            // The coroutine must exist before the switch to Playing, because that transition
            // passes it to StopCoroutine.
            SayGoodbyeCoroutine = SayGoodbyeAsync();
            
            StartCoroutine( ToyManagerLoop() );
            
            State = BathSceneControllerState.Playing;
        }
        
        protected virtual void OnEnable()
        {
            MakeCurrent( this );
        }

        protected virtual void OnDisable()
        {
            ResignCurrent( this );
        }
        
        /// <summary>
        /// Draws the six box edges that meet at the min and max corners.
        /// </summary>
        protected virtual void OnDrawGizmosSelected()
        {
            Gizmos.color = new Color( 0.25f, 0.5f, 0.25f, 0.75f );
            Bounds bounds = ToySafeBounds;
            Gizmos.DrawLine( bounds.min, new Vector3( bounds.min.x, bounds.min.y, bounds.max.z ) );
            Gizmos.DrawLine( bounds.min, new Vector3( bounds.min.x, bounds.max.y, bounds.min.z ) );
            Gizmos.DrawLine( bounds.min, new Vector3( bounds.max.x, bounds.min.y, bounds.min.z ) );
            Gizmos.DrawLine( bounds.max, new Vector3( bounds.max.x, bounds.max.y, bounds.min.z ) );
            Gizmos.DrawLine( bounds.max, new Vector3( bounds.max.x, bounds.min.y, bounds.max.z ) );
            Gizmos.DrawLine( bounds.max, new Vector3( bounds.min.x, bounds.max.y, bounds.max.z ) );
        }

        protected virtual void Update()
        {
            if( Input.touchCount > 0 || Input.GetMouseButton( 0 ) )
            {
                // A press this frame or any touch that began counts as major. A held mouse button
                // or an ongoing touch still counts as a minor interaction each frame, keeping the
                // clock fresh.
                bool major = Input.GetMouseButtonDown( 0 );
                foreach( Touch touch in Input.touches )
                {
                    if( touch.phase == TouchPhase.Began )
                    {
                        major = true;
                        break;
                    }
                }

                Interaction( major );
            }
        
            switch( State )
            {
                case BathSceneControllerState.Playing:
                    if( CanTimeout )
                    {
                        State = BathSceneControllerState.Exiting;
                    }
                    break;
                    
                case BathSceneControllerState.Exiting:
                    break;
                    
                case BathSceneControllerState.Exit:
                    break;
            }
        }

        protected int ActionCount { get; set; }
        
        protected bool CanTimeout
        {
            get
            {
                // Example: timeout 5, last interaction at 10.0, time 15.1, one action with a
                // minimum of 1 gives true.
                return LastInteractionTime + InactivityTimeout < Time.time && ( ActionCount >= MinimumActionCount && MinimumActionCount > 0 );
            }
        }
        
        protected float LastInteractionTime { get; set; }
        
        protected IEnumerator SayGoodbyeCoroutine { get; set; }
        
        protected static void MakeCurrent( BathSceneController instance )
        {
            Current = instance;
        }
        
        protected static void ResignCurrent( BathSceneController instance )
        {
            if( Current == instance )
            {
                Current = null;
            }
        }
        
        /// <summary>
        /// ToysRoot must have at least one child, since the index wraps modulo childCount. The
        /// first toy spawned is the one after a random start index. Each clone waits until it is
        /// destroyed, and both its spawn and its removal count as minor interactions.
        /// </summary>
        protected IEnumerator ToyManagerLoop()
        {
            Transform toysRoot = ToysRoot.GetComponent< Transform >();

            foreach( Transform toy in toysRoot )
            {
                toy.gameObject.SetActive( false );
            }

            int toyIdx = Random.Range( 0, toysRoot.childCount );
            while( true )
            {
                toyIdx = ( toyIdx + 1 ) % toysRoot.childCount;
                // Clones copy the template's inactive state, hence the SetActive after
                // reparenting.
                GameObject go = Instantiate( toysRoot.GetChild( toyIdx ).gameObject, toysRoot.position, Quaternion.identity ) as GameObject;
                go.GetComponent< Transform >().parent = Transform;
                go.SetActive( true );
                
                Interaction();
                
                // A destroyed Unity object tests false, so this waits for the toy to be removed.
                while( go )
                {
                    yield return null;
                }
                
                Interaction();
            }
        }
        
        /// <summary>
        /// Entering Playing stops a pending goodbye, so the host is not started if this comes
        /// within its one-second delay, and restarts the inactivity clock. Exiting needs a fresh
        /// iterator because a finished one cannot be rerun.
        /// </summary>
        protected void OnStateDidChange( BathSceneControllerState oldState, BathSceneControllerState newState )
        {
            switch( newState )
            {
                case BathSceneControllerState.Playing:
                    StopCoroutine( SayGoodbyeCoroutine );
                    Interaction();
                    break;
                case BathSceneControllerState.Exiting:
                    SayGoodbyeCoroutine = SayGoodbyeAsync();
                    StartCoroutine( SayGoodbyeCoroutine );
                    break;
                case BathSceneControllerState.Exit:
                    DisableAllTouchAreas();
                    HomeButtonFriends.Action.Invoke();
                    break;
            }
        }
        
        protected void OnStateWillChange( BathSceneControllerState oldState, BathSceneControllerState newState )
        {
            // nada
        }

        /// <summary>
        /// Assigned to the host's GoodbyeCompleteAction in Start.
        /// </summary>
        private void OnActivityComplete()
        {
            State = BathSceneControllerState.Exit;
        }
        
        /// <summary>
        /// The guest starts the goodbye and the host follows one second later.
        /// </summary>
        IEnumerator SayGoodbyeAsync()
        {
            Guest.StartGoodbye();
            
            yield return new WaitForSeconds( 1.0f );
            
            Host.StartGoodbye();
        }
        
        private void DisableAllTouchAreas()
        {
        }
    }
}
