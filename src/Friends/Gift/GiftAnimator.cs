/*
 * Drives the visuals of one gift through a small state machine: Stashed hides everything, Idle
 * shows the wrapped box, Opening plays the unwrap and effect animations, and Opened shows the
 * chosen toy with sparkles and a sound. Public Idle, Open and Stash only set State, and the State
 * setter calls OnStateDidChange, which turns each MeshAnimator's renderer and playback on or off.
 * Update moves Opening to Opened once both open animations finish. Frame callbacks from the
 * animators trigger the toy reveal and the throw back to the table. The open animators sit under a
 * separate wrapper object, and Update keeps it matched to the gift's scale and position.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SagoEngine;

namespace Friends.Gift {

    public class GiftAnimator : MonoBehaviour, IMeshAnimatorDelegate {

        //
        // Properties
        //

        public MeshAnimator IdleAnimator { get;  protected set;  }
        public MeshAnimator OpenAnimator { get; protected set; }
        public MeshAnimator OpenFxAnimator { get; protected set; }
        /// <summary>
        /// Created in SetupAnimators and parented to the SceneController, not to this gift, so
        /// OnEnable and OnDisable have to switch it on and off by hand.
        /// </summary>
        public Transform OpenWrapper { get; set; }
        public MeshAnimator SparkleAnimator { get; protected set; }
        /// <summary>
        /// Seconds the sparkle must play before it may stop; set to 2 in Awake.
        /// SparkleTimeoutElapsed counts up toward it while the sparkle renderer is enabled.
        /// </summary>
        public float SparkleTimeoutDuration { get; protected set; }
        public float SparkleTimeoutElapsed { get; protected set; }
        /// <summary>
        /// Set by ChooseToy to the toy child that matches the scene's current toy; Activate and
        /// Deactivate skip it while it is null.
        /// </summary>
        public MeshAnimator ToyAnimator { get; set; }

        private GiftAnimatorState m_State;
        public GiftAnimatorState State
        {
            get
            {
                return m_State;
            }

            // The hooks run only on a real change, so repeating the current state, such as calling
            // Open while already Opening, neither restarts animations nor picks a new toy.
            protected set
            {
                var oldState = m_State;
                var newState = value;
                if (oldState != newState)
                {
                    OnStateWillChange(oldState, newState);
                    m_State = value;
                    OnStateDidChange(oldState, newState);
                }
            }
        }

        //
        // Methods
        //

        void Awake()
        {
            // These paths are fixed; if a child is missing, Find returns null and the GetComponent
            // call throws.
            IdleAnimator = transform.Find("Animators/Idle").GetComponent<MeshAnimator>();
            OpenAnimator = transform.Find("Animators/Open").GetComponent<MeshAnimator>();
            OpenFxAnimator = transform.Find("Animators/OpenFx").GetComponent<MeshAnimator>();
            SparkleAnimator = transform.Find("Animators/Sparkle").GetComponent<MeshAnimator>();
            // These are assigned before SetupAnimators, which moves OpenAnimator and
            // OpenFxAnimator under the wrapper, and before Stash, whose state change switches the
            // animators off.
            SparkleTimeoutDuration = 2.0f;

            //
            // Configure the animators
            //

            SetupAnimators();

            //
            // Configure default state
            //

            Stash();
        }

        void OnEnable()
        {
            // The wrapper is outside this gift's hierarchy, so without these two calls it would
            // not follow the gift's active state.
            OpenWrapper.gameObject.SetActive(true);
        }

        void OnDisable()
        {
            OpenWrapper.gameObject.SetActive(false);
        }

        void Update()
        {
            if (State == GiftAnimatorState.Opening)
            {
                // Opening ends only when both the box animation and the effect animation report
                // complete.
                if (OpenAnimator.IsComplete && OpenFxAnimator.IsComplete)
                {
                    State = GiftAnimatorState.Opened;
                }
            }

            if (IsActive(SparkleAnimator))
            {
                // Counting stops once the duration is reached, so the value ends at or one frame's
                // delta past it, until the next Opened resets it.
                if (SparkleTimeoutElapsed < SparkleTimeoutDuration)
                {
                    SparkleTimeoutElapsed += Time.deltaTime;
                }
            }

            if (OpenWrapper != null)
            {
                // While the gift bounces or squishes, the wrapper copies the gift's scale times
                // 0.01 (a gift scale of 1.2 gives 0.012) and the gift's local x and y, but keeps
                // its own z. Otherwise the wrapper's scale snaps back to a uniform 0.01.
                if (GetComponent<GiftItem>().IsBouncingOrSquishing)
                {
                    var localScale = GetComponent<Transform>().localScale * 0.01f;
                    var localPosition = GetComponent<Transform>().localPosition;
                    localPosition.z = OpenWrapper.localPosition.z;
                    OpenWrapper.localScale = localScale;
                    OpenWrapper.localPosition = localPosition;
                }
                else
                {
                    OpenWrapper.localScale = Vector3.one * 0.01f;
                }
            }
        }

        public void Idle()
        {
            State = GiftAnimatorState.Idle;
        }

        public void Open()
        {
            State = GiftAnimatorState.Opening;
        }

        public void Stash()
        {
            State = GiftAnimatorState.Stashed;
        }

        //
        // IMeshAnimatorDelegate
        //

        public void OnMeshAnimatorPlay(MeshAnimator animator)
        {
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorPlay(animator);
        }

        public void OnMeshAnimatorFrame(MeshAnimator animator)
        {
            // Forwards to the sibling MeshAnimatorDelegate first, then adds the gift's own frame
            // triggers.
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorFrame(animator);

            if (animator == OpenAnimator)
            {
                // Frame 12 of the unwrap shows the toy, and Opened activates it again later,
                // restarting it from index 0. Frame 26 sends the gift toward the table centre,
                // which also lets it move again.
                if (animator.CurrentIndex == 12)
                {
                    Activate(ToyAnimator);
                }

                if (animator.CurrentIndex == 26)
                {
                    GetComponent<GiftItem>().ThrowToCenterOfTable();
                }
            }

            if (animator == SparkleAnimator)
            {
                // The sparkle is switched off only when its animation is at index 0, so after the
                // timeout it stops at the start of a pass rather than at an arbitrary frame.
                if (animator.CurrentIndex == 0)
                {
                    if (SparkleTimeoutElapsed >= SparkleTimeoutDuration)
                    {
                        Deactivate(SparkleAnimator);
                    }
                }
            }
        }

        public void OnMeshAnimatorStop(MeshAnimator animator)
        {
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorStop(animator);
        }

        //
        // State Machine
        //

        void OnStateWillChange(GiftAnimatorState oldState, GiftAnimatorState newState)
        {}

        void OnStateDidChange(GiftAnimatorState oldState, GiftAnimatorState newState)
        {
            // Each branch sets the renderer and playback of all five animators, so what is visible
            // depends only on the new state, not on the old one.
            switch (newState)
            {
                case GiftAnimatorState.Idle:
                    Activate(IdleAnimator);
                    Deactivate(OpenAnimator);
                    Deactivate(OpenFxAnimator);
                    Deactivate(SparkleAnimator);
                    Deactivate(ToyAnimator);
                    break;

                case GiftAnimatorState.Opening:
                    // ChooseToy runs before Deactivate(ToyAnimator), so the newly chosen toy is
                    // the one hidden until frame 12 of the unwrap. The wrapper is also moved to
                    // the gift's current world position.
                    ChooseToy();
                    OpenToy();
                    Activate(OpenAnimator);
                    Activate(OpenFxAnimator);
                    Deactivate(IdleAnimator);
                    Deactivate(SparkleAnimator);
                    Deactivate(ToyAnimator);
                    OpenWrapper.position = GetComponent<Transform>().position;
                    break;

                case GiftAnimatorState.Opened:
                    Activate(ToyAnimator);
                    Activate(SparkleAnimator);
                    // The gift's AudioSource plays 0.1 s after the toy appears, and the sparkle
                    // timer restarts from zero.
                    GetComponent<AudioSource>().PlayDelayed(0.1f);
                    Deactivate(IdleAnimator);
                    Deactivate(OpenAnimator);
                    Deactivate(OpenFxAnimator);
                    SparkleTimeoutElapsed = 0.0f;
                    break;

                // Stashed, and any other state without its own case, hides all five animators.
                default:
                    Deactivate(IdleAnimator);
                    Deactivate(OpenAnimator);
                    Deactivate(OpenFxAnimator);
                    Deactivate(SparkleAnimator);
                    Deactivate(ToyAnimator);
                    break;
            }
        }

        //
        // MeshAnimator Utilities
        //

        public void Activate(MeshAnimator animator)
        {
            // Unity's object truth test skips null or destroyed animators, so callers may pass
            // ToyAnimator before a toy has been chosen.
            if (animator)
            {
                animator.GetComponent<Renderer>().enabled = true;
                animator.Play(0);
            }
        }

        /// <summary>
        /// Visibility is read from the renderer flag that Activate and Deactivate set; a null
        /// animator counts as inactive.
        /// </summary>
        public bool IsActive(MeshAnimator animator)
        {
            if (animator)
            {
                return animator.GetComponent<Renderer>().enabled;
            }

            return false;
        }

        public void Deactivate(MeshAnimator animator)
        {
            if (animator)
            {
                animator.Stop();
                animator.GetComponent<Renderer>().enabled = false;
            }
        }

        /// <summary>
        /// Also searches inactive toys. It enables the game object whose name equals the scene's
        /// current toy and disables every other one. If no name matches, ToyAnimator keeps its
        /// previous value, and every toy ends up disabled.
        /// </summary>
        private void ChooseToy()
        {
            var currentToy = GetComponentInParent<SceneController>().GetCurrentToy();

            var toyAnimators = new List<MeshAnimator>(transform.Find("Animators/Toys").GetComponentsInChildren<MeshAnimator>(true));
            foreach (var toy in toyAnimators)
            {
                if (toy.name == currentToy)
                {
                    ToyAnimator = toy;
                    ToyAnimator.gameObject.SetActive(true);
                }
                else
                {
                    toy.gameObject.SetActive(false);
                }
            }
        }

        private void OpenToy()
        {
            GetComponentInParent<SceneController>().OpenCurrentToy();
        }

        private void SetupAnimators()
        {
            //
            // Collect the animators
            // 

            var animators = GetComponentsInChildren<MeshAnimator>(true);

            //
            // Set them all up to delegate back to this gift
            //

            foreach (var item in animators)
            {
                // Delegates are assigned while every animator is still a child of this gift. Once
                // OpenAnimator and OpenFxAnimator move under the wrapper, this search no longer
                // finds them.
                item.Delegate = this;
            }

            //
            // Create a wrapper for the open animators and position it relative to the gift box
            //

            OpenWrapper = new GameObject().GetComponent<Transform>();
            OpenWrapper.name = string.Format("{0}Open", name);
            // Parented to the SceneController so the open animations are scaled only by the
            // wrapper, not by the gift box's own transform. The 0.01 scale is the same base value
            // that Update restores.
            OpenWrapper.parent = GetComponentInParent<SceneController>().GetComponent<Transform>();
            OpenWrapper.position = GetComponent<Transform>().position;
            OpenWrapper.localRotation = Quaternion.identity;
            OpenWrapper.localScale = Vector3.one * 0.01f;

            //
            // Put the animators into the wrapper, so they can be scaled separately from the gift box
            //

            OpenAnimator.GetComponent<Transform>().parent = OpenWrapper;
            OpenFxAnimator.GetComponent<Transform>().parent = OpenWrapper;

            // All toys start hidden with playback stopped; ChooseToy later enables one of them.
            foreach (var item in transform.Find("Animators/Toys").GetComponentsInChildren<MeshAnimator>(true))
            {
                Deactivate(item);
            }
        }
    }

}
