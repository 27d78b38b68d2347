// Replacement of the maker's framework (SagoAudio.AudioPlayer), written from the game's callers.
using UnityEngine;

namespace SagoAudio {
    // Plays, stops and fades the AudioSource on its GameObject.
    public class AudioPlayer : MonoBehaviour {
        [System.NonSerialized] private AudioSource m_Source;
        [System.NonSerialized] private float m_Volume = -1f;
        [System.NonSerialized] private float m_Fade = 1f;
        [System.NonSerialized] private float m_FadeRate;

        // Source
        public AudioSource Source {
            get {
                m_Source = m_Source ? m_Source : GetComponent<AudioSource>();
                if (m_Source && m_Volume < 0f) {
                    m_Volume = m_Source.volume;
                }
                return m_Source;
            }
        }

        // Play
        public void Play() {
            m_FadeRate = 0f;
            SetFade(1f);
            Source.Play();
        }

        // Stop
        public void Stop() {
            m_FadeRate = 0f;
            Source.Stop();
        }

        // FadeIn: starts the sound silent if it is not playing and raises it to full volume over the duration.
        public void FadeIn(float duration) {
            if (!Source.isPlaying) {
                SetFade(0f);
                Source.Play();
            }
            m_FadeRate = duration > 0f ? 1f / duration : 0f;
            if (m_FadeRate == 0f) {
                SetFade(1f);
            }
        }

        // FadeOut: lowers the sound to silence over the duration, then stops it.
        public void FadeOut(float duration) {
            if (!Source.isPlaying) {
                return;
            }
            m_FadeRate = duration > 0f ? -1f / duration : 0f;
            if (m_FadeRate == 0f) {
                Stop();
            }
        }

        //-----------------------------------------------------------------------

        // Update
        private void Update() {
            if (m_FadeRate == 0f) {
                return;
            }
            SetFade(m_Fade + m_FadeRate * Time.deltaTime);
            if (m_FadeRate > 0f && m_Fade >= 1f) {
                m_FadeRate = 0f;
            } else if (m_FadeRate < 0f && m_Fade <= 0f) {
                Stop();
            }
        }

        // SetFade
        private void SetFade(float fade) {
            m_Fade = Mathf.Clamp01(fade);
            Source.volume = m_Volume * m_Fade;
        }
    }
}
