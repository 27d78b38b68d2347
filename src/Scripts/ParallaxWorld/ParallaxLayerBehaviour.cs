/*
 * Moves the object along x by the camera's displacement since OnEnable times 1 - moveFactor, so
 * moveFactor 1 keeps it fixed in the world and 0 makes it follow the camera.
 */
using UnityEngine;

public class ParallaxLayerBehaviour : MonoBehaviour
{
		private Vector3 camStartPos;
		private Vector3 myStartPos;

		public float moveFactor = 1f;


		void OnEnable()
		{
				camStartPos = Camera.main.transform.position;
				myStartPos = transform.position;
		}


		private void LateUpdate()
		{
				Vector3 camMoveDistance = Camera.main.transform.position - camStartPos;
				Vector3 targetPos = myStartPos + ( camMoveDistance * ( 1 - moveFactor ) );

				transform.Translate( targetPos.x - transform.position.x, 0, 0 );
		}


}
