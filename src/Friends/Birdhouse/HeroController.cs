/*
 * Drives one hero character through a small state machine of animations. Public methods such as
 * Celebrate or Puppet only assign State, and the setter calls OnStateDidChange when the value
 * actually changes. That callback starts the matching MeshSet clip and turns the tracking face
 * off. Each frame, Update polls animator completion to chain clips (GoodbyeIn into GoodbyeLoop,
 * IdleToPuppet into Puppet, PuppetToIdle into Idle) or to return to Idle. It also counts the
 * puppet timeout and eases the local position toward the high-five offset. Awake runs its Init
 * steps before assigning State because a state change reads Face and the animators.
 */
using System;
using Friends;
using SagoEasing;
using SagoEngine;
using UnityEngine;

namespace Friends.Birdhouse {
  public class HeroController : MonoBehaviour, IMeshAnimatorDelegate {
    public MeshAnimator CelebrateAnimator { get { return MeshSet.FindAnimator("Celebrate"); } }
    public MeshAnimator CurrentAnimator { get { return MeshSet.ActiveElement != null ? MeshSet.ActiveElement.Animator : null; } }
    /// <summary>
    /// Goodbye, high-five and ooh clips go through GetAnimator, so they can resolve to a Host- or
    /// Guest-suffixed variant. The other clips are looked up by plain name. Every property here
    /// searches the MeshSet again on each read; nothing is cached.
    /// </summary>
    public MeshAnimator GoodbyeInAnimator { get { return GetAnimator("GoodbyeIn"); } }
    public MeshAnimator GoodbyeLoopAnimator { get { return GetAnimator("GoodbyeLoop"); } }
    public MeshAnimator HighFiveAnimator { get { return GetAnimator("HighFive"); } }
    public MeshAnimator IdleAnimator { get { return MeshSet.FindAnimator("Idle"); } }
    public MeshAnimator IdleToPuppetAnimator { get { return MeshSet.FindAnimator("IdleToPuppet"); } }
    public MeshAnimator LaughAnimator { get { return MeshSet.FindAnimator("Laugh"); } }
    public MeshAnimator OohAnimator { get { return GetAnimator("Ooh"); } }
    public MeshAnimator PuppetAnimator { get { return MeshSet.FindAnimator("Puppet"); } }
    public MeshAnimator PuppetToIdleAnimator { get { return MeshSet.FindAnimator("PuppetToIdle"); } }

    /// <summary>
    /// Looked up through the enclosing SceneController on every read. Without a SceneController
    /// parent, the chained call throws instead of returning null.
    /// </summary>
    public BirdhouseController Birdhouse {
      get {
        return GetComponentInParent<SceneController>().GetComponentInChildren<BirdhouseController>();
      }
    }

    /// <summary>
    /// Union of every child renderer's world bounds. With no renderers, it is a zero-size box
    /// centred on this object's position.
    /// </summary>
    public Bounds Bounds {
      get {
        var initialized = false;
        var bounds = new Bounds();
        foreach (var renderer in GetComponentsInChildren<Renderer>()) {
          if (!initialized) {
            bounds = renderer.bounds;
            initialized = true;
          } else {
            bounds.Encapsulate(renderer.bounds);
          }
        }
        if (!initialized) {
          bounds = new Bounds();
          bounds.center = GetComponent<Transform>().position;
        }
        return bounds;
      }
    }

    public TargetTrackingFace Face { get; protected set; }
    public HammerItem Hammer { get; protected set; }

    public bool IsGuest {
      get {
        // Walks from this transform upward but stops once a transform has no parent, so the root
        // object's own name is never checked; a hero that is itself the root reports false.
        for (var transform = GetComponent<Transform>(); transform.parent != null; transform = transform.parent) {
          if (transform.name.StartsWith("Guest")) {
            return true;
          }
        }
        return false;
      }
    }

    public bool IsHost {
      get {
        for (var transform = GetComponent<Transform>(); transform.parent != null; transform = transform.parent) {
          if (transform.name.StartsWith("Host")) {
            return true;
          }
        }
        return false;
      }
    }

    public MeshSet MeshSet { get { return GetComponentInChildren<MeshSet>(); } }
    public HeroController OtherHero { get; protected set; }

    /// <summary>
    /// Assigning the current value is a no-op, so calling Idle() while already Idle does not
    /// restart the idle clip.
    /// </summary>
    public HeroState State {
      get {
        return m_State;
      }
      protected set {
        var oldState = m_State;
        var newState = value;
        if (oldState != newState) {
          OnStateWillChange(oldState, newState);
          m_State = value;
          OnStateDidChange(oldState, newState);
        }
      }
    }

    public float TimeoutElapsed { get; protected set; }
    public float TimeoutDuration { get; protected set; }

    protected Vector3 DefaultOffset { get; set; }
    protected Vector3 HighFiveOffset { get; set; }

    /// <summary>
    /// Returns HighFiveOffset only while State is HighFive. In every other state, the ease in
    /// Update collapses to DefaultOffset.
    /// </summary>
    protected Vector3 GetOffsetTarget(HeroState state) {
      if (State == HeroState.HighFive) {
        return HighFiveOffset;
      } else {
        return DefaultOffset;
      }
    }

