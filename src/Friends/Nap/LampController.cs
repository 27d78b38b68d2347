/*
 * Switches a lamp on and off by tap, showing its "Dark" child while off, and pulses the lamp while
 * it is on and both heroes' blankets are fully up. Touches are hit-tested against the first child
 * renderer's bounds grown to double size, with one touch held at a time. A tap squishes the lamp,
 * toggles it and plays its AudioSource. Update then decides each frame between keeping the pulse
 * off during a squish, starting the pulse, and ending the pulse with a squish.
 */
using SagoApp;
using System.Collections.Generic;
using SagoTouch;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace Friends.Nap
{
public class LampController : MonoBehaviour, ISingleTouchObserver, IUnboundSingleTouchObserver
{
    //==========================================================================
    #region Member Vars
    //==========================================================================
    LampState m_State;
    #endregion
    
    //==========================================================================
    #region Memeber Properties
    //==========================================================================
	public Camera Camera
	{
		get 
		{ 
			// Climbs to the root of the hierarchy and takes the first Camera below it, recomputed
			// on every access.
			Transform root = GetComponent<Transform>();
			while(root.parent != null) 
			{
				root = root.parent;
			}
			return root.GetComponentInChildren<Camera>(); 
		}
	}
    /// <summary>
    /// Dark, Guest, Host and Pulse are all looked up again on every access; Guest and Host need an
    /// enclosing NapController.
    /// </summary>
    public Transform Dark { get { return GetComponent<Transform>().Find("Dark"); } }
    public HeroController Guest { get { return GetComponentInParent<NapController>().Guest; } }
    public HeroController Host { get { return GetComponentInParent<NapController>().Host; } }
    public PulseScaleBehaviour Pulse { get { return GetComponent<PulseScaleBehaviour>(); } }
    public SquishOnLandBehaviour Squish { get; protected set; }
	public LampState State
	{
		get { return m_State; }
		set 
		{ 
			LampState oldState = m_State;
			LampState newState = value;
			// The notifications fire only on a real change.
			if(oldState != newState)
			{
				OnStateWillChange(oldState, newState);
				m_State = value;
				OnStateDidChange(oldState, newState);
			}
		}
	}
    public Touch Touch { get; set; }
    #endregion

    //==========================================================================
    #region UNITY CALLBACKS
    //==========================================================================
    void OnEnable()
    {
        if(TouchDispatcher.Instance != null)
        {
            TouchDispatcher.Instance.Add(this, 0, true);
        }
    }
    //--------------------------------------------------------------------------
    void OnDisable()
    {
        if(Touch != null)
        {
            OnTouchCancelled(Touch);
        }
        
        if(TouchDispatcher.Instance != null)
        {
            TouchDispatcher.Instance.Remove(this);
        }
    }
    //--------------------------------------------------------------------------
    void Start()
    {
        // Init member vars.
        Squish = GetComponentInChildren<SquishOnLandBehaviour>();
        // Enabling and then disabling the behaviour runs its Unity enable and disable callbacks
        // once, before any squish is triggered.
        Squish.enabled = true;
        Squish.enabled = false;
        State = LampState.On;
    }
    //--------------------------------------------------------------------------
    void Update()
    {
        // While the squish behaviour is enabled, the pulse is kept off.
        if(Squish.enabled)
        {
            Pulse.enabled = false;
        }
        else if(this.State == LampState.On && 
                Guest.Blanket.State == BlanketState.On && 
                Host.Blanket.State == BlanketState.On)
        {
            // Trigger runs only when the pulse is not already enabled, so it is not restarted
            // every frame.
            if(!Pulse.enabled)
            {
                Pulse.Trigger();
            }
        }
        else if(Pulse.enabled)
        {
            // When the pulse condition ends, because the lamp was switched off or a blanket was
            // lowered, the pulse stops, the scale is reset to one and a squish plays.
            Pulse.enabled = false;
            GetComponent<Transform>().localScale = Vector3.one;
            Squish.Trigger();
        }
    }
    #endregion

    //==========================================================================
    #region Singleton Touch Callbacks
    //==========================================================================
    public bool OnTouchBegan(Touch touch)
    {
        if(Touch == null)
        {
            Vector3 world = ScreenToWorld(touch.Position);
            Bounds bounds = GetComponentInChildren<Renderer>().bounds;
            // Expand grows the size by the given amount, so the box doubles in every axis around
            // the same centre. For example, a 1 x 1 box becomes 2 x 2.
            bounds.Expand(bounds.size);
            if(bounds.Contains(world))
            {
                Touch = touch;
                GetComponentInChildren<SquishOnLandBehaviour>().Trigger();
                Toggle();
                GetComponent<AudioSource>().Play();
                return true;
            }
        }
    
        return false;
    }
    //--------------------------------------------------------------------------
    public void OnTouchMoved(Touch touch)
    {
    }
    //--------------------------------------------------------------------------
    public void OnTouchEnded(Touch touch)
    {
        // Clearing Touch lets the next tap be accepted.
        Touch = null;
    }
    //--------------------------------------------------------------------------
    public void OnTouchCancelled(Touch touch)
    {
        OnTouchEnded(touch);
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
        // A finger moving onto the lamp also counts as a tap, but only while no touch is held.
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
    #region Notification Handling
    //==========================================================================

	//--------------------------------------------------------------------------
	void OnStateWillChange(LampState oldState, LampState newState)
	{
	}

	//--------------------------------------------------------------------------
	void OnStateDidChange(LampState oldState, LampState newState)
	{
        if(newState == LampState.Off)
        {
            // Switching off shows the dark overlay and stops any pulse.
            Dark.gameObject.SetActive(true);
            Pulse.enabled = false;
        }
        else
        {
            Dark.gameObject.SetActive(false);
        }
	}
    #endregion
    
    //==========================================================================
    #region Helper Methods
    //==========================================================================
    Vector3 ScreenToWorld(Vector2 point)
    {
        return Camera.ScreenToWorldPoint(new Vector3(point.x, 
                                                     point.y, 
                                                     GetComponent<Transform>().position.z - 
                                                     Camera.GetComponent<Transform>().position.z));
    }
    //--------------------------------------------------------------------------
    void Toggle()
    {
        // Flips between On and Off; any other state is left as it is.
        if(State == LampState.On)
        {
            State = LampState.Off;
        }
        else if(State == LampState.Off)
        {
            State = LampState.On;
        }
    }
    #endregion
}
}
