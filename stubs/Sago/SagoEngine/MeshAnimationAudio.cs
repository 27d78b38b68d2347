// Replacement of the maker's framework (SagoEngine.MeshAnimationAudio), written from the game's callers.
using System.Collections.Generic;
using UnityEngine;

namespace SagoEngine {
    public class MeshAnimationAudio {
        // The clips to play when the animation reaches a frame, by frame index.
        public readonly Dictionary<int, AudioClip[]> Clips = new Dictionary<int, AudioClip[]>();

        // GetAudioClips
        public AudioClip[] GetAudioClips(int frame) {
            AudioClip[] clips;
            if (Clips.TryGetValue(frame, out clips) && clips != null && clips.Length > 0) {
                return clips;
            }
            return null;
        }
    }
}
