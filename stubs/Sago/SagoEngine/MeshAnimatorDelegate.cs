// Replacement of the maker's framework (SagoEngine.MeshAnimatorDelegate), written from the game's callers.
using SagoAudio;
using UnityEngine;

namespace SagoEngine {
    // Plays the sounds an animation holds for each frame it reaches.
    public class MeshAnimatorDelegate : MonoBehaviour, IMeshAnimatorDelegate {
        // OnMeshAnimatorPlay
        public void OnMeshAnimatorPlay(MeshAnimator animator) {
        }

        // OnMeshAnimatorFrame
        public void OnMeshAnimatorFrame(MeshAnimator animator) {
            if (animator.Animation == null || animator.Animation.Audio == null || !AudioManager.Instance) {
                return;
            }
            AudioClip[] clips = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);
            if (clips != null) {
                foreach (AudioClip clip in clips) {
                    AudioManager.Instance.Play(clip, animator.transform);
                }
            }
        }

        // OnMeshAnimatorStop
        public void OnMeshAnimatorStop(MeshAnimator animator) {
        }
    }
}
