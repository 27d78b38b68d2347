/*
 * Lets the player drag a blanket up or down, and maps the finger height to a 0..1 Ratio that picks
 * a frame of the blanket's mesh animation. While the blanket is held, each frame moves Ratio
 * toward the finger by at most MaxVelocity. Once released, it slides at MaxVelocity in the
 * direction set by Drop. On release, Drop is chosen from the average of the last 15 per-frame
 * velocities, or from the blanket being fully up; Toggle lets other code flip it. State becomes On
 * only when the blanket is released and Ratio has reached 1.
 */
using SagoEngine;
using SagoTouch;
using System.Collections.Generic;
using UnityEngine;
using Touch = SagoTouch.Touch;

namespace Friends.Nap
{
public class BlanketController : MonoBehaviour, ISingleTouchObserver, IUnboundSingleTouchObserver
{
    //==========================================================================
    #region Member Vars
    //==========================================================================
    [SerializeField] private float m_MaxVelocity;
    /// <summary>
    /// Both limits are in Ratio units per frame; Reset gives them defaults of 0.05 and 0.01.
    /// </summary>
    [SerializeField] private float m_MinVelocity;

    [System.NonSerialized] private BlanketState m_State;
    protected SoundSet m_SoundSet;
    #endregion
    
    //==========================================================================
    #region Member Properties
    //==========================================================================
    public MeshAnimator BlanketAnimator { get; protected set; }
    public Camera Camera
    {
        get 
        { 
            // Climbs to the root of the hierarchy and takes the first Camera below it. This is
            // recomputed on every access.
            Transform root = GetComponent<Transform>();
            while(root.parent != null) 
            {
                root = root.parent;
            }
            return root.GetComponentInChildren<Camera>(); 
        }
    }
    public BlanketDrop Drop { get; set; }
    public BlanketState State
    {
        get { return m_State; }
        protected set 
        {
            BlanketState oldState = m_State;
            BlanketState newState = value;
            // The notifications fire only on a real change; assigning the current value does
            // nothing.
            if(oldState != newState)
            {
                OnStateWillChange(oldState, newState);
                m_State = value;
                OnStateDidChange(oldState, newState);
            }
        }
    }
    public Touch Touch { get; protected set; }
    /// <summary>
    /// Ratio 0 means the blanket is fully down and 1 means fully up. It selects the animation
    /// frame.
    /// </summary>
    float Ratio { get; set; }
    float AverageVelocity 
    {
        get
        {
            // This is the mean of the kept samples, at most 15. A null or empty list gives 0.
            if(AverageVelocityValues != null && AverageVelocityValues.Count > 0)
            {
                float sum = 0.0f;
                for(int i = 0; i < AverageVelocityValues.Count; i++)
                {
                    sum += AverageVelocityValues[i];
                }
                return sum / AverageVelocityValues.Count;
            }
            return 0.0f;
        }
    }
    List<float> AverageVelocityValues { get; set; }
    float MaxVelocity
    {
        get { return m_MaxVelocity; }
        set { m_MaxVelocity = value; }
    }
    float MinVelocity
    {
        get { return m_MinVelocity; }
        set { m_MinVelocity = value; }
    }
    /// <summary>
    /// These are the world y limits of the drag. A finger at y = -1.1 maps to Ratio 0 and one at
    /// -0.2 maps to 1. For example, y = -0.65 gives (-0.65 + 1.1) / 0.9 = 0.5.
    /// </summary>
    float LowerLimit { get { return -1.1f; } }
    float UpperLimit { get { return -0.2f; } }
    public SoundSet SoundSet 
    { 
        get
        {
            // The lookup result is cached. If no SoundSet is found, the field stays null and the
            // lookup repeats on the next access.
            m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>();
            return m_SoundSet;
        }
    }
    
    //--------------------------------------------------------------------------
    protected void PlaySound(string key)
    {
        // The Unity object's bool conversion is false when the component is absent, and the sound
        // is then silently skipped.
        if(this.SoundSet)
        {
            this.SoundSet.Play(key);
        }
    }
    
    //--------------------------------------------------------------------------
    protected void PlaySound(string key, float delay)
    {
        if(this.SoundSet)
        {
            this.SoundSet.PlayDelayed(key, delay);
        }
    }
    #endregion

    //==========================================================================
    #region UNITY CALLBACKS
    //==========================================================================
    void OnEnable()
    {
        if(TouchDispatcher.Instance != null)
        {
            // The touch dispatcher is joined only if one exists; OnDisable leaves it again.
            TouchDispatcher.Instance.Add(this, 1, true);
        }
    }
    
