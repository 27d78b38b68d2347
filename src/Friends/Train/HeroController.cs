/*
 * Runs a hero character's animations as a small state machine. Public methods such as HighFive or
 * Puppet set State, and the State setter calls OnStateDidChange only when the value really
 * changes, which plays the matching animator on the child MeshSet. Update polls animator
 * completion every frame to chain follow-ups (intro into loop, transition into idle), counts the
 * puppet timeout that sends the hero back to Idle, and eases the local position toward a raised
 * offset during a high five. Animators are looked up by name, preferring a Host or Guest variant
 * depending on the names of the hero's ancestors.
 */
using System;
using SagoEasing;
using SagoEngine;
using UnityEngine;

namespace Friends.Train
{
  public enum HeroState
  {
    None,
    Goodbye,
    HighFive,
    Idle,
    Laugh,
    Ooh,
    Puppet,
  }

  public class HeroController : MonoBehaviour, IMeshAnimatorDelegate
  {
    /// <summary>
    /// Face must be initialised before State is set, because OnStateDidChange writes Face.Enabled.
    /// m_State starts as None (the enum's first value), so assigning Idle is a real change and
    /// starts the idle animation.
    /// </summary>
    private void Awake ()
    {
      InitAnimators();
      InitFace();
      InitOffset();
      InitTimeout();

      Scene = GetComponentInParent<SceneController>();
      State = HeroState.Idle;
    }

    private void Start ()
    {
      // Takes the first other HeroController in the scene, or null when this is the only one.
      OtherHero = GetOtherHero();
    }

    private void Update ()
    {
      // After Goodbye animation ...
      if ((State == HeroState.Goodbye) && (CurrentAnimator == GoodbyeInAnimator) && GoodbyeInAnimator.IsComplete)
      {
        // ... play Goodbye loop.
        MeshSet.Play(GoodbyeLoopAnimator.name);
      }

      // After HighFive animation ...
      if ((State == HeroState.HighFive) && HighFiveAnimator.IsComplete)
      {
        // ... return to idle state.
        Idle();
      }

      // After PuppetToIdle animation ...
      if ((State == HeroState.Idle) && (CurrentAnimator == PuppetToIdleAnimator) && PuppetToIdleAnimator.IsComplete)
      {
        // ... play idle loop.
        MeshSet.Play(IdleAnimator.name);
      }

      // After Ooh animation ...
      if ((State == HeroState.Ooh) && OohAnimator.IsComplete)
      {
        // ... return to idle state.
        Idle();
      }

      // After Laugh animation ...
      if ((State == HeroState.Laugh) && LaughAnimator.IsComplete)
      {
        // ... return to idle state.
        Idle();
      }

      // After IdleToPuppet animation
      if (State == HeroState.Puppet)
      {
        // This runs once: after PuppetAnimator starts playing, CurrentAnimator no longer equals
        // IdleToPuppetAnimator.
        if ((IdleToPuppetAnimator == CurrentAnimator) && IdleToPuppetAnimator.IsComplete)
        {
          // ... play puppet loop.
          Face.Enabled = true;
          MeshSet.Play(PuppetAnimator.name);

          // ... reset the timeout timer.
          TimeoutElapsed = 0.0f;
        }

        // If puppeted by an incomplete sequence ...
        // ... prevent the timeout timer from starting.
        else if (Scene.AnyItemIsGrabbed || !Scene.AllCarsConnected)
        {
          // The timer is held at zero while any item is grabbed or while some cars are still
          // unconnected, so the countdown only begins once the scene has settled.
          TimeoutElapsed = 0.0f;
        }

        // If not yet timed out ...
        // ... increase the timeout timer.
        else if (TimeoutElapsed < TimeoutDuration)
        {
          // TimeoutDuration is 3.0, so at 60 frames per second the hero leaves the puppet loop
          // after about 180 settled frames.
          TimeoutElapsed += Time.deltaTime;
        }

        // If timed out ...
        else
        {
          // ... return the hero to the idle state ...
          TimeoutElapsed = 0.0f;
          // CurrentAnimator is PuppetAnimator here, so Idle plays PuppetToIdle first, and the
          // PuppetToIdle check above then switches to the idle loop.
          Idle();
        }
      }

      // Outside HighFive the target equals DefaultOffset, so the position stays at the default
      // whatever the envelope is.
      GetComponent<Transform>().localPosition = Cubic.EaseInOut(DefaultOffset, GetOffsetTarget(State), GetOffsetEnvelope(State));
    }

