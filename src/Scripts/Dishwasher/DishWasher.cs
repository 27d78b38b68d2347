/*
 * Runs a dishwasher character as a state machine whose state name picks which mesh animation
 * plays. Public calls and per-frame checks in Update switch states, and the mesh-animator stop
 * callback moves each transitional animation on to the next state: LookIn to Look, SprayIn to
 * Spray, SprayOut to Look or LookOut, and ShowDish, DryDish or LookOut to Idle. Two frame counters
 * are shared between methods and time out behaviour: one between ReactToWaterDrop and UpdateSpray
 * for spraying, one between LookAtDish and UpdateLookTarget for looking at a dish. In a high five,
 * each washer moves so its marker lands halfway between its own marker and the other washer's.
 */
using UnityEngine;

using SagoEngine;

public class DishWasher : MonoBehaviour, SagoEngine.IMeshAnimatorDelegate
{
    /// <summary>
    /// Each member name is passed through ToString to MeshSet.Activate as the element key, so
    /// renaming a member changes which animation is shown.
    /// </summary>
    public enum States {
        Idle,
        ShowDish,
        LookIn,
        Look,
        LookOut,
        SprayIn,
        Spray,
        SprayOut,
        DryDish,
        HighFive
    }
    
    private TargetTrackingFace m_Face;
    /// <summary>
    /// The first other DishWasher found in the scene; used as the high-five partner.
    /// </summary>
    private DishWasher m_Friend;
    private SagoEngine.MeshAnimator m_HighFiveBurst;
    private Transform m_HighFiveMarker;
    private SagoEngine.MeshSet m_MeshSet;
    private FaucetNozzle m_Nozzle;
    private Transform m_Transform;

    /// <summary>
    /// Starts as Idle, the enum's default value, which is why Start has to force the first
    /// activation.
    /// </summary>
    private DishWasher.States m_State;
    
    private Transform m_DefaultColliderTransform;
    private CircleCollider2D m_DefaultCollider;
    private CircleCollider2D m_SprayCollider;
    private SoundSet m_SoundSet;

    public void DryDish(Dish dish) {
        // Dish is set before the state changes because CheckDishDry reads it on every frame of the
        // DryDish animation.
        Dish = dish;
        State = States.DryDish;
    }

    public void HighFive() {
        State = States.HighFive;
    }

    public void LookAtDish(Dish dish) {
        // The counter resets only when a different dish arrives. Repeated calls with the same dish
        // keep the count UpdateLookTarget raises, so looking at one dish still times out after 300
        // frames.
        DishLookFrameCount = (Dish == dish) ? DishLookFrameCount : 0;
        State = ShouldPlayLookIn ? States.LookIn : State;
        Dish = dish;
    }

    public void ReactToWaterDrop(WaterDrop drop) {
        FramesSinceLastSprayed = 0;
        // Drops that land while already spraying or drying leave the state alone; the reset
        // counter above is still what keeps Spray from ending.
        State = (ShouldPlaySprayIn) ? States.SprayIn : State;
    }
    
    public SagoEngine.MeshAnimator Animator {
        get { return MeshSet.ActiveElement.Animator; }
    }

