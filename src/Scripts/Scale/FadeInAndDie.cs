/*
 * From enable time, fades the material's alpha from 1 to 0 over one second and then destroys the
 * object.
 */
using UnityEngine;

public class FadeInAndDie : MonoBehaviour
{
		private float startTime;


		void OnEnable()
		{
				startTime = Time.time;
				GetComponent<Renderer>().enabled = true;
		}


		void Update()
		{
				float factor = ( Time.time - startTime );
				if( factor > 1 )
				{
						factor = 1;
						Destroy( gameObject );
				}

				GetComponent<Renderer>().material.color = new Color( 1, 1, 1, 1 - factor );
		}
}
