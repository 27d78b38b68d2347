/*
 * Moves the object back and forth around its enable-time position along hoverDirection as a sine
 * wave that completes one cycle every period seconds.
 */
using UnityEngine;

public class Hover : MonoBehaviour
{
		public Vector3 hoverDirection;
		public float period;

		private Vector3 origin;
		private float startTime;


		void OnEnable()
		{
				origin = transform.position;
				startTime = Time.time;
		}


		void Update()
		{
				float current = ( Time.time - startTime ) * ( 6.28f / period );
				transform.position = origin + Mathf.Sin( current ) * hoverDirection;
		}
}
