/*
 * Drives small per-frame effects: sink suds particles, soap bubbles that burst into particles, and
 * water drops that splash into particles. SinkSuds, SoapBubbleEmitter and WaterDropManager each
 * keep idle objects as children of a named pool transform. Each takes the last child out by
 * reparenting it under itself and sets the back-reference the object later uses to hand itself
 * back. Objects move themselves in Update: a constant gravity is added to Velocity, then Velocity
 * to position, per frame and not scaled by time. They return to their manager when off screen,
 * shrunk to zero, popped or hit.
 */
using UnityEngine;

/// <summary>
/// Grows from zero to a random size with a squash-and-stretch wobble, falls, and returns itself to
/// SinkSuds once its renderer is not visible.
/// </summary>
public class SinkSudParticle : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Set true only by SinkSuds.DripParticleFromDishSud and reset by OnEnable. A drip hangs still
    /// until it has finished growing (see ApplyGravity).
    /// </summary>
    public bool IsDrip { get; set; }

    public UnityEngine.Renderer Renderer {
        get {
            // Looks the component up once and caches it. The Renderer, Transform and pool
            // properties below use the same lazy caching.
            m_Renderer = m_Renderer ?? GetComponent<UnityEngine.Renderer>();
            return m_Renderer;
        }
    }

    public SinkSuds SinkSuds { get; set; }
    public float Scale { get; set; }
    /// <summary>
    /// Random 0.25 to 0.75 on enable; a drip overwrites it with the sud's scale.
    /// </summary>
    public float TargetScale { get; set; }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public UnityEngine.Vector3 Position {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public UnityEngine.Vector3 Velocity { get; set; }

    private void OnEnable ()
    {
        IsDrip = false;
        TargetScale = 0.25f + 0.5f * Random.value;
        Scale = 0.0f;

        // Applies the zero size to the transform at once rather than on the next Update.
        UpdateScale();
    }

    private void Update ()
    {
        // Scale is updated before gravity, so a drip starts falling on the same frame its Scale
        // snaps to TargetScale.
        UpdateScale();
        ApplyGravity();
        ApplyVelocity();
        CheckInvisible();
    }

    private void UpdateScale ()
    {
        // Closes 10% of the remaining gap each frame. From 0 toward 0.5 this gives 0.05, 0.095,
        // 0.1355, and after 38 frames the gap is about 0.009, so the next call snaps.
        float scaleDelta = TargetScale - Scale, scaleLerp = 0.1f;

        // Snapping makes the exact equality test in ApplyGravity reachable. A negative gap (target
        // below current) snaps at once.
        if (scaleDelta < 0.01f)
            Scale = TargetScale;
        else
            Scale += scaleLerp * scaleDelta;

        float vfxAmp = 0.1f, vfxDur = 0.25f;
        // The wobble period is 0.25 seconds of Time.time, while the growth above is per frame.
        float vfxTheta = 2.0f * Mathf.PI * Time.time / vfxDur;
        // scaleY is the reciprocal of scaleX, so width times height stays Scale squared while
        // scaleX swings between 0.9 and 1.1.
        float scaleX = 1.0f + vfxAmp * Mathf.Sin(vfxTheta), scaleY = 1.0f / scaleX;
        UnityEngine.Vector3 localScale = Scale * UnityEngine.Vector3.one;

        localScale.x *= scaleX;
        localScale.y *= scaleY;
        Transform.localScale = localScale;
    }

    private void ApplyGravity ()
    {
        // Non-drip particles always fall, at 0.25 per frame per frame. A splash launched at 8
        // upward therefore rises for 32 frames.
        if (!IsDrip || Scale == TargetScale)
            Velocity += 0.25f * UnityEngine.Vector3.down;
    }

    private void ApplyVelocity ()
    {
        Position += Velocity;
    }

    private void CheckInvisible ()
    {
        // Returns through the SinkSuds reference set by DepoolParticle.
        if (!Renderer.isVisible)
            SinkSuds.PoolParticle(this);
    }

    private UnityEngine.Renderer m_Renderer;
    private UnityEngine.Transform m_Transform;
}



public class SinkSuds : UnityEngine.MonoBehaviour
{
    public UnityEngine.Bounds Bounds {
        get { return Renderer.bounds; }
    }

    public UnityEngine.Transform ParticlePool {
        get {
            // Transform.Find returns null if no child named ParticlePool exists, and the ?? then
            // retries the lookup on each access.
            m_ParticlePool = m_ParticlePool ?? Transform.Find("ParticlePool");
            return m_ParticlePool;
        }
    }