    /// <summary>
    /// Chooses the spray collider during SprayIn and Spray, and the default collider otherwise;
    /// OnActivateState uses this choice to toggle and scale the colliders.
    /// </summary>
    public CircleCollider2D CurrentCollider {
        get {
            switch (State) {
                case States.SprayIn:
                case States.Spray:
                    return SprayCollider;
                default:
                    return DefaultCollider;
            }
        }
    }
    public Dish Dish {
        get;
        set;
    }
    public TargetTrackingFace Face {
        get { return m_Face = m_Face ?? GetComponentInChildren<TargetTrackingFace>(); }
    }
    public DishWasher Friend {
        get {
            // If no other DishWasher exists, m_Friend stays null and the scene search runs again
            // on every access.
            if (!m_Friend) {
                foreach (DishWasher dishWasher in FindObjectsOfType<DishWasher>()) {
                    if (dishWasher != this) {
                        m_Friend = dishWasher;
                        break;
                    }
                }
            }
            
            return m_Friend;
        }
    }
    public SagoEngine.MeshAnimator HighFiveBurst {
        get {
            m_HighFiveBurst = m_HighFiveBurst ?? GameObject.Find("HighFiveBurst").GetComponent<SagoEngine.MeshAnimator>();
            return m_HighFiveBurst;
        }
    }
    public Transform HighFiveMarker {
        get { return m_HighFiveMarker = m_HighFiveMarker ?? Transform.Find("HighFiveMarker"); }
    }
    public Vector3 HighFiveTargetPosition {
        get;
        private set;
    }
    public Vector3 StartPosition {
        get;
        private set;
    }
    public bool IsGuest {
        // A washer is a guest when its parent object is named "Guests"; any other parent makes it
        // the host, which is the only one that handles the burst effect.
        get { return (Transform.parent.name == "Guests"); }
    }
    public bool IsHost {
        get { return !IsGuest; }
    }
    public SagoEngine.MeshSet MeshSet {
        get { return m_MeshSet = m_MeshSet ?? GetComponentInChildren<SagoEngine.MeshSet>(); }
    }
    public FaucetNozzle Nozzle {
        get { return m_Nozzle = m_Nozzle ?? FindObjectOfType<FaucetNozzle>(); }
    }
    public DishWasher.States State { 
        get {
            return m_State;
        }
        set {
            // Not forced, so assigning the current state does nothing and does not restart its
            // animation.
            ActivateState(value, false);
        }
    }
    public Transform Transform {
        get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
    }
    public Transform DefaultColliderTransform {
        get { return m_DefaultColliderTransform = m_DefaultColliderTransform ?? DefaultCollider.GetComponent<Transform>(); }
    }
    public CircleCollider2D DefaultCollider {
        get {
            if (!m_DefaultCollider) {
                m_DefaultCollider = Transform.Find("Colliders/Default").GetComponent<CircleCollider2D>();
                // The added DishWasherReference lets code that only holds the collider reach this
                // DishWasher.
                m_DefaultCollider.gameObject.AddComponent<DishWasherReference>().DishWasher = this;
            }
            
            return m_DefaultCollider;
        }
    }
    public CircleCollider2D SprayCollider {
        get {
            if (!m_SprayCollider) {
                m_SprayCollider = Transform.Find("Colliders/Spray").GetComponent<CircleCollider2D>();
                m_SprayCollider.gameObject.AddComponent<DishWasherReference>().DishWasher = this;
            }
            
            return m_SprayCollider;
        }
    }
    public SoundSet SoundSet {
        get { return m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>(); }
    }
    
    private void Start() {
        DefaultCollider.enabled = true;
        StartPosition = Transform.position;
        
        // Forced because m_State already equals Idle, so an unforced switch would be skipped and
        // no animation would start.
        ActivateState(States.Idle, true);
        InitDryDish();
        InitHighFiveBurst();
    }

    private void Update() {
        // The look target is updated first. UpdateSpray may then switch Spray to SprayOut, giggles
        // play only while spraying, and the high-five movement runs last.
        UpdateLookTarget();
        UpdateSpray();
        UpdateGiggles();
        UpdateHighFive();
    }

    public void OnMeshAnimatorFrame(SagoEngine.MeshAnimator animator) {
        PlayMeshAudio(animator);
        CheckDishDry(animator);
    }

    public void OnMeshAnimatorPlay(SagoEngine.MeshAnimator animator) {}
    
    /// <summary>
    /// Chains transitional animations. Look, Spray, Idle and HighFive have no case here, so they
    /// persist until some other call changes the state.
    /// </summary>
    public void OnMeshAnimatorStop(SagoEngine.MeshAnimator animator) {
        switch (State) {
            case States.ShowDish:
                OnShowDishComplete();
                break;
            case States.DryDish:
                OnDryDishComplete();
                break;
            case States.LookIn:
                State = States.Look;
                break;
            case States.LookOut:
                State = States.Idle;
                break;
            case States.SprayIn:
                State = States.Spray;
                break;
            case States.SprayOut:
                OnSprayOutComplete();
                break;
        }
    }

    private void PlayMeshAudio(SagoEngine.MeshAnimator animator) {
        AudioClip[] audioClips = null;
        
        if (animator.Animation != null && animator.Animation.Audio != null) {
            // Audio clips are looked up per frame index, so each clip plays when its frame is
            // reached.
            audioClips = animator.Animation.Audio.GetAudioClips(animator.CurrentIndex);
        }
        
        if (audioClips != null) {
            foreach (AudioClip clip in audioClips) {
                SagoAudio.AudioManager.Instance.Play(clip, transform);
            }
        }
    }

