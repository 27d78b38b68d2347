/*
 * Simulates the string hanging under a balloon as a chain of joints linked by segments, and draws
 * it with a LineRenderer. Init builds the joints and segments from the "Joint" and "Segment"
 * template children, then hides the object until Attach places it beside the balloon and shows it.
 * Each LateUpdate runs three steps. It moves the first joint, which follows the balloon while
 * attached and falls freely once detached. It then runs the force, velocity and limit passes over
 * every segment. Last, it copies joint positions into the line. After Detatch, the object destroys
 * itself once its renderer stops being visible.
 */
using UnityEngine;
using System.Collections.Generic;
using Friends.Buttons;

namespace Friends.Balloon
{
    public class BalloonTail : MonoBehaviour
    {
        /// <summary>
        /// Total rest length of the tail in world units, split evenly among the segments.
        /// </summary>
        public float Length;
        /// <summary>
        /// Must be at least one, since StartSegment reads Segments[0]; the chain gets one more
        /// joint than this.
        /// </summary>
        public int NumSegments;
        
        private Transform m_Transform;
    
        public BalloonController Balloon { get; set; }
        
        /// <summary>
        /// Reads the Renderer every call, so it reflects the last rendered frame.
        /// </summary>
        public bool IsVisible { get { return GetComponent< Renderer >().isVisible; } }
        
        /// <summary>
        /// StartSegment and EndSegment index Segments directly, so they need Init to have built the
        /// list.
        /// </summary>
        public BalloonTailSegment StartSegment { get { return Segments[ 0 ]; } }
        
        public BalloonTailSegment EndSegment { get { return Segments[ Segments.Count - 1 ]; } }

        public List< BalloonTailSegment > Segments { get; private set; }
        
        public BalloonTailState State { get; protected set; }
        
