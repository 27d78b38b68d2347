/*
 * Base for the train's draggable items that adds a sparkle effect. On Awake it finds a child
 * SparkleController, links it back to the item and moves it under the scene, then stops it when
 * the item is grabbed.
 */
using UnityEngine;

namespace Friends.Train
{
  public class ItemController : ActivityItem
  {
    protected override void Awake ()
    {
      InitSparkle();

      base.Awake();
    }

    protected override void Grab (SagoTouch.Touch touch)
    {
      base.Grab(touch);

      StopSparkle();
    }

    private void OnDestroy ()
    {
      if (Sparkle)
      {
        // The sparkle was reparented under the scene, so destroying the item would not remove it;
        // it is destroyed explicitly here.
        Destroy(Sparkle.gameObject);
        Sparkle = null;
      }
    }

    protected virtual void InitSparkle ()
    {
      Sparkle = GetComponentInChildren<SparkleController>();

      if (Sparkle != null)
      {
        Sparkle.name = name + Sparkle.name;
        Sparkle.Item = this;
        // The original local offset is saved before reparenting, because after the move the
        // sparkle no longer follows the item's transform.
        Sparkle.ItemOffset = Sparkle.GetComponent<Transform>().localPosition;
        Sparkle.GetComponent<Transform>().parent = GetComponentInParent<SceneController>().GetComponent<Transform>();
        // Subclasses can override SparkleScale to change the default of 0.0075.
        Sparkle.GetComponent<Transform>().localScale = Vector3.one * SparkleScale;
      }
    }

    protected virtual void PlaySparkle ()
    {
      if (Sparkle)
      {
        Sparkle.Play(2.0f);
      }
    }

    protected virtual void StopSparkle ()
    {
      if (Sparkle)
      {
        Sparkle.Stop();
      }
    }

    // Public

    public SparkleController Sparkle { get; protected set; }
    public virtual float SparkleScale
    {
      get { return 0.0075f; }
    }
  }
}
