/*
 * A chick that hatches in the air and flies off screen. Awake enters Hatch, which picks a
 * direction from the main camera, sets an upward velocity of 50 and plays the hatch animation
 * while gravity pulls the chick back. When that animation stops, Fly plays and the horizontal
 * velocity is eased toward Speed. Once the renderer is no longer visible, Complete destroys the
 * object. Update integrates velocity each frame, and each animation frame plays its audio.
 */
using UnityEngine;
using SagoEngine;

namespace Friends.Easter
{
    public class EasterChickSky : MonoBehaviour, IMeshAnimatorDelegate
    {
        public enum EasterChickSkyState
        {
            Unknown,
            Hatch,
            Fly,
            Complete
        }

        [Tooltip("Flight speed to go off the screen")]
        [SerializeField]
        protected float m_Speed;

        [Tooltip("How long to get up to the Velocity, in seconds")]
        [SerializeField]
        protected float m_AccelerationTime;

        [System.NonSerialized]
        protected MeshSet                   m_MeshSet;

        [System.NonSerialized]
        protected EasterChickSkyState       m_State;

        [System.NonSerialized]
        protected Transform                 m_Transform;

        /// <summary>
        /// Units per second, added to position each frame by UpdatePosition.
        /// </summary>
        [System.NonSerialized]
        protected Vector2                   m_Velocity;

        /// <summary>
        /// Holds the current-velocity reference that SmoothDamp keeps between frames, not an
        /// acceleration input; it is reset to 0 when Hatch begins.
        /// </summary>
        [System.NonSerialized]
        protected float                     m_Acceleration;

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
        /// Reassigning the same state is ignored, so StateStartTime marks only real changes. The
        /// hooks run before and after the new state is stored.
        /// </summary>
        public virtual EasterChickSkyState State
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
        /// Only the end of the hatch animation advances the state, to Fly.
        /// </summary>
        public void OnMeshAnimatorStop(MeshAnimator animator)
        {
            switch (State)
            {
                case EasterChickSkyState.Hatch:
                    State           = EasterChickSkyState.Fly;
                    break;
                case EasterChickSkyState.Fly:
                    break;
            }
        }



        /// <summary>
        /// Editor reset defaults. The velocity set here is replaced when Hatch begins in Awake.
        /// </summary>
        public virtual void Reset()
        {
            m_Velocity          = new Vector2(1, 1);
            Speed               = 300f;
            AccelerationTime    = 0.5f;
        }

        protected virtual void Awake()
        {
            State = EasterChickSkyState.Hatch;
        }

        protected virtual void Update()
        {
            switch (State)
            {
                case EasterChickSkyState.Unknown:
                    break;
                case EasterChickSkyState.Hatch:
                    // During Hatch only gravity acts, so with the starting upward speed of 50 the
                    // chick rises and then falls: after one second the vertical speed is 50 - 75 =
                    // -25.
                    UpdateGravity();
                    UpdatePosition();
                    break;
                case EasterChickSkyState.Fly:
                    UpdateGravity();
                    UpdateFlightVelocity();
                    UpdatePosition();
                    // The object is destroyed once its current animation's renderer is not seen by
                    // any camera.
                    if (!CurrentAnimator.MeshRenderer.isVisible)
                    {
                        State = EasterChickSkyState.Complete;
                    }
                    break;
                case EasterChickSkyState.Complete:
                    break;
            }
        }

        protected MeshAnimator              CurrentAnimator { get; set; }

        protected void OnStateDidChange(EasterChickSkyState oldState, EasterChickSkyState newState)
        {
            switch (State)
            {
                case EasterChickSkyState.Unknown:
                    break;
                case EasterChickSkyState.Hatch:
                    UpdateDirection();
                    m_Velocity          = new Vector2(0, 50f);
                    m_Acceleration      = 0;
                    PlayAnimation("Hatch");
                    break;
                case EasterChickSkyState.Fly:
                    PlayAnimation("Fly");
                    break;
                case EasterChickSkyState.Complete:
                    Destroy(gameObject);
                    break;
            }
        }

        protected void OnStateWillChange(EasterChickSkyState oldState, EasterChickSkyState newState)
        {
        }

        /// <summary>
        /// A chick right of the camera's x gets Direction -1 and flies left; one on the left flies
        /// right.
        /// </summary>
        protected void UpdateDirection()
        {
            if (Transform.position.x > Camera.main.transform.position.x)
            {
                Direction       = -1;
            }
            else
            {
                Direction       = 1;
            }
        }

        protected void UpdateGravity()
        {
            Vector2 gravity     = new Vector2(0, -75f);
            
            // Gravity is scaled by 1 - 6 × |vx| / Speed, with the ratio clamped to 0..1. At rest
            // it pulls down by 75, at a sixth of Speed it vanishes, and above that it turns into
            // lift, up to 5 × 75 = 375 upward at full Speed. With Speed 300 and vx 150 the factor
            // is -2, giving 150 upward.
            m_Velocity          += Time.deltaTime * (gravity * (1f - 6f * Mathf.Clamp01(Mathf.Abs(m_Velocity.x) / Speed)));
        }

        protected void UpdateFlightVelocity()
        {
            // Eases vx toward Speed, signed by Direction, over about AccelerationTime seconds.
            m_Velocity.x = Mathf.SmoothDamp(m_Velocity.x, Mathf.Sign(Direction) * Speed, ref m_Acceleration, AccelerationTime);
        }

        protected void UpdatePosition()
        {
            // Translate moves along local axes, which follow rotation but not the flipped scale,
            // so the sign of the velocity alone sets the course.
            Transform.Translate(m_Velocity * Time.deltaTime);
        }

        /// <summary>
        /// Passes MeshSet.Activate one callback that shows an element, makes this object its
        /// animator delegate and calls Play(0), and one that hides an element. It then keeps the
        /// named animator for the visibility test in Update.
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
    }
}
