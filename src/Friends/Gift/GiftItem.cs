/*
 * Adds gift behaviour to a draggable ActivityItem. Grabbing it makes every hero turn to watch it,
 * and releasing it may throw it to a hero. Once it has been grabbed and then comes to rest over
 * the nearest hero, it opens itself and that hero plays Open. Opening freezes the gift's movement
 * until GiftAnimator calls ThrowToCenterOfTable at a late frame of the unwrap. Reveal clears
 * HasBeenGrabbed, so a freshly revealed gift must be handled before it can open.
 */
using UnityEngine;
using System.Linq;

namespace Friends.Gift {
    public class GiftItem : ActivityItem {

        //
        // Properties
        //

        public GiftAnimator Animator
        {
            get
            {
                return GetComponent<GiftAnimator>();
            }
        }

        public bool HasBeenGrabbed { get; protected set; }
        public bool IsAllowedToMove { get; set; }

        public bool IsOpen
        {
            get
            {
                // True for both Opening and Opened, so a gift that has started unwrapping counts
                // as open for grab sounds and throws.
                return Animator.State == GiftAnimatorState.Opening || Animator.State == GiftAnimatorState.Opened;
            }
        }

        public bool IsRestingOnFloor
        {
            get
            {
                // Both the distance to the floor and the speed must be under 0.01 units.
                return Mathf.Abs(DeltaFloor.y) < 0.01f && Velocity.magnitude < 0.01f;
            }
        }

        public Transform ToyContainer { get; protected set; }

        public SoundSet ToySoundSet
        {
            get
            {
                // GetComponentInChildren skips inactive objects, so toys disabled by ChooseToy are
                // not searched. Returns null when no toy container was found.
                return ToyContainer ? ToyContainer.GetComponentInChildren<SoundSet>() : null;
            }
        }

        //
        // Methods
        //

        protected override void Awake()
        {
            m_SoundSet = GetComponent<Transform>().Find("SoundSet").GetComponent<SoundSet>();
            base.Awake();

            // These are set after base.Awake, so they replace whatever values the base class
            // assigned.
            DragResponse = 0.2f;
            Friction = 0.2f;
            Gravity = 0.005f;
            SquishMaxAmp = 40.0f;
            SquishMaxSpeed = 0.3f;
            TableClearance = 0.2f;
            ToyContainer = GetComponent<Transform>().Find("Animators/Toys");
        }

        protected virtual void OnEnable()
        {
            IsAllowedToMove = true;
        }

    	protected override void UpdateFree()
    	{
            // Movement is skipped while the gift is frozen for opening, but the open check below
            // still runs.
            if (IsAllowedToMove)
            {
                base.UpdateFree();
            }

            // Auto-open needs the gift to be free, unopened, grabbed since the last Reveal and at
            // rest, with its centre inside the narrowed bounds of the nearest hero. The hero, the
            // animator and the frozen gift then start the opening together.
            if (State == TouchableState.Free && IsOpen == false && HasBeenGrabbed && IsRestingOnFloor)
            {
                var hero = FindNearestHero();
                if (hero && HitTest(hero))
                {
                    hero.Open();
                    Animator.Open();
                    IsAllowedToMove = false;
                    Velocity = Vector3.zero;
                }
            }
    	}

    	protected override void UpdateGrabbed()
    	{
            base.UpdateGrabbed();

            if (State == TouchableState.Grabbed)
            {
                HasBeenGrabbed = true;
                // Moves the grab point 20% of the way to zero each frame, so after ten frames
                // about 11% of the original offset remains.
                LocalGrabPoint = Vector3.Lerp(LocalGrabPoint, Vector3.zero, 0.2f);
            }
    	}

        protected override void Grab(SagoTouch.Touch touch)
        {
            // Grabs are ignored while the gift is unwrapping. In any other state, a grab puts the
            // heroes into Puppet, stops the sparkle and plays a wrapped or unwrapped grab sound.
            if (Animator.State != GiftAnimatorState.Opening)
            {
                base.Grab(touch);
                StartTracking();
                Animator.Deactivate(Animator.SparkleAnimator);

                if (IsOpen)
                {
                    PlayToySound("GrabUnwrapped");
                }
                else if (!IsOpen)
                {
                    PlayToySound("GrabWrapped");
                }
            }
        }

        protected override void Release()
        {
            RestoreDepth();

            var hero = FindNearestHero();
            var nextHero = GetComponentInParent<SceneController>().NextHero;

            // Checked in order: a slow release over the nearest hero throws the gift to that hero,
            // and a tap throws it to the scene's NextHero. Anything else only tosses the gift back
            // up if it is below TableClearance. An open gift never takes the first two branches.
            if (hero && !IsOpen && HasBeenGrabbed && ThrowTest(hero))
            {
                ThrowToHero(hero);
            }
            else if (nextHero && !IsOpen && HasBeenGrabbed && Touch != null && Touch.IsTap)
            {
                ThrowToHero(nextHero);
            }
            else
            {
                TossOntoTableIfBelow(TableClearance);
            }

            Touch = null;
            State = TouchableState.Free;
            ItemController.OnItemReleased(this);
        }

