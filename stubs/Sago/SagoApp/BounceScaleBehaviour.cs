// Replacement of the maker's framework (SagoApp.BounceScaleBehaviour), written from the game's callers.
using UnityEngine;

namespace SagoApp {
    // On Trigger the scale jumps up by the amplitude and springs back to rest over a number of frames; enabled while bouncing.
    public class BounceScaleBehaviour : MonoBehaviour {
        public float AmplitudeInPercent = 10f;
        public int DurationInFrames = 30;
        public float Damping = 0.2f;
        public float Strength = 0.2f;

        [System.NonSerialized] private Vector3 m_RestScale;
        [System.NonSerialized] private bool m_IsBouncing;
        [System.NonSerialized] private float m_Offset;
        [System.NonSerialized] private float m_Velocity;
        [System.NonSerialized] private int m_FrameCount;

        // Trigger
        public void Trigger() {
            if (!m_IsBouncing) {
                m_RestScale = transform.localScale;
                m_IsBouncing = true;
            }
            m_Offset = AmplitudeInPercent / 100f;
            m_Velocity = 0f;
            m_FrameCount = 0;
            enabled = true;
            transform.localScale = m_RestScale * (1f + m_Offset);
        }

        // Update
        private void Update() {
            if (!m_IsBouncing) {
                enabled = false;
                return;
            }
            m_Velocity = (m_Velocity - Strength * m_Offset) * (1f - Damping);
            m_Offset += m_Velocity;
            if (++m_FrameCount >= DurationInFrames) {
                enabled = false;
            } else {
                transform.localScale = m_RestScale * (1f + m_Offset);
            }
        }

        // OnDisable: a bounce that ends or is cut short leaves the rest scale.
        private void OnDisable() {
            if (m_IsBouncing) {
                m_IsBouncing = false;
                transform.localScale = m_RestScale;
            }
        }
    }
}