    // MeshAnimatorDelegate

    public void OnMeshAnimatorPlay (MeshAnimator animator)
    {
      // Each callback is forwarded to a MeshAnimatorDelegate component on the same object, because
      // InitAnimators made this controller the delegate of every child animator.
      GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorPlay(animator);
    }

    public void OnMeshAnimatorFrame (MeshAnimator animator)
    {
      GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorFrame(animator);

      // Host-only special fx
      if (IsHost && (animator == HighFiveAnimator) && (animator.CurrentIndex == 11) && (HighFiveFxAnimator != null))
      {
        HighFiveFxAnimator.GetComponent<Renderer>().enabled = true;
        HighFiveFxAnimator.Play();
      }
    }

    public void OnMeshAnimatorStop (MeshAnimator animator)
    {
      GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorStop(animator);
    }

    // State management

    private void OnStateWillChange (HeroState oldState, HeroState newState)
    {
    }

    private void OnStateDidChange (HeroState oldState, HeroState newState)
    {
      // Every case turns the face off. Face tracking comes back on only when the puppet loop
      // starts, either in Update or in a non-animated Puppet call.
      switch (newState)
      {
        case HeroState.Goodbye:
          Face.Enabled = false;
          MeshSet.Play(GoodbyeInAnimator.name);
          break;
        case HeroState.HighFive:
          Face.Enabled = false;
          MeshSet.Play(HighFiveAnimator.name);
          break;
        case HeroState.Idle:
          Face.Enabled = false;
          // Leaving Puppet plays a transition instead of cutting straight to the idle loop.
          if (CurrentAnimator == PuppetAnimator)
          {
            MeshSet.Play(PuppetToIdleAnimator.name);
          }
          else
          {
            MeshSet.Play(IdleAnimator.name);
          }
          break;
        case HeroState.Laugh:
          Face.Enabled = false;
          MeshSet.Play(LaughAnimator.name);
          break;
        case HeroState.Ooh:
          Face.Enabled = false;
          MeshSet.Play(OohAnimator.name, 2);
          break;
        case HeroState.Puppet:
          Face.Enabled = false;
          MeshSet.Play(IdleToPuppetAnimator.name);
          break;
        default:
          Face.Enabled = false;
          MeshSet.Stop("None");
          break;
      }
    }

    // Public

    public void Goodbye ()
    {
      State = HeroState.Goodbye;
    }

    public void HighFive ()
    {
      State = HeroState.HighFive;
    }

    public void Idle ()
    {
      State = HeroState.Idle;
    }

    public void Laugh ()
    {
      State = HeroState.Laugh;
    }

    public void Ooh ()
    {
      State = HeroState.Ooh;
    }

    public void Puppet ()
    {
      State = HeroState.Puppet;
    }

    public void Puppet (Component target)
    {
      Puppet(target, true);
    }

    /// <summary>
    /// When the hero is already in Puppet, the State assignment does nothing, so only the face
    /// target changes. The non-animated path skips IdleToPuppet: it goes straight to the puppet
    /// loop, enables the face and restarts the timeout.
    /// </summary>
    public void Puppet (Component target, bool animated)
    {
      // A null or destroyed target leaves the face with no target.
      Face.Target = ((target) ? target.GetComponent<Transform>() : null);
      State = HeroState.Puppet;

      if (!animated)
      {
        Face.Enabled = true;
        MeshSet.Play(PuppetAnimator.name);
        TimeoutElapsed = 0.0f;
      }
    }

