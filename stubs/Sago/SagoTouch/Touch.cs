// Replacement of the maker's framework (SagoTouch.Touch), written from the game's callers.
using UnityEngine;

namespace SagoTouch {
    // One finger on the screen, from down to up; the dispatcher updates it in place and it stays readable after it ends.
    public class Touch {
        private const float TapDistance = 30f;
        private const float TapDuration = 0.75f;

        private readonly Vector2 m_StartPosition;
        private readonly float m_StartTime;
        private TouchPhase m_Phase;
        private bool m_HasLeftTapDistance;
        private float m_EndTime = -1f;

        internal Touch(int identifier, Vector2 position) {
            Identifier = identifier;
            Position = position;
            PreviousPosition = position;
            m_StartPosition = position;
            m_StartTime = Time.time;
            m_Phase = TouchPhase.Began;
        }

        // Identifier
        public int Identifier { get; private set; }

        // Position: in screen pixels.
        public Vector2 Position { get; private set; }

        // PreviousPosition: where the finger was in the frame before.
        public Vector2 PreviousPosition { get; private set; }

        // IsCancelledOrEnded
        public bool IsCancelledOrEnded {
            get { return m_Phase == TouchPhase.Ended || m_Phase == TouchPhase.Canceled; }
        }

        // IsTap: short, and never farther than a few pixels from where it began.
        public bool IsTap {
            get {
                float end = m_EndTime >= 0f ? m_EndTime : Time.time;
                return m_Phase != TouchPhase.Canceled && !m_HasLeftTapDistance && end - m_StartTime <= TapDuration;
            }
        }

        // Update
        internal void Update(Vector2 position, TouchPhase phase) {
            PreviousPosition = Position;
            Position = position;
            m_Phase = phase;
            if ((position - m_StartPosition).magnitude > TapDistance) {
                m_HasLeftTapDistance = true;
            }
            if (IsCancelledOrEnded && m_EndTime < 0f) {
                m_EndTime = Time.time;
            }
        }
    }
}
