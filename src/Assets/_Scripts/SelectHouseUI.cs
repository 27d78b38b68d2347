// The heroes up in the sky; a tap on one makes it the hero, who falls down to the street.
using UnityEngine;
using SagoTouch;

public class SelectHouseUI : MonoBehaviour
{
	[SerializeField]
	private float fallVelocity = -2f;

	private void Start()
	{
		foreach(TouchAreaObserver observer in GetComponentsInChildren<TouchAreaObserver>())
		{
			observer.TouchDownDelegate = OnTouchDown;
		}
	}

	// each child is named after its hero
	private void OnTouchDown(TouchArea touchArea, SagoTouch.Touch touch)
	{
		WalkingHeroBehaviour hero = WalkingHeroBehaviour.Current;
		// Ignored while a hero is already shown.
		if(hero.IsVisible())
			return;

		// The world is reset first. The hero is then placed at the tapped child's x and height and
		// falls at fallVelocity.
		GetComponentInParent<WorldRoot>().ResetWorld(touchArea.name);
		hero.SetTargetX(touchArea.transform.position.x);
		hero.Transform.Translate(0, touchArea.transform.position.y - hero.Transform.position.y, 0);
		hero.BecomeHero(touchArea.name, fallVelocity);
	}
}