    private void UpdateGiggles() {
        if (State == States.SprayIn || State == States.Spray) {
            // While spraying, a giggle plays once more than 3 seconds have passed since the last
            // one; entering SprayIn plays one at once and resets the timestamp.
            if (Time.time - GiggleTimestamp > GiggleInterval) {
                PlayRandomGiggle();
            }
        }    
    }

    private void PlayRandomGiggle() {
        // Random.Range with int arguments excludes the maximum, so the keys run from Giggle1 to
        // Giggle5.
        PlaySound("Giggle" + UnityEngine.Random.Range(1, 6));
        GiggleTimestamp = Time.time;
    }
    
    private float GiggleTimestamp {
        get;
        set;
    }
    
    // <-- TWEAK
    private float GiggleInterval {
        get { return 3.0f; }
    }
    
    private void PlaySound(string key) {
        if (SoundSet) {
            SoundSet.Play(key);
        }
    }

    private void PlaySound(string key, float delay) {
        if (SoundSet) {
            SoundSet.PlayDelayed(key, delay);
        }
    }

    private void OnActivateState(States state) {
        // The spray collider's object is active only in SprayIn and Spray. Meanwhile the default
        // collider grows to 1.25 times its size and returns to 1.0 in every other state.
        SprayCollider.gameObject.SetActive(CurrentCollider == SprayCollider);
        
        DefaultColliderTransform.localScale = (((CurrentCollider != DefaultCollider) ? 1.25f : 1.0f) * Vector3.one);
        
        // Face tracking runs only in Look, so targets set in other states have no visible effect.
        Face.Enabled = state == States.Look;
        
        if (state == States.SprayIn) {
            PlayRandomGiggle();
        }
        
        if (state == States.HighFive) {
            CalculateHighFiveTargetPosition();
        }
    }
    
    private void ActivateState(States state, bool force) {
        if (State != state || force) {
            MeshSet.Block onActivate = delegate(MeshSetElement element) {
                element.Renderer.gameObject.SetActive(true);
                // Making this the animator's delegate routes its frame and stop callbacks to
                // OnMeshAnimatorFrame and OnMeshAnimatorStop.
                element.Animator.Delegate = this;
                element.Animator.Play(0);
            };
            
            MeshSet.Block onDeactivate = delegate(MeshSetElement element) {
                element.Renderer.gameObject.SetActive(false);
            };
            
            MeshSet.Activate(state.ToString(), onActivate, onDeactivate);
            // m_State must be stored before OnActivateState runs, because that method reads State
            // through CurrentCollider.
            m_State = state;
            OnActivateState(state);
        }        
    }
    
    private void OnShowDishComplete() {
        State = States.Idle;
    }

    private void InitDryDish() {
        Transform dryDishTransform = Transform.Find("Animations/DryDish");
        
        if (dryDishTransform) {
            dryDishTransform.gameObject.AddComponent<DishWasherDryDish>();
        }
    }
    
    private void CheckDishDry(SagoEngine.MeshAnimator animator) {
        // The dish is marked dry once, on the first DryDish frame after frame 18; the Dish.State
        // check stops it repeating. Dish must be non-null in this state, which DryDish ensures.
        if (State == States.DryDish && Dish.State != global::Dish.States.Dry && animator.CurrentFrame > 18) {
            OnDishDry();
        }
    }
    
    private void OnDishDry() {
        Dish.State = global::Dish.States.Dry;
    }
            
    private void OnDryDishComplete() {
        State = States.Idle;
    }

    private void UpdateSpray() {
        // ReactToWaterDrop resets this counter to 0. With no further drops the count reaches 11 on
        // the eleventh frame, which exceeds 10, and Spray switches to SprayOut.
        FramesSinceLastSprayed++;
        
        if (ShouldPlaySprayOut) {
            State = States.SprayOut;
        }
    }
    
    private void OnSprayOutComplete() {
        // Returns to looking at the nozzle if it is still held, otherwise plays the look-out
        // animation.
        State = Nozzle.IsGrabbed ? States.Look : States.LookOut;
    }
    
    private bool ShouldPlaySprayIn {
        get {
            switch (State) {
                case States.SprayIn:
                case States.Spray:
                case States.DryDish:
                    return false;
                default:
                    return true;
            }
        }
    }

