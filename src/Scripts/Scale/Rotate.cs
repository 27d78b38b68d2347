using UnityEngine;

/// <summary>
/// Rotates the gameObject this component is attached to
/// </summary>
public class Rotate : MonoBehaviour
{
		public float rotateRate = 90;
		public Vector3 rotateAxis = Vector3.back;


		void Update()
		{
				// rotateRate is degrees per second about rotateAxis in local space.
				transform.Rotate( rotateAxis, Time.deltaTime * rotateRate );
		}
}