        public override void Reveal()
        {
            base.Reveal();
            StartTracking();
            // Clearing HasBeenGrabbed stops a newly revealed gift from opening before it has been
            // handled.
            HasBeenGrabbed = false;
            Velocity = Vector3.zero;
            Animator.Idle();
        }

        public override void Stash()
        {
            base.Stash();
            Animator.Stash();
        }

        //
        // Guest Interaction
        //

        private void StartTracking()
        {
            // Every active hero is switched to Puppet and pointed at this gift. A hero already in
            // Puppet keeps its state, because the State setter ignores repeats.
            var heroes = FindObjectsOfType(typeof(HeroController));
            foreach (HeroController hero in heroes)
            {
                hero.Puppet();
                hero.Face.Target = GetComponent<Transform>();
            }
        }

        private void StopTracking()
        {
            var heroes = FindObjectsOfType(typeof(HeroController));
            foreach (HeroController hero in heroes)
            {
                hero.Face.Target = null;
            }
        }

        /// <summary>
        /// Returns null when no hero is active; when two distances are equal, the first hero found
        /// wins.
        /// </summary>
        private HeroController FindNearestHero()
        {
            var heroes = FindObjectsOfType(typeof(HeroController)) as HeroController[];
            var minDistance = float.PositiveInfinity;
            HeroController nearestHero = null;

            foreach (var hero in heroes)
            {
                var distance = (hero.transform.position - transform.position).magnitude;
                if (distance < minDistance)
                {
                    minDistance = distance;
                    nearestHero = hero;
                }
            }

            return nearestHero;
        }

        private HeroController FindOtherHero()
        {
            var firstHero = FindNearestHero();
            var heroes = FindObjectsOfType(typeof(HeroController)) as HeroController[];

            foreach (var hero in heroes)
            {
                if (hero != firstHero)
                {
                    return hero;
                }
            }

            return null;
        }

        private bool HitTest(HeroController hero)
        {
            if (hero != null)
            {
                var giftBounds = Bounds;
                // Both centres are flattened to z = 0 by the Vector2 cast, and the hero box is cut
                // to 10% of its width about its centre. For example, a hero 2 units wide accepts
                // gift centres within 0.1 of its x.
                giftBounds.center = (Vector2)giftBounds.center;

                var heroBounds = hero.Bounds;
                heroBounds.center = (Vector2)heroBounds.center;
                heroBounds.size = new Vector3(heroBounds.size.x * 0.1f, heroBounds.size.y, heroBounds.size.z);
                return heroBounds.Contains(giftBounds.center);
            }

            return false;
        }

        private bool ThrowTest(HeroController hero)
        {
            if (hero != null)
            {
                // Only near-still releases count. The hero box keeps half its width and gets
                // infinite height, so a hero 2 units wide accepts any gift centre within 0.5 of
                // its x, at any height.
                if (Velocity.magnitude < 0.05f)
                {
                    var giftBounds = Bounds;
                    giftBounds.center = (Vector2)giftBounds.center;

                    var heroBounds = hero.Bounds;
                    heroBounds.center = (Vector2)heroBounds.center;
                    heroBounds.size = new Vector3(heroBounds.size.x * 0.5f, Mathf.Infinity, heroBounds.size.z);
                    return heroBounds.Contains(giftBounds.center);
                }
            }

            return false;
        }

        //
        // SoundSet
        //

        protected void PlayToySound(string key)
        {
            if (ToySoundSet)
            {
                ToySoundSet.Play(key);
            }
        }

        protected void PlayToySound(string key, float delay)
        {
            if (ToySoundSet)
            {
                ToySoundSet.PlayDelayed(key, delay);
            }
        }

        //
        // Throw Animations
        //

        public void ThrowToCenterOfTable()
        {
            var gp = GetComponent<Transform>().position.x;
            var tp = 0.0f;
            // Passes the horizontal distance to x = 0 scaled by 0.85, so a gift at x = 2 passes
            // -1.7, along with a fixed first argument of 0.75. Also re-enables the movement frozen
            // by the open.
            var dp = tp - gp;
            IsAllowedToMove = true;
            TossOntoTable(0.75f, dp * 0.85f);
        }

        public void ThrowToHero(HeroController hero)
        {
            var gp = GetComponent<Transform>().position.x;
            var tp = hero.GetComponent<Transform>().position.x;
            var dp = tp - gp;
            HasBeenGrabbed = true;
            IsAllowedToMove = true;
            // Uses the same 0.85 scaling toward the hero's x, with the first argument raised to at
            // least 0.75. Marking the gift as grabbed lets it auto-open where it lands.
            TossOntoTable(Mathf.Max(DeltaFloor.y, 0.75f), dp * 0.85f);
        }

    }

}