    public UnityEngine.Renderer Renderer {
        get {
            m_Renderer = m_Renderer ?? GetComponent<UnityEngine.Renderer>();
            return m_Renderer;
        }
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public void CreateSplashForDish (Dish dish)
    {
        float splashSpacing = 10.0f;
        // One splash per 10 units of dish width, rounded. A 34-wide dish gives RoundToInt(3.4) =
        // 3, and a dish under 5 wide gives none.
        int splashCount = Mathf.RoundToInt(dish.Bounds.size.x / splashSpacing);
        // Each DepoolParticle call removes one pool child, so this cap keeps it from returning
        // null inside the loop.
        splashCount = Mathf.Min(splashCount, ParticlePool.childCount);

        // The post-increment test runs the body exactly splashCount times.
        for (int index = 0; index++ < splashCount;)
        {
            // z comes from the sink's own position, x is random across the dish's bounds, and y is
            // the dish's y.
            var position = Transform.position;
            position.x = Random.Range(dish.Bounds.min.x, dish.Bounds.max.x);
            position.y = dish.Position.y;

            // Upward speed of 4 to 8 units per frame, which SinkSudParticle's gravity then slows.
            var velocity = (4.0f + 4.0f * Random.value) * UnityEngine.Vector3.up;
            var particle = DepoolParticle();

            particle.Position = position;
            particle.Velocity = velocity;
        }
    }

    public void DripParticleFromDishSud (DishSud dishSud)
    {
        SinkSudParticle particle = DepoolParticle();

        // Checked because the pool may be empty; CreateSplashForDish caps its count instead.
        if (particle)
        {
            particle.IsDrip = true;
            // Puts the drip at the sud's bottom edge: its center moved down by half the height of
            // its bounds.
            particle.Position = dishSud.Transform.position + dishSud.Bounds.extents.y * UnityEngine.Vector3.down;
            particle.TargetScale = dishSud.Scale;
            particle.Velocity = UnityEngine.Vector3.zero;
        }
    }

    public void PoolParticle (SinkSudParticle particle)
    {
        // Pooling is only reparenting, so position, velocity and flags stay as they were until
        // reuse.
        particle.Transform.parent = ParticlePool;
    }

    public SinkSudParticle DepoolParticle ()
    {
        SinkSudParticle particle = null;

        if (ParticlePool.childCount > 0)
        {
            // Takes the last child, so the most recently pooled particle is reused first.
            particle = ParticlePool.GetChild(ParticlePool.childCount - 1).GetComponent<SinkSudParticle>();
            particle.SinkSuds = this;
            particle.Transform.parent = Transform;
        }
        return particle;
    }

    private UnityEngine.Transform m_ParticlePool;
    private UnityEngine.Renderer m_Renderer;
    private UnityEngine.Transform m_Transform;
}



/// <summary>
/// Rises from a point near the emitter, is pulled back toward the emitter's x, wobbles, and pops
/// after a random number of frames.
/// </summary>
public class SoapBubble : UnityEngine.MonoBehaviour
{
    public UnityEngine.Color Color {
        // Renderer.material gives this renderer its own material instance, so each bubble can hold
        // its own color.
        get { return Renderer.material.color; }
        set { Renderer.material.color = value; }
    }

    public SoapBubbleEmitter Emitter { get; set; }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public UnityEngine.Renderer Renderer {
        get {
            m_Renderer = m_Renderer ?? GetComponent<UnityEngine.Renderer>();
            return m_Renderer;
        }
    }

