// Replacement of the maker's framework (SagoAudio.AudioSet), written from the game's callers.
using UnityEngine;

namespace SagoAudio {
    // A set of named sounds: each key is a child holding an AudioSource.
    public class AudioSet : MonoBehaviour {
        // Play
        public void Play(string key) {
            AudioPlayer player = Find(key);
            if (player) {
                player.Play();
            }
        }

        // FadeIn
        public AudioPlayer FadeIn(string key, float duration) {
            AudioPlayer player = Find(key);
            if (player) {
                player.FadeIn(duration);
            }
            return player;
        }

        // FadeOut
        public void FadeOut(string key, float duration) {
            AudioPlayer player = Find(key);
            if (player) {
                player.FadeOut(duration);
            }
        }

        // Stop
        public void Stop(string key) {
            AudioPlayer player = Find(key);
            if (player) {
                player.Stop();
            }
        }

        // Find: the key's player, added beside its AudioSource the first time; null for an unknown key.
        private AudioPlayer Find(string key) {
            Transform child = transform.Find(key);
            if (!child || !child.GetComponent<AudioSource>()) {
                return null;
            }
            AudioPlayer player = child.GetComponent<AudioPlayer>();
            return player ? player : child.gameObject.AddComponent<AudioPlayer>();
        }
    }
}
