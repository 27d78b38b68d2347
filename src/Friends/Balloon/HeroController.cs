/*
 * Drives a character through a state machine of mesh animations. Assigning State calls
 * OnStateDidChange, which turns face tracking off and starts the matching clip on the MeshSet.
 * Update polls the active clip each frame to chain clips: goodbye-in to loop, idle-to-puppet to
 * puppet, puppet-to-idle to idle. It also returns one-shot clips to Idle and times out puppet
 * mode. Whether the hero is host or guest comes from ancestor names and selects role-specific
 * animator variants. Animator callbacks are forwarded to a MeshAnimatorDelegate on the same
 * object.
 */
using UnityEngine;
using SagoEngine;
using Friends.Buttons;

namespace Friends.Balloon
{
    public class HeroController : MonoBehaviour, IMeshAnimatorDelegate
    {
        private HeroState m_State;

        /// <summary>
        /// Every animator property searches the MeshSet on each access. The ones using GetAnimator
        /// prefer a Host or Guest variant.
        /// </summary>
        public MeshAnimator CelebrateAnimator { get { return MeshSet.FindAnimator( "Celebrate" ); } }

        public MeshAnimator CurrentAnimator { get { return MeshSet.ActiveElement != null ? MeshSet.ActiveElement.Animator : null; } }
        
        public MeshAnimator GoodbyeInAnimator { get { return GetAnimator( "GoodbyeIn" ); } }

        public MeshAnimator GoodbyeLoopAnimator { get { return GetAnimator( "GoodbyeLoop" ); } }

        public MeshAnimator HighFiveAnimator { get { return GetAnimator( "HighFive" ); } }
        
        public MeshAnimator HighFiveFxAnimator { get { return GetAnimator( "HighFiveFx" ); } }

        public MeshAnimator IdleAnimator { get { return MeshSet.FindAnimator( "Idle" ); } }

        public MeshAnimator IdleToPuppetAnimator { get { return MeshSet.FindAnimator( "IdleToPuppet" ); } }

        public MeshAnimator LaughAnimator { get { return MeshSet.FindAnimator( "Laugh" ); } }

        public MeshAnimator OohAnimator { get { return GetAnimator( "Ooh" ); } }
        
        public MeshAnimator PuppetAnimator { get { return MeshSet.FindAnimator( "Puppet" ); } }
        
        public MeshAnimator PuppetToIdleAnimator { get { return MeshSet.FindAnimator( "PuppetToIdle" ); } }
        
        /// <summary>
        /// Returns the union of all child renderer bounds, or a zero-size box at the hero's
        /// position when there are no renderers.
        /// </summary>
        public Bounds Bounds
        {
            get
            {
                bool hasBounds = false;
                Bounds bounds = new Bounds();
                foreach( Renderer renderer in GetComponentsInChildren< Renderer >() )
                {
                    if( !hasBounds )
                    {
                        bounds = renderer.bounds;
                        hasBounds = true;
                    }
                    else
                    {
                        bounds.Encapsulate( renderer.bounds );
                    }
                }
                if( !hasBounds )
                {
                    bounds = new Bounds();
                    bounds.center = GetComponent< Transform >().position;
                }
                return bounds;
            }
        }
        
        public TargetTrackingFace Face { get; protected set; }
        