    public UnityEngine.Vector3 Position {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public UnityEngine.Vector3 Velocity { get; set; }

    private int RandomFramesBeforePop {
        // Random.Range with ints excludes the max, so this yields 60 to 119 frames.
        get { return 60 + Random.Range(0, 60); }
    }

    private UnityEngine.Vector3 RandomPosition {
        // Cosine of an angle in 0 to pi spans -1 to 1, so the bubble starts up to 5 units left or
        // right of the emitter.
        get { return Emitter.Transform.position + 5.0f * Mathf.Cos(Mathf.PI * Random.value) * UnityEngine.Vector3.right; }
    }

    private float RandomTargetScale {
        // 0.4 to 1.0; never zero, so UpdateVelocity can divide by it.
        get { return 0.4f + 0.6f * Random.value; }
    }

    private int FramesBeforePop { get; set; }
    private float TargetScale { get; set; }
    private float Scale { get; set; }

    private void OnEnable ()
    {
        FramesBeforePop = RandomFramesBeforePop;
        TargetScale = RandomTargetScale;
        // RandomPosition reads Emitter, so Emitter must be set before this runs.
        Position = RandomPosition;
        Velocity = UnityEngine.Vector3.zero;
        Scale = 0.0f;

        UpdateScale();
    }

    private void Update ()
    {
        UpdateScale();
        UpdateVelocity();
        UpdatePosition();
        UpdatePop();
    }

    private void UpdateScale ()
    {
        // Same easing and snap as SinkSudParticle, but closing 20% of the gap per frame.
        float scaleDelta = TargetScale - Scale, scaleLerp = 0.2f;

        if (scaleDelta < 0.01f)
            Scale = TargetScale;
        else
            Scale += scaleLerp * scaleDelta;

        float vfxAmp = 0.07f, vfxDur = 40.0f;
        // The phase comes from the pop countdown, so the wobble period is 40 frames, tied to
        // frames rather than time.
        float vfxTheta = 2.0f * Mathf.PI * FramesBeforePop / vfxDur;
        float scaleX = 1.0f + vfxAmp * Mathf.Sin(vfxTheta), scaleY = 1.0f / scaleX;
        UnityEngine.Vector3 localScale = Scale * UnityEngine.Vector3.one;

        localScale.x *= scaleX;
        localScale.y *= scaleY;
        Transform.localScale = localScale;
    }

    private void UpdateVelocity ()
    {
        UnityEngine.Vector3 idlingVelocity = 0.01f * UnityEngine.Vector3.up;
        UnityEngine.Vector3 position = Emitter.Transform.position;
        // Pull proportional to the distance from the emitter's x and weaker while still growing. 5
        // units left at full size adds 0.002 * 5 = 0.01 rightward per frame. Nothing here damps
        // Velocity.
        UnityEngine.Vector3 horizontalVelocity = (position.x - Position.x) * UnityEngine.Vector3.right;
        UnityEngine.Vector3 seekingVelocity = (0.002f * Scale / TargetScale) * horizontalVelocity;

        Velocity += idlingVelocity + seekingVelocity;
    }

    private void UpdatePosition ()
    {
        Position += Velocity;
    }

    private void UpdatePop ()
    {
        // Decrements before testing, so a count of 60 pops on the 60th Update.
        if (--FramesBeforePop < 1)
            Emitter.OnBubblePop(this);
    }

    private UnityEngine.Transform m_Transform;
    private UnityEngine.Renderer m_Renderer;
}



/// <summary>
/// Spawns a bubble every IntervalInFrames frames from BubblePool. When a bubble pops, it scatters
/// up to 8 particles from ParticlePool in the bubble's color.
/// </summary>
public class SoapBubbleEmitter : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Color given to each bubble as it leaves the pool.
    /// </summary>
    public UnityEngine.Color Color;
    public int IntervalInFrames;

    public UnityEngine.Transform BubblePool {
        get {
            m_BubblePool = m_BubblePool ?? Transform.Find("BubblePool");
            return m_BubblePool;
        }
    }

