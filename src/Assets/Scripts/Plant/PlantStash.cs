/*
 * Shows exactly one randomly chosen child and hides all the others, so a different variant may
 * appear on each load.
 */
using UnityEngine;

public class PlantStash : MonoBehaviour {
	private void Awake() {
		Transform transform = GetComponent<Transform>();
		foreach( Transform child in transform ) {
			child.gameObject.SetActive( false );
		}
		// The integer overload of Random.Range excludes its upper bound, so every child index can
		// be picked.
		int index = Random.Range( 0, transform.childCount );
		transform.GetChild( index ).gameObject.SetActive( true );
	}
}