    //--------------------------------------------------------------------------
    void OnDisable()
    {
        // An active drag is ended first, so Drop is settled and Touch cleared before the component
        // stops getting touches.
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
    void Reset()
    {
        // Reset values.
        MaxVelocity = 0.05f;
        MinVelocity = 0.01f;
    }
    
    //--------------------------------------------------------------------------
    void Start()
    {
        // Init member vars.
        AverageVelocityValues = new List<float>();
        BlanketAnimator = GetComponentInChildren<MeshAnimator>();
        Drop = BlanketDrop.Off;
        State = BlanketState.Off;
    }

    //--------------------------------------------------------------------------
    public void Toggle()
    {
        // Flips Drop and plays the matching sound. Any other Drop value is left unchanged and
        // silent.
        if(Drop == BlanketDrop.Off)
        {
            Drop = BlanketDrop.On;
            PlaySound("Up");
        }
        else if(Drop == BlanketDrop.On)
        {
            Drop = BlanketDrop.Off;
            PlaySound("Down");
        }
    }
    
    //--------------------------------------------------------------------------
    void Update()
    {
        if(Touch != null)
        {
            Vector3 world = ScreenToWorld(Touch.Position);
            float oldRatio = Ratio;
            // This is the finger's height as a ratio between LowerLimit and UpperLimit, clamped to
            // 0..1.
            float newRatio = (world.y - LowerLimit) / (UpperLimit - LowerLimit);
            newRatio = Mathf.Clamp(newRatio, 0.0f, 1.0f);
            float velocity = newRatio - oldRatio;
            // The step is capped at MaxVelocity. For example, moving from 0.2 toward a finger at
            // 0.9 gives a step of 0.7, capped to 0.05, so the new Ratio is 0.25.
            velocity = Mathf.Clamp(velocity, -MaxVelocity, MaxVelocity);
            float ratio = oldRatio + velocity;
            // Hitting either end records a velocity of zero, so pressing the blanket against a
            // limit does not count as a flick.
            if(ratio >= 1)
            {
                ratio = 1;
                velocity = 0.0f;
            }
            else if(ratio <= 0.0f)
            {
                ratio = 0.0f;
                velocity = 0.0f;
            }
            AverageVelocityValues.Add(velocity);
            Ratio = ratio;
        }
        else
        {
            float oldRatio = Ratio;
            // This average is overwritten whenever Drop is On or Off, so it is used only for any
            // other Drop value.
            float velocity = AverageVelocity;
            
            if(Drop == BlanketDrop.On)
            {
                velocity = MaxVelocity;
            }
            else if(Drop == BlanketDrop.Off)
            {
                velocity = MaxVelocity * -1.0f;
            }
            
            float ratio = oldRatio + velocity;
            if(ratio >= 1)
            {
                ratio = 1;
                velocity = 0.0f;
            }
            else if(ratio <= 0.0f)
            {
                ratio = 0.0f;
                velocity = 0.0f;
            }
            // Once the slide has stopped at an end, its velocity is zero and the history is
            // cleared. While sliding at the default 0.05, the history is kept.
            if(Mathf.Abs(velocity) < MinVelocity)
            {
                AverageVelocityValues.Clear();
            }
            // Zeros are stored while released, so a later drag starts from a low average.
            AverageVelocityValues.Add(0.0f);
            Ratio = ratio;
        }
        // At most 15 samples are kept, with the oldest dropped first.
        while(AverageVelocityValues.Count > 15)
        {
            AverageVelocityValues.RemoveAt(0);
        }
        
        // Update animator.
        BlanketAnimator.Jump(Mathf.RoundToInt(Ratio * BlanketAnimator.LastIndex));
        
        if(Touch == null)
        {
            // Only a fully raised blanket counts as On. Ratio reaches exactly 1 through the clamps
            // above. While the blanket is held, State keeps its previous value.
            State = Ratio < 1.0f ? BlanketState.Off : BlanketState.On;
        }
    }
    #endregion
    
    //==========================================================================
    #region Single Touch Callbacks
    //==========================================================================
    public bool OnTouchBegan(Touch touch)
    {
        // Only one touch is tracked at a time, so a second touch during a drag is refused.
        if(Touch == null)
        {
            Vector3 world = ScreenToWorld(touch.Position);
            // The hit test uses the first child Renderer's world bounds, with the touch projected
            // onto the blanket's own z plane.
            if(GetComponentInChildren<Renderer>().bounds.Contains(world))
            {
                Touch = touch;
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
        // Release keeps the blanket rising if the average upward speed is at least MinVelocity, or
        // if it is already fully up. For example, an average of 0.03 against 0.01 gives On, while
        // a downward flick's negative average gives Off.
        if(AverageVelocity >= MinVelocity || Ratio >= 1.0f)
        {
            Drop = BlanketDrop.On;
            PlaySound("Up");
        }
        else
        {
            Drop = BlanketDrop.Off;
            // The Down sound plays only if the blanket is not already showing frame 0.
            if(BlanketAnimator.CurrentFrame > 0)
            {
                PlaySound("Down");
            }
        }

        Touch = null;
    }
    
    //--------------------------------------------------------------------------
    public void OnTouchCancelled(Touch touch)
    {
        // A cancelled touch is handled exactly like an ended one.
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
        // Moves are treated like a new touch, so a finger sliding onto the blanket can grab it.
        // OnTouchBegan refuses this while a touch is already held.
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
    #region State Notifications
    //==========================================================================
    void OnStateWillChange(BlanketState oldState, BlanketState newState)
    {
    }
    
    //--------------------------------------------------------------------------
    void OnStateDidChange(BlanketState oldState, BlanketState newState)
    {
    }
    #endregion

    //==========================================================================
    #region Helper Methods
    //==========================================================================
    Vector3 ScreenToWorld(Vector2 point)
    {
        // The z argument is the distance from the camera to the blanket, so the returned point
        // lies on the blanket's plane.
        return Camera.ScreenToWorldPoint(new Vector3(point.x, 
                                                     point.y, 
                                                     GetComponent<Transform>().position.z - 
                                                     Camera.GetComponent<Transform>().position.z));
    }  
    #endregion
}
}