    // Delegate Target

    public bool HitTest (Vector2 point)
    {
      Bounds bounds = Bounds;
      // The Vector2 cast sets the center's z to 0, so a 2D point (z 0) can hit the bounds whatever
      // depth the renderers are at.
      bounds.center = (Vector2)bounds.center;

      return bounds.Contains(point);
    }

    // Offset tweening

    private Vector3 GetOffsetTarget (HeroState state)
    {
      if (State == HeroState.HighFive)
      {
        return HighFiveOffset;
      }

      return DefaultOffset;
    }

    private float GetOffsetEnvelope (HeroState state)
    {
      float envelope = 1.0f;

      if (State == HeroState.HighFive)
      {
        // Hero rises up during fx so catch comes from below,
        // this envelope brings him back down
        int lastIndex = HighFiveAnimator.LastIndex;
        float progress = HighFiveAnimator.Progress;
        // Frame indices 0, 8, 16 and 19 become fractions of the animation: for LastIndex 20 they
        // are 0, 0.4, 0.8 and 0.95.
        float start = Mathf.Clamp(0.0f / lastIndex, 0.0f, 1.0f);
        float peak = Mathf.Clamp(8.0f / lastIndex, 0.0f, 1.0f);
        float end = Mathf.Clamp(16.0f / lastIndex, 0.0f, 1.0f);
        float down = Mathf.Clamp(19.0f / lastIndex, 0.0f, 1.0f);

        // Rise: with LastIndex 20 and progress 0.2, envelope is 0.2 / 0.4 = 0.5. Between peak and
        // end it stays 1.
        if (progress < peak)
        {
          envelope = (progress - start) / (peak - start);
        }

        // Fall: progress 0.875 gives 1 - 0.075 / 0.15 = 0.5, reaching 0 at progress 0.95.
        if (progress > end)
        {
          envelope = 1.0f - ((progress - end) / (down - end));
        }
      }

      // Values past the descent go negative, and this clamp holds them at 0.
      return Mathf.Clamp(envelope, 0.0f, 1.0f);
    }

    // Animator

    private MeshAnimator GetAnimator (string name)
    {
      MeshAnimator animator = MeshSet.FindAnimator(name);
      MeshAnimator guest = MeshSet.FindAnimator(name + "Guest");
      MeshAnimator host = MeshSet.FindAnimator(name + "Host");

      // For name "HighFive", a host gets "HighFiveHost" if it exists, a guest gets
      // "HighFiveGuest", and otherwise the plain animator is returned. For a host, the plain one
      // is turned 180 degrees about y each time it is looked up.
      if (IsHost && (host != null))
      {
        return host;
      }
      if (IsGuest && (guest != null))
      {
        return guest;
      }
      if (IsHost && (animator != null))
      {
        // Rotate animator to face left toward guest
        animator.GetComponent<Transform>().localEulerAngles = new Vector3(0, 180, 0);
      }
      return animator;
    }

    private HeroController GetOtherHero ()
    {
      foreach (HeroController controller in FindObjectsOfType(typeof(HeroController)))
      {
        if (controller != this)
        {
          return controller;
        }
      }

      return null;
    }

    // Initialization

    private void InitAnimators ()
    {
      // Passing true also includes inactive animators, so animators that are enabled later still
      // report to this controller.
      foreach (MeshAnimator animator in GetComponentsInChildren<MeshAnimator>(true))
      {
        animator.Delegate = this;
      }
    }

    private void InitFace ()
    {
      Face = GetComponentInChildren<TargetTrackingFace>();
      Face.Enabled = false;
    }

    private void InitOffset ()
    {
      DefaultOffset = GetComponent<Transform>().localPosition;
      // This is an absolute local position, not an offset added to DefaultOffset; the easing in
      // Update moves between the two positions.
      HighFiveOffset = Vector3.up * 0.35f;
    }

