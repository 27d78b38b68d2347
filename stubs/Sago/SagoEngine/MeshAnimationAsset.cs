// Replacement of the maker's framework (SagoEngine.MeshAnimationAsset), written from the game's callers.
using UnityEngine;

namespace SagoEngine {
    public class MeshAnimationAsset : ScriptableObject {
        // The art is missing: an animation is its number of frames, its rate and its sounds.
        public int FrameCount = 1;
        public float FramesPerSecond = 24f;
        public MeshAnimationAudio Audio;
    }
}
