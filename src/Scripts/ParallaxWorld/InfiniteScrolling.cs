using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps neighbouring copies spaced boundsWidth apart around the camera, and removes each copy once
/// it has left the view.
/// </summary>
public class InfiniteScrolling : MonoBehaviour
{
		// The object to use as a repeating copy on the left
		public GameObject leftCopy;

		// The copy to the right.
		public GameObject rightCopy;

		// Sprite and model slop
		public float boundsWidth = 1480;

		[SerializeField]
		private bool useObjectPool;

		private Transform m_Transform;
		private List<GameObject> objectPool;


		public Transform Transform
		{
				get
				{
						m_Transform = m_Transform ?? GetComponent<Transform>();
						return m_Transform;
				}
		}


		private void Start()
		{
				// The clones are deactivated and given this same list, so their deferred Start
				// sees a pool and does not make another one.
				if( useObjectPool && objectPool == null )
				{
						objectPool = new List<GameObject>();
						objectPool.Add( Instantiate( gameObject ) );
						objectPool.Add( Instantiate( gameObject ) );
						objectPool[0].SetActive( false );
						objectPool[0].transform.parent = Transform.parent;
						objectPool[1].SetActive( false );
						objectPool[1].transform.parent = Transform.parent;
						objectPool[0].GetComponent<InfiniteScrolling>().objectPool = objectPool;
						objectPool[1].GetComponent<InfiniteScrolling>().objectPool = objectPool;
				}
		}


		private void OnDestroy()
		{
				// Only this instance's reference is dropped, and the other instances still share
				// the list.
				if( useObjectPool && objectPool != null )
						objectPool = null;
		}


		private void CreateCopy( bool left )
		{
				Vector3 position;

				if( left )
				{
						// Move one bound width to the left
						position = Transform.position + ( Vector3.left * boundsWidth );
						if( useObjectPool )
								leftCopy = GetFromPool( position );
						else
								leftCopy = Instantiate( gameObject, position, Quaternion.identity );

						// Assign the right so that we can keep the chain going
						leftCopy.GetComponent<InfiniteScrolling>().rightCopy = gameObject;

						// make sure same name gets passed
						leftCopy.name = gameObject.name;

						// created instance gets added to parent so we stay in hierarchy
						leftCopy.transform.parent = Transform.parent;
				}
				else
				{
						// Move one bound width to the right
						position = Transform.position - ( Vector3.left * boundsWidth );
						if( useObjectPool )
								rightCopy = GetFromPool( position );
						else
								rightCopy = Instantiate( gameObject, position, Quaternion.identity );

						rightCopy.GetComponent<InfiniteScrolling>().leftCopy = gameObject;

						// make sure same name gets passed
						rightCopy.name = gameObject.name;

						// created instance gets added to parent so we stay in hierarchy
						rightCopy.transform.parent = Transform.parent;
				}
		}


		/// <summary>
		/// Hands out the oldest pooled object, or null when the pool is empty.
		/// </summary>
		GameObject GetFromPool( Vector3 position )
		{
				if( objectPool.Count > 0 )
				{
						GameObject go = objectPool[0];
						objectPool.RemoveAt( 0 );
						go.transform.position = position;
						go.SetActive( true );
						return go;
				}
				return null;
		}


		void ReturnToPool()
		{
				if( useObjectPool )
				{
						// Cleared so that a reused object starts with no neighbours and spawns
						// fresh ones.
						leftCopy = null;
						rightCopy = null;
						gameObject.SetActive( false );
						objectPool.Add( gameObject );
				}
				else
				{
						DestroyImmediate( gameObject );
				}
		}


		private void LateUpdate()
		{
				Camera mainCamera = Camera.main;
				Transform cameraTransform = mainCamera.GetComponent<Transform>();

				// The object is treated as spanning from its x to x + boundsWidth.
				float rightCameraBound = cameraTransform.position.x + ( mainCamera.aspect * mainCamera.orthographicSize );
				float leftCameraBound = cameraTransform.position.x - ( mainCamera.aspect * mainCamera.orthographicSize );

				// A pooled neighbour is inactive rather than destroyed, so it is counted as gone
				// here.
				if( leftCopy && !leftCopy.activeInHierarchy )
						leftCopy = null;

				if( rightCopy && !rightCopy.activeInHierarchy )
						rightCopy = null;

				// spawn a left
				if( Transform.position.x <= rightCameraBound && Transform.position.x >= leftCameraBound && leftCopy == null )
				{
						CreateCopy( true );
				}

				// spawn a right
				if( ( Transform.position.x + boundsWidth ) <= rightCameraBound && ( Transform.position.x + boundsWidth ) >= leftCameraBound && rightCopy == null )
						CreateCopy( false );

				// remove this object since we are beyond the left or right
				if( leftCameraBound > ( Transform.position.x + boundsWidth ) || rightCameraBound < Transform.position.x )
				{
						// Only fully off-screen objects reach this point.
						if( leftCopy != null || rightCopy != null )
								ReturnToPool();

						// if no opposing copies - create a new one so there is no gap
						else
						{
								// depending on if we are left or right create copy
								if( ( cameraTransform.position.x - Transform.position.x ) < 0 )
										CreateCopy( true );
								else
										CreateCopy( false );

								// The copy goes toward the camera: a camera to the left gives a
								// left copy. This must come before ReturnToPool, because
								// CreateCopy reads this position and must not take this object
								// from the pool.
								ReturnToPool();
						}
				}
		}
}
