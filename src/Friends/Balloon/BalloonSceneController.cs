// Friends.Balloon.BalloonSceneController: the scene controller of the Balloon activity: a new balloon each time the last one is gone, and goodbye after a while without a touch.
using UnityEngine;
using System.Collections;
using Friends.Buttons;

namespace Friends.Balloon
{
    /// <summary>
    /// Start launches BalloonLoop before setting Playing. StartCoroutine runs the loop up to its
    /// first yield at once, so the first balloon's Interaction call sees Unknown and does nothing.
    /// The switch to Playing then stamps the first interaction time through OnStateDidChange.
    /// </summary>
    public class BalloonSceneController : MonoBehaviour
    {
        public enum BalloonSceneControllerState
        {
            Unknown,
            Playing,
            Exiting,
            Exit
        }

        [Tooltip("How long to wait after inactivity before timing out")]
        [SerializeField] protected float m_InactivityTimeout;
        [Tooltip("The balloon, with its tail as a child.  Copies will be spawned as needed.")]
        [SerializeField] protected BalloonController m_Balloon;

        [System.NonSerialized] protected HeroController m_Guest;
        [System.NonSerialized] protected HeroController m_Host;
        /// <summary>
        /// Holds Unknown until Start. That makes the first assignment of Playing a real change, so
        /// OnStateDidChange runs for it.
        /// </summary>
        [System.NonSerialized] protected BalloonSceneControllerState m_State;
        [System.NonSerialized] protected Transform m_Transform;

        public int BalloonCount { get; protected set; }

        /// <summary>
        /// Looked up under the "Guests" object on first use and cached after that. Host does the
        /// same under "Hosts".
        /// </summary>
        public virtual HeroController Guest { get { m_Guest = m_Guest ?? GameObject.Find( "Guests" ).GetComponentInChildren< HeroController >(); return m_Guest; } }

        public virtual HeroController Host { get { m_Host = m_Host ?? GameObject.Find( "Hosts" ).GetComponentInChildren< HeroController >(); return m_Host; } }

        /// <summary>
        /// Searched again on every access, with no caching.
        /// </summary>
        public virtual HomeButtonFriends HomeButtonFriends { get { return FindObjectOfType< HomeButtonFriends >(); } }

        public float InactivityTimeout { get { return m_InactivityTimeout; } }

        public virtual BalloonSceneControllerState State
        {
            get
            {
                return m_State;
            }
            protected set
            {
                BalloonSceneControllerState oldState = m_State;
                BalloonSceneControllerState newState = value;

                // Assigning the current state again does nothing, so OnStateDidChange only runs on
                // a real transition.
                if( oldState != newState )
                {
                    m_State = value;
                    OnStateDidChange( oldState, newState );
                }
            }
        }

        public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent< Transform >(); return m_Transform; } }

        /// <summary>
        /// In Playing it restarts the inactivity timer. In Exiting it idles both friends and
        /// returns to Playing, which stops the goodbye coroutine and calls Interaction again to
        /// stamp the time. In Exit or Unknown it does nothing.
        /// </summary>
        public void Interaction()
        {
            if( State == BalloonSceneControllerState.Playing )
            {
                LastInteractionTime = Time.time;
            }
            else if( State == BalloonSceneControllerState.Exiting )
            {
                Guest.Idle();
                Host.Idle();
                State = BalloonSceneControllerState.Playing;
            }
        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, giving a 5 second
        /// default.
        /// </summary>
        public virtual void Reset()
        {
            m_InactivityTimeout = 5.0f;
        }

        protected virtual void Start()
        {
            StartCoroutine( BalloonLoop() );

            State = BalloonSceneControllerState.Playing;
        }

        protected virtual void Update()
        {
            // Every frame with a touch or a held left button counts, so a held finger keeps the
            // scene from timing out.
            if( Input.touchCount > 0 || Input.GetMouseButton( 0 ) )
            {
                Interaction();
            }

            switch( State )
            {
                case BalloonSceneControllerState.Playing:
                    // For example, a last interaction at 10.0 with a 5.0 timeout switches to
                    // Exiting once Time.time passes 15.0.
                    if( LastInteractionTime + InactivityTimeout < Time.time )
                    {
                        State = BalloonSceneControllerState.Exiting;
                    }
                    break;

                case BalloonSceneControllerState.Exiting:
                    // Exiting ends only when the host's current animator is its goodbye loop
                    // animator. A touch before that cancels the exit.
                    if( Host.CurrentAnimator == Host.GoodbyeLoopAnimator )
                    {
                        State = BalloonSceneControllerState.Exit;
                    }
                    break;
            }
        }

        /// <summary>
        /// Starts at 0 and is set only by Interaction while Playing.
        /// </summary>
        protected float LastInteractionTime { get; set; }

        protected IEnumerator SayGoodbyeCoroutine { get; set; }

        protected IEnumerator BalloonLoop()
        {
            while( true )
            {
                // Each copy is parented to this controller and counted. The Interaction call then
                // treats a new balloon as activity, which postpones the timeout.
                BalloonController balloon = Instantiate( m_Balloon );
                balloon.Transform.parent = Transform;
                BalloonCount++;

                Interaction();

                // A destroyed Unity object tests false, so the next balloon spawns one frame after
                // the current one is destroyed. Only one balloon exists at a time.
                while( balloon )
                {
                    yield return null;
                }
            }
        }

        protected void OnStateDidChange( BalloonSceneControllerState oldState, BalloonSceneControllerState newState )
        {
            switch( newState )
            {
                case BalloonSceneControllerState.Playing:
                    // Stopping the stored coroutine during its one-second wait keeps Host.Goodbye
                    // from running after a touch has cancelled the goodbye.
                    if( SayGoodbyeCoroutine != null )
                    {
                        StopCoroutine( SayGoodbyeCoroutine );
                    }
                    Interaction();
                    break;
                case BalloonSceneControllerState.Exiting:
                    SayGoodbyeCoroutine = SayGoodbyeAsync();
                    StartCoroutine( SayGoodbyeCoroutine );
                    break;
                case BalloonSceneControllerState.Exit:
                    // Every TouchArea in the scene is disabled before leaving, so nothing reacts
                    // to touches while the home button's Action runs.
                    foreach( SagoTouch.TouchArea touchArea in FindObjectsOfType< SagoTouch.TouchArea >() )
                    {
                        touchArea.enabled = false;
                    }
                    HomeButtonFriends.Action.Invoke();
                    break;
            }
        }

        /// <summary>
        /// The guest says goodbye first and the host one second later. Update waits for the host's
        /// loop animator before moving to Exit.
        /// </summary>
        IEnumerator SayGoodbyeAsync()
        {
            Guest.Goodbye();

            yield return new WaitForSeconds( 1.0f );

            Host.Goodbye();
        }
    }
}
