/*
 * Eases the camera toward a focus object each frame, keeping its starting z and never letting y
 * drop below groundLevelY. An object named "WalkingHero" gets follow-player easing, which only
 * moves x once the gap passes half the orthographic size; any other object is tracked on both
 * axes. FocusOnThis(null) freezes the camera.
 */
using UnityEngine;

public class WorldSceneCamera : MonoBehaviour {
	private enum CameraMode{
		followPlayer,
		focusOnObject,
	}
	[SerializeField]
	private float easingFactor = 0.1f;
	[SerializeField]
	private float groundLevelY = 126;

	public Transform focusObject;
	private Vector3 startCamPos;

	private CameraMode cameraMode;
	// Use this for initialization
	private void Start ()
	{
		startCamPos = transform.position;
		
		Application.targetFrameRate = 60;
	}
	
	/// <summary>
	/// Passing null clears the focus but keeps the previous camera mode.
	/// </summary>
	public void FocusOnThis(GameObject focus)
	{
		if(focus == null)
		{
			focusObject = null;
		}else{
			focusObject = focus.transform;
			
			if(focusObject.name == "WalkingHero")
			{
				cameraMode = CameraMode.followPlayer;
			}else	
			{
				cameraMode = CameraMode.focusOnObject;
			}
		}
	}
	
	// Update is called once per frame
	private void Update () 
	{
		if(focusObject != null)
		{
			Vector3 newCamPos = startCamPos;
			newCamPos.x = focusObject.position.x;
			newCamPos.y = focusObject.position.y;
			
			float diffX = newCamPos.x - transform.position.x;
			float diffY = newCamPos.y - transform.position.y;
			
			float newX = transform.position.x;
			float newY = transform.position.y;
			
			if(cameraMode == CameraMode.followPlayer)
			{ 
				// The gap remaining after t seconds is k^t of the original, so the easing does not
				// depend on frame rate. Here vertical k is 0.0001, which leaves 1% of the gap
				// after 0.5s.
				newY = newCamPos.y - diffY * Mathf.Pow(easingFactor * .001f, Time.deltaTime);
				
				// A horizontal dead zone of 0.5 × orthographicSize; inside it x stays still, and
				// outside it 10% of the gap remains after one second.
				if(Mathf.Abs(diffX) > (0.5f * GetComponent<Camera>().orthographicSize))
				{ 
					newX = newCamPos.x - diffX * Mathf.Pow(easingFactor, Time.deltaTime);
				}
			}else
			{
				newX = newCamPos.x - diffX * Mathf.Pow(.1f, Time.deltaTime);
				newY = newCamPos.y - diffY * Mathf.Pow(easingFactor * .1f, Time.deltaTime);
			}
			
			// Ground clamp: the camera never eases below groundLevelY.
			newY = Mathf.Max(groundLevelY, newY);
			newCamPos.y = newY;
			newCamPos.x = newX;
			
			transform.position = newCamPos;
			
		}
	}
	
	
}
