using UnityEngine;

public class HeavenBalloonRideBehaviour : MonoBehaviour
{
	public void Reset()
	{
	}

	public void Hide()
	{
	}
}
