using UnityEngine;

public class SinkSudParticle : UnityEngine.MonoBehaviour
{
    public bool IsDrip { get; set; }

    public UnityEngine.Renderer Renderer {
        get {
            m_Renderer = m_Renderer ?? GetComponent<UnityEngine.Renderer>();
            return m_Renderer;
        }
    }

    public SinkSuds SinkSuds { get; set; }
    public float Scale { get; set; }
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

        UpdateScale();
    }

    private void Update ()
    {
        UpdateScale();
        ApplyGravity();
        ApplyVelocity();
        CheckInvisible();
    }

    private void UpdateScale ()
    {
        float scaleDelta = (float)(TargetScale - Scale), vangLerp = 0.1f;

        if (scaleDelta < 0.01f)
            Scale = TargetScale;
        else
            Scale += vangLerp * scaleDelta;

        float vfxAmp = 0.1f, vfxDur = 0.25f;
        float vfxTheta = 2.0f * (float)Mathf.PI * Time.time / vfxDur;
        float scaleX = 1.0f + vfxAmp * Mathf.Sin(vfxTheta), scaleY = 1.0f / scaleX;
        UnityEngine.Vector3 localScale = (float)Scale * UnityEngine.Vector3.one;

        localScale.x *= scaleX;
        localScale.y *= scaleY;
        Transform.localScale = localScale;
    }

    private void ApplyGravity ()
    {
        if (!IsDrip || Scale == TargetScale)
            Velocity += 0.25f * UnityEngine.Vector3.down;
    }

    private void ApplyVelocity ()
    {
        Position += Velocity;
    }

    private void CheckInvisible ()
    {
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
        int splashCount = Mathf.RoundToInt(dish.Bounds.size.x / splashSpacing);
        splashCount = Mathf.Min(splashCount, ParticlePool.childCount);

        for (int index = 0; index++ < splashCount;)
        {
            var position = Transform.position;
            position.x = Random.Range(dish.Bounds.min.x, dish.Bounds.max.x);
            position.y = dish.Position.y;

            var velocity = (4.0f + 4.0f * Random.value) * UnityEngine.Vector3.up;
            var particle = DepoolParticle();

            particle.Position = position;
            particle.Velocity = velocity;
        }
    }

    public void DripParticleFromDishSud (DishSud dishSud)
    {
        SinkSudParticle particle = DepoolParticle();

        if (particle)
        {
            particle.IsDrip = true;
            particle.Position = dishSud.Transform.position + dishSud.Bounds.extents.y * UnityEngine.Vector3.down;
            particle.TargetScale = dishSud.Scale;
            particle.Velocity = UnityEngine.Vector3.zero;
        }
    }

    public void PoolParticle (SinkSudParticle particle)
    {
        particle.Transform.parent = ParticlePool;
    }

    public SinkSudParticle DepoolParticle ()
    {
        SinkSudParticle particle = null;

        if (ParticlePool.childCount > 0)
        {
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



public class SoapBubble : UnityEngine.MonoBehaviour
{
    public UnityEngine.Color Color {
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
        get { return 60 + Random.Range(0, 60); }
    }

    private UnityEngine.Vector3 RandomPosition {
        get { return Emitter.Transform.position + 5.0f * Mathf.Cos((float)Mathf.PI * Random.value) * UnityEngine.Vector3.right; }
    }

    private float RandomTargetScale {
        get { return 0.4f + 0.6f * Random.value; }
    }

    private int FramesBeforePop { get; set; }
    private float TargetScale { get; set; }
    private float Scale { get; set; }

    private void OnEnable ()
    {
        FramesBeforePop = RandomFramesBeforePop;
        TargetScale = RandomTargetScale;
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
        float scaleDelta = TargetScale - Scale, vangLerp = 0.2f;

        if (scaleDelta < 0.01f)
            Scale = TargetScale;
        else
            Scale += vangLerp * scaleDelta;

        float vfxAmp = 0.07f, vfxDur = 40.0f;
        float vfxTheta = 2.0f * (float)Mathf.PI * (float)FramesBeforePop / vfxDur;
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
        if (--FramesBeforePop < 1)
            Emitter.OnBubblePop(this);
    }

    private UnityEngine.Transform m_Transform;
    private UnityEngine.Renderer m_Renderer;
}



public class SoapBubbleEmitter : UnityEngine.MonoBehaviour
{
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
        FramesBeforeSpawn = Random.Range(1, IntervalInFrames);
    }

    private void Update ()
    {
        SpawnBubbles();
    }

    private void SpawnBubbles()
    {
        if (--FramesBeforeSpawn < 1)
        {
            DepoolBubble();
            FramesBeforeSpawn = IntervalInFrames;
        }
    }

    private void BurstBubble(SoapBubble bubble)
    {
        float bubbleRadius = bubble.Renderer.bounds.extents.x;
        UnityEngine.Vector3 center = bubble.Position;
        int particleCount = Mathf.Min(8, ParticlePool.childCount);

        for (int index = 0; index < particleCount; index++)
        {
            float rayLength = bubbleRadius * 0.5f * (1.0f + Random.value);
            float angle = (index + 0.25f * Random.value) * 360.0f / (1.0f * particleCount);
            var rayDirection = UnityEngine.Quaternion.Euler(angle * UnityEngine.Vector3.forward) * (rayLength * UnityEngine.Vector3.right);
            var particle = DepoolParticle();

            particle.Color = bubble.Color;
            particle.Position = center + rayDirection;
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
        set { Transform.localScale = (float)value * UnityEngine.Vector3.one; }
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
        float angle = Mathf.Atan2(Velocity.x, Mathf.Abs(Velocity.y));
        float eulerZ = (float)angle * Mathf.Rad2Deg;

        Transform.eulerAngles = (float)eulerZ * UnityEngine.Vector3.forward;
    }

    private void UpdateScale ()
    {
        Scale += 0.3f * (TargetScale - Scale);
    }

    private void DetectCollisions ()
    {
        var collisionPoint = Transform.TransformPoint(5.0f * UnityEngine.Vector3.down);
        var collisionRadius = 9.0f * Scale;
        var nearbyColliders = UnityEngine.Physics2D.OverlapCircleAll(collisionPoint, collisionRadius);

        foreach (var collider in nearbyColliders)
            if (gameObject.activeInHierarchy)
                HandleCollision(collider);
    }

    protected virtual void HandleCollision (UnityEngine.Collider2D collider)
    {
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
        sud.Disolve();
        Manager.CreateSplashForWaterDrop(this);
        Manager.ReplaceWaterDrop(this);
    }

    private void OnHitDishWasher (DishWasher dishWasher, UnityEngine.Collider2D collider)
    {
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



public class WaterDropManager : UnityEngine.MonoBehaviour
{
    public UnityEngine.Color SplashColor;

    public void CreateSplashForWaterDrop (WaterDrop drop)
    {
        float dropRadius = drop.Renderer.bounds.extents.x;
        UnityEngine.Vector3 center = drop.Position;
        int particleCount = Mathf.Min(3, ParticlePool.childCount);

        for (int index = 0; index < particleCount; index++)
        {
            float rayLength = dropRadius * 0.5f * (1.0f + Random.value);
            float angle = (index + 0.25f * Random.value) * 360.0f / (1.0f * particleCount);
            var rayDirection = UnityEngine.Quaternion.Euler(angle * UnityEngine.Vector3.forward) * (rayLength * UnityEngine.Vector3.right);
            var particle = DepoolParticle();

            particle.Color = SplashColor;
            particle.Position = center + rayDirection;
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
        Velocity += 0.3f * UnityEngine.Vector3.down;
    }

    private void ApplyVelocity ()
    {
        Position += Velocity;
    }

    private void Shrink ()
    {
        Scale -= 0.005f;
        if (Scale == 0.0f || !Renderer.isVisible)
            Manager.ReplaceParticle(this);
    }

    private UnityEngine.Renderer m_Renderer;
    private UnityEngine.Transform m_Transform;
}



public class DressupCharacter : UnityEngine.MonoBehaviour, SagoEngine.IMeshAnimatorDelegate
{
    public enum States
    {
        Idle,
        GoodbyeIn,
        Goodbye,
    }

    public void CancelGoodbye ()
    {
        State = States.Idle;
    }

    public void StartGoodbye ()
    {
        if (State is States.Idle)
            State = States.GoodbyeIn;
    }

    public SagoEngine.MeshAnimator Animator {
        get { return MeshSet.ActiveElement.Animator; }
    }

    public System.Action GoodbyeCompleteAction { get; set; }

    public bool IsGuest {
        get { return Transform.parent.name == "Guests"; }
    }

    public bool IsHost {
        get { return !IsGuest; }
    }

    public SagoEngine.MeshSet MeshSet {
        get {
            m_MeshSet = m_MeshSet ?? GetComponentInChildren<SagoEngine.MeshSet>();
            return m_MeshSet;
        }
    }

    public States State {
        get { return m_State; }
        set { ActivateState(value); }
    }

    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    private void Start ()
    {
        ActivateState(States.Idle, true);
    }

    public void OnMeshAnimatorFrame (SagoEngine.MeshAnimator animator)
    {
        PlayMeshAudio(animator);
    }

    public void OnMeshAnimatorPlay (SagoEngine.MeshAnimator animator)
    {
    }

    public void OnMeshAnimatorStop (SagoEngine.MeshAnimator animator)
    {
        switch (State)
        {
            case States.GoodbyeIn:
                State = States.Goodbye;
                break;
            case States.Goodbye:
                OnGoodbyeComplete();
                break;
        }
    }

    private void PlayMeshAudio (SagoEngine.MeshAnimator animator)
    {
        UnityEngine.AudioClip[] audioClips = null;

        if (animator.Animation != null && animator.Animation.Audio != null)
            audioClips = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);

        if (audioClips != null)
            foreach (var audioClip in audioClips)
                SagoAudio.AudioManager.Instance.Play(audioClip, transform);
    }

    private void OnActivateState (States state)
    {
    }

    private void ActivateState (States state, bool force = false)
    {
        if (State != state || force)
        {
            SagoEngine.MeshSet.Block activateBlock = (SagoEngine.MeshSetElement element) =>
            {
                element.Renderer.gameObject.SetActive(true);
                element.Animator.Delegate = this;
                element.Animator.Play(0);
            };
            SagoEngine.MeshSet.Block deactivateBlock = (SagoEngine.MeshSetElement element) =>
            {
                element.Renderer.gameObject.SetActive(false);
            };

            MeshSet.Activate(state.ToString(), activateBlock, deactivateBlock);
            m_State = state;
            OnActivateState(state);
        }
    }

    private void OnGoodbyeComplete ()
    {
        GoodbyeCompleteAction?.Invoke();
    }

    private SagoEngine.MeshSet m_MeshSet;
    private States m_State;
    private UnityEngine.Transform m_Transform;
}



public class DressupDoll : ActivityItem
{
    public override UnityEngine.Bounds Bounds {
        get { return Renderer.bounds; }
    }

    public override UnityEngine.Bounds LocalBounds {
        get {
            var bounds = Bounds;
            var center = (UnityEngine.Vector2)Transform.InverseTransformPoint(bounds.center);
            var max = (UnityEngine.Vector2)Transform.InverseTransformPoint(bounds.max);

            bounds.center = center;
            bounds.extents = max - center;
            return bounds;
        }
    }

    public SagoEngine.MeshAnimator MeshAnimator {
        get {
            m_MeshAnimator = m_MeshAnimator ?? GetComponent<SagoEngine.MeshAnimator>();
            return m_MeshAnimator;
        }
    }

    public SagoEngine.MeshAnimator Sparkle {
        get {
            m_Sparkle = m_Sparkle ?? Transform.Find("Sparkle").GetComponent<SagoEngine.MeshAnimator>();
            return m_Sparkle;
        }
    }

    public override void Reveal ()
    {
        base.Reveal();
        Position = PositionForReveal;
        var bounds = LocalBounds;
        TouchArea.UseRendererBounds = false;
        TouchArea.Center = bounds.center;
        TouchArea.Extents = bounds.extents;
    }

    public void Reappear ()
    {
        gameObject.SetActive(true);
        Position = PositionForReveal;
        Velocity = UnityEngine.Vector3.zero;
    }

    protected override void UpdateInvisible ()
    {
        if (!Renderer.isVisible)
        {
            if (State is States.Queued && IsBelowScreen && !IsOnOrAboveScreen)
                ItemController.OnItemExitScreen(this);
        }
    }

    private void PlayAnimation ()
    {
        if (!MeshAnimator.IsPlaying)
            MeshAnimator.Play();
    }

    protected UnityEngine.Vector3 PositionForReveal {
        get { return RestPositionOnTable.x * UnityEngine.Vector3.right + LocalBounds.min.y * UnityEngine.Vector3.down + RestPositionOnTable.z * UnityEngine.Vector3.forward; }
    }



    private SagoEngine.MeshAnimator m_MeshAnimator;
    private SagoEngine.MeshAnimator m_Sparkle;
}



public class DressupDollStash : UnityEngine.MonoBehaviour
{
    public UnityEngine.Transform Transform {
        get {
            m_Transform = m_Transform ?? GetComponent<UnityEngine.Transform>();
            return m_Transform;
        }
    }

    public DressupDoll Doll {
        get { return GetComponentInChildren<DressupDoll>(); }
    }

    public void RevealDoll ()
    {
        if (!Doll)
            RandomDoll.Reveal();
    }

    private DressupDoll RandomDoll {
        get {
            if (Transform.childCount < 1)
                throw new System.InvalidOperationException(string.Format("Not enough DressupDoll instances in {0}", Transform));

            return Transform.GetChild(Random.Range(0, Transform.childCount)).GetComponent<DressupDoll>();
        }
    }

    private UnityEngine.Transform m_Transform;
}



public class DressupItemController : ActivityItemController
{
    public bool ActivityCompleteEnabled { get; private set; }
    public float ActivityCompleteTimestamp { get; private set; }

    public DressupDollStash DollStash {
        get {
            m_DollStash = m_DollStash ?? GetComponentInChildren<DressupDollStash>();
            return m_DollStash;
        }
    }

    public DressupCharacter Guest {
        get {
            m_Guest = m_Guest ?? UnityEngine.GameObject.Find("Guests").GetComponentInChildren<DressupCharacter>();
            return m_Guest;
        }
    }

    public DressupCharacter Host {
        get {
            m_Host = m_Host ?? UnityEngine.GameObject.Find("Hosts").GetComponentInChildren<DressupCharacter>();
            return m_Host;
        }
    }

    public DressupPropStash PropStash {
        get {
            m_PropStash = m_PropStash ?? Transform.GetComponentInChildren<DressupPropStash>();
            return m_PropStash;
        }
    }

    public override void OnItemExitScreen (ActivityItem item)
    {
        if (item is DressupDoll)
            (item as DressupDoll).Reappear();
        else
            RevealNextProps();
    }

    public override void OnItemGrabbed (ActivityItem item)
    {
        CancelActivityComplete();
        base.OnItemGrabbed(item);
    }

    public override void OnItemReleased (ActivityItem item)
    {
        if (item is DressupDoll)
            CheckActivityComplete();

        base.OnItemReleased(item);
    }

    public void OnPropApplied (DressupProp prop)
    {
        UpdateItemTouchPriorities();
        RevealNextProps();
    }

    public void OnPropRevealed (DressupProp prop)
    {
        MoveItemToFront(prop);
        UpdateItemTouchPriorities();
    }

    public void RevealDoll ()
    {
        DollStash.RevealDoll();
    }

    public void RevealNextProps ()
    {
        var didRevealProps = PropStash.RevealNextProps();

        if (!didRevealProps)
            CheckActivityComplete();
    }

    private void Update ()
    {
        UpdateActivityComplete();
    }

    private void UpdateActivityComplete ()
    {
        if (UnityEngine.Input.GetMouseButton(0))
        {
            Guest.CancelGoodbye();
            Host.CancelGoodbye();
            ActivityCompleteTimestamp = UnityEngine.Time.time;
        }

        if (ActivityCompleteEnabled)
        {
            var elapsed = UnityEngine.Time.time - ActivityCompleteTimestamp;

            if (elapsed > 3.0f)
                Guest.StartGoodbye();
            if (elapsed > 3.5f)
                Host.StartGoodbye();
        }
    }

    private float BackDepth {
        get { return PropStash.LeftSpot.position.z; }
    }

    protected override void CompactItemDepths ()
    {
        var backDepth = BackDepth;

        foreach (var item in AllItemsSortedByDepth)
        {
            if (CanCompactItemDepth(item))
                item.Position += (backDepth - DepthSpacing - item.Position.z) * UnityEngine.Vector3.forward;

            backDepth = UnityEngine.Mathf.Min(item.Position.z, BackDepth);
        }
    }

    private bool CanCompactItemDepth (ActivityItem item)
    {
        return !(item is DressupDoll || item.State is ActivityItem.States.Grabbed);
    }

    private void CancelActivityComplete ()
    {
        Guest.CancelGoodbye();
        Host.CancelGoodbye();
        ActivityCompleteEnabled = false;
    }

    private void CheckActivityComplete ()
    {
        if (DollStash.Doll.State is ActivityItem.States.InStash || PropStash.ActiveProps.Length > 0)
            return;

        DollStash.Doll.Sparkle.Play(0);
        DollStash.Doll.SoundSet.Play("Sparkle");
        ActivityCompleteEnabled = true;
        ActivityCompleteTimestamp = UnityEngine.Time.time;
    }

    private DressupDollStash m_DollStash;
    private DressupPropStash m_PropStash;
    private DressupCharacter m_Guest;
    private DressupCharacter m_Host;
}
