// Stand-in for Unity's audio: nothing is heard; a source only records that it plays, for the clip's length.
namespace UnityEngine {
    public class AudioClip : Object {
        // Stand-in only: the clip's length in seconds, set by the scene code (the sounds are missing).
        public float length = 1f;
    }

    public class AudioSource : Behaviour {
        bool m_Playing;
        float m_StartedAt;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }

        public float time {
            get { return isPlaying ? Time.time - m_StartedAt : 0f; }
            set { m_StartedAt = Time.time - value; }
        }

        /// <summary>
        /// Timed on scaled Time.time, so timeScale alters playback, unlike Unity's audio.
        /// </summary>
        public bool isPlaying {
            get { return m_Playing && clip != null && (loop || Time.time - m_StartedAt < clip.length); }
        }

        public void Play() {
            if (clip == null) return;
            m_Playing = true;
            m_StartedAt = Time.time;
        }

        public void PlayDelayed(float delay) {
            Play();
            m_StartedAt = Time.time + delay;
        }

        public void Stop() {
            m_Playing = false;
        }

    }
}
