/*
 * Handles a water drop's collision by the component on the collider it hits. A plant is watered,
 * and the drop splashes and is replaced. A plant watcher reacts to the drop, which is consumed
 * only when it hit the watcher's current collider.
 */
using UnityEngine;

public class PlantWaterDrop : WaterDrop
{

	// Protected Methods

	protected override void HandleCollision(Collider2D collider)
	{
		Plant plant = collider.GetComponent<Plant>();
		// A plant is checked first, so a collider carrying both components is handled only as a
		// plant.
		if (plant)
		{
			OnHitPlant(plant);
			return;
		}

		PlantWatcherReference plantWatcherReference = collider.GetComponent<PlantWatcherReference>();
		if (plantWatcherReference)
		{
			OnHitPlantWatcher(plantWatcherReference.PlantWatcher, collider);
			return;
		}
	}


	// Private Methods

	private void OnHitPlant(Plant plant)
	{
		plant.Water(this);
		Manager.CreateSplashForWaterDrop(this);
		Manager.ReplaceWaterDrop(this);
	}

	private void OnHitPlantWatcher(PlantWatcher plantWatcher, Collider2D collider)
	{
		plantWatcher.ReactToWaterDrop(this);
		// Hits on any other of the watcher's colliders still trigger the reaction but leave the
		// drop in play.
		if (collider == plantWatcher.CurrentCollider)
		{
			Manager.CreateSplashForWaterDrop(this);
			Manager.ReplaceWaterDrop(this);
		}
	}

}