    public UnityEngine.Transform ParticlePool {
        get {
            m_ParticlePool = m_ParticlePool ?? Transform.Find("ParticlePool");
            return m_ParticlePool;
        }
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public void OnBubblePop (SoapBubble bubble)
    {
        // The burst reads the bubble's position, radius and color before the bubble goes back to
        // the pool.
        BurstBubble(bubble);
        PoolBubble(bubble);
    }

    public void OnParticleDone (SoapBubbleParticle particle)
    {
        PoolParticle(particle);
    }

    private int FramesBeforeSpawn { get; set; }

    private void Start ()
    {
        // The int max is exclusive, so the first spawn comes after 1 to IntervalInFrames - 1
        // frames.
        FramesBeforeSpawn = Random.Range(1, IntervalInFrames);
    }

    private void Update ()
    {
        SpawnBubbles();
    }

    private void SpawnBubbles()
    {
        // If the pool is empty, DepoolBubble returns null and nothing spawns, but the timer still
        // restarts.
        if (--FramesBeforeSpawn < 1)
        {
            DepoolBubble();
            FramesBeforeSpawn = IntervalInFrames;
        }
    }

    private void BurstBubble(SoapBubble bubble)
    {
        // Half the bubble's rendered width serves as its radius.
        float bubbleRadius = bubble.Renderer.bounds.extents.x;
        UnityEngine.Vector3 center = bubble.Position;
        // The cap by pool size keeps DepoolParticle from returning null inside the loop.
        int particleCount = Mathf.Min(8, ParticlePool.childCount);

        for (int index = 0; index < particleCount; index++)
        {
            float rayLength = bubbleRadius * 0.5f * (1.0f + Random.value);
            // Even slots around the circle, each jittered by up to a quarter slot. With 8
            // particles, index 2 lands between 90 and 101.25 degrees.
            float angle = (index + 0.25f * Random.value) * 360.0f / (1.0f * particleCount);
            // Rotates a rightward ray about z; its length is between half and all of the radius.
            var rayDirection = UnityEngine.Quaternion.Euler(angle * UnityEngine.Vector3.forward) * (rayLength * UnityEngine.Vector3.right);
            var particle = DepoolParticle();

            particle.Color = bubble.Color;
            particle.Position = center + rayDirection;
            // Each particle starts on its ray and moves outward by a fifth of the ray's length per
            // frame, before gravity.
            particle.Velocity = 0.2f * rayDirection;
        }
    }

    private SoapBubble DepoolBubble()
    {
        SoapBubble bubble = null;

        if (BubblePool.childCount > 0)
        {
            bubble = BubblePool.GetChild(BubblePool.childCount - 1).GetComponent<SoapBubble>();
            bubble.Color = Color;
            bubble.Emitter = this;
            bubble.Transform.parent = Transform;
        }
        return bubble;
    }

    private void PoolBubble (SoapBubble bubble)
    {
        bubble.Transform.parent = BubblePool;
    }

    private SoapBubbleParticle DepoolParticle()
    {
        SoapBubbleParticle particle = null;

        if (ParticlePool.childCount > 0)
        {
            particle = ParticlePool.GetChild(ParticlePool.childCount - 1).GetComponent<SoapBubbleParticle>();
            particle.Emitter = this;
            particle.Transform.parent = Transform;
        }
        return particle;
    }

    private void PoolParticle (SoapBubbleParticle particle)
    {
        particle.Transform.parent = ParticlePool;
    }



    private UnityEngine.Transform m_BubblePool;
    private UnityEngine.Transform m_ParticlePool;
    private UnityEngine.Transform m_Transform;
}



/// <summary>
/// A burst fragment that falls and shrinks by 0.005 per frame. It goes back to the emitter at zero
/// size or when off screen.
/// </summary>
public class SoapBubbleParticle : UnityEngine.MonoBehaviour
{
    public UnityEngine.Color Color {
        get { return Renderer.material.color; }
        set { Renderer.material.color = value; }
    }

    public SoapBubbleEmitter Emitter { get; set; }

