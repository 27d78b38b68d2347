/*
 * Runs the opening and closing of a dressup scene. Start first routes the host's goodbye callback
 * to OnActivityComplete, then waits half a second, reveals the doll, waits another half second and
 * reveals the first props. When the goodbye completes, every touch area found in the scene is
 * disabled before the home button's action runs.
 */
using UnityEngine;
using System.Collections;
using Friends.Buttons;

public class DressupPlaySceneController : MonoBehaviour 
{
    public DressupItemController ItemController
    {
        get { return GetComponentInChildren<DressupItemController>(); }
    }

    public HomeButtonFriends HomeButtonFriends
    {
        get { return FindObjectOfType<HomeButtonFriends>(); }
    }

    public SagoTouch.TouchArea[] TouchAreas
    {
        get { return FindObjectsOfType<SagoTouch.TouchArea>(); }
    }
    
    private IEnumerator Start()
    {
        ItemController.Host.GoodbyeCompleteAction = OnActivityComplete;

        yield return new WaitForSeconds(0.5f);

        ItemController.RevealDoll();

        yield return new WaitForSeconds(0.5f);

        ItemController.RevealNextProps();
    }

    private void OnActivityComplete()
    {
        DisableAllTouchAreas();
        HomeButtonFriends.Action();
    }

    private void DisableAllTouchAreas()
    {
        foreach (var touchArea in TouchAreas)
        {
            touchArea.enabled = false;
        }
    }
}
