// The activities' shared item: grabbed through its own TouchArea, dragged on a spring, dropped onto the table, stashed when it leaves the screen.
using SagoApp;
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

// ========================================================================== //

public class ActivityItem : MonoBehaviour
{
    // State: 0 hidden (stashed), then these; subclasses add their own from 3.
    public const int STATE_FREE = 1;
    /// <summary>
    /// This shares the value of STATE_FREE, so a test against either name matches the same state.
    /// </summary>
    public const int STATE_FLOAT = 1;
    public const int STATE_GRABBED = 2;

    // The same values under the names the dressup files use.
    public static class States
    {
        public const int InStash = 0;
        public const int Queued = 1;
        public const int Grabbed = 2;
    }

    /// <summary>
    /// Filled lazily from the children by SoundSet. If none is found it stays empty, and PlaySound
    /// then plays nothing.
    /// </summary>
    protected SoundSet m_SoundSet;

    private ActivityItemController m_ItemController;
    private ActivityItemTable m_Table;
    private TouchArea m_TouchArea;
    private Transform m_Transform;
    private Renderer m_Renderer;
    private BounceScaleBehaviour m_BounceScale;
    private SquishOnLandBehaviour m_SquishOnLand;

// -------------------------------------------------------------------------- //

    public int State { get; protected set; }

    public Touch Touch { get; protected set; }

    public Vector3 Velocity { get; protected set; }

    public Vector3 LocalGrabPoint { get; protected set; }

    // RestDepth: the depth the item had before it was grabbed.
    internal float RestDepth { get; private set; }

    /// <summary>
    /// This is the fraction of the finger-to-grab-point gap moved per frame: with 0.2, a gap of 10
    /// units gives a velocity of 2 per frame.
    /// </summary>
    protected float DragResponse { get; set; } = 0.2f;

    protected float Friction { get; set; } = 0.1f;

    /// <summary>
    /// Added to the downward velocity once per frame, with no deltaTime, so all motion here is in
    /// units per frame.
    /// </summary>
    protected float Gravity { get; set; } = 0.5f;

    protected float SquishMaxAmp { get; set; } = 40f;

    protected float SquishMaxSpeed { get; set; } = 30f;

    protected float TableClearance { get; set; } = 40f;

