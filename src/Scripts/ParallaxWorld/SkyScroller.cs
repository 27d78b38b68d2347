/*
 * Keeps a few clouds drifting left across the sky relative to the main camera. Start takes the
 * existing children as the starting clouds and sets the cap to their count. LateUpdate moves each
 * cloud and destroys any cloud more than 60 units past either camera edge. It also spawns a random
 * prefab just beyond the right edge when the count is under the cap and more than 15 seconds have
 * passed since the last spawn.
 */
using UnityEngine;
using System.Collections.Generic;

public class SkyScroller : MonoBehaviour
{
		[SerializeField] GameObject[] cloudPrefabs;
		[SerializeField] Vector2 verticalRange;
		private float cloudSpeed = 15;
		private int maxClouds = 3;

		private List<GameObject> clouds;
		private float lastCloudSpawn;


		void Start()
		{
				clouds = new List<GameObject>();
				for( int i = 0; i < transform.childCount; ++i )
				{
						clouds.Add( transform.GetChild( i ).gameObject );
				}
				// The cap equals the number of children at start, so with no children no cloud
				// ever spawns.
				maxClouds = clouds.Count;
				lastCloudSpawn = Time.time;
		}


		private void LateUpdate()
		{
				if( Camera.main == null )
						return;
				float cameraExtentX = Camera.main.orthographicSize * Camera.main.aspect;
				float leftCameraBound = Camera.main.transform.position.x - cameraExtentX;
				float rightCameraBound = Camera.main.transform.position.x + cameraExtentX;

				int i = 0;

				GameObject cloudGameObject;

				// remove out of bounds clouds and move clouds along their directions
				for( i = clouds.Count - 1; i >= 0; i-- )
				{
						cloudGameObject = clouds[i];
						// Clouds destroyed elsewhere show up as null here and are dropped from the
						// list.
						if( !cloudGameObject )
						{
								clouds.RemoveAt( i );
								continue;
						}

						Transform cloudTransform = cloudGameObject.transform;

						// cloud flew off screen, destroy it
						if( cloudTransform == null || cloudTransform.position.x + 60 < leftCameraBound || cloudTransform.position.x - 60 > rightCameraBound )
						{
								Destroy( cloudGameObject );
								clouds.RemoveAt( i );
								continue;
						}

						cloudTransform.Translate( Vector3.left * cloudSpeed * Time.deltaTime );
				}

				// spawn in new clouds
				if( clouds.Count < maxClouds && Time.time - lastCloudSpawn > 15 )
				{
						float spawnX = Camera.main.transform.position.x + cameraExtentX + 60;
						cloudGameObject = Instantiate( cloudPrefabs[Random.Range( 0, cloudPrefabs.Length )] );
						Transform cloudTransform = cloudGameObject.transform;
						cloudTransform.parent = transform;
						// The prefab's world position is copied into the local position, then
						// Translate shifts x by the gap to spawnX and y by a random amount within
						// verticalRange.
						cloudTransform.localPosition = cloudTransform.position;
						cloudTransform.Translate( spawnX - cloudTransform.position.x, Random.Range( verticalRange[0], verticalRange[1] ), 0 );
						clouds.Add( cloudGameObject );
						lastCloudSpawn = Time.time;
				}
		}
}
