// A balloon beside a house that takes the hero back up to choose again.
using UnityEngine;
using SagoTouch;

public class HeavenBalloonRideBehaviour : MonoBehaviour
{
	// the seat the hero jumps on; it carries a disabled TweenSquish and rises with the hero
	[SerializeField]
	private Transform target;

	private Vector3 startPosition;
	private Vector3 targetStartPosition;

	private void Awake()
	{
		// Recorded before the ride moves anything, so Reset can put the balloon and seat back.
		startPosition = transform.localPosition;
		targetStartPosition = target.localPosition;
	}

	private void Start()
	{
		GetComponent<TouchAreaObserver>().TouchDownDelegate = OnTouchDown;
	}

	private void OnTouchDown(TouchArea touchArea, SagoTouch.Touch touch)
	{
		WalkingHeroBehaviour hero = WalkingHeroBehaviour.Current;
		// Taps are ignored while the hero is hidden, blocked from input or in the air.
		if(!hero.IsVisible() || hero.ignoreInput || hero.IsAboveGround)
			return;

		hero.GetOnBalloonTarget(target);
	}

	public void Reset()
	{
		transform.localPosition = startPosition;
		target.localPosition = targetStartPosition;
		BalloonScale balloonScale = GetComponentInChildren<BalloonScale>();
		balloonScale.reverse = false;
		// Toggling enabled re-runs its OnDisable and OnEnable with the new direction.
		balloonScale.enabled = false;
		balloonScale.enabled = true;
	}

	public void Hide()
	{
		BalloonScale balloonScale = GetComponentInChildren<BalloonScale>();
		balloonScale.reverse = true;
		balloonScale.enabled = false;
		balloonScale.enabled = true;
	}
}
