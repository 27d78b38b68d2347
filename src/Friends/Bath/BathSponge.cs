/*
 * A draggable bath sponge: it waits in its parent (the bucket), follows a held touch across two
 * bathers (Guest and Host) while laying pooled soap bubbles on them, and on release either flies
 * back in a ballistic arc or, after a tap, plays an automatic scrub through generated keyframes.
 * Changes of the State property pass through OnStateWillChange, which can refuse them, and then
 * OnStateDidChange, which runs the entry actions. Update runs the per-frame behaviour of the
 * current state. OnTouchBegan stores the held Touch, and later state entries clear it. Entering
 * WaitingInBucket from OnEnable creates the bubble pools and ActiveBubbles, which every later
 * spawn needs.
 */
using SagoAudio;
using SagoTouch;
using System.Collections.Generic;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace Friends.Bath
{
    public class BathSponge : MonoBehaviour, ISingleTouchObserver, ISoapable
    {
        /// <summary>
        /// The three AutoApply variants differ only in the bounds used to build the keyframes.
        /// Dragging is refused by OnStateWillChange unless a Touch is held.
        /// </summary>
        public enum BathSpongeState
        {
            Unknown,
            WaitingInBucket,
            ReturningToBucket,
            Dragging,
            AutoApply,
            AutoApplyGuest,
            AutoApplyHost,
            Exiting,
        }

        /// <summary>
        /// Smoothing times in seconds for the SmoothDamp calls. The non-drag value is also used to
        /// ease the touch offset and the scale.
        /// </summary>
        private const float SMOOTH_TIME_NONDRAG = 0.2f;
        private const float SMOOTH_TIME_DRAG = 0.1f;
        private const float SMOOTH_TIME_AUTOAPPLY = 0.125f;

        /// <summary>
        /// Set by every OnEnable. ResignCurrent clears it only if it still points at the instance
        /// being disabled.
        /// </summary>
        public static BathSponge Current { get; protected set; }

        /// <summary>
        /// Null until InitializeBubblePool runs. Holds bubbles from SpawnSoapBubble but not drips,
        /// so splash and overlap checks see only stuck bubbles.
        /// </summary>
        public HashSet<BathSoapBubble> ActiveBubbles { get; protected set; }

        public AudioSet AudioSet
        {
            get
            {
                // The component is looked up once and cached for later calls.
                m_AudioSet = m_AudioSet ?? GetComponentInChildren<AudioSet>();
                return m_AudioSet;
            }
        }

        public virtual Camera Camera
        {
            get
            {
                return BathSceneController.Camera;
            }
        }

        public Collider2D Collider
        {
            get
            {
                m_Collider = m_Collider ?? GetComponentInChildren<Collider2D>();
                return m_Collider;
            }
        }

        public bool HasActiveBubbles
        {
            get
            {
                return ActiveBubbles != null && ActiveBubbles.Count > 0;
            }
        }

        public Vector3 Position
        {
            get
            {
                return Transform.position;
            }
            set
            {
                Transform.position = value;
            }
        }

        public virtual Renderer Renderer
        {
            get
            {
                m_Renderer = m_Renderer ?? GetComponentInChildren<Renderer>();
                return m_Renderer;
            }
        }

        public virtual Rigidbody2D Rigidbody
        {
            get
            {
                m_Rigidbody = m_Rigidbody ?? GetComponent<Rigidbody2D>();
                return m_Rigidbody;
            }
        }

        public float Rotation
        {
            get
            {
                return Transform.eulerAngles.z;
            }
            set
            {
                Transform.eulerAngles = new Vector3(0, 0, value);
            }
        }

        /// <summary>
        /// A value equal to the current state is ignored. PreviousState and the start time are
        /// recorded before OnStateDidChange runs, so entry actions and CurrentStateTime already see
        /// the new state. For example, a refused switch to Dragging leaves all three values
        /// unchanged.
        /// </summary>
        public virtual BathSpongeState State
        {
            get
            {
                return m_State;
            }
            protected set
            {
                var oldState = m_State;
                var newState = value;
                if (oldState != newState && OnStateWillChange(oldState, newState))
                {
                    m_State = value;
                    PreviousState = oldState;
                    CurrentStateStartTime = Time.time;
                    OnStateDidChange(oldState, newState);
                }
            }
        }

        public Touch Touch { get; private set; }

        public virtual Transform Transform
        {
            get
            {
                m_Transform = m_Transform ?? GetComponent<Transform>();
                return m_Transform;
            }
        }

        /// <summary>
        /// Shared by MoveTowards (SmoothDamp velocity) and UpdateThrow (ballistic velocity), and
        /// copied into Rigidbody.velocity where set.
        /// </summary>
        public virtual Vector3 Velocity { get; protected set; }

        /// <summary>
        /// Plays a pooled pop at the bubble's position, stops tracking the bubble, then returns its
        /// GameObject to the pool.
        /// </summary>
        public void DestroySoapBubble(BathSoapBubble bubble)
        {
            SpawnSoapBubblePop(bubble.Transform.position);
            ActiveBubbles.Remove(bubble);
            BubblePool.Destroy(bubble.gameObject);
        }

        /// <summary>
        /// Only bubbles stuck to an object and within 1.25 units of the splash are affected. Each
        /// one is removed with probability (1/64)/d²: at d = 0.25 that is 0.0625 squared distance,
        /// so a 0.25 chance; at d ≤ 0.125 it is certain; at 1.25 it is 0.01.
        /// </summary>
        public void ReactToSplash(Vector3 worldPosition)
        {
            Vector2 point = (Vector2)worldPosition;

            List<BathSoapBubble> remove = new List<BathSoapBubble>();

            // Only call once per bubble, since it has a lot of calculations
            foreach (BathSoapBubble bubble in ActiveBubbles)
            {
                if (!bubble.IsStuckToObject)
                {
                    continue;
                }

                float distanceSquared = ((Vector2)bubble.Transform.position - point).sqrMagnitude;
                if (distanceSquared > (1.25f * 1.25f))
                {
                    continue;
                }

                // The zero check keeps a bubble exactly at the splash point from dividing by zero.
                // Bubbles not removed get a 1% chance of a water-drop reaction.
                if (distanceSquared == 0 || UnityEngine.Random.value < ((1f / 64f) / distanceSquared))
                {
                    remove.Add(bubble);
                }
                else if (UnityEngine.Random.value < 0.01f)
                {
                    bubble.OnWaterDropHit();
                }
            }

            // Bubbles are destroyed in a second pass so ActiveBubbles is not changed while the
            // first loop enumerates it, in case destroying a bubble removes it from the set.
            foreach (BathSoapBubble bubble in remove)
            {
                bubble.Destroy();
            }
        }

        /// <summary>
        /// Only one touch is held at a time. A touch is accepted on the sponge's render bounds or
        /// anywhere on either bather's bubble collider, so touching a bather also grabs the sponge.
        /// Returning true claims the touch.
        /// </summary>
        public virtual bool OnTouchBegan(Touch touch)
        {
            if (Touch != null)
            {
                return false;
            }

            Vector3 touchWorldPoint = CameraUtils.ScreenToWorldPoint(touch.Position, Transform, Camera);
            if (Renderer.bounds.Contains(touchWorldPoint) ||
                BathSceneController.Current.Guest.BubbleCollider.OverlapPoint(touchWorldPoint) ||
                BathSceneController.Current.Host.BubbleCollider.OverlapPoint(touchWorldPoint))
            {
                Touch = touch;

                // Keeps the grabbed point under the finger at first. The Dragging branch of Update
                // then eases this offset to zero.
                TouchOffset = Position - TouchToWorldPoint(touch);
                TouchOffsetVelocity = Vector2.zero;

                AudioSet.Play("Pick Up Sponge");
                State = BathSpongeState.Dragging;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Release is detected by polling Touch.IsCancelledOrEnded in Update, so these handlers do
        /// nothing.
        /// </summary>
        public virtual void OnTouchMoved(Touch touch)
        {
        }

        public virtual void OnTouchEnded(Touch touch)
        {
        }

        public virtual void OnTouchCancelled(Touch touch)
        {
        }

        public virtual Collider2D BubbleCollider
        {
            get
            {
                return Collider;
            }
        }

        /// <summary>
        /// Unity calls Reset in the editor; it fills the serialized settings with defaults.
        /// </summary>
        public virtual void Reset()
        {
            m_soapBubbleScaleRange = new Vector2(0.6f, 1.1f);

            m_soapBubbleEmissionRate = 3.5f;
            m_bubblePoolSize = 200;
            m_soapBubbleDripRate = 0.75f;
        }

        /// <summary>
        /// m_State starts as Unknown, so the first enable really enters WaitingInBucket and builds
        /// the pools. If the state is already WaitingInBucket on a later enable, the setter does
        /// nothing.
        /// </summary>
        protected virtual void OnEnable()
        {
            MakeCurrent(this);

            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Add(this);
            }

            // Captured before any pulse so UpdatePulse and OnDisable have a scale to return to.
            InitialScale = Transform.localScale;

            State = BathSpongeState.WaitingInBucket;

            Renderer renderer = GetComponentInChildren<Renderer>();
            // Captured once. Used as the sponge's size for side-bubble spacing and the drip spawn
            // area.
            Bounds = renderer.bounds;
        }

        protected virtual void OnDisable()
        {
            Transform.localScale = InitialScale;

            if (TouchDispatcher.Instance)
            {
                TouchDispatcher.Instance.Remove(this);
            }

            ResignCurrent(this);
        }

        protected virtual void Update()
        {
            // Runs in every state, easing localScale back to InitialScale.
            UpdatePulse();

            switch (State)
            {
                case BathSpongeState.Unknown:
                    break;

                case BathSpongeState.WaitingInBucket:
                    if (Touch != null)
                    {
                        State = BathSpongeState.Dragging;
                    }

                    // Idle bubbles start after one second in the bucket, then appear every 2 to 5
                    // seconds at a random point in the sponge's bounds, just in front of it in z,
                    // and stuck to the sponge itself.
                    if ((Time.time > NextWaitingBubbleSpawnTime) && (CurrentStateTime > 1))
                    {
                        NextWaitingBubbleSpawnTime = Time.time + UnityEngine.Random.Range(2f, 5f);

                        Bounds bounds = Renderer.bounds;
                        Vector3 position = new Vector3(
                            UnityEngine.Random.Range(bounds.min.x, bounds.max.x),
                            UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
                            bounds.center.z - 0.01f);

                        GameObject go = SpawnSoapBubble(this, position);
                        BathSoapBubble bubble = go.GetComponent<BathSoapBubble>();
                        bubble.RandomInitialSpeed();
                        bubble.ScaleUp();
                        bubble.Destroy(2, 5);
                    }
                    break;

                case BathSpongeState.ReturningToBucket:
                    // The scrub loop is faded out once, on the first returning frame.
                    if (BubbleAudio)
                    {
                        AudioSet.FadeOut("Scrub Loop", 0.5f);
                        BubbleAudio = false;
                    }
                    RotateTowards(0, 0.25f);

                    // The throw velocity was set on entering this state. UpdateThrow integrates it
                    // each frame and reports when the sponge reaches the parent.
                    if (UpdateThrow(Transform.parent.position))
                    {
                        AudioSet.Play("Drop Sponge");
                        State = BathSpongeState.WaitingInBucket;
                    }
                    break;

                // A null Touch sends the sponge home. On release, a tap that ends a drag which
                // interrupted an auto scrub sends it home. Any other tap starts an auto scrub over
                // the bather under the tap, or over both bathers. A release that is not a tap
                // throws it back.
                case BathSpongeState.Dragging:
                    if (Touch == null)
                    {
                        State = BathSpongeState.ReturningToBucket;
                    }
                    else if (Touch.IsCancelledOrEnded)
                    {
                        if (Touch.IsTap)
                        {
                            if (PreviousState == BathSpongeState.AutoApply || PreviousState == BathSpongeState.AutoApplyGuest || PreviousState == BathSpongeState.AutoApplyHost)
                            {
                                State = BathSpongeState.ReturningToBucket;
                            }
                            else
                            {
                                Vector3 touchPoint = CameraUtils.ScreenToWorldPoint(Touch.Position, Transform, Camera);

                                if (BathSceneController.Current.Guest.BubbleCollider.OverlapPoint(touchPoint))
                                {
                                    State = BathSpongeState.AutoApplyGuest;
                                }
                                else if (BathSceneController.Current.Host.BubbleCollider.OverlapPoint(touchPoint))
                                {
                                    State = BathSpongeState.AutoApplyHost;
                                }
                                else
                                {
                                    State = BathSpongeState.AutoApply;
                                }
                            }
                        }
                        else
                        {
                            State = BathSpongeState.ReturningToBucket;
                        }
                    }
                    else
                    {
                        RotateTowards(0, 0.25f);

                        // Example: grabbed one unit right of centre, TouchOffset starts at (1, 0)
                        // and decays to zero over about 0.2 s, sliding the sponge centre under the
                        // finger.
                        Vector3 touchOffsetVelocity = TouchOffsetVelocity;
                        TouchOffset = (Vector2)Vector3.SmoothDamp(TouchOffset, TouchOffsetTarget, ref touchOffsetVelocity, SMOOTH_TIME_NONDRAG);
                        TouchOffsetVelocity = touchOffsetVelocity;

                        Vector3 targetPosition = TouchToWorldPoint(Touch);
                        // The position follows the finger more tightly (0.1 s) than the offset
                        // decays.
                        MoveTowards(targetPosition + TouchOffset, SMOOTH_TIME_DRAG);

                        ApplyBubbles();
                    }
                    break;

                case BathSpongeState.AutoApply:
                case BathSpongeState.AutoApplyGuest:
                case BathSpongeState.AutoApplyHost: // Move sponge towards points generated in GenerateRandomAutoApply()
                    // Any held touch interrupts the scrub. This PreviousState is what the tap rule
                    // in the Dragging branch checks.
                    if (Touch != null)
                    {
                        State = BathSpongeState.Dragging;
                    }
                    else
                    {
                        UpdateAutoApply();
                        ApplyBubbles();
                    }
                    break;

                case BathSpongeState.Exiting:
                    break;

                default:
                    Debug.LogWarning("Unhandled set state: " + State, this);
                    break;
            }
        }

        /// <summary>
        /// True while the scrub loop is faded in, so FadeIn and FadeOut each run once per change
        /// rather than every frame.
        /// </summary>
        private bool BubbleAudio { get; set; }

        protected GameObject SoapBubblePrefab
        {
            get
            {
                return m_soapBubblePrefab;
            }
        }

        protected float SoapBubbleEmissionRate
        {
            get
            {
                return m_soapBubbleEmissionRate;
            }
        }

        protected int SoapBubblePoolSize
        {
            get
            {
                return m_bubblePoolSize;
            }
        }

        protected Vector2 SoapBubbleScaleRange
        {
            get
            {
                return m_soapBubbleScaleRange;
            }
            set
            {
                m_soapBubbleScaleRange = value;
            }
        }

        protected float SoapBubbleDripRate
        {
            get
            {
                return m_soapBubbleDripRate;
            }
        }

        protected GameObject SoapBubblePopPrefab
        {
            get
            {
                return m_soapBubblePopPrefab;
            }
        }

        protected Vector3 TouchOffset { get; set; }

        /// <summary>
        /// Always zero, so the grab offset always decays to nothing while dragging.
        /// </summary>
        private Vector2 TouchOffsetTarget
        {
            get
            {
                return Vector2.zero;
            }
        }

        protected Vector2 TouchOffsetVelocity { get; set; }

        private BathSpongeState CurrentState { get; set; }

        private float CurrentStateStartTime { get; set; }

        /// <summary>
        /// Seconds since the last accepted state change.
        /// </summary>
        private float CurrentStateTime
        {
            get
            {
                return Time.time - CurrentStateStartTime;
            }
        }

        private BathSpongeState PreviousState { get; set; }

        static protected void MakeCurrent(BathSponge instance)
        {
            Current = instance;
        }

        static protected void ResignCurrent(BathSponge instance)
        {
            if (Current == instance)
            {
                Current = null;
            }
        }

        /// <summary>
        /// Every accepted change zeroes motion. The collider is solid only while dragging and a
        /// trigger otherwise. In the Guest and Host cases the Touch is read before it is cleared,
        /// because the tap point becomes the first keyframe.
        /// </summary>
        protected void OnStateDidChange(BathSpongeState oldState, BathSpongeState newState)
        {
            Velocity = Vector2.zero;
            Rigidbody.velocity = Velocity;
            Collider.isTrigger = newState != BathSpongeState.Dragging;

            switch (newState)
            {
                case BathSpongeState.Unknown:
                    break;

                case BathSpongeState.WaitingInBucket:
                    // Creates the pools only on the first call.
                    InitializeBubblePool();

                    Touch = null;
                    StartPulse();
                    break;

                case BathSpongeState.ReturningToBucket:
                    Touch = null;
                    StopPulse();

                    // Computed after the zeroing above, so the throw replaces it.
                    Velocity = GetThrowVelocity(Transform.position, Transform.parent.position);
                    break;

                case BathSpongeState.Dragging:
                    StopPulse();
                    break;

                case BathSpongeState.AutoApply:
                    Touch = null;
                    StopPulse();

                    GenerateRandomAutoApply();
                    break;

                case BathSpongeState.AutoApplyGuest:
                    StopPulse();

                    GenerateRandomAutoApply(Touch, BathSceneController.Current.Guest);
                    Touch = null;
                    break;

                case BathSpongeState.AutoApplyHost:
                    StopPulse();

                    GenerateRandomAutoApply(Touch, BathSceneController.Current.Host);
                    Touch = null;
                    break;

                case BathSpongeState.Exiting:
                    Touch = null;
                    break;

                default:
                    Debug.LogWarning("Unhandled set state: " + newState, this);
                    break;
            }
        }

        /// <summary>
        /// The only veto: Dragging needs a held Touch. Other changes are always allowed.
        /// </summary>
        protected bool OnStateWillChange(BathSpongeState oldState, BathSpongeState newState)
        {
            if (newState == BathSpongeState.Dragging && Touch == null)
            {
                Debug.LogWarning(string.Format("Cannot switch to {0} if Touch is null", newState), this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Resets the scale velocity only when pulsing was off, so repeated calls do not restart
        /// the easing.
        /// </summary>
        private void StartPulse()
        {
            if (!IsPulsing)
            {
                IsPulsing = true;
                m_ScaleVelocity = Vector3.zero;
            }
        }

        private void StopPulse()
        {
            IsPulsing = false;
        }

        private void UpdatePulse()
        {
            // Scale is always pulled back to InitialScale with the non-drag smoothing time.
            Transform.localScale = Vector3.SmoothDamp(Transform.localScale, InitialScale, ref m_ScaleVelocity, SMOOTH_TIME_NONDRAG);
        }

        private bool IsAtRestPosition()
        {
            return ((Vector2)Transform.localPosition).sqrMagnitude < 0.001f && Mathf.Abs(Rotation) < 0.5f;
        }

        /// <summary>
        /// Keeps the current z and carries SmoothDamp's velocity between frames through Velocity.
        /// </summary>
        private void MoveTowards(Vector3 targetPosition, float smoothTime = 0.2f)
        {
            Vector3 velocity = Velocity;

            targetPosition.z = Position.z;
            Position = Vector3.SmoothDamp(Position, targetPosition, ref velocity, smoothTime);

            Velocity = velocity;
            Rigidbody.velocity = Velocity;
        }

        private void MoveInstant(Vector3 targetPosition)
        {
            targetPosition.z = Position.z;
            Position = targetPosition;

            Velocity = Vector2.zero;
            Rigidbody.velocity = Velocity;
        }

        /// <summary>
        /// Gravity is added to Velocity, then position is stepped by it. The sponge lands and snaps
        /// to the target when it crosses the target's height from above, comes within about 0.03
        /// units while falling, or is off screen below the target. Only y is checked for the
        /// crossing.
        /// </summary>
        private bool UpdateThrow(Vector3 targetPosition)
        {
            targetPosition.z = Position.z;
            Velocity += (Vector3)Physics2D.gravity * Time.deltaTime;
            Vector3 prevPos = Transform.position;
            Vector3 currentPos = Transform.position + Velocity * Time.deltaTime;

            if ((prevPos.y >= targetPosition.y && currentPos.y <= targetPosition.y) ||
                (((Vector2)(targetPosition - currentPos)).sqrMagnitude < 0.001f && Velocity.y < 0) ||
                (!Renderer.isVisible && currentPos.y < targetPosition.y))
            {
                Transform.position = targetPosition;
                Velocity = Vector2.zero;
                return true;
            }
            else
            {
                Transform.position = currentPos;
                return false;
            }
        }

        /// <summary>
        /// Ballistic launch whose apex is a quarter of the distance above the higher endpoint. With
        /// gravity (0, -9.81) and a target 4 units to the right at the same height: arcHeight 1, vy
        /// = √19.62 ≈ 4.43, time ≈ 0.45 + 0.45 = 0.90, vx ≈ 4.43. Physics2D.gravity.y must be
        /// negative.
        /// </summary>
        private Vector3 GetThrowVelocity(Vector2 currentPos, Vector2 targetPos)
        {
            Vector2 posDiff = targetPos - currentPos;
            float arcHeight = posDiff.magnitude * 0.25f;

            float displacementUp, displacementDown;

            if (posDiff.y > 0)
            {
                displacementUp = arcHeight + posDiff.y;
                displacementDown = arcHeight;
            }
            else
            {
                displacementUp = arcHeight;
                displacementDown = (arcHeight - posDiff.y);
            }

            float velocityY = Mathf.Sqrt(-2 * Physics2D.gravity.y * displacementUp);
            float time = velocityY / -Physics2D.gravity.y + Mathf.Sqrt(-2 * displacementDown / Physics2D.gravity.y);
            float velocityX = posDiff.x / time;

            Vector3 velocity = Vector3.zero;
            velocity.x = velocityX;
            velocity.y = velocityY;

            return velocity;
        }

        /// <summary>
        /// SmoothDampAngle keeps the sponge on the short way around 0/360, and m_AngularVelocity
        /// carries across frames.
        /// </summary>
        private void RotateTowards(float angle, float smoothTime = 0.25f)
        {
            Rotation = Mathf.SmoothDampAngle(Rotation, angle, ref m_AngularVelocity, smoothTime);
        }

        private Vector3 TouchToWorldPoint(Touch touch)
        {
            return CameraUtils.ScreenToWorldPoint(touch.Position, Transform, Camera);
        }

        /// <summary>
        /// Bubbles are pooled under the scene root and pops under the parent. ActiveBubbles is
        /// created with the bubble pool, so its existence matches BubblePool being non-null.
        /// </summary>
        private void InitializeBubblePool()
        {
            if (BubblePool == null)
            {
                BubblePool = GameObjectPool.Create(SoapBubblePrefab, SoapBubblePoolSize, Transform.root);
                BubblePool.ScaleRange = SoapBubbleScaleRange;
                ActiveBubbles = new HashSet<BathSoapBubble>();
            }

            if (BubblePopPool == null)
            {
                BubblePopPool = GameObjectPool.Create(SoapBubblePopPrefab, SoapBubblePoolSize, Transform.parent);
            }
        }

        /// <summary>
        /// Each bubble gets a random z rotation, is tied to the given ISoapable, and is tracked in
        /// ActiveBubbles.
        /// </summary>
        private GameObject SpawnSoapBubble(ISoapable stuckTo, Vector3 position)
        {
            Vector3 angle = new Vector3(0, 0, UnityEngine.Random.Range(-180.0f, 180.0f));
            GameObject go = BubblePool.Spawn(position, angle);
            BathSoapBubble bubble = go.GetComponent<BathSoapBubble>();
            bubble.StuckToObject = stuckTo;
            bubble.RandomInitialSpeed();
            ActiveBubbles.Add(bubble);
            return go;
        }

        /// <summary>
        /// Drips share the bubble pool but are not stuck to anything and are not tracked in
        /// ActiveBubbles.
        /// </summary>
        private GameObject SpawnDrip(Vector3 position)
        {
            Vector3 angle = new Vector3(0, 0, UnityEngine.Random.Range(-180.0f, 180.0f));
            GameObject go = BubblePool.Spawn(position, angle);
            BathSoapBubble bubble = go.GetComponent<BathSoapBubble>();

            bubble.StuckToObject = null;
            return go;
        }

        protected GameObject SpawnSoapBubblePop(Vector3 position)
        {
            GameObject go = BubblePopPool.Spawn(position);
            ParticleSystem pop = go.GetComponentInChildren<ParticleSystem>();
            // Simulate with restart resets a reused pooled system before Play, so it does not
            // continue from where it left off.
            pop.Simulate(0.0001f, true, true);
            pop.Play();

            AudioSet.Play("Pop");

            return go;
        }

        protected void DestroyAllSoapBubbles()
        {
            // Checking BubblePool also ensures ActiveBubbles exists.
            if (BubblePool != null)
            {
                BubblePool.DestroyAll();
                ActiveBubbles.Clear();
            }
        }

        /// <summary>
        /// Called every frame while dragging or auto-scrubbing. It fades in the scrub loop, lays
        /// bubbles along the path moved over a bather, and adds drips.
        /// </summary>
        private void ApplyBubbles()
        {
            if (!BubbleAudio)
            {
                AudioSet.FadeIn("Scrub Loop", 0.5f);
                BubbleAudio = true;
            }

            Vector3 hitPoint;
            Bather bather = IsOverAnyBather(Transform.position, out hitPoint);
            if (bather)
            {
                // Needs a valid hit point from the previous frame, so the first frame over a
                // bather, or an unmoved one, emits nothing along a path.
                if (LastApplyBubblesValid && (Vector2)LastApplyBubblesPosition != (Vector2)hitPoint)
                {
                    const float Z_POS_OFFSET = 0.125f;
                    Vector2 positionDelta = (Vector2)hitPoint - (Vector2)LastApplyBubblesPosition;
                    float distance = positionDelta.magnitude;
                    Vector2 slideDir = positionDelta.normalized;
                    float lastBubbleApplyAccumulator = BubbleApplyAccumulator;
                    // Emission is by distance. At rate 3.5, a 0.4-unit move adds 1.4. The loop
                    // runs while i is below the total, so 1.4 gives two steps and leaves -0.6; the
                    // next 0.4-unit move makes 0.8, one step, leaving -0.2. Over time this
                    // averages 3.5 per unit.
                    BubbleApplyAccumulator += SoapBubbleEmissionRate * distance;

                    int i = 0;
                    for (; i < BubbleApplyAccumulator; ++i)
                    {
                        // Step i sits at the fraction i/total between last and current hit points,
                        // measured from the old accumulator value.
                        Vector3 bubblePos = Vector3.Lerp(LastApplyBubblesPosition, hitPoint,
                            Mathf.InverseLerp(lastBubbleApplyAccumulator, BubbleApplyAccumulator, i));
                        bubblePos = new Vector3(bubblePos.x, bubblePos.y, hitPoint.z - Z_POS_OFFSET);

                        int overlappingCount = 0;

                        foreach (BathSoapBubble bubble in ActiveBubbles)
                        {
                            float distanceSquared = ((Vector2)bubblePos - (Vector2)bubble.Transform.position).sqrMagnitude;
                            if (distanceSquared <= bubble.RadiusSquared)
                            {
                                ++overlappingCount;
                                if (overlappingCount >= 2)
                                {
                                    break;
                                }
                            }
                        }

                        // Where two or more tracked bubbles already cover the point, neither the
                        // centre nor the side bubbles are added, which limits stacking.
                        bool spawnBubbles = overlappingCount < 2;

                        if (spawnBubbles)
                        {
                            SpawnSoapBubble(bather, bubblePos);
                        }

                        // Left/Right bubble around the sponge:
                        Vector2 sideVector = new Vector2(-slideDir.y, slideDir.x);

                        Vector3 rightSubPos = bubblePos
                            + (Vector3)sideVector * Bounds.extents.x * UnityEngine.Random.Range(0.5f, 0.75f)
                            + (Vector3)slideDir / SoapBubbleEmissionRate
                            * UnityEngine.Random.Range(-0.25f, 0.25f);

                        Vector3 rightSubHitPoint;
                        if (bather.HitTest(rightSubPos, out rightSubHitPoint) && spawnBubbles)
                        {
                            SpawnSoapBubble(bather, rightSubPos);
                        }

                        Vector3 leftSubPos = bubblePos
                            - (Vector3)sideVector * Bounds.extents.x * UnityEngine.Random.Range(0.5f, 0.75f)
                            + (Vector3)slideDir / SoapBubbleEmissionRate
                            * UnityEngine.Random.Range(-0.25f, 0.25f);

                        Vector3 leftSubHitPoint;
                        if (bather.HitTest(leftSubPos, out leftSubHitPoint) && spawnBubbles)
                        {
                            SpawnSoapBubble(bather, leftSubPos);
                        }

                        // Each emission step also feeds the drip accumulator, so faster scrubbing
                        // drips more.
                        BubbleDripAccumulator += SoapBubbleDripRate * Time.deltaTime;
                    }
                    BubbleApplyAccumulator -= i;

                    // The bather is pushed by this frame's movement at the hit point.
                    bather.ApplyMovementForce(positionDelta, hitPoint);
                }

                bather.ReactToSuds();
                // Being off a bather clears this flag, so a later contact does not draw a bubble
                // line from a stale point.
                LastApplyBubblesValid = true;
                LastApplyBubblesPosition = hitPoint;
            }
            else
            {
                LastApplyBubblesValid = false;
            }

            // The drip rate is per second, scaled by a random 0–2 factor averaging 1. At 0.75 and
            // 60 fps that adds about 0.0125 a frame, roughly one drip every 1.3 s plus the
            // per-step additions. Each whole unit spawns one drip somewhere in the sponge's
            // bounds.
            BubbleDripAccumulator += SoapBubbleDripRate * Time.deltaTime * UnityEngine.Random.value * 2;
            while (BubbleDripAccumulator > 1)
            {
                Vector3 dripSpawnPoint = Transform.position + new Vector3(
                    Bounds.size.x * (UnityEngine.Random.value - 0.5f),
                    Bounds.size.y * (UnityEngine.Random.value - 0.5f),
                    0.1f);

                SpawnDrip(dripSpawnPoint);
                --BubbleDripAccumulator;
            }
        }

        private Bather OtherBather(Bather firstBather)
        {
            if (firstBather == BathSceneController.Guest)
            {
                return BathSceneController.Host;
            }
            return BathSceneController.Guest;
        }

        /// <summary>
        /// Guest is tested first, so it wins where both overlap. hitPoint comes from the last
        /// HitTest tried.
        /// </summary>
        private Bather IsOverAnyBather(Vector3 position, out Vector3 hitPoint)
        {
            if (BathSceneController.Guest.HitTest(position, out hitPoint))
            {
                return BathSceneController.Guest;
            }
            if (BathSceneController.Host.HitTest(position, out hitPoint))
            {
                return BathSceneController.Host;
            }
            return null;
        }

        private bool IsPulsing { get; set; }

        [System.NonSerialized]
        private BathSceneController m_BathSceneController;
        [System.NonSerialized]
        private Collider2D m_Collider;
        [System.NonSerialized]
        private Renderer m_Renderer;
        [System.NonSerialized]
        private Rigidbody2D m_Rigidbody;
        [System.NonSerialized]
        protected Transform m_Transform;
        [System.NonSerialized]
        private TouchArea m_TouchArea;
        [System.NonSerialized]
        private Vector3 m_ScaleVelocity;
        [System.NonSerialized]
        private AudioSet m_AudioSet;

        /// <summary>
        /// Designer settings. Their defaults come from Reset.
        /// </summary>
        [SerializeField]
        protected GameObject m_soapBubblePrefab;

        [SerializeField]
        protected float m_soapBubbleEmissionRate;

        [SerializeField]
        protected int m_bubblePoolSize;

        [SerializeField]
        protected Vector2 m_soapBubbleScaleRange;

        [SerializeField]
        protected float m_soapBubbleDripRate;

        [SerializeField]
        protected GameObject m_soapBubblePopPrefab;

        // State
        [System.NonSerialized]
        private float m_AngularVelocity = 0.0f;

        /// <summary>
        /// Defaults to Unknown, which lets the first OnEnable enter WaitingInBucket.
        /// </summary>
        [System.NonSerialized]
        protected BathSpongeState m_State;

        /// <summary>
        /// Fractional bubbles carried between frames, which can go negative after a step.
        /// </summary>
        private float BubbleApplyAccumulator { get; set; }

        private Vector3 LastApplyBubblesPosition { get; set; }

        private bool LastApplyBubblesValid { get; set; }

        private float BubbleDripAccumulator { get; set; }

        protected GameObjectPool BubblePool { get; set; }

        private BathSceneController BathSceneController
        {
            get
            {
                m_BathSceneController = m_BathSceneController ?? GetComponentInParent<BathSceneController>();
                return m_BathSceneController;
            }
        }

        protected GameObjectPool BubblePopPool { get; set; }

        protected float NextWaitingBubbleSpawnTime { get; set; }

        private Vector3 InitialScale { get; set; }

        private Bounds Bounds { get; set; }

        /// <summary>
        /// Target list for the auto scrub. CurrentAutoApplyKey is the index now being approached.
        /// </summary>
        private List<SpongeKeyframe> AutoApplyKeys { get; set; }

        private int CurrentAutoApplyKey { get; set; }

        /// <summary>
        /// A target position and z rotation in degrees for the auto scrub.
        /// </summary>
        protected class SpongeKeyframe
        {
            public SpongeKeyframe()
            {
            }

            public SpongeKeyframe(Vector3 pos, float rot)
            {
                Position = pos;
                Rotation = rot;
            }

            public SpongeKeyframe(SpongeKeyframe src)
            {
                Position = src.Position;
                Rotation = src.Rotation;
            }

            public Vector3 Position { get; set; }
            public float Rotation { get; set; }
        }

        /// <summary>
        /// Bounds come from whichever bathers are passed, or from both if none are. The keys run
        /// from the optional tap point at -30°, to the left edge at 30° and the right edge at -30°
        /// (each at a random height), and end at the parent's position as captured now, at 0°.
        /// </summary>
        private void GenerateRandomAutoApply(Touch touch = null, Bather bather1 = null, Bather bather2 = null)
        {
            CurrentAutoApplyKey = 0;
            if (AutoApplyKeys == null)
            {
                AutoApplyKeys = new List<SpongeKeyframe>();
            }
            else
            {
                AutoApplyKeys.Clear();
            }

            float z = Transform.position.z;

            Bounds bounds;
            if (bather1 && bather2)
            {
                bounds = bather1.BubbleCollider.bounds;
                bounds.Encapsulate(bather2.BubbleCollider.bounds);
            }
            else if (bather1)
            {
                bounds = bather1.BubbleCollider.bounds;
            }
            else if (bather2)
            {
                bounds = bather2.BubbleCollider.bounds;
            }
            else
            {
                bounds = BathSceneController.Guest.BubbleCollider.bounds;
                bounds.Encapsulate(BathSceneController.Host.BubbleCollider.bounds);
            }

            if (touch != null)
            {
                Vector3 touchWorldPos = CameraUtils.ScreenToWorldPoint(touch.Position, Transform, Camera);
                touchWorldPos.z = z;
                SpongeKeyframe desiredKeyframe = new SpongeKeyframe(touchWorldPos, -30);
                AutoApplyKeys.Add(desiredKeyframe);
            }

            SpongeKeyframe sloshLeft = new SpongeKeyframe();
            sloshLeft.Position = new Vector3(
                   bounds.min.x,
                   UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
                   z);
            sloshLeft.Rotation = 30;
            AutoApplyKeys.Add(sloshLeft);

            SpongeKeyframe sloshRight = new SpongeKeyframe();
            sloshRight.Position = new Vector3(
                   bounds.max.x,
                   UnityEngine.Random.Range(bounds.min.y, bounds.max.y),
                   z);
            sloshRight.Rotation = -30;
            AutoApplyKeys.Add(sloshRight);

            SpongeKeyframe done = new SpongeKeyframe();
            done.Position = Transform.parent.position;
            done.Rotation = 0;
            AutoApplyKeys.Add(done);
        }

        private void UpdateAutoApply()
        {
            // MoveTowards writes the rigidbody velocity, which is then zeroed so physics does not
            // move the sponge during the scrub.
            SpongeKeyframe key = AutoApplyKeys[CurrentAutoApplyKey];
            RotateTowards(key.Rotation, SMOOTH_TIME_AUTOAPPLY);
            MoveTowards(key.Position, SMOOTH_TIME_AUTOAPPLY);
            Rigidbody.velocity = Vector2.zero;

            float posDiffMag = ((Vector2)Transform.position - (Vector2)key.Position).sqrMagnitude;
            float angleDiff = Mathf.DeltaAngle(Rotation, key.Rotation);
            // A key is reached within 0.1 units and one degree. After the final key the sponge is
            // at the parent, so the throw that follows is short.
            if (posDiffMag < 0.01f && Mathf.Abs(angleDiff) < 1.0f)
            {
                CurrentAutoApplyKey++;
                if (CurrentAutoApplyKey >= AutoApplyKeys.Count)
                {
                    // Done!
                    State = BathSponge.BathSpongeState.ReturningToBucket;
                }
            }
        }
    }
}
