/*
 * Represents a point mass in the tail chain. Position is its Transform's position, and Velocity is
 * added to it once per step. While IsFixed is set, every mutator here does nothing, so a fixed
 * joint moves only when Position or Velocity is set directly.
 */
using UnityEngine;
using Friends.Buttons;

namespace Friends.Balloon
{
    public class BalloonTailJoint : MonoBehaviour
    {
        private Transform m_Transform;

        public bool IsFixed { get; set; }

        public Vector3 Position { get { return Transform.position; } set { Transform.position = value; } }
        
        public Transform Transform { get { m_Transform = m_Transform ?? GetComponent< Transform >(); return m_Transform; } }
        
        /// <summary>
        /// Measured in units per frame, not per second; ApplyVelocity adds it unscaled.
        /// </summary>
        public Vector3 Velocity { get; set; }

        public void ApplyForce( Vector3 force )
        {
            if( !IsFixed )
            {
                Velocity += force;
            }
        }
        
        public void ScaleVelocity( float scale )
        {
            if( !IsFixed )
            {
                Velocity *= scale;
            }
        }
        
        public void ApplyVelocity()
        {
            if( !IsFixed )
            {
                Position += Velocity;
            }
        }
    }
}