        /// <summary>
        /// Walks up from this transform, stopping at a node without a parent, so the root's own
        /// name is never checked. Example: under "GuestSeat/Hero", the match is found at GuestSeat.
        /// IsHost works the same with "Host".
        /// </summary>
        public bool IsGuest
        { 
            get
            {
                for( Transform cursor = GetComponent< Transform >(); cursor.parent != null; cursor = cursor.parent )
                {
                    if( cursor.name.StartsWith( "Guest" ) )
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
        
        public bool IsHost
        {
            get
            {
                for( Transform cursor = GetComponent< Transform >(); cursor.parent != null; cursor = cursor.parent )
                {
                    if( cursor.name.StartsWith( "Host" ) )
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }
        
        public MeshSet MeshSet { get { return GetComponentInChildren< MeshSet >(); } }
        
        public HeroController OtherHero { get; protected set; }
        
        public HeroState State
        {
            get
            {
                return m_State;
            }
            // Change hooks run only on a real change, so calling Idle() while already Idle does
            // not restart the idle clip.
            protected set
            {
                HeroState oldState = m_State;
                HeroState newState = value;
                
                if( oldState != newState )
                {
                    OnStateWillChange( oldState, newState );
                    m_State = value;
                    OnStateDidChange( oldState, newState );
                }
            }
        }
        
        /// <summary>
        /// Seconds spent in puppet mode without face targeting; once it reaches TimeoutDuration,
        /// Update returns to Idle.
        /// </summary>
        public float TimeoutElapsed { get; protected set; }
        
        public float TimeoutDuration { get; protected set; }
        
        private Vector3 DefaultOffset { get; set; }
        
        private Vector3 HighFiveOffset { get; set; }
        
        /// <summary>
        /// Tests the current State, not the argument. Outside a high five it returns DefaultOffset,
        /// so the eased position stays put.
        /// </summary>
        private Vector3 GetOffsetTarget( HeroState state )
        {
            if( State == HeroState.HighFive )
            {
                return HighFiveOffset;
            }
            
            return DefaultOffset;
        }

        /// <summary>
        /// Builds a 0–1 lift curve over the high-five clip, with breakpoints at frames 0, 8, 16 and
        /// 19 given as fractions of LastIndex. Example with LastIndex 24: Progress 4/24 yields 0.5,
        /// anything from 8/24 to 16/24 yields 1, 17.5/24 yields 0.5, and past 19/24 the clamp gives
        /// 0.
        /// </summary>
        private float GetOffsetEnvelope( HeroState state )
        {
            float value = 1.0f;
            if( State == HeroState.HighFive )
            {
                int lastIndex = HighFiveAnimator.LastIndex;
                float time = HighFiveAnimator.Progress;
                
                float t0 = Mathf.Clamp( 0.0f / lastIndex, 0.0f, 1.0f );
                float t1 = Mathf.Clamp( 8.0f / lastIndex, 0.0f, 1.0f ); 
                float t2 = Mathf.Clamp( 16.0f / lastIndex, 0.0f, 1.0f );
                float t3 = Mathf.Clamp( 19.0f / lastIndex, 0.0f, 1.0f );

                // ramp up
                if( time < t1 )
                {
                    value = ( time - t0 ) / ( t1 - t0 );
                }
                // ramp down
                if( time > t2 )
                {
                    value = 1.0f - ( time - t2 ) / ( t3 - t2 );
                }
            }
            return Mathf.Clamp( value, 0.0f, 1.0f );
        }

        /// <summary>
        /// Face must be found before the first State assignment, because OnStateDidChange sets
        /// Face.Enabled.
        /// </summary>
        void Awake()
        {
            InitAnimators();
            InitFace();
            InitOffset();
            InitTimeout();
            State = HeroState.Idle;
        }
        
        void Start()
        {
            // Takes the first other HeroController found, or null when this is the only one.
            OtherHero = GetOtherHero();
        }
        
        /// <summary>
        /// These ifs are not chained. A state entered by an earlier block is checked again by the
        /// later blocks in the same frame.
        /// </summary>
        void Update()
        {
            if( State == HeroState.Celebrate )
            {
                if( CelebrateAnimator.IsComplete )
                {
                    Idle();
                }
            }
            if( State == HeroState.Goodbye )
            {
                // The loop clip starts only while GoodbyeIn is the active clip, so it is not
                // restarted once it is running.
                if( GoodbyeInAnimator == CurrentAnimator && GoodbyeInAnimator.IsComplete )
                {
                    MeshSet.Play( GoodbyeLoopAnimator.name, 0 );
                }
            }
            if( State == HeroState.HighFive )
            {
                if( HighFiveAnimator.IsComplete )
                {
                    Idle();
                }
            }
            if( State == HeroState.Idle )
            {
                if( CurrentAnimator == PuppetToIdleAnimator && PuppetToIdleAnimator.IsComplete )
                {
                    MeshSet.Play( IdleAnimator.name, 0 );
                }
            }
            if( State == HeroState.Laugh )
            {
                if( LaughAnimator.IsComplete )
                {
                    Idle();
                }
            }
            if( State == HeroState.Ooh )
            {
                if( OohAnimator.IsComplete )
                {
                    Idle();
                }
            }
            // Waits for the idle-to-puppet clip, then enables the face and starts the puppet clip.
            // After that, any frame with a face target resets the timer; otherwise seconds
            // accumulate until TimeoutDuration and then the hero goes Idle. That plays
            // PuppetToIdle, because the active clip is Puppet.
            if( State == HeroState.Puppet )
            {
                if( IdleToPuppetAnimator == CurrentAnimator && IdleToPuppetAnimator.IsComplete )
                {
                    Face.Enabled = true;
                    MeshSet.Play( PuppetAnimator.name, 0 );
                    TimeoutElapsed = 0.0f;
                }
                else if( Face.IsTargeting )
                {
                    TimeoutElapsed = 0.0f;
                }
                else if( TimeoutElapsed < TimeoutDuration )
                {
                    TimeoutElapsed += Time.deltaTime;
                }
                else
                {
                    Idle();
                }
            }
            
            // HighFiveOffset is a local position in its own right, not an amount added to
            // DefaultOffset. The envelope blends between the two, with cubic easing.
            GetComponent< Transform >().localPosition = SagoEasing.Cubic.EaseInOut( DefaultOffset, GetOffsetTarget( State ), GetOffsetEnvelope( State ) );
        }
        
        public void OnMeshAnimatorPlay( MeshAnimator animator )
        {
            GetComponent< MeshAnimatorDelegate >().OnMeshAnimatorPlay( animator );
        }
        
        public void OnMeshAnimatorFrame( MeshAnimator animator )
        {
            GetComponent< MeshAnimatorDelegate >().OnMeshAnimatorFrame( animator );
            // On frame 11 of the high five, only the host shows the effect renderer and plays the
            // effect clip from frame 0.
            if( IsHost && animator == HighFiveAnimator && animator.CurrentIndex == 11 && HighFiveFxAnimator != null )
            {
                HighFiveFxAnimator.GetComponent< Renderer >().enabled = true;
                HighFiveFxAnimator.Play( 0 );
            }
        }
        
        public void OnMeshAnimatorStop( MeshAnimator animator )
        {
            GetComponent< MeshAnimatorDelegate >().OnMeshAnimatorStop( animator );
        }
        
        private void OnStateWillChange( HeroState oldState, HeroState newState )
        {
            // nada
        }
        
        /// <summary>
        /// Every branch turns face tracking off. Puppet turns it back on later in Update, once its
        /// entry clip finishes.
        /// </summary>
        private void OnStateDidChange( HeroState oldState, HeroState newState )
        {
            switch( newState )
            {
                case HeroState.Celebrate:
                    Face.Enabled = false;
                    MeshSet.Play( CelebrateAnimator.name, 0 );
                    break;
                case HeroState.Goodbye:
                    Face.Enabled = false;
                    MeshSet.Play( GoodbyeInAnimator.name, 0 );
                    break;
                case HeroState.HighFive:
                    Face.Enabled = false;
                    MeshSet.Play( HighFiveAnimator.name, 0 );
                    break;
                case HeroState.Idle:
                    Face.Enabled = false;
                    // Leaving puppet mode plays the transition clip first; Update swaps in the
                    // idle clip when it completes.
                    if( CurrentAnimator == PuppetAnimator )
                    {
                        MeshSet.Play( PuppetToIdleAnimator.name, 0 );
                    }
                    else
                    {
                        MeshSet.Play( IdleAnimator.name, 0 );
                    }
                    break;
                case HeroState.Laugh:
                    Face.Enabled = false;
                    MeshSet.Play( LaughAnimator.name, 0 );
                    break;
                case HeroState.Ooh:
                    Face.Enabled = false;
                    MeshSet.Play( OohAnimator.name, 0 );
                    break;
                case HeroState.Puppet:
                    Face.Enabled = false;
                    TimeoutElapsed = 0.0f;
                    MeshSet.Play( IdleToPuppetAnimator.name, 0 );
                    break;
                default:
                    Face.Enabled = false;
                    MeshSet.Stop( "None" );
                    break;
            }
        }
        
        public void Celebrate()
        {
            State = HeroState.Celebrate;
        }
        
        public void Goodbye()
        {
            State = HeroState.Goodbye;
        }
        
        public void HighFive()
        {
            State = HeroState.HighFive;
        }
        
        public void Idle()
        {
            State = HeroState.Idle;
        }
        
        public void Laugh()
        {
            State = HeroState.Laugh;
        }
        
        public void Ooh()
        {
            State = HeroState.Ooh;
        }
        
        public void Puppet()
        {
            State = HeroState.Puppet;
        }
        
        public void Puppet( Component target )
        {
            // A null or destroyed target clears the face target. If already in Puppet, only the
            // target changes, since State ignores same-value sets.
            Face.Target = target ? target.GetComponent< Transform >() : null;
            State = HeroState.Puppet;
        }
        
        public bool HitTest( Vector2 point )
        {
            Bounds bounds = Bounds;
            // The cast zeroes the center's z, and the Vector2 point converts with z 0. The test is
            // therefore effectively in x and y only.
            bounds.center = ( Vector2 )bounds.center;
            
            return bounds.Contains( point );
        }

        /// <summary>
        /// Lookup order: "&lt;name&gt;Host" for a host, then "&lt;name&gt;Guest" for a guest, then
        /// the plain name. When a host falls back to the plain animator, that animator is turned
        /// 180° about y on every call.
        /// </summary>
        private MeshAnimator GetAnimator( string name )
        {
            MeshAnimator animator = MeshSet.FindAnimator( name );
            
            MeshAnimator animatorGuest = MeshSet.FindAnimator( name + "Guest" );
            MeshAnimator animatorHost = MeshSet.FindAnimator( name + "Host" );
            
            if( IsHost && animatorHost != null )
            {
                return animatorHost;
            }
            if( IsGuest && animatorGuest != null )
            {
                return animatorGuest;
            }
            if( IsHost && animator != null )
            {
                animator.GetComponent< Transform >().localEulerAngles = new Vector3( 0.0f, 180.0f, 0.0f );
            }
            
            return animator;
        }
        
        private HeroController GetOtherHero()
        {
            foreach( HeroController hero in FindObjectsOfType( typeof( HeroController ) ) )
            {
                if( hero != this )
                {
                    return hero;
                }
            }
            
            return null;
        }

        private void InitAnimators()
        {
            // Passing true includes inactive children, so clips shown later also report to this
            // controller.
            foreach( MeshAnimator animator in GetComponentsInChildren< MeshAnimator >( true ) )
            {
                animator.Delegate = this;
            }
        }
        
        private void InitFace()
        {
            Face = GetComponentInChildren< TargetTrackingFace >();
            Face.Enabled = false;
        }
        
        private void InitOffset()
        {
            DefaultOffset = GetComponent< Transform >().localPosition;
            HighFiveOffset = Vector3.up * 0.35f;
        }
        
        private void InitTimeout()
        {
            TimeoutDuration = 2.0f;
        }
    }
}
