/*
 * Links a collider's object back to its owning DishWasher.
 */
using UnityEngine;

public class DishWasherReference : MonoBehaviour {
	public DishWasher DishWasher {
		get;
		set;
	}
}
