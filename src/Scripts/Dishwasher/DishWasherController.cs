// DishWasherController: the scene controller that brings the dishes up one at a time, has them washed and dried, then the high five and home.
using System.Collections;
using Friends.Buttons;
using UnityEngine;

public class DishWasherController : MonoBehaviour {
    private IEnumerator Start() {
        // A frame later, after FaucetNozzle.Start has turned its touch off.
        yield return null;
        
        FaucetHose hose = FindObjectOfType<FaucetHose>();
        DishWasher[] friends = FindObjectsOfType<DishWasher>();
        // Needs at least two friends. The host is friends[0] if it is the host, otherwise
        // friends[1].
        DishWasher host = friends[0].IsHost ? friends[0] : friends[1];
        
        // Dishes are handled one at a time in hierarchy order, including inactive ones.
        foreach (Dish dish in GetComponentsInChildren<Dish>(true)) {
            dish.gameObject.SetActive(true);
            foreach (DishWasher friend in friends) {
                friend.LookAtDish(dish);
            }
            hose.Reveal();
            
            while (dish.State != Dish.States.Clean) {
                yield return null;
            }
            hose.Retract();
            
            // Drying waits until the nozzle has been let go.
            while (hose.Nozzle.IsGrabbed) {
                yield return null;
            }
            dish.State = Dish.States.Drying;
            host.DryDish(dish);
            
            while (dish.State != Dish.States.Dry) {
                yield return null;
            }
        }
        
        foreach (DishWasher friend in friends) {
            friend.HighFive();
        }
        
        // Goes home only after the host's animator has completed.
        while (!host.Animator.IsComplete) {
            yield return null;
        }
        FindObjectOfType<HomeButtonFriends>().Action();
    }
}
