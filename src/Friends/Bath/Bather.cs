/*
 * Moves a friend's z rotation as a damped spring that sponge strokes push through the ISoapable
 * methods, and runs a small animation state machine on its MeshSet. Play sets the state and plays
 * the MeshSet animation of the same name. Each Update first advances the sway, then moves Laugh
 * back to Idle once its animation stops playing, and GoodbyeIn on to GoodbyeLoop once its
 * animation completes. Laughing starts only from Idle, and CancelGoodbye returns to Idle only from
 * the two goodbye states.
 */
using UnityEngine;
using SagoEngine;

namespace Friends.Bath
{
    // The friend in the bath: soaped by the sponge, sways under its strokes, laughs at suds and splashes, says goodbye.
    public class Bather : MonoBehaviour, ISoapable
    {
        public enum BatherState
        {
            Unknown,
            Idle,
            Laugh,
            GoodbyeIn,
            GoodbyeLoop
        }

        private const float SWAY_RESPONSE = 60.0f;
        /// <summary>
        /// Sway is clamped to plus or minus 10 degrees of z rotation.
        /// </summary>
        private const float SWAY_MAX = 10.0f;
        private const float SWAY_SPRING = 40.0f;
        private const float SWAY_DAMPING = 6.0f;

        [System.NonSerialized] protected Collider2D m_BubbleCollider;
        [System.NonSerialized] protected MeshSet m_MeshSet;
        [System.NonSerialized] protected BatherState m_State;
        [System.NonSerialized] protected Transform m_Transform;

        public virtual Collider2D BubbleCollider { get { m_BubbleCollider = m_BubbleCollider ?? GetComponentInChildren< Collider2D >(); return m_BubbleCollider; } }

        public System.Action GoodbyeCompleteAction { get; set; }

        public virtual MeshSet MeshSet { get { m_MeshSet = m_MeshSet ?? GetComponentInChildren< MeshSet >(); return m_MeshSet; } }

        public BatherState State { get { return m_State; } }

        public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent< Transform >(); return m_Transform; } }

        public bool HitTest( Vector3 position, out Vector3 hitPoint )
        {
            // The returned point keeps the touch's x and y but takes the bather's own z, while the
            // test uses the first Collider2D among the children.
            hitPoint = new Vector3( position.x, position.y, Transform.position.z );
            return BubbleCollider.OverlapPoint( position );
        }

        public void ApplyMovementForce( Vector2 strokeDelta, Vector3 position )
        {
            // the stroke turns the body about its pivot, as a push off its center would
            Vector2 arm = (Vector2)( position - Transform.position );
            // This is the 2D cross product of arm and stroke. For example, an arm of (1, 0) and a
            // stroke of (0, 0.1) adds 0.1 × 60 = 6 to SwayVelocity, turning the body
            // counter-clockwise.
            SwayVelocity += ( arm.x * strokeDelta.y - arm.y * strokeDelta.x ) * SWAY_RESPONSE;
        }

        public void ReactToSuds()
        {
            Laugh();
        }

        public void ReactToSplash()
        {
            Laugh();
        }

        public void StartGoodbye()
        {
            Play( BatherState.GoodbyeIn );
        }

        public void CancelGoodbye()
        {
            if( m_State == BatherState.GoodbyeIn || m_State == BatherState.GoodbyeLoop )
            {
                Play( BatherState.Idle );
            }
        }

        protected virtual void Start()
        {
            Play( BatherState.Idle );
        }

        protected virtual void Update()
        {
            // The spring pulls Sway back toward 0 with stiffness 40 and damping 6, both scaled by
            // deltaTime. Velocity is updated before position.
            SwayVelocity += ( -Sway * SWAY_SPRING - SwayVelocity * SWAY_DAMPING ) * Time.deltaTime;
            // Only the angle is clamped, so velocity can keep pushing against the limit until the
            // spring turns it back.
            Sway = Mathf.Clamp( Sway + SwayVelocity * Time.deltaTime, -SWAY_MAX, SWAY_MAX );
            Transform.localEulerAngles = new Vector3( 0, 0, Sway );

            switch( m_State )
            {
                case BatherState.Laugh:
                    if( !MeshSet.FindAnimator( "Laugh" ).IsPlaying )
                    {
                        Play( BatherState.Idle );
                    }
                    break;

                case BatherState.GoodbyeIn:
                    if( MeshSet.FindAnimator( "GoodbyeIn" ).IsComplete )
                    {
                        Play( BatherState.GoodbyeLoop );
                        // The state leaves GoodbyeIn on this same frame, so GoodbyeCompleteAction
                        // runs once per goodbye.
                        if( GoodbyeCompleteAction != null )
                        {
                            GoodbyeCompleteAction();
                        }
                    }
                    break;
            }
        }

        protected float Sway { get; set; }

        protected float SwayVelocity { get; set; }

        // Laugh: called every frame the friend is soaped or splashed, so only an idle friend starts to laugh.
        private void Laugh()
        {
            if( m_State == BatherState.Idle )
            {
                Play( BatherState.Laugh );
            }
        }

        private void Play( BatherState state )
        {
            m_State = state;
            // Animation names must match the BatherState names. Unknown is never played.
            MeshSet.Play( state.ToString() );
        }
    }
}
