/*
 * Animates a hero falling asleep under its blanket: Idle with occasional yawns, IdleToSleep once
 * the blanket is fully up and released, then Sleep, and a yawn back toward Idle when the blanket
 * is lowered. The blanket is chosen by the name of the hero's parent, and the camera comes from
 * the enclosing NapController. Tapping the hero toggles its blanket. Each state change starts the
 * matching mesh animation, and entering Idle picks a new random delay before the next yawn.
 */
using UnityEngine;
using SagoEngine;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Friends.Nap
{
public class HeroController : MonoBehaviour, ISingleTouchObserver, IUnboundSingleTouchObserver
{
    //==========================================================================
    #region Member Vars
    //==========================================================================
    [SerializeField] private BlanketController m_Blanket;

    /// <summary>
    /// This field is not serialized; Start assigns the first state.
    /// </summary>
    [System.NonSerialized] HeroState m_State;
    #endregion
    
    //==========================================================================
    #region Member Properties
    //==========================================================================
    public BlanketController Blanket
    {
        // The serialized value is replaced in Start by the result of FindBlanket.
        get { return m_Blanket; }
        protected set { m_Blanket = value; }
    }
    Bounds Bounds
    {
        get 
        { 
            // Combines the x and y extents of all child renderers into one rectangle. With no
            // renderers, the infinite starting values are replaced by the hero's position, giving
            // a zero-size box.
            Bounds bounds = new Bounds();
        
            Transform trans = GetComponent<Transform>();
            Vector2 min = new Vector2(Mathf.Infinity, Mathf.Infinity);
            Vector2 max = new Vector2(Mathf.NegativeInfinity, 
                                    Mathf.NegativeInfinity);
        
            Renderer[] renderers = GetComponentsInChildren<Renderer>();
            foreach(Renderer renderer in renderers)
            {
                Bounds b = renderer.bounds;
                min.x = Mathf.Min(min.x, b.min.x);
                min.y = Mathf.Min(min.y, b.min.y);
                max.x = Mathf.Max(max.x, b.max.x);
                max.y = Mathf.Max(max.y, b.max.y);
            }

            min.x = min.x != Mathf.Infinity ? min.x : trans.position.x;
            min.y = min.y != Mathf.Infinity ? min.y : trans.position.y;
            max.x = max.x != Mathf.NegativeInfinity ? max.x : trans.position.x;
            max.y = max.y != Mathf.NegativeInfinity ? max.y : trans.position.y;
        
            // The centre takes the hero's z, and the size has a z of 0. ScreenToWorld projects
            // touches onto the hero's z plane for this test.
            bounds.center = (Vector3)(min + 0.5f * (max - min)) + 
                            trans.position.z * Vector3.forward;
            bounds.size = max - min;
            
            return bounds;
        }
    }
    Camera Camera { get; set; }
    MeshAnimator IdleAnimator { get; set; }
    MeshAnimator IdleToSleepAnimator { get; set; }
    MeshAnimator SleepAnimator { get; set; }
    MeshAnimator YawnAnimator { get; set; }
    /// <summary>
    /// The MeshSet is looked up again on every access.
    /// </summary>
    MeshSet MeshSet { get { return GetComponentInChildren<MeshSet>(); } }
    public HeroState State 
    {
        get { return m_State; }
        protected set 
        {
            HeroState oldState = m_State;
            HeroState newState = value;
            // Notifications fire only on a real change, so assigning Idle while already Idle does
            // not reset the yawn timer.
            if(oldState != newState)
            {
                OnStateWillChange(oldState, newState);
                m_State = value;
                OnStateDidChange(oldState, newState);
            }
        }
    }
    float YawnElapsed { get; set; }
    float YawnTimeout { get; set; }
    #endregion
    
    //==========================================================================
    #region Single Touch Callbacks
    //==========================================================================
    public bool OnTouchBegan(Touch touch)
    {
        // A touch anywhere in the combined rectangle toggles the blanket, and the hit result is
        // returned.
        bool success = Bounds.Contains(ScreenToWorld(touch.Position));
        if(success)
        {
            Blanket.Toggle();
        }
        return success;
    }
    //--------------------------------------------------------------------------
    public void OnTouchMoved(Touch touch)
    {
    }
    //--------------------------------------------------------------------------
    public void OnTouchEnded(Touch touch)
    {
    }
    //--------------------------------------------------------------------------
    public void OnTouchCancelled(Touch touch)
    {
    }
    #endregion

    //==========================================================================
    #region Unbound Singleton Callbacks
    //==========================================================================
    public bool OnUnboundTouchBegan(Touch touch)
    {
        return OnTouchBegan(touch);
    }
    //--------------------------------------------------------------------------
    public bool OnUnboundTouchMoved(Touch touch)
    {
        // Moves are routed to OnTouchBegan, so each such call that lands on the hero toggles the
        // blanket again.
        return OnTouchBegan(touch);
    }
    //--------------------------------------------------------------------------
    public bool OnUnboundTouchEnded(Touch touch)
    {
        return false;
    }
    //--------------------------------------------------------------------------
    public bool OnUnboundTouchCancelled(Touch touch)
    {
        return false;
    }
    #endregion
    
    //==========================================================================
    #region UNITY CALLBACKS
    //==========================================================================
    void OnEnable()
    {
        // Add to touch manager.
        if(TouchDispatcher.Instance)
        {
            TouchDispatcher.Instance.Add(this, -1, true);
        }
    }
    
    //--------------------------------------------------------------------------
    void OnDisable()
    {
        // Remove from touch manager.
        if(TouchDispatcher.Instance)
        {
            TouchDispatcher.Instance.Remove(this);
        }
    }

    //--------------------------------------------------------------------------
    void LateUpdate()
    {
        // Without a blanket, no state change happens after Start.
        if(Blanket != null)
        {
            // These checks are separate ifs, so a hero can move more than one step in a single
            // LateUpdate when a later condition already holds.
            if(State == HeroState.Idle)
            {
                // The blanket must be fully up (On) and also released before the hero starts
                // falling asleep.
                if(Blanket.State == BlanketState.On && 
                   Blanket.Touch == null)
                {
                    State = HeroState.IdleToSleep;
                }
                else
                {
                    // The yawn timer only runs while the hero cannot fall asleep. Once it passes
                    // the random 3.5 to 7 second timeout, the hero yawns, and returning to Idle
                    // picks a new timeout.
                    YawnElapsed += Time.deltaTime;
                    if(YawnElapsed > YawnTimeout)
                    {
                        State = HeroState.Yawn;
                    }
                }
            }
            if(State == HeroState.IdleToSleep)
            {
                // Lowering the blanket during the fall into sleep makes the hero yawn instead.
                if(Blanket.State == BlanketState.Off && Blanket.Touch == null)
                {
                    State = HeroState.Yawn;
                }
                else if(IdleToSleepAnimator.IsComplete)
                {
                    State = HeroState.Sleep;
                }
            }
            if(State == HeroState.Sleep && 
               Blanket.State == BlanketState.Off && 
               Blanket.Touch == null)
            {
                State = HeroState.Yawn;
            }
            // A finished yawn always returns to Idle, which re-checks the blanket on the next
            // frame.
            if(State == HeroState.Yawn && YawnAnimator.IsComplete)
            {
                State = HeroState.Idle;
            }
        }
    }
    
    //--------------------------------------------------------------------------
    void Start()
    {
        // Init member vars.
        Blanket = FindBlanket();
        // The hero must sit under a NapController that has a Camera below it.
        Camera = GetComponentInParent<NapController>().GetComponentInChildren<Camera>();
        // These names must match animators inside the MeshSet, because OnStateDidChange plays them
        // by name.
        IdleAnimator = MeshSet.FindAnimator("Idle");
        IdleToSleepAnimator = MeshSet.FindAnimator("IdleToSleep");
        SleepAnimator = MeshSet.FindAnimator("Sleep");
        YawnAnimator = MeshSet.FindAnimator("Yawn");
        // The state is set last so the animators it plays are already found.
        State = HeroState.Idle;
    } 
    
    //--------------------------------------------------------------------------
    BlanketController FindBlanket()
    {
        // The blanket is matched by the parent's exact name: "Hosts" uses "HostBlankets" and
        // "Guests" uses "GuestBlankets". Any other parent gets no blanket.
        if(transform.parent.name == "Hosts")
        {
            return GameObject.Find("HostBlankets").GetComponentInChildren<BlanketController>();
        }
        else if(transform.parent.name == "Guests")
        {
            return GameObject.Find("GuestBlankets").GetComponentInChildren<BlanketController>();
        }
        return null;
    }
    #endregion
    
    //==========================================================================
    #region State Notifications
    //==========================================================================
    void OnStateWillChange(HeroState oldState, HeroState newState)
    {
    }
    
    //--------------------------------------------------------------------------
    void OnStateDidChange(HeroState oldState, HeroState newState)
    {
        switch(newState)
        {
            case HeroState.Idle:
            YawnElapsed = 0.0f;
            // The float overload of Random.Range includes both ends, so the next yawn comes after
            // 3.5 to 7 seconds of waiting.
            YawnTimeout = Random.Range(3.5f, 7.0f);
            MeshSet.Play(IdleAnimator.name, 0);
            break;
            case HeroState.IdleToSleep:
            MeshSet.Play(IdleToSleepAnimator.name, 0);
            break;
            case HeroState.Sleep:
            MeshSet.Play(SleepAnimator.name, 0);
            break;
            case HeroState.Yawn:
            MeshSet.Play(YawnAnimator.name, 0);
            break;
        }
    }
    #endregion
    
    //==========================================================================
    #region Helper Methods
    //==========================================================================
    Vector3 ScreenToWorld(Vector2 point)
    {
        // The z argument is the distance from the camera to the hero, so touches land on the
        // hero's plane.
        return Camera.ScreenToWorldPoint(new Vector3(point.x, 
                                                     point.y, 
                                                     GetComponent<Transform>().position.z - 
                                                     Camera.GetComponent<Transform>().position.z));
    }
    #endregion
}
}
