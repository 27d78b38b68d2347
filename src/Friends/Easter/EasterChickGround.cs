/*
 * A chick that hatches on the ground and runs away from the walking hero. Awake enters Hatch,
 * which plays the hatch animation and faces the chick; each mesh animator reports back to this
 * object as its delegate, and when the hatch animation stops the state moves to Run. Update then
 * moves the chick along x each frame until its renderer is no longer visible, when Complete
 * destroys the object. Each animation frame plays the audio clips tied to it.
 */
using UnityEngine;
using SagoEngine;

namespace Friends.Easter
{
    public class EasterChickGround : MonoBehaviour, IMeshAnimatorDelegate
    {
        public enum EasterChickGroundState
        {
            Unknown,
            Hatch,
            Run,
            Complete
        }

        [Tooltip("Running speed to get away")]
        [SerializeField]
        protected float m_Speed;

        [Tooltip("How long to get up to Speed, in seconds")]
        [SerializeField]
        protected float m_AccelerationTime;

        [System.NonSerialized]
        protected MeshSet                   m_MeshSet;

        [System.NonSerialized]
        protected EasterChickGroundState    m_State;

        [System.NonSerialized]
        protected Transform                 m_Transform;

        public float AccelerationTime
        {
            get { return m_AccelerationTime; }
            protected set { m_AccelerationTime = value; }
        }

        public virtual MeshSet MeshSet
        {
            get
            {
                m_MeshSet = m_MeshSet ?? GetComponentInChildren<MeshSet>();
                
                return m_MeshSet;
            }
        }

        /// <summary>
        /// Setting the current state again does nothing, so StateStartTime resets only on a real
        /// change. The will-change hook runs before the new state and its start time are stored,
        /// and the did-change hook runs after.
        /// </summary>
        public virtual EasterChickGroundState State
        {
            get { return m_State; }
            protected set
            {
                var oldState    = m_State;
                var newState    = value;

                if (oldState != newState)
                {
                    OnStateWillChange(oldState, newState);

                    m_State         = value;
                    StateStartTime  = Time.time;

                    OnStateDidChange(oldState, newState);
                }
            }
        }

        public virtual float StateTime
        {
            get { return Time.time - StateStartTime; }
        }

        public virtual float StateStartTime
        {
            get; protected set;
        }

        public float Speed
        {
            get { return m_Speed; }
            protected set { m_Speed = value; }
        }

        public virtual Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }



        /// <summary>
        /// Reads the raw localScale.x, so a scale magnitude other than 1 also scales the run
        /// offset. The setter keeps the magnitude and copies only the sign of value.
        /// </summary>
        public float Direction
        {
            get
            {
                return Transform.localScale.x;
            }
            protected set
            {
                if (value != Transform.localScale.x)
                {
                    var scale                       = Transform.localScale;
                    scale.x                         = Mathf.Sign(value) * Mathf.Abs(scale.x);
                    Transform.localScale            = scale;
                }
            }
        }



        public void OnMeshAnimatorFrame(MeshAnimator animator)
        {
            PlayMeshAudio(animator);
        }

        public void OnMeshAnimatorPlay(MeshAnimator animator)
        {
        }

        /// <summary>
        /// Only the end of Hatch advances the state; Run ignores its animation stopping.
        /// </summary>
        public void OnMeshAnimatorStop(MeshAnimator animator)
        {
            switch (State)
            {
                case EasterChickGroundState.Hatch:
                    State           = EasterChickGroundState.Run;
                    break;
                case EasterChickGroundState.Run:
                    break;
            }
        }



        /// <summary>
        /// Defaults applied when the component is reset in the editor.
        /// </summary>
        public virtual void Reset()
        {
            Speed               = 200f;
            AccelerationTime    = 0.5f;
        }

        protected virtual void Awake()
        {
            State = EasterChickGroundState.Hatch;
        }

        protected virtual void Update()
        {
            switch (State)
            {
                case EasterChickGroundState.Unknown:
                    break;
                case EasterChickGroundState.Hatch:
                    break;
                case EasterChickGroundState.Run:
                    UpdateDirection();
                    // Speed ramps from 0 to full over AccelerationTime, then grows from 1 to 3
                    // times between 5 and 10 seconds into Run. With Speed 200 and AccelerationTime
                    // 0.5, the chick moves 100 units per second at 0.25 s and 400 at 7.5 s.
                    var offset = Direction * Time.deltaTime * Mathf.InverseLerp(0, AccelerationTime, StateTime);
                    offset *= Mathf.Lerp(1, 3, Mathf.InverseLerp(5, 10, StateTime));
                    // Translate works in local space, which follows rotation but not scale, so the
                    // flipped scale does not undo the sign already in offset.
                    Transform.Translate(offset * Speed, 0, 0);
                    // isVisible turns false once no camera renders the current mesh, and that ends
                    // the run.
                    if (!CurrentAnimator.MeshRenderer.isVisible)
                    {
                        State = EasterChickGroundState.Complete;
                    }
                    break;
                case EasterChickGroundState.Complete:
                    break;
            }
        }

        protected MeshAnimator              CurrentAnimator { get; set; }

        /// <summary>
        /// Switches on State, which already equals newState here.
        /// </summary>
        protected void OnStateDidChange(EasterChickGroundState oldState, EasterChickGroundState newState)
        {
            switch (State)
            {
                case EasterChickGroundState.Unknown:
                    break;
                case EasterChickGroundState.Hatch:
                    PlayAnimation("Hatch");
                    UpdateDirection();
                    break;
                case EasterChickGroundState.Run:
                    PlayAnimation("Run");
                    break;
                case EasterChickGroundState.Complete:
                    Destroy(gameObject);
                    break;
            }
        }

        protected void OnStateWillChange(EasterChickGroundState oldState, EasterChickGroundState newState)
        {
        }

        /// <summary>
        /// Gives MeshSet.Activate two callbacks. One shows an element, makes this object its
        /// animator delegate and calls Play(0); the other hides an element. The named animator is
        /// then kept for the visibility check in Update.
        /// </summary>
        protected void PlayAnimation(string animationName)
        {
            MeshSet.Block block         = (element) =>
            {
                element.Renderer.gameObject.SetActive(true);
                element.Animator.Delegate   = this;
                element.Animator.Play(0);
            };

            MeshSet.Block unblock       = (element) =>
            {
                element.Renderer.gameObject.SetActive(false);
            };

            MeshSet.Activate(animationName, block, unblock);

            CurrentAnimator             = MeshSet.FindAnimator(animationName);
        }

        /// <summary>
        /// Plays every clip tied to the animator's current frame at this transform, and skips
        /// animations without audio.
        /// </summary>
        protected void PlayMeshAudio(MeshAnimator animator)
        {
            if (animator.Animation != null && animator.Animation.Audio != null)
            {
                var sounds  = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);

                if (sounds != null)
                {
                    foreach (var audioClip in sounds)
                    {
                        SagoAudio.AudioManager.Instance.Play(audioClip, Transform);
                    }
                }
            }
        }

        /// <summary>
        /// Direction is 1 when the chick is right of the hero, so it runs further right, and -1
        /// otherwise. WalkingHeroBehaviour.Current must be set.
        /// </summary>
        protected void UpdateDirection()
        {
            if (Transform.position.x > WalkingHeroBehaviour.Current.Transform.position.x)
            {
                Direction       = 1;
            }
            else
            {
                Direction       = -1;
            }
        }
    }
}
