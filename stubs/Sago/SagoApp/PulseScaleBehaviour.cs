// Replacement of the maker's framework (SagoApp.PulseScaleBehaviour), written from the game's callers.
using UnityEngine;

namespace SagoApp {
    // While enabled the scale pulses around the scale it had when enabled; disabled, it is back at that scale.
    public class PulseScaleBehaviour : MonoBehaviour {
        public float AmplitudeInPercent = 5f;
        public int PeriodInFrames = 30;

        [System.NonSerialized] private Vector3 m_RestScale;
        [System.NonSerialized] private bool m_IsPulsing;
        [System.NonSerialized] private int m_FrameCount;

        // Trigger: starts a pulse from the rest scale.
        public void Trigger() {
            m_FrameCount = 0;
            enabled = true;
        }

        // OnEnable
        private void OnEnable() {
            m_RestScale = transform.localScale;
            m_IsPulsing = true;
            m_FrameCount = 0;
        }

        // Update
        private void Update() {
            m_FrameCount++;
            float phase = 2f * Mathf.PI * m_FrameCount / Mathf.Max(PeriodInFrames, 1);
            transform.localScale = m_RestScale * (1f + AmplitudeInPercent / 100f * Mathf.Sin(phase));
        }

        // OnDisable
        private void OnDisable() {
            if (m_IsPulsing) {
                m_IsPulsing = false;
                transform.localScale = m_RestScale;
            }
        }
    }
}
