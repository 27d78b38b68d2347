// Replacement of the maker's framework (SagoEngine.MeshAnimator), written from the game's callers.
using UnityEngine;

namespace SagoEngine {
    // Plays a MeshAnimationAsset: advances its frames over time and tells its delegate.
    public class MeshAnimator : MonoBehaviour {
        [SerializeField] private MeshAnimationAsset m_Animation;
        [SerializeField] private bool m_AutoPlay;
        [SerializeField] private int m_Loop;
        [SerializeField] private float m_Speed = 1f;

        [System.NonSerialized] private int m_CurrentIndex;
        [System.NonSerialized] private float m_FrameTime;
        [System.NonSerialized] private bool m_IsPlaying;
        [System.NonSerialized] private bool m_IsComplete;
        [System.NonSerialized] private bool m_FramePending;
        [System.NonSerialized] private int m_LoopCount;
        [System.NonSerialized] private int m_Version;

        // Animation
        public MeshAnimationAsset Animation {
            get {
                return m_Animation;
            }
            set {
                m_Animation = value;
                m_CurrentIndex = 0;
                m_FrameTime = 0f;
                m_IsComplete = false;
                m_FramePending = m_IsPlaying;
                m_Version++;
            }
        }

        // AutoPlay: plays from the first frame whenever the animator is enabled.
        public bool AutoPlay {
            get { return m_AutoPlay; }
            set { m_AutoPlay = value; }
        }

        // Loop: how many more times the animation plays after the first; -1 plays it forever.
        public int Loop {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        // Speed: the playback rate, 1 at the animation's own frames per second.
        public float Speed {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        // Delegate
        public IMeshAnimatorDelegate Delegate { get; set; }

        // CurrentIndex
        public int CurrentIndex {
            get { return m_CurrentIndex; }
        }

        // CurrentFrame
        public int CurrentFrame {
            get { return m_CurrentIndex; }
        }

        // LastIndex
        public int LastIndex {
            get { return FrameCount - 1; }
        }

        // LastFrame
        public int LastFrame {
            get { return LastIndex; }
        }

        // IsPlaying
        public bool IsPlaying {
            get { return m_IsPlaying; }
        }

        // IsComplete: the animation played to its end and stopped there.
        public bool IsComplete {
            get { return m_IsComplete; }
        }

        // Progress
        public float Progress {
            get {
                if (LastIndex > 0) {
                    return (float)m_CurrentIndex / LastIndex;
                }
                return m_IsComplete ? 1f : 0f;
            }
        }

        // MeshRenderer
        public MeshRenderer MeshRenderer {
            get { return GetComponent<MeshRenderer>(); }
        }

        // LiveDelegate: the delegate, unless it is a destroyed object.
        private IMeshAnimatorDelegate LiveDelegate {
            get {
                Object target = Delegate as Object;
                return ReferenceEquals(target, null) || target ? Delegate : null;
            }
        }

        // FrameCount
        private int FrameCount {
            get { return m_Animation != null ? Mathf.Max(m_Animation.FrameCount, 1) : 1; }
        }

        // FrameDuration
        private float FrameDuration {
            get {
                float rate = m_Animation != null ? m_Animation.FramesPerSecond : 0f;
                return 1f / (rate > 0f ? rate : 24f);
            }
        }

        //-----------------------------------------------------------------------

        // Play: from the current frame, or from the first one once the animation is complete.
        public void Play() {
            Play(m_IsComplete ? 0 : m_CurrentIndex);
        }

        // Play
        public void Play(int frame) {
            m_CurrentIndex = Mathf.Clamp(frame, 0, LastIndex);
            m_FrameTime = 0f;
            m_LoopCount = 0;
            m_IsComplete = false;
            m_IsPlaying = true;
            m_FramePending = true;
            m_Version++;
            if (LiveDelegate != null) {
                LiveDelegate.OnMeshAnimatorPlay(this);
            }
        }

        // Stop
        public void Stop() {
            if (!m_IsPlaying) {
                return;
            }
            m_IsPlaying = false;
            m_FramePending = false;
            m_Version++;
            if (LiveDelegate != null) {
                LiveDelegate.OnMeshAnimatorStop(this);
            }
        }

        // Jump: shows another frame without starting or stopping the animation.
        public void Jump(int frame) {
            int index = Mathf.Clamp(frame, 0, LastIndex);
            m_FrameTime = 0f;
            m_IsComplete = false;
            if (index != m_CurrentIndex) {
                m_CurrentIndex = index;
                m_FramePending = m_IsPlaying;
                m_Version++;
            }
        }

        //-----------------------------------------------------------------------

        // OnEnable
        private void OnEnable() {
            if (m_AutoPlay) {
                Play(0);
            }
        }

        // Update: every frame index reached is announced, none skipped.
        private void Update() {
            if (!m_IsPlaying) {
                return;
            }

            int version = m_Version;
            if (m_FramePending) {
                m_FramePending = false;
                NotifyFrame();
                if (version != m_Version) {
                    return;
                }
            }

            float duration = FrameDuration;
            m_FrameTime += Time.deltaTime * m_Speed;
            while (m_FrameTime >= duration - 1e-5f) {
                m_FrameTime -= duration;
                if (m_CurrentIndex < LastIndex) {
                    m_CurrentIndex++;
                } else if (m_Loop < 0 || m_LoopCount < m_Loop) {
                    m_LoopCount += m_Loop < 0 ? 0 : 1;
                    m_CurrentIndex = 0;
                } else {
                    Complete();
                    return;
                }
                NotifyFrame();
                if (version != m_Version) {
                    return;
                }
            }
        }

        // Complete
        private void Complete() {
            m_IsPlaying = false;
            m_IsComplete = true;
            m_FrameTime = 0f;
            m_Version++;
            if (LiveDelegate != null) {
                LiveDelegate.OnMeshAnimatorStop(this);
            }
        }

        // NotifyFrame
        private void NotifyFrame() {
            if (LiveDelegate != null) {
                LiveDelegate.OnMeshAnimatorFrame(this);
            }
        }
    }
}
