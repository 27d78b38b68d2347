/*
 * Ends the nap scene: once both heroes are asleep, the lamp is off and no mouse button is held, it
 * waits more than TimeoutDuration (2 seconds) and then draws the curtain toward "WorldScene". If
 * any condition breaks during the wait, it returns to Active. Complete has no branch, so the
 * curtain is requested only once.
 */
using UnityEngine;

namespace Friends.Nap
{
public class NapController : MonoBehaviour
{
    //==========================================================================
    #region Member Properties
    //==========================================================================
    public HeroController Guest { get; protected set; }
    public HeroController Host { get; protected set; }
    public LampController Lamp { get; protected set; }
    public NapState State { get; protected set; }
    public float TimeoutDuration { get; set; }
    public float TimeoutElapsed { get; set; }
    #endregion

    //==========================================================================
    #region UNITY CALLBACKS
    //==========================================================================
    void Start()
    {
        // Init memeber vars.
        Guest = GameObject.Find("Guests").GetComponentInChildren<HeroController>();
        Host = GameObject.Find("Hosts").GetComponentInChildren<HeroController>();
        Lamp = GetComponentInChildren<LampController>();
        TimeoutDuration = 2.0f;
        TimeoutElapsed = 0.0f;
        State = NapState.Active;
    }

    //--------------------------------------------------------------------------
    void Update()
    {
        if(State == NapState.Active)
        {
            if(CheckActiveComplete())
            {
                // The counter is reset on entry, so each wait counts from zero.
                TimeoutElapsed = 0.0f;
                State = NapState.Timeout;
            }
        }
        else if(State == NapState.Timeout)
        {
            TimeoutElapsed += Time.deltaTime;
            // Breaking a condition ends the wait; the counter is reset on the next entry.
            if(!CheckActiveComplete())
            {
                State = NapState.Active;
            }
            else if(CheckTimeoutComplete())
            {
                Object.FindObjectOfType<CurtainCallToScene>().DrawCurtain("WorldScene");
                State = NapState.Complete;
            }
        }
    }
    #endregion
    
    //==========================================================================
    #region Helper Methods
    //==========================================================================
    bool CheckActiveComplete()
    {
        return Guest.State == HeroState.Sleep && 
               Host.State == HeroState.Sleep && 
               Lamp.State == LampState.Off &&
               !Input.GetMouseButton(0);
    }

    //--------------------------------------------------------------------------
    bool CheckTimeoutComplete()
    {
        // The comparison is strictly greater, so exactly 2.0 seconds is not yet enough.
        return TimeoutElapsed > TimeoutDuration;
    }
    #endregion
}
}
