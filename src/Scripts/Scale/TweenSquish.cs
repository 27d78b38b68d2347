/*
 * Plays one squash-and-stretch cycle over duration seconds from OnEnable by adding sine-shaped
 * offsets on x and y to the starting scale, then restores that scale and disables itself.
 */
using UnityEngine;

public class TweenSquish : MonoBehaviour
{
		public float duration = 1;
		public Vector3 squashAxes = Vector3.one;

		private float startTime;
		private Vector3 startScale;


		void OnEnable()
		{
				startScale = transform.localScale;
				startTime = Time.time;
		}

		void Update()
		{
				float t = Time.time - startTime;
				t /= duration;
				if( t >= 1f )
				{
						transform.localScale = startScale;
						enabled = false;
						return;
				}

				// between 0 and 1
				Vector3 squishedScale = squashAxes;
				squishedScale.x *= Mathf.Sin( t * 2 * 3.14f );

				// between -1 and 1
				squishedScale.y *= Mathf.Sin( ( t * 2 - 1 ) * 3.14f );

				transform.localScale = startScale + squishedScale;
		}
}
