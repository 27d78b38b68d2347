/*
 * Holds a PlantWatcher reference that PlantWatcher attaches to its collider objects.
 */
using UnityEngine;

public class PlantWatcherReference : MonoBehaviour {
	public PlantWatcher PlantWatcher {
		get; set;
	}
}
