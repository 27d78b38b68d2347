/*
 * Controls one hero character. The State setter plays the matching MeshSet animation, and Update
 * advances timed sequences such as the transitions into Puppet and back to Idle. Two heroes are
 * paired through OtherHero. The one given Open becomes owner, and its own Update moves both heroes
 * from Open to Ooh and from Ooh to HighFive; after that each hero returns to Idle by itself. In
 * Puppet the face follows a target that GiftItem sets, and the hero falls back to Idle after the
 * gift has rested for two seconds. Update also rewrites the local position every frame to lift the
 * hero during the high five.
 */
using UnityEngine;
using System.Linq;
using SagoEngine;

namespace Friends.Gift {
    public class HeroController : MonoBehaviour, IMeshAnimatorDelegate {

        //
        // Properties
        //

        public MeshAnimator CelebrateAnimator
        {
            get
            {
                // Animators are looked up by name on every access, so they follow whatever the
                // MeshSet currently holds. The getters that go through GetAnimator prefer a Host
                // or Guest variant.
                return MeshSet.FindAnimator("Celebrate");
            }
        }

        public MeshAnimator CurrentAnimator
        {
            get
            {
                // Null while the MeshSet has no active element; comparisons with any non-null
                // animator then fail.
                return MeshSet.ActiveElement != null ? MeshSet.ActiveElement.Animator : null;
            }
        }

        public MeshAnimator GoodbyeInAnimator
        {
            get
            {
                return GetAnimator("GoodbyeIn");
            }
        }

        public MeshAnimator GoodbyeLoopAnimator
        {
            get
            {
                return GetAnimator("GoodbyeLoop");
            }
        }

        public MeshAnimator HighFiveAnimator
        {
            get
            {
                return GetAnimator("HighFive");
            }
        }

        public MeshAnimator HighFiveFxAnimator
        {
            get
            {
                return GetAnimator("HighFiveFx");
            }
        }

        public MeshAnimator IdleAnimator
        {
            get
            {
                return MeshSet.FindAnimator("Idle");
            }
        }

        public MeshAnimator IdleToPuppetAnimator
        {
            get
            {
                return MeshSet.FindAnimator("IdleToPuppet");
            }
        }

        public MeshAnimator LaughAnimator
        {
            get
            {
                return MeshSet.FindAnimator("Laugh");
            }
        }

        public MeshAnimator OohAnimator
        {
            get
            {
                return GetAnimator("Ooh");
            }
        }

        public MeshAnimator OpenAnimator
        {
            get
            {
                return MeshSet.FindAnimator("Open");
            }
        }

        public MeshAnimator PuppetAnimator
        {
            get
            {
                return MeshSet.FindAnimator("Puppet");
            }
        }

        public MeshAnimator PuppetToIdleAnimator
        {
            get
            {
                return MeshSet.FindAnimator("PuppetToIdle");
            }
        }

        public Bounds Bounds
        {
            get
            {
                // The union of the world bounds of every active child renderer. With no renderers,
                // a zero-size box at the hero's position is returned, so callers still get a
                // usable centre.
                var hasValue = false;
                Bounds bounds;
                bounds = new Bounds();

                var renderers = GetComponentsInChildren<Renderer>();
                foreach (var item in renderers)
                {
                    if (!hasValue)
                    {
                        bounds = item.bounds;
                        hasValue = true;
                    }
                    else
                    {
                        bounds.Encapsulate(item.bounds);
                    }
                }

                if (!hasValue)
                {
                    bounds = new Bounds();
                    bounds.center = GetComponent<Transform>().position;
                }

                return bounds;
            }
        }

        public TargetTrackingFace Face { get; protected set; }

        public bool IsGuest
        {
            get
            {
                var transform = GetComponent<Transform>();
                // Checks this object and its ancestors, but the loop stops before the root, so the
                // root's own name is never tested.
                while (transform.parent != null)
                {
                    if (transform.name.StartsWith("Guest"))
                    {
                        return true;
                    }

                    transform = transform.parent;
                }

                return false;
            }
        }

