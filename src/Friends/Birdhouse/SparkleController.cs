/*
 * A sparkle effect that plays for a set time, then finishes its current cycle before hiding.
 * StartSparkling shows and plays the animation, and Update adds time to Elapsed until Duration
 * passes, then switches to Stopping. The frame callback stops and hides the effect when the
 * animation wraps to frame 0, so it never cuts off mid-cycle. Start registers this as the
 * animator's delegate, which the frame callback relies on.
 */
using System;
using SagoEngine;
using UnityEngine;

namespace Friends.Birdhouse {
  public class SparkleController : MonoBehaviour, IMeshAnimatorDelegate {
    public float Duration { get; protected set; }
    public float Elapsed { get; protected set; }

    public SparkleState State {
      get {
        return m_State;
      }
      set {
        var oldState = m_State;
        var newState = value;
        if (oldState != newState) {
          OnStateWillChange(oldState, newState);
          m_State = value;
          OnStateDidChange(oldState, newState);
        }
      }
    }

    protected void Start() {
      GetComponent<MeshAnimator>().Delegate = this;
      StopSparkling();
    }

    protected void Update() {
      if (State == SparkleState.Running) {
        if (Elapsed < Duration) {
          Elapsed += Time.deltaTime;
        } else {
          State = SparkleState.Stopping;
        }
      }
    }

    /// <summary>
    /// Plays and shows the effect directly as well as through the state change, because calling
    /// this while already Running leaves the setter silent; Elapsed and the animation still
    /// restart.
    /// </summary>
    public void StartSparkling(float duration) {
      Elapsed = 0f;
      Duration = duration;
      GetComponent<MeshAnimator>().Play(0);
      GetComponent<Renderer>().enabled = true;
      State = SparkleState.Running;
    }

    public void StopSparkling() {
      GetComponent<MeshAnimator>().Stop();
      GetComponent<Renderer>().enabled = false;
      State = SparkleState.Stopped;
    }

    public void OnMeshAnimatorPlay(MeshAnimator animator) {
    }

    public void OnMeshAnimatorFrame(MeshAnimator animator) {
      if (State == SparkleState.Stopping) {
        if (animator.CurrentIndex == 0) {
          StopSparkling();
        }
      }
    }

    public void OnMeshAnimatorStop(MeshAnimator animator) {
    }

    #region State

    protected SparkleState m_State;
    protected void OnStateWillChange(SparkleState oldState, SparkleState newState) {

    }

    /// <summary>
    /// Stopping has no case, so the animation keeps playing until the frame callback sees frame 0.
    /// </summary>
    protected void OnStateDidChange(SparkleState oldState, SparkleState newState) {
      switch (newState) {
      case SparkleState.Running:
        GetComponent<MeshAnimator>().Play(0);
        GetComponent<Renderer>().enabled = true;
        break;
      case SparkleState.Stopped:
        GetComponent<MeshAnimator>().Stop();
        GetComponent<Renderer>().enabled = false;
        break;
      }
    }

    #endregion
  }
}
