/*
 * Runs a gift scene as a per-frame state machine (Running, Timeout, Goodbye, Complete) and lets a
 * tap on a hero throw the gift to that hero. Update asks CheckRunningComplete whether the scene is
 * finished: no mouse button is held, the gift has finished opening, and outside Goodbye every hero
 * is idle. If that holds for longer than TimeoutDuration, the guest says goodbye at once and the
 * host one second later. Once both reach their goodbye loop, the curtain is drawn toward
 * "WorldScene". Any interruption during Timeout or Goodbye returns the scene to Running. The class
 * also remembers the last hero picked, and deals toy names from a pool without repeats until the
 * pool is used up.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;
using SagoTouch;
using Touch = SagoTouch.Touch;

namespace Friends.Gift
{
public class SceneController : MonoBehaviour, ISingleTouchObserver
{
    //==========================================================================
    #region Member Vars
    //==========================================================================
    #endregion
    
    //==========================================================================
    #region Member Properties
    //==========================================================================
    public HeroController Guest { get; protected set; }
    public HeroController Host { get; protected set; }
    public SceneState State { get; protected set; }
    public float TimeoutDuration { get; set; }
    public float TimeoutElapsed { get; set; }
    #endregion

    //==========================================================================
    #region UNITY CALLBACKS
    //==========================================================================
    void Awake()
    {
        // Init memeber vars.
        Guest = GetComponent<Transform>().Find("Guests").GetComponentInChildren<HeroController>();
        Host = GetComponent<Transform>().Find("Hosts").GetComponentInChildren<HeroController>();
        // The scene must stay complete for more than two seconds in Timeout before the goodbye
        // starts.
        TimeoutDuration = 2.0f;
        TimeoutElapsed = 0.0f;
        State = SceneState.Running;
    }

    //--------------------------------------------------------------------------
    void OnEnable()
    {
        // Adds controller to touch dispatcher.
        if(TouchDispatcher.Instance)
        {
            // The Instance check skips registration when no dispatcher exists, and OnDisable
            // undoes this registration.
            TouchDispatcher.Instance.Add(this, -100, true);
        }
    }

    //--------------------------------------------------------------------------
    void OnDisable()
    {
        // Removes controller from touch dispatcher.
        if(TouchDispatcher.Instance)
        {
            TouchDispatcher.Instance.Remove(this);
        }
    }

    //--------------------------------------------------------------------------
    void Update()
    {
        if(State == SceneState.Running)
        {
            if(CheckRunningComplete())
            {
                // The counter is reset on entry, so every Timeout period counts from zero.
                TimeoutElapsed = 0.0f;
                State = SceneState.Timeout;
            }
        }
        else if(State == SceneState.Timeout)
        {
            // The counter grows before the checks. At 60 fps, a 2.0 second duration is passed
            // after about 121 frames.
            TimeoutElapsed += Time.deltaTime;
            // A new press, or a hero leaving Idle, abandons the countdown. The counter is not
            // reset here but on the next entry to Timeout.
            if(!CheckRunningComplete())
            {
                State = SceneState.Running;
            }
            else if(CheckTimeoutComplete())
            {
                Guest.Goodbye();
                // Invoke calls the host's Goodbye by name one second later, so the guest leaves
                // first. The Goodbye branch cancels this pending call if the scene is interrupted.
                Host.Invoke("Goodbye", 1.0f);
                State = SceneState.Goodbye;
            }
        }
        else if(State == SceneState.Goodbye)
        {
            // In Goodbye, CheckRunningComplete skips the idle check. Only a held mouse button or a
            // gift that is not opened can bring the scene back here.
            if(!CheckRunningComplete())
            {
                
                // A hero is returned to Idle only if it has already entered Goodbye; the host may
                // still be waiting on its delayed call.
                if(Guest.State == HeroState.Goodbye)
                {
                    Guest.Idle();
                }
                if(Host.State == HeroState.Goodbye)
                {
                    Host.Idle();
                }
                // Without this cancel, the pending delayed Goodbye would still fire after the
                // scene has gone back to Running.
                Host.CancelInvoke("Goodbye");
                State = SceneState.Running;
            }
            else if(CheckGoodbyeComplete())
            {
                Object.FindObjectOfType<CurtainCallToScene>().DrawCurtain("WorldScene");
                // Update has no Complete branch, so DrawCurtain is requested only once.
                State = SceneState.Complete;
            }
        }
    }	
    #endregion
    
    //==========================================================================
    #region Singleton Touch Handeling
    //==========================================================================
    public bool OnTouchBegan(Touch touch)
    {
        // Only the first GiftItem found among the children is considered.
        GiftItem gift = GetComponentInChildren<GiftItem>();
        // Taps act only while the gift is resting on the floor and still closed.
        if(gift != null && gift.IsRestingOnFloor && !gift.IsOpen)
        {
            HeroController guest = transform.Find("Guests").GetComponentInChildren<HeroController>();
            HeroController host = transform.Find("Hosts").GetComponentInChildren<HeroController>();
            Camera cam = GetComponentInChildren<Camera>();
            // The depth is the z distance from the camera to the host, so the touch is projected
            // onto the host's plane. The guest is hit-tested on that same plane.
            float depth = host.GetComponent<Transform>().position.z - 
                          cam.GetComponent<Transform>().position.z;

            // The touch position is widened to a Vector3 with z = 0 and the depth added on z. The
            // world result is then cut back to x and y.
            Vector2 point = cam.ScreenToWorldPoint((Vector3)touch.Position + depth * Vector3.forward);
            // The host is tested first, so where both heroes overlap the host gets the gift.
            if(host.HitTest(point))
            {
                gift.ThrowToHero(host);
            }
            else if(guest.HitTest(point))
            {
                gift.ThrowToHero(guest);
            }
        }
        // The method returns false whether or not a gift was thrown.
        return false;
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
    #region Helper Methods
    //==========================================================================
    bool CheckRunningComplete()
    {
        // A held left mouse button means the player is still interacting, so the scene is not
        // complete.
        if(Input.GetMouseButton(0))
        {
            return false;
        }
        
        GiftItem gift = GetComponentInChildren<GiftItem>();
        // A missing gift, or one whose animator has not reached Opened, also counts as not
        // complete.
        if(gift == null || 
           gift.Animator.State != GiftAnimatorState.Opened)
        {
            return false;
        }
        
        // The idle check is skipped in Goodbye because the heroes are then in their Goodbye state.
        // Without the skip, Goodbye would fall straight back to Running.
        if(State != SceneState.Goodbye)
        {
            HeroController[] heroes = GetComponentsInChildren<HeroController>();
            foreach(HeroController hero in heroes)
            {
                if(hero.State != HeroState.Idle)
                {
                    return false;
                }
            }
        }
        return true;
    }
    
    //--------------------------------------------------------------------------
    bool CheckTimeoutComplete()
    {
        // The comparison is strictly greater, so an elapsed time of exactly 2.0 is not yet enough.
        return TimeoutElapsed > TimeoutDuration;
    }
    
    //--------------------------------------------------------------------------
    bool CheckGoodbyeComplete()
    {
        HeroController[] heroes = GetComponentsInChildren<HeroController>();
        foreach(HeroController hero in heroes)
        {
            // Each hero must be in the Goodbye state and also playing its goodbye loop animator.
            // With no heroes, the loop does nothing and the result is true.
            if(hero.State != HeroState.Goodbye || 
               hero.CurrentAnimator != hero.GoodbyeLoopAnimator)
            {
                return false;
            }
        }
        return true;
    }
    
    //--------------------------------------------------------------------------
    public HeroController LastHero { get; set; }
    
    //--------------------------------------------------------------------------
    public HeroController NextHero 
    { 
        get 
        { 
            // Returns the first child hero that is not LastHero. With two heroes and LastHero set
            // to one of them, this yields the other one. It returns the first hero when LastHero
            // is null, and null when no other hero exists.
            HeroController[] heroes = GetComponentsInChildren<HeroController>();
            
            foreach(HeroController hero in heroes)
            {
                if(hero != LastHero) return hero;
            }
            
            return null;
        } 
    }
    #endregion
    
    //==========================================================================
    #region Toy Machine
    //==========================================================================
    List<string> AllToys { get; set; }
    /// <summary>
    /// CurrentToy is the toy most recently dealt; RemainingToys holds the names not yet dealt in
    /// the current round.
    /// </summary>
    string CurrentToy { get; set; }
    List<string> RemainingToys { get; set; }
    
    //--------------------------------------------------------------------------
    public void InitCurrentToy()
    {
        // The null check makes setup run once. The OpenCurrentToy call below calls back into this
        // method, but AllToys is already set by then, so there is no recursion.
        if(AllToys == null)
        {
            AllToys = new List<string>
            {
                "Bear",
                "Car1",
                "Car2",
                "Car3",
                "Duckie",
                "Koala",
                "Lion",
                "Monkey",
                "Train1",
                "Train2",
            };
            
            // Starting with an empty pool makes the first OpenCurrentToy refill it from AllToys.
            RemainingToys = new List<string>();
            OpenCurrentToy();
        }
    }
    
    //--------------------------------------------------------------------------
    public string GetCurrentToy()
    {
        InitCurrentToy();
        return CurrentToy;
    }
    
    //--------------------------------------------------------------------------
    public void OpenCurrentToy()
    {
        // Makes sure the lists exist even when this is called before GetCurrentToy.
        InitCurrentToy();
        
        if(RemainingToys.Count == 0)
        {
            RemainingToys = new List<string>(AllToys);
        }
        
        // The last remaining toy is dealt, and the pool is refilled with every other toy. This
        // means the next pick cannot repeat it across the refill. For example, with 10 toys, after
        // 9 random picks the 10th becomes current and the pool resets to the other 9.
        if(RemainingToys.Count == 1)
        {
            CurrentToy = RemainingToys[0];
            RemainingToys = new List<string>(AllToys);
            RemainingToys.Remove(CurrentToy);
        }
        else
        {
            // The int overload of Random.Range excludes its maximum, so the index is in
            // 0..Count-1. Remove then deletes that name so it is not dealt again this round.
            CurrentToy = RemainingToys[Random.Range(0, RemainingToys.Count)];
            RemainingToys.Remove(CurrentToy);
        }
    }
    #endregion
}
}
