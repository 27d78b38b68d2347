// Plays the hero's animation for each walking state.
using UnityEngine;
using System.Collections.Generic;
using SagoEngine;

public class ChangeHeroWalkingMeshAnimation : MonoBehaviour
{
	// the walk's playback rate, handed to the MeshAnimator that plays it
	public float animSpeed
	{
		get { return GetComponent<MeshAnimator>().Speed; }
		set { GetComponent<MeshAnimator>().Speed = value; }
	}

	// named "<hero>_<state>", e.g. "jack_Walk_Left"
	[SerializeField]
	private List<MeshAnimationAsset> heroAnimations;

	private string heroName = "harvey";
	private WalkingCharacterAnimatorController.WalkingAnimationState currentState;

	private void MeshAnimationChangeRequested(string heroname)
	{
		// Lowercased to match asset names; the current state is replayed with the new hero's set.
		heroName = heroname.ToLower();
		AnimationStateChanged(currentState);
	}

	private void AnimationStateChanged(WalkingCharacterAnimatorController.WalkingAnimationState state)
	{
		currentState = state;
		MeshAnimator ma = GetComponent<MeshAnimator>();
		// The first matching asset plays from frame 0. With no match the animator keeps its clip,
		// though currentState still changes.
		foreach(MeshAnimationAsset asset in heroAnimations)
		{
			if(asset.name == heroName + "_" + state)
			{
				// the *_Begin, Turn and Xfer ones play once and rest on their last frame
				switch(state)
				{
				case WalkingCharacterAnimatorController.WalkingAnimationState.Idle:
				case WalkingCharacterAnimatorController.WalkingAnimationState.Walk_Left:
				case WalkingCharacterAnimatorController.WalkingAnimationState.Walk_Right:
				case WalkingCharacterAnimatorController.WalkingAnimationState.Fall:
				case WalkingCharacterAnimatorController.WalkingAnimationState.Excited:
					// The repeating states get -1, the rest 0.
					ma.Loop = -1;
					break;
				default:
					ma.Loop = 0;
					break;
				}
				ma.Animation = asset;
				ma.Play(0);
				return;
			}
		}
	}
}