    /// <summary>
    /// Builds a 0..1 weight for the high-five lean from clip frames: it ramps up over frames 0-8,
    /// holds at 1 over 8-16 and ramps down over 16-19, with frames converted to fractions of
    /// LastIndex. Example with LastIndex 20: the cut-offs are 0.4, 0.8 and 0.95, so progress 0.2
    /// gives 0.5 and progress 0.875 gives 1 - 0.075/0.15 = 0.5. Past 0.95 the value clamps to 0.
    /// </summary>
    protected float GetOffsetEnvelope(HeroState state) {
      var value = 1.0f;
      if (State == HeroState.HighFive) {
        var maxFrame = HighFiveAnimator.LastIndex;
        var progress = HighFiveAnimator.Progress;
        var progressStart = Mathf.Clamp(0.0f / maxFrame, 0.0f, 1.0f);
        var progressTargetStart = Mathf.Clamp(8.0f / maxFrame, 0.0f, 1.0f);
        var progressTargetEnd = Mathf.Clamp(16.0f / maxFrame, 0.0f, 1.0f);
        var progressEnd = Mathf.Clamp(19.0f / maxFrame, 0.0f, 1.0f);
        if (progress < progressTargetStart) {
          value = (progress - progressStart) / (progressTargetStart - progressStart);
        }
        if (progress > progressTargetEnd) {
          value = 1.0f - (progress - progressTargetEnd) / (progressEnd - progressTargetEnd);
        }
      }
      return Mathf.Clamp(value, 0.0f, 1.0f);
    }

    protected void Awake() {
      InitAnimators();
      InitFace();
      InitOffset();
      InitTimeout();
      State = HeroState.Idle;
    }

    /// <summary>
    /// Hammer and OtherHero are resolved in Start, after every object's Awake has run.
    /// </summary>
    protected void Start() {
      Hammer = GetHammer();
      OtherHero = GetOtherHero();
    }

    protected void Update() {
      // Touching the hammer or holding hero ownership of the birdhouse resets the puppet timeout
      // every frame. Puppet mode therefore only times out after TimeoutDuration seconds with
      // neither.
      if (Hammer && Hammer.Touch != null) {
        TimeoutElapsed = 0f;
      }

      if (Birdhouse && Birdhouse.IsHeroOwner) {
        TimeoutElapsed = 0f;
      }

      if (State == HeroState.Celebrate) {
        if (CelebrateAnimator.IsComplete) {
          Idle();
        }
      }

      if (State == HeroState.Goodbye) {
        // GoodbyeLoop never leads back to Idle on its own; SceneController waits for every hero to
        // reach it.
        if (GoodbyeInAnimator == CurrentAnimator) {
          if (GoodbyeInAnimator.IsComplete) {
            MeshSet.Play(GoodbyeLoopAnimator.name);
          }
        }
      }

      if (State == HeroState.HighFive) {
        if (HighFiveAnimator.IsComplete) {
          Idle();
        }
      }

      if (State == HeroState.Idle) {
        // After leaving Puppet, the PuppetToIdle transition plays first, then the plain idle clip
        // once it completes.
        if (PuppetToIdleAnimator == CurrentAnimator) {
          if (PuppetToIdleAnimator.IsComplete) {
            MeshSet.Play(IdleAnimator.name);
          }
        }
      }

      if (State == HeroState.Ooh) {
        if (OohAnimator.IsComplete) {
          Idle();
        }
      }

      if (State == HeroState.Laugh) {
        if (LaughAnimator.IsComplete) {
          Idle();
        }
      }

      if (State == HeroState.Puppet) {
        // While the IdleToPuppet transition plays, the face stays off. When it completes, the face
        // is enabled, the Puppet clip starts and the timeout restarts from 0. After that, the hero
        // falls back to Idle once TimeoutDuration (2 s) passes, unless the birdhouse is
        // hero-owned.
        if (IdleToPuppetAnimator == CurrentAnimator) {
          if (IdleToPuppetAnimator.IsComplete) {
            Face.Enabled = true;
            MeshSet.Play(PuppetAnimator.name);
            TimeoutElapsed = 0f;
          }
        } else {
          if (TimeoutElapsed < TimeoutDuration) {
            TimeoutElapsed += Time.deltaTime;
          } else {
            if (!Birdhouse || !Birdhouse.IsHeroOwner) {
              Idle();
            }
          }
        }
      }

      // With an envelope of 0 this is exactly DefaultOffset, so the hero rests where Awake found
      // it.
      GetComponent<Transform>().localPosition = Cubic.EaseInOut(DefaultOffset, GetOffsetTarget(State), GetOffsetEnvelope(State));
    }

    #region MeshAnimatorDelegate

    /// <summary>
    /// Animator callbacks are forwarded to a MeshAnimatorDelegate component on the same object;
    /// InitAnimators makes this controller the delegate of every child animator.
    /// </summary>
    public void OnMeshAnimatorPlay(MeshAnimator animator) {
      GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorPlay(animator);
    }
    public void OnMeshAnimatorFrame(MeshAnimator animator) {
      GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorFrame(animator);
    }
    public void OnMeshAnimatorStop(MeshAnimator animator) {
      GetComponent<MeshAnimatorDelegate>().OnMeshAnimatorStop(animator);
    }

