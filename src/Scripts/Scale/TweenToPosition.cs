/*
 * Moves the object from its enable-time position to targetPosition over duration seconds, easing
 * out, then removes this component and sends completionMessage to completionDelegate if one is
 * set.
 */
using UnityEngine;

public class TweenToPosition : MonoBehaviour
{
		public GameObject completionDelegate;
		public string completionMessage = "TweenComplete";
		public float duration = 1;
		public Vector3 targetPosition;

		private Vector3 startPos;
		private float startTime;


		void OnEnable()
		{
				startTime = Time.time;
				startPos = transform.position;
		}


		void Update()
		{
				float current = duration - ( Time.time - startTime );
				if( current < 0 )
				{
						current = 0;
						Destroy( this );
						if( completionDelegate != null )
								completionDelegate.SendMessage( completionMessage, SendMessageOptions.DontRequireReceiver );
				}

				current /= duration;
				// Squaring the remaining fraction eases the motion out: halfway through, 0.5
				// becomes 0.25, so the object is already three quarters of the way to the target.
				current *= current;

				transform.position = Vector3.Lerp( targetPosition, startPos, current );
		}
}
