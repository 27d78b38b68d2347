/*
 * A nail that moves in steps along the line from its Top child to its Bottom child. Drive is
 * accepted only while Idle; it triggers a bounce and starts DriveImpl, which eases the nail
 * forward. When the move ends, the nail either returns to Idle or, at the end of the line, hides
 * its renderer and becomes Complete. Depth is measured as distance from the Awake position divided
 * by the Top-to-Bottom length.
 */
using System.Collections;
using SagoApp;
using SagoEasing;
using UnityEngine;

namespace Friends.Birdhouse {
  public class NailController : MonoBehaviour {
    /// <summary>
    /// Created and tuned the first time it is read, so a nail that is never hit gets no bounce
    /// component.
    /// </summary>
    public BounceScaleBehaviour BounceScale {
      get {
        if (!m_BounceScale) {
          m_BounceScale = gameObject.AddComponent<BounceScaleBehaviour>();
          m_BounceScale.AmplitudeInPercent = 15;
          m_BounceScale.DurationInFrames = 30;
          m_BounceScale.Damping = 0.3f;
          m_BounceScale.Strength = 0.2f;
        }
        return m_BounceScale;
      }
    }

    public Transform Bottom { get; protected set; }
    public bool IsCompleting { get; protected set; }
    public Vector3 Offset { get; protected set; }
    public float Radius { get { return 0.5f; } }
    public NailState State { get; protected set; }
    public Transform Top { get; protected set; }
    public Vector3 Vector { get; protected set; }

    private BounceScaleBehaviour m_BounceScale;

    protected void Awake() {
      Bottom = GetComponent<Transform>().Find("Bottom");
      Offset = GetComponent<Transform>().position;
      Top = GetComponent<Transform>().Find("Top");
      Vector = Bottom.position - Top.position;
    }

    protected void Start() {
      State = NailState.Idle;
    }

    /// <summary>
    /// Returns false and ignores the hit while a drive is running or after completion, so callers
    /// can tell whether a hit took effect.
    /// </summary>
    public bool Drive(float amount) {
      if (State == NailState.Idle) {
        State = NailState.Drive;
        BounceScale.Trigger();
        StartCoroutine("DriveImpl", amount);
        return true;
      } else {
        return false;
      }
    }

    protected IEnumerator DriveImpl(float amount) {
      var transform = GetComponent<Transform>();
      // Fraction already driven, for example 0.6 units moved along a 2-unit line gives 0.3; adding
      // amount 0.25 targets 0.55. Once the nail is at least halfway in, the next hit drives it
      // straight to 1.
      var initial = (transform.position - Offset).magnitude / Vector.magnitude;
      var final = 1f;
      var target = Mathf.Clamp(initial + amount, 0f, final);
      if (initial >= 0.5f) {
        target = final;
        IsCompleting = true;
      }
      var delta = target - initial;
      var speed = 1.5f;
      var elapsed = 0f;
      // Travel runs at 1.5 line-lengths per second, so a step of 0.25 takes about 0.167 s.
      var duration = delta / speed;
      var source = Offset + Vector * initial;
      var targetPoint = Offset + Vector * target;

      // Waits five 60 fps frames before moving.
      yield return new WaitForSeconds((1.0f / 60.0f) * 5.0f);

      while (elapsed < duration) {
        elapsed += Time.deltaTime;
        transform.position = Exponential.EaseOut(source, targetPoint, Mathf.Clamp(elapsed / duration, 0, 1));
        yield return null;
      }

      if (target < final) {
        State = NailState.Idle;
      } else {
        GetComponentInChildren<Renderer>().enabled = false;
        State = NailState.Complete;
      }

      IsCompleting = false;
    }
  }
}