        public bool IsHost
        {
            get
            {
                var transform = GetComponent<Transform>();
                while (transform.parent != null)
                {
                    if (transform.name.StartsWith("Host"))
                    {
                        return true;
                    }

                    transform = transform.parent;
                }

                return false;
            }
        }

        public bool IsOwner { get; set; }
        public MeshSet MeshSet { get { return GetComponentInChildren<MeshSet>(); } }

        public HeroController OtherHero { get; protected set; }

        private HeroState m_State;
        public HeroState State
        {
            get
            {
                 return m_State;
            }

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

        public Transform Target
        {
            get
            {
                // The first active GiftItem found in the scene, which is not necessarily the one
                // the face tracks; null when no gift is active.
                var item = FindObjectOfType(typeof(GiftItem)) as GiftItem;
                return item != null ? item.GetComponent<Transform>() : null;
            }
        }

        /// <summary>
        /// Seconds the tracked gift has lain still while the hero is in Puppet. It is compared
        /// against TimeoutDuration, which Awake sets to 2.
        /// </summary>
        public float TimeoutElapsed { get; protected set; }
        public float TimeoutDuration { get; protected set; }

        //
        // Mechanical offset computed during high-five 
        //

        private Vector3 DefaultOffset { get; set; }
        /// <summary>
        /// Used as an absolute local position, not added to DefaultOffset, which holds the local
        /// position captured in Awake.
        /// </summary>
        private Vector3 HighFiveOffset { get; set; }

        /// <summary>
        /// Outside HighFive the target equals DefaultOffset, so the easing in Update leaves the
        /// hero where it started.
        /// </summary>
        private Vector3 GetOffsetTarget(HeroState state)
        {
            if (State == HeroState.HighFive)
            {
                return HighFiveOffset;
            }

            return DefaultOffset;
        }

        private float GetOffsetEnvelope(HeroState state)
        {
            var envelope = 1.0f;

            // The lift fades in until frame 8 of the high five, holds, then fades out between
            // frames 16 and 19. Progress is compared with each frame index divided by LastIndex.
            // With LastIndex 20, Progress 0.2 gives 0.5, 0.6 gives 1, 0.875 gives 0.5, and 0.95 or
            // more gives 0 after the clamp.
            if (State == HeroState.HighFive)
            {
                const float feedInEndIndex = 8.0f;
                const float feedOutBeginIndex = 16.0f;
                const float feedOutEndIndex = 19.0f;

                var endValue = HighFiveAnimator.LastIndex;
                var actualValue = HighFiveAnimator.Progress;
                var feedInStartValue = Mathf.Clamp((0.0f / endValue), 0.0f, 1.0f);
                var feedInEndValue = Mathf.Clamp((feedInEndIndex / endValue), 0.0f, 1.0f);
                var feedOutStartValue = Mathf.Clamp((feedOutBeginIndex / endValue), 0.0f, 1.0f);
                var feedOutEndValue = Mathf.Clamp((feedOutEndIndex / endValue), 0.0f, 1.0f);

                if (actualValue < feedInEndValue)
                {
                    envelope = (actualValue - feedInStartValue) / (feedInEndValue - feedInStartValue);
                }

                if (actualValue > feedOutStartValue)
                {
                    envelope = 1.0f - ((actualValue - feedOutStartValue) / (feedOutEndValue - feedOutStartValue));    
                }
            }

            // Clamping keeps the envelope between 0 and 1 when Progress lies outside the fade
            // ranges.
            return Mathf.Clamp(envelope, 0.0f, 1.0f);
        }

        //
        // Methods
        //

        void Awake()
        {
            Face = GetComponentInChildren<TargetTrackingFace>();
            // The face stays off until the IdleToPuppet transition completes in Update.
            Face.Enabled = false;

            DefaultOffset = GetComponent<Transform>().localPosition;
            HighFiveOffset = Vector3.up * 0.35f;
            TimeoutDuration = 2.0f;

            //
            // Configure the animators
            //

            SetupAnimators();

            //
            // Configure default state
            //

            State = HeroState.Idle;
        }

        void Start()
        {
            // Found in Start, after the heroes have run Awake. It is the first active hero other
            // than this one, or null when there is none.
            OtherHero = GetOtherHero();
        }

        void Update()
        {
            // Celebrate, HighFive and Laugh each return to Idle once their animation completes.
            if (State == HeroState.Celebrate)
            {
                if (CelebrateAnimator.IsComplete)
                {
                    Idle();
                }
            }

            if (State == HeroState.Goodbye)
            {
                // GoodbyeIn hands over to GoodbyeLoop once. After that CurrentAnimator no longer
                // matches, so the loop keeps playing.
                if (GoodbyeInAnimator == CurrentAnimator)
                {
                    if (GoodbyeInAnimator.IsComplete)
                    {
                        MeshSet.Play(GoodbyeLoopAnimator.name, 0);
                    }
                }
            }

            if (State == HeroState.HighFive)
            {
                if (HighFiveAnimator.IsComplete)
                {
                    Idle();
                }
            }

            if (State == HeroState.Idle)
            {
                // Leaving Puppet uses the same handover: PuppetToIdle plays first, then Idle.
                if (PuppetToIdleAnimator == CurrentAnimator)
                {
                    if (PuppetToIdleAnimator.IsComplete)
                    {
                        MeshSet.Play(IdleAnimator.name, 0);
                    }
                }
            }

            if (State == HeroState.Laugh)
            {
                if (LaughAnimator.IsComplete)
                {
                    Idle();
                }
            }

            if (State == HeroState.Ooh)
            {
                // Only the owner advances the pair, so each step is triggered once for both
                // heroes. Both Ooh animations must finish before the high five.
                if (IsOwner)
                {
                    if (OohAnimator.IsComplete && OtherHero.OohAnimator.IsComplete)
                    {
                        HighFive();
                        OtherHero.HighFive();
                    }
                }
            }

            if (State == HeroState.Open)
            {
                if (IsOwner)
                {
                    if (OpenAnimator.IsComplete)
                    {
                        Ooh();
                        OtherHero.Ooh();
                    }
                }
            }

            if (State == HeroState.Puppet)
            {
                // The IdleToPuppet transition plays first. When it completes, the face turns on,
                // Puppet plays and the timeout restarts.
                if (IdleToPuppetAnimator == CurrentAnimator)
                {
                    if (IdleToPuppetAnimator.IsComplete)
                    {
                        Face.Enabled = true;
                        MeshSet.Play(PuppetAnimator.name, 0);
                        TimeoutElapsed = 0.0f;
                    }
                }
                else
                {
                    if (Face.Target != null)
                    {
                        // The timer resets while the tracked gift moves, and grows while it rests
                        // or when the target has no GiftItem. Past TimeoutDuration the hero goes
                        // back to Idle. With no target, the hero never times out.
                        var gift = Face.Target.GetComponent<GiftItem>();
                        if (gift != null && !gift.IsRestingOnFloor)
                        {
                            TimeoutElapsed = 0.0f;
                        }
                        else
                        {
                            TimeoutElapsed += Time.deltaTime;
                        }

                        if (TimeoutElapsed > TimeoutDuration)
                        {
                            Idle();
                        }
                    }
                }
            }

            // Overwrites the local position every frame: DefaultOffset outside a high five,
            // otherwise eased toward HighFiveOffset by the envelope. Other changes to this
            // transform's local position therefore do not last.
            GetComponent<Transform>().localPosition = SagoEasing.Cubic.EaseInOut(DefaultOffset, GetOffsetTarget(State), GetOffsetEnvelope(State));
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
            GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorFrame(animator);

            // Only a host starts the high-five effect, at frame 11 of its HighFive animation.
            if (IsHost)
            {
                if (animator == HighFiveAnimator)
                {
                    if (animator.CurrentIndex == 11)
                    {
                        if (HighFiveFxAnimator != null)
                        {
                            HighFiveFxAnimator.GetComponent<Renderer>().enabled = true;
                            HighFiveFxAnimator.Play(0);
                        }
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

        private void OnStateWillChange(HeroState oldState, HeroState newState)
        {}

        private void OnStateDidChange(HeroState oldState, HeroState newState)
        {
            // Every state turns the face off; only Puppet turns it back on later, from Update.
            switch (newState)
            {
                case HeroState.Celebrate:
                    Face.Enabled = false;
                    MeshSet.Play(CelebrateAnimator.name, 0); 
                    break;

                case HeroState.Goodbye:
                    Face.Enabled = false;
                    MeshSet.Play(GoodbyeInAnimator.name, 0);
                    break;

                case HeroState.HighFive:
                    Face.Enabled = false;
                    MeshSet.Play(HighFiveAnimator.name, 0);
                    break;

                case HeroState.Idle:
                    Face.Enabled = false;
                    // Leaving Puppet goes through PuppetToIdle, which Update then follows with
                    // Idle.
                    if (CurrentAnimator == PuppetAnimator)
                    {
                        MeshSet.Play(PuppetToIdleAnimator.name, 0);
                    }
                    else
                    {
                        MeshSet.Play(IdleAnimator.name, 0);
                    }
                    break;

                case HeroState.Laugh:
                    Face.Enabled = false;
                    MeshSet.Play(LaughAnimator.name, 0);
                    break;

                case HeroState.Ooh:
                    Face.Enabled = false;
                    MeshSet.Play(OohAnimator.name, 0); 
                    break;

                case HeroState.Open:
                    Face.Enabled = false;
                    MeshSet.Play(OpenAnimator.name, 0);
                    GetComponentInParent<SceneController>().LastHero = this;
                    break;

                case HeroState.Puppet:
                    Face.Enabled = false;
                    MeshSet.Play(IdleToPuppetAnimator.name, 0);
                    break;

                default:
                    Face.Enabled = false;
                    // Any state without its own case stops the MeshSet.
                    MeshSet.Stop("None");
                    break;
            }
        }

        public void Celebrate() { State = HeroState.Celebrate; }
        public void Goodbye() { State = HeroState.Goodbye; }
        public void HighFive() { State = HeroState.HighFive; }
        public void Idle() { State = HeroState.Idle; }
        public void Laugh() { State = HeroState.Laugh; }
        public void Ooh() { State = HeroState.Ooh; }
        /// <summary>
        /// Requires OtherHero to be set. Taking ownership here makes this hero's Update drive the
        /// Ooh and HighFive steps for both heroes.
        /// </summary>
        public void Open() { IsOwner = true; OtherHero.IsOwner = false; State = HeroState.Open; }
        public void Puppet() { State = HeroState.Puppet; }


        //
        // Utility functions
        //

        private MeshAnimator GetAnimator(string name)
        {
            // A host gets the Host variant and a guest the Guest variant, when one exists.
            // Otherwise the plain animator is returned, and for a host it is first turned 180°
            // about Y, mirroring it. This rotation is applied again on every lookup.
            var regularAnimator = MeshSet.FindAnimator(name);
            var guestAnimator = MeshSet.FindAnimator(name + "Guest");
            var hostAnimator = MeshSet.FindAnimator(name + "Host");

            if (IsHost && hostAnimator != null)
            {
                return hostAnimator;
            }

            if (IsGuest && guestAnimator != null)
            {
                return guestAnimator;
            }

            if (IsHost && regularAnimator != null)
            {
                regularAnimator.GetComponent<Transform>().localEulerAngles = new Vector3(0.0f, 180.0f, 0.0f);
            }

            return regularAnimator;
        }

        private HeroController GetOtherHero()
        {
            var heroes = FindObjectsOfType(typeof(HeroController));
            foreach (HeroController hero in heroes)
            {
                if (hero != this)
                {
                    return hero;
                }
            }

            return null;
        }

        public bool HitTest(Vector2 point)
        {
            // The box is flattened to z = 0, so only the point's x and y matter.
            var bounds = Bounds;
            bounds.center = (Vector2)bounds.center;
            return bounds.Contains(point);
        }

        private void SetupAnimators()
        {
            //
            // Collect the animators
            // 

            var animators = GetComponentsInChildren<MeshAnimator>(true);

            //
            // Set them all up to delegate back to this hero
            //

            foreach (var item in animators)
            {
                // Every child animator, active or not, reports back to this hero, which forwards
                // each event to the sibling MeshAnimatorDelegate.
                item.Delegate = this;
            }
        }
    }

}