    public UnityEngine.Renderer Renderer {
        get {
            m_Renderer = m_Renderer ?? GetComponent<UnityEngine.Renderer>();
            return m_Renderer;
        }
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public UnityEngine.Vector3 Position {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public UnityEngine.Vector3 Velocity { get; set; }

    public float Scale {
        get { return Transform.localScale.x; }
        // The clamp makes Shrink's subtraction land exactly on 0.0 instead of going negative, so
        // its equality test fires.
        set { Transform.localScale = Mathf.Max(0.0f, value) * UnityEngine.Vector3.one; }
    }

    private void OnEnable ()
    {
        // A start of 0.1 to 0.15 gives 20 to 30 frames of shrinking.
        Scale = 0.1f + 0.05f * Random.value;
    }

    private void Update ()
    {
        ApplyGravity();
        ApplyVelocity();
        Shrink();
    }

    private void ApplyGravity ()
    {
        Velocity += 0.2f * UnityEngine.Vector3.down;
    }

    private void ApplyVelocity ()
    {
        Position += Velocity;
    }

    private void Shrink ()
    {
        Scale -= 0.005f;
        if (Scale == 0.0f || !Renderer.isVisible)
            Emitter.OnParticleDone(this);
    }

    private UnityEngine.Renderer m_Renderer;
    private UnityEngine.Transform m_Transform;
}



/// <summary>
/// Falls, eases up to a random size, leans along its horizontal motion, and each frame probes a
/// circle below it for suds and dishwasher colliders.
/// </summary>
public class WaterDrop : UnityEngine.MonoBehaviour
{
    public WaterDropManager Manager { get; set; }

    public UnityEngine.Renderer Renderer {
        get {
            m_Renderer = m_Renderer ?? GetComponent<UnityEngine.Renderer>();
            return m_Renderer;
        }
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public float TargetScale { get; private set; }

    public UnityEngine.Vector3 Position {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public float Scale {
        get { return Transform.localScale.x; }
        // Uniform scale with no clamp, unlike the particles.
        set { Transform.localScale = value * UnityEngine.Vector3.one; }
    }

    public UnityEngine.Vector3 Velocity { get; set; }

    private void OnEnable ()
    {
        TargetScale = 0.6f + 0.3f * Random.value;
        Scale = 0.0f;
    }

    private void Update ()
    {
        ApplyGravity();
        ApplyVelocity();
        UpdateRotation();
        UpdateScale();
        // Collision handling runs before the visibility check.
        DetectCollisions();
        CheckVisible();
    }

    private void ApplyGravity ()
    {
        Velocity += 0.2f * UnityEngine.Vector3.down;
    }

    private void ApplyVelocity ()
    {
        Position += Velocity;
    }

    private void UpdateRotation ()
    {
        // Angle from vertical toward the horizontal velocity. Using |y| keeps it within -90 to 90
        // degrees whether rising or falling; velocity (1, -1) gives 45 degrees.
        float angle = Mathf.Atan2(Velocity.x, Mathf.Abs(Velocity.y));
        float eulerZ = angle * Mathf.Rad2Deg;

        Transform.eulerAngles = eulerZ * UnityEngine.Vector3.forward;
    }

    private void UpdateScale ()
    {
        // Closes 30% of the gap per frame with no snap. From 0 toward 0.8 it gives 0.24, 0.408,
        // 0.5256.
        Scale += 0.3f * (TargetScale - Scale);
    }

    private void DetectCollisions ()
    {
        // The probe point is 5 units down in local space, so it follows the drop's rotation and
        // scale. Its radius grows from zero along with Scale.
        var collisionPoint = Transform.TransformPoint(5.0f * UnityEngine.Vector3.down);
        var collisionRadius = 9.0f * Scale;
        var nearbyColliders = UnityEngine.Physics2D.OverlapCircleAll(collisionPoint, collisionRadius);

        // Remaining colliders are skipped once a hit has left the GameObject inactive in the
        // hierarchy.
        foreach (var collider in nearbyColliders)
            if (gameObject.activeInHierarchy)
                HandleCollision(collider);
    }

    protected virtual void HandleCollision (UnityEngine.Collider2D collider)
    {
        // A DishSud wins over a DishWasherReference on the same collider; other colliders are
        // ignored. Virtual so subclasses can change the handling.
        var dishSud = collider.GetComponent<DishSud>();

        if (dishSud)
        {
            OnHitSoapSud(dishSud);
            return;
        }

        var reference = collider.GetComponent<DishWasherReference>();

        if (reference)
        {
            OnHitDishWasher(reference.DishWasher, collider);
            return;
        }
    }

    private void OnHitSoapSud (DishSud sud)
    {
        // The splash reads the drop's position and velocity, so it comes before the drop is
        // returned.
        sud.Disolve();
        Manager.CreateSplashForWaterDrop(this);
        Manager.ReplaceWaterDrop(this);
    }

    private void OnHitDishWasher (DishWasher dishWasher, UnityEngine.Collider2D collider)
    {
        // Every hit on a DishWasherReference collider reaches the dishwasher, but the drop
        // splashes and is recycled only on the dishwasher's CurrentCollider.
        dishWasher.ReactToWaterDrop(this);
        if (collider == dishWasher.CurrentCollider)
        {
            Manager.CreateSplashForWaterDrop(this);
            Manager.ReplaceWaterDrop(this);
        }
    }

    private void CheckVisible ()
    {
        if (!Renderer.isVisible)
            Manager.ReplaceWaterDrop(this);
    }

    private UnityEngine.Renderer m_Renderer;
    private UnityEngine.Transform m_Transform;
}



/// <summary>
/// Holds pooled drops and splash particles. SpawnWaterDrop takes a drop from DropPool, and drops
/// call back here to splash and to return themselves.
/// </summary>
public class WaterDropManager : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// Color given to every splash particle.
    /// </summary>
    public UnityEngine.Color SplashColor;

    public void CreateSplashForWaterDrop (WaterDrop drop)
    {
        float dropRadius = drop.Renderer.bounds.extents.x;
        UnityEngine.Vector3 center = drop.Position;
        // Up to 3 particles, capped by what the pool holds.
        int particleCount = Mathf.Min(3, ParticlePool.childCount);

        for (int index = 0; index < particleCount; index++)
        {
            float rayLength = dropRadius * 0.5f * (1.0f + Random.value);
            // Three 120-degree slots, each jittered by up to 30 degrees.
            float angle = (index + 0.25f * Random.value) * 360.0f / (1.0f * particleCount);
            var rayDirection = UnityEngine.Quaternion.Euler(angle * UnityEngine.Vector3.forward) * (rayLength * UnityEngine.Vector3.right);
            var particle = DepoolParticle();

            particle.Color = SplashColor;
            particle.Position = center + rayDirection;
            // The splash adds a fifth of the drop's velocity to a fifth of the outward ray.
            particle.Velocity = 0.2f * (rayDirection + drop.Velocity);
        }
    }

    public void ReplaceParticle (WaterDropParticle particle)
    {
        PoolParticle(particle);
    }

    public void SpawnWaterDrop (UnityEngine.Vector3 position, UnityEngine.Vector3 velocity)
    {
        WaterDrop drop = DepoolWaterDrop();

        // No drop spawns when DropPool is empty.
        if (drop)
        {
            drop.Position = position;
            drop.Velocity = velocity;
        }
    }

    public void ReplaceWaterDrop (WaterDrop drop)
    {
        PoolWaterDrop(drop);
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    private UnityEngine.Transform DropPool {
        get {
            m_DropPool = m_DropPool ?? Transform.Find("DropPool");
            return m_DropPool;
        }
    }

    private UnityEngine.Transform ParticlePool {
        get {
            m_ParticlePool = m_ParticlePool ?? Transform.Find("ParticlePool");
            return m_ParticlePool;
        }
    }

    private WaterDrop DepoolWaterDrop ()
    {
        WaterDrop drop = null;

        if (DropPool.childCount > 0)
        {
            // Takes the last child, so the most recently pooled drop is reused first.
            drop = DropPool.GetChild(DropPool.childCount - 1).GetComponent<WaterDrop>();
            drop.Transform.parent = Transform;
            drop.Manager = this;
        }
        return drop;
    }

    private void PoolWaterDrop (WaterDrop drop)
    {
        drop.Transform.parent = DropPool;
    }

    private WaterDropParticle DepoolParticle ()
    {
        WaterDropParticle particle = null;

        if (ParticlePool.childCount > 0)
        {
            particle = ParticlePool.GetChild(ParticlePool.childCount - 1).GetComponent<WaterDropParticle>();
            particle.Transform.parent = Transform;
            particle.Manager = this;
        }
        return particle;
    }

    private void PoolParticle (WaterDropParticle particle)
    {
        particle.Transform.parent = ParticlePool;
    }

    private UnityEngine.Transform m_DropPool;
    private UnityEngine.Transform m_ParticlePool;
    private UnityEngine.Transform m_Transform;
}



/// <summary>
/// Falls and shrinks like SoapBubbleParticle but with stronger gravity, and returns through
/// WaterDropManager.ReplaceParticle.
/// </summary>
public class WaterDropParticle : UnityEngine.MonoBehaviour
{
    public UnityEngine.Color Color {
        get { return Renderer.material.color; }
        set { Renderer.material.color = value; }
    }

    public WaterDropManager Manager { get; set; }

    public UnityEngine.Renderer Renderer {
        get {
            m_Renderer = m_Renderer ?? GetComponent<UnityEngine.Renderer>();
            return m_Renderer;
        }
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public UnityEngine.Vector3 Position {
        get { return Transform.position; }
        set { Transform.position = value; }
    }

    public UnityEngine.Vector3 Velocity { get; set; }

    public float Scale {
        get { return Transform.localScale.x; }
        set { Transform.localScale = Mathf.Max(0.0f, value) * UnityEngine.Vector3.one; }
    }

    private void OnEnable ()
    {
        Scale = 0.1f + 0.05f * Random.value;
    }

    private void Update ()
    {
        ApplyGravity();
        ApplyVelocity();
        Shrink();
    }

    private void ApplyGravity ()
    {
        // 0.3 downward per frame per frame, more than SoapBubbleParticle's 0.2.
        Velocity += 0.3f * UnityEngine.Vector3.down;
    }

    private void ApplyVelocity ()
    {
        Position += Velocity;
    }

    private void Shrink ()
    {
        Scale -= 0.005f;
        // The clamp in the Scale setter makes the exact 0.0 test reachable. A start of 0.1 to 0.15
        // gives 20 to 30 frames.
        if (Scale == 0.0f || !Renderer.isVisible)
            Manager.ReplaceParticle(this);
    }

    private UnityEngine.Renderer m_Renderer;
    private UnityEngine.Transform m_Transform;
}
