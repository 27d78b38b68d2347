using UnityEngine;

public class ChangeHeroWalkingMeshAnimation : MonoBehaviour
{
	public float animSpeed = 1f;
}
