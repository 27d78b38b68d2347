
/*
 * Wires a home button either to reset the host and guest names and navigate directly, or to run
 * the curtain transition to the configured scene. The button is shown one second after start.
 */
using Friends.Buttons;

using SagoNavigation;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HomeButtonBehaviour : MonoBehaviour {
    [SerializeField] private string nextScene = "WorldScene";
    [SerializeField] bool resetHostGuest = false;

    HomeButtonFriends m_HomeButton;
    /// <summary>
    /// Cached on first use from the children.
    /// </summary>
    public HomeButtonFriends HomeButton { get { m_HomeButton = m_HomeButton ? m_HomeButton : GetComponentInChildren<HomeButtonFriends>(); return m_HomeButton; } }

    // Start
    public void Start() {
        InitHomeButton();
    }

    //-------------------------------------------------------------------------

    // InitHomeButton
    void InitHomeButton() {
        HomeButton.Action = HomeAction;

        StartCoroutine(ShowHomeButtonAfterDelay(1f));
    }

    #region Methods
    void HomeAction() {
        if(resetHostGuest) {
            // Navigation happens only when a SceneNavigator instance exists; otherwise only the
            // names are reset.
            HostGuestActivities.guestName = "guest";
            HostGuestActivities.hostName = "host";

            if (SceneNavigator.Instance)
                SceneNavigator.Instance.NavigateToScene(nextScene);
        } else {
            FindObjectOfType<CurtainCallToScene>().DrawCurtain(nextScene);
        }
    }
    #endregion

    // ShowHomeButtonAfterDelay
    IEnumerator ShowHomeButtonAfterDelay(float delay) {
        yield return new WaitForSeconds(delay);
        HomeButton.Show();
    }
}
