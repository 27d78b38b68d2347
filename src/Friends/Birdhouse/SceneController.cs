/*
 * Runs the ending of the birdhouse scene. The scene moves from Running to Timeout when the
 * birdhouse and bird are both complete and the primary mouse button is not held. After
 * TimeoutDuration in Timeout, the guest starts Goodbye at once and the host one second later. Once
 * every hero is looping its goodbye, the scene draws the curtain to "WorldScene". If the
 * completion check fails during Timeout or Goodbye, for example because the button is pressed, the
 * scene returns to Running.
 */
using Friends;
using UnityEngine;

namespace Friends.Birdhouse {
  public class SceneController : MonoBehaviour {
    public BirdhouseController Birdhouse { get; protected set; }
    public HeroController Guest { get; protected set; }
    public HammerItem Hammer { get; set; }
    public HeroController Host { get; protected set; }

    public SceneState State { get; protected set; }
    public float TimeoutDuration { get; set; }
    public float TimeoutElapsed { get; set; }

    protected void Awake() {
      Birdhouse = GetComponentInChildren<BirdhouseController>();
      Guest = GetComponent<Transform>().Find("Guests").GetComponentInChildren<HeroController>();
      Hammer = GetComponentInChildren<HammerItem>();
      Host = GetComponent<Transform>().Find("Hosts").GetComponentInChildren<HeroController>();
      TimeoutDuration = 2.0f;
      TimeoutElapsed = 0.0f;
      State = SceneState.Running;
    }

    protected void Update() {
      if (State == SceneState.Running) {
        if (CheckRunningComplete()) {
          TimeoutElapsed = 0.0f;

          State = SceneState.Timeout;
        }
      } else if (State == SceneState.Timeout) {
        TimeoutElapsed += Time.deltaTime;
        if (!CheckRunningComplete()) {
          State = SceneState.Running;
        } else if (CheckTimeoutComplete()) {
          Guest.Goodbye();
          // Delayed by method name; the CancelInvoke in the Goodbye branch drops it if the player
          // interrupts within that second.
          Host.Invoke("Goodbye", 1.0f);

          State = SceneState.Goodbye;
        }
      } else if (State == SceneState.Goodbye) {
        if (!CheckRunningComplete()) {
          // Only heroes still in Goodbye are returned to Idle, leaving heroes already in other
          // states alone.
          if (Guest.State == HeroState.Goodbye) {
            Guest.Idle();
          }

          if (Host.State == HeroState.Goodbye) {
            Host.Idle();
          }

          Host.CancelInvoke("Goodbye");

          State = SceneState.Running;
        } else if (CheckGoodbyeComplete()) {
          // Runs once, because Complete has no branch in Update.
          FindObjectOfType<CurtainCallToScene>().DrawCurtain("WorldScene");
          State = SceneState.Complete;
        }
      }
    }

    protected bool CheckRunningComplete() {
      return Birdhouse.State == BirdhouseState.Complete && Birdhouse.Bird.State == BirdState.Complete && !Input.GetMouseButton(0);
    }

    protected bool CheckTimeoutComplete() {
      return TimeoutElapsed > TimeoutDuration;
    }

    /// <summary>
    /// True only when every hero under this object is in Goodbye and showing its loop clip. This is
    /// also true when there are no heroes.
    /// </summary>
    protected bool CheckGoodbyeComplete() {
      var heroList = GetComponentsInChildren<HeroController>();
      foreach (var hero in heroList) {
        if (hero.State != HeroState.Goodbye || hero.CurrentAnimator != hero.GoodbyeLoopAnimator) {
          return false;
        }
      }
      return true;
    }
  }
}
