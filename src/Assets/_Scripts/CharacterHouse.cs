using UnityEngine;
using SagoTouch;

// A friend's house: a tap on it takes the walking hero in, to the activity its owner offers.
public class CharacterHouse : MonoBehaviour
{
	public string ownerName;
	public float HeroOffset;

	private bool isEntering;

	private void Start()
	{
		GetComponent<TouchAreaObserver>().TouchDownDelegate = OnTouchDown;
	}

	private void OnTouchDown(TouchArea touchArea, SagoTouch.Touch touch)
	{
		WalkingHeroBehaviour hero = WalkingHeroBehaviour.Current;
		if(isEntering || !hero.IsVisible() || hero.ignoreInput || hero.IsAboveGround)
			return;

		isEntering = true;
		HouseDoorAnimatorController door = GetComponentInChildren<HouseDoorAnimatorController>();
		hero.GetReadyToEnterHouse(door.transform.position);
		GetComponentInChildren<HouseWindowAnimationController>().SendMessage("LeaveWindowToGreetGuest");
		door.SendMessage("OpenDoorAndWave");
	}

	// the window closes after greeting a passing hero, or to greet the guest at the door
	private void WindowOutComplete()
	{
	}

	// sent by the door in each of the wave's last frames
	private void WaveComplete()
	{
		if(!isEntering)
			return;

		isEntering = false;
		HostGuestActivities.hostName = ownerName;
		HostGuestActivities.guestName = WalkingHeroBehaviour.Current.heroName;
		CurtainCallToScene.Instance.DrawCurtain(HostGuestActivities.NextActivity(ownerName));
	}
}