    public Vector3 Position
    {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    /// <summary>
    /// Stored in local space, so the point under the finger follows the item as it moves and
    /// scales.
    /// </summary>
    protected Vector3 GrabPoint
    {
        get { return Transform.TransformPoint(LocalGrabPoint); }
        set { LocalGrabPoint = Transform.InverseTransformPoint(value); }
    }

    public virtual Bounds Bounds
    {
        get { return TouchArea.Bounds; }
    }

    public virtual Bounds LocalBounds
    {
        get { return TouchArea.LocalBounds; }
    }

    protected Vector3 Bottom
    {
        get
        {
            Bounds bounds = Bounds;
            return bounds.center + bounds.extents.y * Vector3.down;
        }
    }

    protected virtual Vector3 Floor
    {
        get { return ItemController.Floor(this); }
    }

    /// <summary>
    /// A negative y means the item's bottom edge is below its floor.
    /// </summary>
    protected Vector3 DeltaFloor
    {
        get { return Bottom - Floor; }
    }

    // RestPositionOnTable: the table's place (the ActivityItemTable, else the item controller).
    protected Vector3 RestPositionOnTable
    {
        get
        {
            m_Table = m_Table ?? FindObjectOfType<ActivityItemTable>();
            // The table is searched for only while none has been found. With no table, the item
            // controller's position is used.
            return m_Table ? m_Table.transform.position : ItemController.Transform.position;
        }
    }

    public virtual float RestHeightOnTable
    {
        get { return RestPositionOnTable.y; }
    }

    /// <summary>
    /// Only the left, right and bottom edges count, so an item thrown above the top of the screen
    /// still counts as on screen.
    /// </summary>
    protected bool IsOnOrAboveScreen
    {
        get
        {
            Vector3 min = ScreenToWorldPoint(Vector2.zero);
            Vector3 max = ScreenToWorldPoint(new Vector2(Screen.width, Screen.height));
            Vector3 position = Position;
            return position.x > min.x && position.x < max.x && position.y > min.y;
        }
    }

    protected bool IsBelowScreen
    {
        get { return Position.y < ScreenToWorldPoint(Vector2.zero).y; }
    }

    public bool IsBouncingOrSquishing
    {
        get { return BounceScale.enabled || SquishOnLand.enabled; }
    }

    public ActivityItemController ItemController
    {
        get
        {
            m_ItemController = m_ItemController ?? GetComponentInParent<ActivityItemController>();
            return m_ItemController;
        }
    }

    public SoundSet SoundSet
    {
        get
        {
            m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>();
            return m_SoundSet;
        }
    }

    public Transform Transform
    {
        get
        {
            m_Transform = m_Transform ?? GetComponent<Transform>();
            return m_Transform;
        }
    }

    public Renderer Renderer
    {
        get
        {
            m_Renderer = m_Renderer ?? GetComponentInChildren<Renderer>();
            return m_Renderer;
        }
    }

    public TouchArea TouchArea
    {
        get
        {
            // The TouchArea is created on first access together with an observer that routes
            // touch-downs to OnTouchDown. Awake reads this property, so every item gets its
            // TouchArea at startup.
            if (!m_TouchArea)
            {
                m_TouchArea = gameObject.AddComponent<TouchArea>();
                m_TouchArea.Camera = Camera.main;
                m_TouchArea.UseRendererBounds = true;
                TouchAreaObserver observer = gameObject.AddComponent<TouchAreaObserver>();
                observer.TouchDownDelegate = OnTouchDown;
            }
            return m_TouchArea;
        }
    }

    protected BounceScaleBehaviour BounceScale
    {
        get
        {
            if (!m_BounceScale)
            {
                // Created disabled on first use. Reading IsBouncingOrSquishing also creates both
                // behaviours.
                m_BounceScale = gameObject.AddComponent<BounceScaleBehaviour>();
                m_BounceScale.AmplitudeInPercent = 15f;
                m_BounceScale.DurationInFrames = 30;
                m_BounceScale.Damping = 0.3f;
                m_BounceScale.Strength = 0.2f;
                m_BounceScale.enabled = false;
            }
            return m_BounceScale;
        }
    }

    protected SquishOnLandBehaviour SquishOnLand
    {
        get
        {
            if (!m_SquishOnLand)
            {
                m_SquishOnLand = gameObject.AddComponent<SquishOnLandBehaviour>();
                m_SquishOnLand.Damping = 0.2f;
                m_SquishOnLand.DurationInFrames = 40;
                m_SquishOnLand.Strength = 0.05f;
                // The squish pivot is the bottom centre of the local bounds at the moment the
                // behaviour is created.
                m_SquishOnLand.LocalBottom = LocalBounds.center + LocalBounds.extents.y * Vector3.down;
                m_SquishOnLand.enabled = false;
            }
            return m_SquishOnLand;
        }
    }

// -------------------------------------------------------------------------- //

    protected virtual void Awake()
    {
        // The item joins AllItems before touch priorities are recomputed, and its starting z
        // becomes the first RestDepth.
        TouchArea.enabled = true;
        ItemController.AllItems.Add(this);
        ItemController.UpdateItemTouchPriorities();
        RestDepth = Position.z;
    }

    protected virtual void Update()
    {
        // Each step acts only in its own state. An item released in UpdateGrabbed becomes free and
        // can be stashed by UpdateInvisible on the same frame, but it starts falling next frame.
        UpdateFree();
        UpdateGrabbed();
        UpdateInvisible();
    }

    protected virtual void Reset()
    {
    }

// -------------------------------------------------------------------------- //

    public virtual void Reveal()
    {
        // Position is left as it was; only the state and motion are reset.
        gameObject.SetActive(true);
        Touch = null;
        State = STATE_FREE;
        Velocity = Vector3.zero;
    }

    public virtual void Stash()
    {
        Touch = null;
        State = States.InStash;
        Velocity = Vector3.zero;
        gameObject.SetActive(false);
    }

    private void OnTouchDown(TouchArea touchArea, Touch touch)
    {
        // A stashed item or one already held ignores new touch-downs, so a second finger cannot
        // take it over.
        if (State != States.InStash && State != STATE_GRABBED)
        {
            Grab(touch);
        }
    }

    protected virtual void Grab(Touch touch)
    {
        if (Touch == null)
        {
            // Touch is empty after Release, Stash and Reveal, so RestDepth records the z the item
            // had just before this grab.
            RestDepth = Position.z;
        }
        Touch = touch;
        State = STATE_GRABBED;
        GrabPoint = TouchToWorldPoint(touch);
        TriggerBounceScale();
        PlaySound("Grab");
        ItemController.OnItemGrabbed(this);
    }

    protected virtual void Release()
    {
        // Depth is restored before the toss so DeltaFloor is measured at rest depth. The
        // controller is told last, once the state is already free.
        RestoreDepth();
        TossOntoTableIfBelow(TableClearance);
        Touch = null;
        State = STATE_FREE;
        ItemController.OnItemReleased(this);
    }

    protected void RestoreDepth()
    {
        ItemController.RestoreItemToRestDepth(this);
    }

    protected void RestoreItemToRestDepth()
    {
        ItemController.RestoreItemToRestDepth(this);
    }

    protected void OnItemReleased()
    {
        ItemController.OnItemReleased(this);
    }

// -------------------------------------------------------------------------- //

    protected virtual void UpdateFree()
    {
        if (State == STATE_FREE)
        {
            // Starting at rest with Gravity 0.5, the downward speed after three frames is 1.5 and
            // the item has fallen 0.5 + 1 + 1.5 = 3 units.
            Velocity += Gravity * Vector3.down;
            ApplyVelocity();
            ApplyFloor();
        }
    }

    protected virtual void UpdateGrabbed()
    {
        if (State == STATE_GRABBED)
        {
            // The held touch is checked every frame, and an ended or cancelled touch releases the
            // item.
            if (Touch.IsCancelledOrEnded)
            {
                Release();
            }
            else
            {
                ApplyDragForce();
                ApplyVelocity();
            }
        }
    }

    protected virtual void UpdateInvisible()
    {
        // Stashing needs all three conditions: the item is free, no camera renders it, and it has
        // left through a side or the bottom.
        if (State == STATE_FREE && !Renderer.isVisible && !IsOnOrAboveScreen)
        {
            Stash();
            ItemController.OnItemExitScreen(this);
        }
    }

    protected virtual void ApplyDragForce()
    {
        // Velocity is rebuilt each frame from the gap rather than accumulated. Zeroing z keeps the
        // item at its current depth while dragged.
        Vector3 velocity = DragResponse * (TouchToWorldPoint(Touch) - GrabPoint);
        velocity.z = 0f;
        Velocity = velocity;
    }

    protected void ApplyVelocity()
    {
        Position += Velocity;
    }

    protected void ApplyFriction()
    {
        // With Friction 0.1, x speed is multiplied by 0.9 each frame while y and z are kept.
        Velocity = Vector3.Scale(Velocity, (1f - Friction) * Vector3.right + Vector3.up + Vector3.forward);
    }

    // ApplyFloor: an item falling through the table stops on it, slides with friction and lands.
    protected virtual void ApplyFloor()
    {
        if (Velocity.y <= 0f && DeltaFloor.y < 0f)
        {
            Vector3 velocity = Velocity;
            // This lifts the item by exactly the amount it sank, so its bottom sits on the floor,
            // and vertical speed is then cleared.
            Position -= DeltaFloor.y * Vector3.up;
            Velocity = Vector3.Scale(Velocity, Vector3.right + Vector3.forward);
            ApplyFriction();
            // A resting item gains -0.5 each frame from Gravity, which is not below -Gravity, so
            // landing effects fire only after a real fall.
            if (velocity.y < -Gravity)
            {
                OnHitTable(velocity);
            }
        }
    }

    protected virtual void OnHitTable(Vector3 velocity)
    {
        TriggerSquishOnLand(velocity);
        PlaySound("Land");
    }

    protected virtual void TriggerBounceScale()
    {
        BounceScale.Trigger();
    }

    protected virtual void TriggerSquishOnLand(Vector3 velocity)
    {
        // The amplitude scales with impact speed: a fall at 15 gives 40 × 15 / 30 = 20 percent,
        // and speeds of 30 or more stay capped at 40.
        SquishOnLand.AmplitudeInPercent = Mathf.Min(SquishMaxAmp * Mathf.Abs(velocity.y) / SquishMaxSpeed, SquishMaxAmp);
        SquishOnLand.Trigger();
    }

    // TossOntoTable: up to the clearance above the table and down onto it, sliding the distance meanwhile.
    protected void TossOntoTable(float clearance, float slide)
    {
        // The rise brings the bottom up to the clearance above the floor. For example, a bottom 10
        // below with clearance 40 gives a rise of 50, and an item already higher than the
        // clearance gets no upward speed.
        float rise = Mathf.Max(clearance - DeltaFloor.y, 0f);
        float vy = Mathf.Sqrt(2f * Gravity * rise);
        // The total time is the climb plus a fall from the clearance. With Gravity 0.5 and a rise
        // of 50: vy ≈ 7.07, so about 14.1 frames up, then sqrt(160) ≈ 12.6 frames down; a slide is
        // spread over about 26.8 frames.
        float time = vy / Gravity + Mathf.Sqrt(2f * clearance / Gravity);
        Velocity = new Vector3(slide / time, vy, 0f);
    }

    protected void TossOntoTableIfBelow(float clearance)
    {
        // Only an item released below its floor is tossed. Others simply fall under gravity.
        if (DeltaFloor.y < 0f)
        {
            TossOntoTable(clearance, 0f);
        }
    }

// -------------------------------------------------------------------------- //

    protected void PlaySound(string key)
    {
        // Without a SoundSet nothing plays.
        if (SoundSet)
        {
            SoundSet.Play(key);
        }
    }

    protected void PlaySound(string key, float delay)
    {
        if (SoundSet)
        {
            SoundSet.PlayDelayed(key, delay);
        }
    }

    protected Vector3 ScreenToWorldPoint(Vector2 screenPoint)
    {
        Camera camera = TouchArea.Camera;
        // The z offset places the result on the item's own depth plane, so touches map to the
        // plane the item moves in.
        return camera.ScreenToWorldPoint((Vector3)screenPoint + (Position.z - camera.transform.position.z) * Vector3.forward);
    }

    protected Vector3 TouchToWorldPoint(Touch touch)
    {
        return ScreenToWorldPoint(touch.Position);
    }
}
