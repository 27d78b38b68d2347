/*
 * Plays a sparkle mesh animation with sound for at least a given duration, keeps it hidden when
 * idle and can follow an item. Play shows the renderer and starts or continues the animation, and
 * Update counts elapsed time while playing. The animator's frame callback stops playback once the
 * duration has passed and the animation has wrapped to its first frame. Every animator callback is
 * also forwarded to a MeshAnimatorDelegate on the same object.
 */
using UnityEngine;
using SagoAudio;
using SagoEngine;

namespace Friends.Train {
    public class SparkleController : MonoBehaviour, IMeshAnimatorDelegate {

        // Animator
        public MeshAnimator Animator { get; protected set; }

        // Audio
        public AudioSource Audio { get; protected set; }

        // Delegate
        public MeshAnimatorDelegate Delegate { get; protected set; }

        // Duration
        public float Duration { get; protected set; }

        // Elapsed
        public float Elapsed { get; protected set; }

        // IsPlaying
        public bool IsPlaying { get; protected set; }

        // Item
        public ActivityItem Item { get; set; }

        // ItemOffset
        public Vector3 ItemOffset { get; set; }

        // Renderer
        public MeshRenderer Renderer { get; protected set; }

        //-----------------------------------------------------------------------
        // MonoBehaviour

        // Awake
        public void Awake() {
            // All four components must sit on the same GameObject; the renderer stays hidden until
            // Play.
            Animator = GetComponent<MeshAnimator>();
            Audio = GetComponent<AudioSource>();
            Delegate = GetComponent<MeshAnimatorDelegate>();
            Renderer = GetComponent<MeshRenderer>();
            Renderer.enabled = false;
        }

        // Start
        public void Start() {
            // Registers as the animator's delegate so frame callbacks reach OnMeshAnimatorFrame.
            Animator.Delegate = this;
        }

        // Update
        public void Update() {
            if (IsPlaying)
                Elapsed += Time.deltaTime;
            else
                Elapsed = 0f;
        }

        // LateUpdate
        public void LateUpdate() {
            if (Item != null) {
                // Follows the item after the frame's movement, placed at the item plus ItemOffset
                // and shifted 0.01 units along negative z.
                transform.position = Item.Position + ItemOffset + Vector3.back * 0.01f;
            }
        }

        //-----------------------------------------------------------------------
        // Methods

        // Play
        public void Play(float duration) {
            Duration = duration;
            Elapsed = 0f;
            Renderer.enabled = true;

            // Calling Play while already playing only sets a new duration and resets Elapsed, and
            // the audio is not restarted. A fresh play starts at frame 0 and plays audio only when
            // an AudioManager instance exists.
            if (IsPlaying)
                Animator.Play();
            else {
                Animator.Play(0);

                if (AudioManager.Instance)
                    Audio.Play();
            }

            IsPlaying = true;
        }

        // Stop
        public void Stop() {
            Animator.Stop();
            Audio.Stop();
            Renderer.enabled = false;
            IsPlaying = false;
        }

        //-----------------------------------------------------------------------
        // IMeshAnimatorDelegate

        // OnMeshAnimatorFrame
        public void OnMeshAnimatorFrame(MeshAnimator animator) {
            Delegate.OnMeshAnimatorFrame(animator);

            // Stops only at a loop boundary: Duration has passed and this animator is back at
            // frame 0. For example, Play(1) stops at the first wrap to frame 0 after one second.
            if (Elapsed > Duration)
                if (Animator == animator)
                    if (Animator.CurrentIndex == 0)
                        Stop();
        }

        // OnMeshAnimatorPlay
        public void OnMeshAnimatorPlay(MeshAnimator animator) {
            Delegate.OnMeshAnimatorPlay(animator);
        }

        // OnMeshAnimatorStop
        public void OnMeshAnimatorStop(MeshAnimator animator) {
            Delegate.OnMeshAnimatorStop(animator);
        }
    }
}