        /// <summary>
        /// Looks up the Transform on first use and caches it.
        /// </summary>
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent< Transform >(); return m_Transform; } }

        /// <summary>
        /// LateUpdate runs after every Update. The first joint is pinned before the passes that
        /// pull the other joints toward it, and the line is drawn from this frame's final
        /// positions.
        /// </summary>
        void LateUpdate()
        {
            UpdatePosition();
            UpdateSegments();
            UpdateRenderer();
        }

        /// <summary>
        /// Must run before the object is first activated. It ends by deactivating the object, so
        /// LateUpdate does not touch the chain until Attach.
        /// </summary>
        public void Init( BalloonController balloon )
        {
            Balloon = balloon;
            Segments = InitSegments( InitJoints() );
            // Unknown is the only state Attach accepts, so a tail can be attached once.
            State = BalloonTailState.Unknown;
            InitRenderer();
            gameObject.SetActive( false );
        }
        
        public void Attach()
        {
            if( State == BalloonTailState.Unknown && Balloon != null )
            {
                Transform balloonTransform = Balloon.GetComponent< Transform >();
                Transform transform = this.Transform;
                
                transform.name = balloonTransform.name + transform.name;
                // The tail is parented to the scene controller above the balloon, not to the
                // balloon. The balloon's local pose is copied into that parent's space, and z is
                // pushed 0.01 further back.
                transform.parent = Balloon.GetComponentInParent< BalloonSceneController >().GetComponent< Transform >();
                transform.localPosition = balloonTransform.localPosition + new Vector3( 0.0f, 0.0f, 0.01f );
                transform.localRotation = balloonTransform.localRotation;
                transform.localScale = balloonTransform.localScale;
                gameObject.SetActive( true );

                State = BalloonTailState.Attached;
            }
        }
        
        /// <summary>
        /// Only acts while attached. It clears Balloon so UpdatePosition stops following it, and
        /// gives the first joint a starting velocity.
        /// </summary>
        public void Detatch()
        {
            if( State == BalloonTailState.Attached )
            {
                Vector3 forces = Vector3.zero;
                // Sign of a random value minus 0.5 gives -1 or +1. For example, 0.3 yields -1, a
                // 0.05 push left; the 0.1 upward push is always added.
                forces += Vector3.right * Mathf.Sign( Random.Range( 0.0f, 1.0f ) - 0.5f ) * 0.05f;
                forces += Vector3.up * 0.1f;
                
                Balloon = null;
                StartSegment.StartJoint.Velocity = forces;
                State = BalloonTailState.Detatched;
            }
        }
        
        /// <summary>
        /// Only the first joint is moved here. It is the one fixed joint, and the segment passes
        /// never move fixed joints.
        /// </summary>
        private void UpdatePosition()
        {
            BalloonTailJoint joint = StartSegment.StartJoint;

            if( State == BalloonTailState.Attached )
            {
                if( Balloon != null )
                {
                    Vector3 position = Balloon.GetComponent< Transform >().position;
                    position.z += 0.01f;
                    // The delta brings the joint to 0.01 below and 0.01 behind the balloon, so
                    // after the add it sits exactly there.
                    Vector3 delta = position - joint.Position + Vector3.down * 0.01f;
                    
                    joint.Position += delta;
                }
            }
            else if( State == BalloonTailState.Detatched )
            {
                // A fixed joint ignores ApplyVelocity, so the detached start joint is integrated
                // here: 0.01 of gravity per frame, with velocity added straight to position.
                joint.Velocity += Vector3.down * BalloonTailSegment.Gravity;
                joint.Position += joint.Velocity;
            }
        }
        
        /// <summary>
        /// Example: Length 2 and NumSegments 4 give a step of 0.5, so five joints are placed 0,
        /// 0.5, 1, 1.5 and 2 units below the tail's position. The template child is destroyed
        /// afterwards.
        /// </summary>
        private List< BalloonTailJoint > InitJoints()
        {
            GameObject jointPrefab = Transform.Find( "Joint" ).gameObject;

            Vector3 range = Vector3.down * Length;
            float numJoints = NumSegments + 1;
            float jointDistanceStep = range.magnitude / ( NumSegments * 1.0f );
            Vector3 jointPositionStep = range.normalized;
            List< BalloonTailJoint > joints = new List< BalloonTailJoint >();

            while( joints.Count < numJoints )
            {
                BalloonTailJoint joint = Object.Instantiate( jointPrefab ).GetComponent< BalloonTailJoint >();
                
                joint.name = "Joint" + joints.Count;
                // Only joint 0 is fixed. It is the anchor that UpdatePosition drives.
                joint.IsFixed = joints.Count == 0;
                joint.Position = Transform.position + joints.Count * jointDistanceStep * jointPositionStep;
                joint.Transform.parent = Transform;
                
                joints.Add( joint );
            }
            
            Destroy( jointPrefab );
            
            return joints;
        }
        
        /// <summary>
        /// Segment i links joint i to joint i+1. Its RestLength equals the joint spacing from
        /// InitJoints, so the chain starts at rest.
        /// </summary>
        private List< BalloonTailSegment > InitSegments( List< BalloonTailJoint > joints )
        {
            GameObject segmentPrefab = Transform.Find( "Segment" ).gameObject;
            List< BalloonTailSegment > segments = new List< BalloonTailSegment >();

            while( segments.Count < NumSegments )
            {
                BalloonTailJoint startJoint = joints[ segments.Count ];
                BalloonTailJoint endJoint = joints[ segments.Count + 1 ];
            
                BalloonTailSegment segment = Object.Instantiate( segmentPrefab ).GetComponent< BalloonTailSegment >();
                
                segment.name = "Segment" + segments.Count;
                segment.StartJoint = startJoint;
                segment.EndJoint = endJoint;
                segment.Position = startJoint.Position;
                segment.RestLength = Length / NumSegments;
                segment.Transform.parent = Transform;
                
                segments.Add( segment );
            }
            
            Destroy( segmentPrefab );
            
            return segments;
        }
        
        /// <summary>
        /// The three passes run separately, so every segment adds its forces before any joint
        /// moves. Limits run last, leaving each segment at its rest length when drawn.
        /// </summary>
        private void UpdateSegments()
        {
            foreach( BalloonTailSegment segment in Segments )
            {
                segment.ApplyForces();
            }

            foreach( BalloonTailSegment segment in Segments )
            {
                segment.ApplyVelocities();
            }

            foreach( BalloonTailSegment segment in Segments )
            {
                segment.ApplyLimits();
            }
        }
        
        private void InitRenderer()
        {
            LineRenderer renderer = GetComponent< LineRenderer >();
            
            // Holds one vertex per joint: the first segment's start plus each segment's end.
            renderer.SetVertexCount( Segments.Count + 1 );
        }

        private void UpdateRenderer()
        {
            LineRenderer renderer = GetComponent< LineRenderer >();

            renderer.SetPosition( 0, StartSegment.StartJoint.transform.position );
            
            for( int i = 0; i < Segments.Count; i++ )
            {
                renderer.SetPosition( i + 1, Segments[ i ].EndJoint.transform.position );
            }
            
            // A detached tail removes itself once it is off screen.
            if( State == BalloonTailState.Detatched && !renderer.isVisible )
            {
                Destroy( gameObject );
            }
        }
    }
}
