/*
 * Sets up the world scene on start. When HostGuestActivities.guestName is "guest" nothing is done,
 * since StartFromTitle is empty. Otherwise the guest hero is placed beside the host's house, the
 * camera is centred there, and balloons and houses are reset for that hero.
 */
using UnityEngine;
public class WorldRoot : MonoBehaviour
{
	private void Start()
	{ 
		if(HostGuestActivities.guestName == "guest")
		{
			StartFromTitle();
		}else
		{
			StartFromActivity();
		}
	}

	/// <summary>
	/// Every balloon ride is reset, including inactive ones. The house owned by heroName is hidden,
	/// and the first balloon ride under that house's parent is moved to the house's x; all other
	/// houses are shown. heroName is compared as given against the lowercased owner name, so it
	/// must be lowercase to match.
	/// </summary>
	public void ResetWorld(string heroName)
	{
		HeavenBalloonRideBehaviour[] hbrs;
		hbrs = GetComponentsInChildren<HeavenBalloonRideBehaviour>(true);
		foreach(HeavenBalloonRideBehaviour hbr in hbrs)
		{
			hbr.Reset();
		}

		CharacterHouse[] houses = GetComponentsInChildren<CharacterHouse> (true);
		foreach(CharacterHouse house in houses)
		{
			if(house.ownerName.ToLower() == heroName)
			{
				HeavenBalloonRideBehaviour heavenBalloonRide = house.transform.parent.GetComponentsInChildren<HeavenBalloonRideBehaviour> (true)[0];
				heavenBalloonRide.transform.Translate (house.transform.position.x - heavenBalloonRide.transform.position.x, 0, 0);
				house.gameObject.SetActive(false);
			}else
			{
				house.gameObject.SetActive(true); 
			}
		}
	}

	private void StartFromActivity()
	{
		Camera cam = GetComponentInChildren<Camera>();
		WalkingHeroBehaviour w = GetComponentInChildren<WalkingHeroBehaviour>();
		
		CharacterHouse house = this.FindHouse(HostGuestActivities.hostName);
		
		// Only x is changed for the hero and camera. SetTargetX then pins the target to the same
		// spot so the hero does not walk away.
		w.transform.Translate(house.transform.position.x + house.HeroOffset - w.transform.position.x, 0, 0);
		cam.transform.Translate(house.transform.position.x - cam.transform.position.x, 0, 0);
		
		w.SetTargetX(house.transform.position.x + house.HeroOffset);
		
		w.BecomeHero(HostGuestActivities.guestName, 0);
		
		// The host name is cleared back to "host" once it has been used, while guestName still
		// feeds ResetWorld.
		HostGuestActivities.hostName = "host";
		ResetWorld(HostGuestActivities.guestName);
	}

	private void StartFromTitle()
	{
	}

	/// <summary>
	/// Searches inactive houses too and matches case-insensitively, returning the first match or
	/// null.
	/// </summary>
	public CharacterHouse FindHouse(string hostName)
	{
		CharacterHouse[] houses = GetComponentsInChildren<CharacterHouse>(true);
	
		foreach(CharacterHouse house in houses)
		{
			if(house.ownerName.ToLower() == hostName.ToLower())
			{
				return house;
			} 
		}
		return null;
	}
}