    private bool ShouldPlaySprayOut {
        get { return State == States.Spray && FramesSinceLastSprayed > FramesBeforeSprayOut; }
    }
    
    private int FramesSinceLastSprayed {
        get;
        set;
    }

    // <-- TWEAK
    private int FramesBeforeSprayOut {
        get { return 10; }
    }
    
    private void UpdateLookTarget() {
        // Priority order: a nozzle just released while being watched ends the look, then a held
        // nozzle wins over a dish. Only when neither applies does the dish time out.
        if (ShouldStopLookingAtNozzle) {
            Face.Target = null;

            State = ShouldPlayLookOut ? States.LookOut : State;
        } else if (Nozzle.IsGrabbed) {
            Face.Target = Nozzle.Transform;

            State = ShouldPlayLookIn ? States.LookIn : State;
        } else if (Dish) {
            // Counts every frame a dish is set; Dish is not cleared here. From frame 301 the face
            // drops the target, and Look or LookIn switches to LookOut.
            int frame = ++DishLookFrameCount;
            bool isTimedOut = frame > DishLookFrameLimit;

            Face.Target = (isTimedOut) ? null : Dish.Transform;

            State = isTimedOut && ShouldPlayLookOut ? States.LookOut : State;
        }
    }
    
    private bool ShouldStopLookingAtNozzle {
        get { return (Face.Target == Nozzle.Transform) && !Nozzle.IsGrabbed; }
    }

    /// <summary>
    /// Look-in never starts while already looking or in any spray state, so looking cannot
    /// interrupt spraying.
    /// </summary>
    private bool ShouldPlayLookIn {
        get {
            switch (State) {
                case States.LookIn:
                case States.Look:
                case States.SprayIn:
                case States.Spray:
                case States.SprayOut:
                    return false;
                default:
                    return true;
            }
        }
    }

    private bool ShouldPlayLookOut {
        get { return State == States.LookIn || State == States.Look; }
    }
    
    private int DishLookFrameCount {
        get;
        set;
    }

    // <-- TWEAK
    private int DishLookFrameLimit {
        get { return 300; }
    }
    
    private void InitHighFiveBurst() {
        // Only the host hides the shared burst here and later plays it, so the two washers never
        // both drive it.
        if (IsHost) {
            HighFiveBurst.gameObject.SetActive(false);
        }
    }
    
    private void UpdateHighFive() {
        if (State == States.HighFive) {
            const float HighFiveDuration = 11f; // in frames
            // t rises from 0 to 1 over the first 11 animator frames. At frame 5, t is about 0.455
            // and the eased value is about 0.429, so the washer is about 43% of the way from
            // StartPosition to the target.
            float t = Mathf.Min(Animator.CurrentFrame / HighFiveDuration, 1f);
            
            Transform.position = Vector3.Lerp(StartPosition, HighFiveTargetPosition, EaseInOut(t));
            
            // Exact equality works because Mathf.Min returns exactly 1f once clamped. The
            // activeSelf check makes the burst start only once.
            if (t == 1.0f && IsHost && !HighFiveBurst.gameObject.activeSelf) {
                HighFiveBurst.gameObject.SetActive(true);
                HighFiveBurst.Play();
            }
        }
    }
    
    private void CalculateHighFiveTargetPosition() {
        // Takes the midpoint of the two markers; the shift moves this body so its marker lands
        // there. With markers at x=0 and x=10, this washer shifts +5 and the friend -5, so the
        // markers meet.
        Vector3 targetPosition = Vector3.Lerp(HighFiveMarker.position, Friend.HighFiveMarker.position, 0.5f /* targetShiftFactor */);
        Vector3 shift = targetPosition - HighFiveMarker.position;
        
        HighFiveTargetPosition = Transform.position + shift;
        
        if (IsHost) {
            Transform highFiveBurstTransform = HighFiveBurst.GetComponent<Transform>();
            // Casting through Vector2 drops z, so the burst moves to the meeting point in x and y
            // but keeps its own depth.
            highFiveBurstTransform.position += (Vector3) (Vector2) (targetPosition - highFiveBurstTransform.position);
        }
    }
    
    private float EaseInOut(float t) {
        // Cosine ease: 0 maps to 0, 0.5 to 0.5 and 1 to 1, with the slowest change near both ends.
        return 0.5f * (1.0f - Mathf.Cos(Mathf.PI * t));
    }
}