    #endregion MeshAnimatorDelegate

    #region State

    protected HeroState m_State;
    protected void OnStateWillChange(HeroState oldState, HeroState newState) {

    }

    /// <summary>
    /// Every branch disables the face; only the puppet branch of Update turns it back on.
    /// </summary>
    protected void OnStateDidChange(HeroState oldState, HeroState newState) {
      switch (newState) {
      case HeroState.Celebrate:
        Face.Enabled = false;
        MeshSet.Play(CelebrateAnimator.name);
        break;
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
        // Chooses the PuppetToIdle transition only when the Puppet clip itself is showing. Leaving
        // during IdleToPuppet jumps straight to the idle clip.
        if (CurrentAnimator == PuppetAnimator) {
          MeshSet.Play(PuppetToIdleAnimator.name);
        } else {
          MeshSet.Play(IdleAnimator.name);
        }
        break;
      case HeroState.Laugh:
        Face.Enabled = false;
        MeshSet.Play(LaughAnimator.name);
        break;
      case HeroState.Ooh:
        Face.Enabled = false;
        MeshSet.Play(OohAnimator.name);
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

    #endregion

    public void Celebrate() {
      State = HeroState.Celebrate;
    }

    public void Goodbye() {
      State = HeroState.Goodbye;
    }

    public void HighFive() {
      State = HeroState.HighFive;
    }

    public void Idle() {
      State = HeroState.Idle;
    }

    public void Laugh() {
      State = HeroState.Laugh;
    }

    public void Ooh() {
      State = HeroState.Ooh;
    }

    public void Puppet() {
      State = HeroState.Puppet;
    }

    /// <summary>
    /// The face target is set before the state change, so it is updated even when the hero is
    /// already in Puppet and the setter does nothing. A missing target clears it to null.
    /// </summary>
    public void Puppet(Component target) {
      Face.Target = target ? target.GetComponent<Transform>() : null;
      State = HeroState.Puppet;
    }

    public bool HitTest(Vector2 point) {
      var bounds = Bounds;
      // Zeroes the centre's z so a 2D point, whose z is 0, is tested against the x/y area whatever
      // the hero's depth.
      bounds.center = (Vector2)bounds.center;
      return bounds.Contains(point);
    }

    /// <summary>
    /// Prefers the Host variant for a host and the Guest variant for a guest, otherwise the plain
    /// clip. A host using the plain clip has it turned 180° about y to mirror it; the angle is set
    /// absolutely, so repeated calls do not accumulate.
    /// </summary>
    protected MeshAnimator GetAnimator(string name) {
      var defaultAnimator = MeshSet.FindAnimator(name);
      var guestAnimator = MeshSet.FindAnimator(name + "Guest");
      var hostAnimator = MeshSet.FindAnimator(name + "Host");
      if (IsHost && hostAnimator != null) {
        return hostAnimator;
      } else if (IsGuest && guestAnimator != null) {
        return guestAnimator;
      } else {
        if (IsHost) {
          defaultAnimator.GetComponent<Transform>().localEulerAngles = new Vector3(0, 180, 0);
        }
        return defaultAnimator;
      }
    }

    protected HammerItem GetHammer() {
      return GetComponentInParent<SceneController>().GetComponentInChildren<HammerItem>();
    }

    protected HeroController GetOtherHero() {
      // Returns the first active HeroController in the loaded scenes other than this one, or null
      // when this is the only one.
      foreach (HeroController hero in FindObjectsOfType(typeof(HeroController))) {
        if (hero != this) {
          return hero;
        }
      }
      return null;
    }

    protected void InitAnimators() {
      // Passing true includes inactive children, so animators on hidden meshes also report to this
      // controller.
      foreach (MeshAnimator animator in GetComponentsInChildren<MeshAnimator>(true)) {
        animator.Delegate = this;
      }
    }

    protected void InitFace() {
      Face = GetComponentInChildren<TargetTrackingFace>();
      Face.Enabled = false;
    }

    /// <summary>
    /// The high-five point is 1.28 units left or right of the world origin at this hero's height
    /// and depth, right for the host. It is converted with InverseTransformPoint and raised 0.35 on
    /// y. DefaultOffset is the local position captured at Awake.
    /// </summary>
    protected void InitOffset() {
      var left = new Vector3(-1.28f, transform.position.y, transform.position.z);
      var right = new Vector3(+1.28f, transform.position.y, transform.position.z);
      var up = Vector3.up * 0.35f;
      var highFivePoint = IsHost ? right : left;
      DefaultOffset = GetComponent<Transform>().localPosition;
      HighFiveOffset = transform.InverseTransformPoint(highFivePoint) + up;
    }

    /// <summary>
    /// Seconds a hero stays in Puppet without hammer touch or birdhouse ownership before returning
    /// to Idle.
    /// </summary>
    protected void InitTimeout() {
      TimeoutDuration = 2.0f;
    }
  }
}
