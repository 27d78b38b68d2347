/*
 * Shows only the direct children whose names match, ignoring case, the host or guest name from
 * HostGuestActivities, chosen by HeroType. Awake applies this once; calling Activate again
 * refreshes it.
 */
using UnityEngine;

// ========================================================================== //

public class ActivateChildByHeroName : MonoBehaviour
{
    #pragma warning disable 649
    public enum HeroTypes
    {
        Host,
        Guest,
    }
    public HeroTypes HeroType;
    #pragma warning restore 649

    public void Activate()
    {
        foreach (Transform child in this.transform)
        {
            // Every non-matching child is deactivated, so if no name matches, all children end up
            // hidden.
            child.gameObject.SetActive(child.name.ToLower() == HeroName.ToLower());
        }
    }

// -------------------------------------------------------------------------- //

    private string HeroName
    {
        get
        {
            if (HeroType == HeroTypes.Host)
            {
                return HostGuestActivities.hostName;
            }
            return HostGuestActivities.guestName;
        }
    }

// -------------------------------------------------------------------------- //

    private void Awake()
    {
        Activate();
    }
}