    private void InitTimeout ()
    {
      TimeoutDuration = 3.0f;
    }

    // Public Properties

    public MeshAnimator CurrentAnimator
    {
      // Null when nothing is playing, so the CurrentAnimator comparisons in Update are simply
      // false.
      get { return MeshSet.ActiveElement != null ? MeshSet.ActiveElement.Animator : null; }
    }
    private Vector3 DefaultOffset { get; set; }
    public MeshAnimator GoodbyeInAnimator
    {
      get { return GetAnimator("GoodbyeIn"); }
    }
    public MeshAnimator GoodbyeLoopAnimator
    {
      get { return GetAnimator("GoodbyeLoop"); }
    }
    private Vector3 HighFiveOffset { get; set; }
    public MeshAnimator HighFiveAnimator
    {
      get { return GetAnimator("HighFive"); }
    }
    public MeshAnimator HighFiveFxAnimator
    {
      get { return GetAnimator("HighFiveFx"); }
    }
    /// <summary>
    /// Idle, IdleToPuppet, Laugh, Puppet and PuppetToIdle use FindAnimator directly, so they get no
    /// Host or Guest variant and no rotation.
    /// </summary>
    public MeshAnimator IdleAnimator
    {
      get { return MeshSet.FindAnimator("Idle"); }
    }
    public MeshAnimator IdleToPuppetAnimator
    {
      get { return MeshSet.FindAnimator("IdleToPuppet"); }
    }
    public MeshAnimator LaughAnimator
    {
      get { return MeshSet.FindAnimator("Laugh"); }
    }
    public MeshAnimator OohAnimator
    {
      get { return GetAnimator("Ooh"); }
    }
    public MeshAnimator PuppetAnimator
    {
      get { return MeshSet.FindAnimator("Puppet"); }
    }
    public MeshAnimator PuppetToIdleAnimator
    {
      get { return MeshSet.FindAnimator("PuppetToIdle"); }
    }

    // Public Properties

    public Bounds Bounds
    {
      get
      {
        bool hasBounds = false;
        // The result is the union of every child renderer's bounds. With no renderers it is a
        // zero-size box at the transform's position.
        Bounds bounds = new Bounds();

        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
          if (!hasBounds)
          {
            bounds = renderer.bounds;
            hasBounds = true;
          }
          else
          {
            bounds.Encapsulate(renderer.bounds);
          }
        }

        if (!hasBounds)
        {
          bounds = new Bounds();
          bounds.center = GetComponent<Transform>().position;
        }

        return bounds;
      }
    }
    public TargetTrackingFace Face { get; protected set; }
    public bool IsGuest
    {
      get
      {
        for (Transform t = GetComponent<Transform>(); t.parent != null; t = t.parent)
        {
          // Matches by prefix, so any ancestor name beginning with "Guest" counts.
          if (t.name.StartsWith("Guest"))
          {
            return true;
          }
        }

        return false;
      }
    }
    public bool IsHost
    {
      get
      {
        for (Transform t = GetComponent<Transform>(); t.parent != null; t = t.parent)
        {
          if (t.name.StartsWith("Host"))
          {
            return true;
          }
        }

        return false;
      }
    }
    public MeshSet MeshSet
    {
      get { return GetComponentInChildren<MeshSet>(); }
    }
    public HeroController OtherHero { get; protected set; }
    public SceneController Scene { get; protected set; }
    public HeroState State
    {
      get
      {
        return m_State;
      }

      protected set
      {
        HeroState oldValue = m_State;
        HeroState newValue = value;

        // Setting the current state again is ignored, so calling HighFive during a high five does
        // not restart its animation.
        if (oldValue != newValue)
        {
          OnStateWillChange(oldValue, newValue);
          m_State = value;
          OnStateDidChange(oldValue, newValue);
        }
      }
    }
    public float TimeoutElapsed { get; protected set; }
    public float TimeoutDuration { get; protected set; }
    private HeroState m_State;
  }
}
