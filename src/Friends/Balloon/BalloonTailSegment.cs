/*
 * Acts as a damped spring between two tail joints, with tuning values held in statics shared by
 * every segment. ApplyForces adds gravity to the end joint and pulls both joints toward RestLength
 * apart. ApplyVelocities damps and moves only the end joint. ApplyLimits then snaps the end joint
 * back to exactly RestLength from the start. Each joint past the first is the end joint of exactly
 * one segment, so it is integrated once per frame.
 */
using UnityEngine;
using Friends.Buttons;

namespace Friends.Balloon
{
    public class BalloonTailSegment : MonoBehaviour
    {
        public static float Damping = 0.1f;
        public static float Gravity = 0.01f;
        public static float Strength = 1.0f;

        private Transform m_Transform;

        public BalloonTailJoint StartJoint { get; set; }
        
        public BalloonTailJoint EndJoint { get; set; }

        public float RestLength { get; set; }

        public Vector3 Position { get { return Transform.position; } set { Transform.position = value; } }
        
        /// <summary>
        /// Scale stretches only x, keeping y and z at 1. Rotation sets only the z euler angle.
        /// </summary>
        public float Scale { get { return Transform.localScale.x; } set { Transform.localScale = Vector3.one + ( value - 1.0f ) * Vector3.right; } }
        
        public float Rotation { get { return Transform.eulerAngles.z; } set { Transform.eulerAngles = value * Vector3.forward; } }
        
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent< Transform >(); return m_Transform; } }
        
        public void ApplyForces()
        {
            ApplyGravity();
            ApplySpringForces();
        }
        
        /// <summary>
        /// Example: RestLength 0.5 and the end 0.8 below the start give an overflow of 0.3
        /// downward. The end joint moves up 0.3, and 30% of its velocity is removed. Coincident
        /// joints give a zero overflow and stay put.
        /// </summary>
        public void ApplyLimits()
        {
            Vector3 currentDelta = EndJoint.Position - StartJoint.Position;
            Vector3 restDelta = RestLength * currentDelta.normalized;
            Vector3 overflowDelta = currentDelta - restDelta;

            EndJoint.Position -= overflowDelta;
            EndJoint.ScaleVelocity( 0.7f );
        }

        public void ApplyVelocities()
        {
            EndJoint.ScaleVelocity( 1.0f - Damping );
            EndJoint.ApplyVelocity();
        }
        
        private void ApplyGravity()
        {
            EndJoint.ApplyForce( Gravity * Vector3.down );
        }
        
        /// <summary>
        /// The pull equals Strength times the stretch past RestLength: start toward end, end toward
        /// start. A compressed segment pushes them apart, and a fixed start joint ignores its
        /// share.
        /// </summary>
        private void ApplySpringForces()
        {
            Vector3 currentDelta = EndJoint.Position - StartJoint.Position;
            Vector3 restDelta = RestLength * currentDelta.normalized;
            Vector3 strengthDelta = currentDelta - restDelta;
            
            StartJoint.ApplyForce( Strength * strengthDelta );
            EndJoint.ApplyForce( -Strength * strengthDelta );
        }
    }
}
