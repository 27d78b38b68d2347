/*
 * Each frame translates this object by the x gap to the target.
 */
using UnityEngine;

public class MatchTargetXPos : MonoBehaviour
{
		[SerializeField]
		private Transform target;


		void Update()
		{
				transform.Translate( target.position.x - transform.position.x, 0, 0 );
		}
}
