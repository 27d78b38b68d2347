using UnityEngine;

public class CharacterHouse : MonoBehaviour
{
	public string ownerName;
	public float HeroOffset;

	// the window closes after greeting a passing hero; entering the house is not asked for here
	private void WindowOutComplete()
	{
	}
}
