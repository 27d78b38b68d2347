// Replacement of the maker's framework (SagoAudio.AudioManager), written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

namespace SagoAudio {
    // Plays one-off clips on a small pool of AudioSources it keeps below itself.
    public class AudioManager : MonoBehaviour {
        private const int MaxSources = 16;

        private static AudioManager s_Instance;

        [SerializeField] private float m_Volume = 1f;

        [System.NonSerialized] private readonly List<AudioSource> m_Sources = new List<AudioSource>();
        [System.NonSerialized] private int m_NextSource;

        // Instance
        public static AudioManager Instance {
            get {
                if (!s_Instance) {
                    s_Instance = FindObjectOfType<AudioManager>();
                }
                return s_Instance;
            }
        }

        // Volume
        public float Volume {
            get {
                return m_Volume;
            }
            set {
                m_Volume = Mathf.Clamp01(value);
                foreach (AudioSource source in m_Sources) {
                    if (source) {
                        source.volume = m_Volume;
                    }
                }
            }
        }

        // Play: plays the clip once where the target is.
        public AudioSource Play(AudioClip clip, Transform target) {
            if (clip == null) {
                return null;
            }
            AudioSource source = FreeSource();
            source.transform.position = target ? target.position : transform.position;
            source.clip = clip;
            source.loop = false;
            source.volume = m_Volume;
            source.Play();
            return source;
        }

        //-----------------------------------------------------------------------

        // Awake
        private void Awake() {
            if (Instance != this) {
                Destroy(GetComponents<Component>().Length > 2 ? (Object)this : gameObject);
                return;
            }
            DontDestroyOnLoad(gameObject);
        }

        // OnDestroy
        private void OnDestroy() {
            if (ReferenceEquals(s_Instance, this)) {
                s_Instance = null;
            }
        }

        // FreeSource: an idle source, a new one, or else the one used longest ago.
        private AudioSource FreeSource() {
            m_Sources.RemoveAll(source => !source);
            foreach (AudioSource source in m_Sources) {
                if (!source.isPlaying) {
                    return source;
                }
            }
            if (m_Sources.Count < MaxSources) {
                var go = new GameObject("AudioManagerSource");
                go.transform.parent = transform;
                AudioSource source = go.AddComponent<AudioSource>();
                m_Sources.Add(source);
                return source;
            }
            m_NextSource = (m_NextSource + 1) % m_Sources.Count;
            return m_Sources[m_NextSource];
        }
    }
}
