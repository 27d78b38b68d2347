/*
 * Pops the object's scale in from zero with an elastic ease when enabled, or shrinks it to zero at
 * twice the speed when reverse is set, then disables itself.
 */
using UnityEngine;

public class BalloonScale : MonoBehaviour
{
		[SerializeField]
		private float duration = 1;

		private float startTime = -1;

		public bool reverse = false;


		void OnEnable()
		{
				startTime = Time.time;
				if( !reverse )
						transform.localScale = Vector3.zero;

				if( !reverse )
				{
						// The sound plays only when growing and when the object named Main Camera
						// is below y 480.
						if( GameObject.Find( "Main Camera" ).transform.position.y < 480 )
						{
								GetComponent<AudioSource>().Play();
						}
				}
		}


		void Update()
		{
				float factor;
				if( reverse )
						factor = ( Time.time - startTime ) * 2 / duration;
				else
						factor = ( Time.time - startTime ) / duration;
				if( factor > 1 )
				{
						factor = 1;
						enabled = false;
				}
				if( reverse )
						factor = 1 - factor;

				float scale = EaseElastic( factor );

				transform.localScale = Vector3.one * scale;
		}


		private float EaseElastic( float t )
		{
				float ts = t * t;
				float tc = ts * t;
				return 33 * tc * ts + -106 * ts * ts + 126 * tc + -67 * ts + 15 * t;
		}


}
