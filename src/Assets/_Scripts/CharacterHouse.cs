using UnityEngine;

public class CharacterHouse : MonoBehaviour
{
	public string ownerName;
	public float HeroOffset;
}
