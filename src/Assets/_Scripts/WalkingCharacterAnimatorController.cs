/*
 * Drives a walking character's animation as a state machine. Each Update reads walkingSpeed,
 * falling, excited and prepJump, which are set from outside (mostly by WalkingHeroBehaviour), and
 * moves between idle, turn, walk, jump, fall and excited states. Every change goes through
 * SwitchState. SwitchState mirrors the object on x for some rightward states, restarts the state
 * timer, and sends the ChangeHeroWalkingMeshAnimation delegate the new state and playback speed by
 * SendMessage. Timed states count from the last switch, while the jump and excited intros wait for
 * the MeshAnimator to reach its last frame.
 */
using UnityEngine;

public class WalkingCharacterAnimatorController : MonoBehaviour 
{
	/// <summary>
	/// Base hold time in seconds for a turn pose. Turn states divide it by |walkingSpeed| clamped
	/// to 1..10, and the transfer states wait a quarter of that.
	/// </summary>
	private const float TURN_SPEED = 0.15f;
	
	/// <summary>
	/// Idle is 0, so a new controller starts in Idle before Reset or any switch.
	/// </summary>
	public enum WalkingAnimationState 
	{ 
		Idle = 0, 
		Turn_Left, 
		Turn_Right,
		Turn_Xfer_Left_to_Right, 
		Turn_Xfer_Right_to_Left, 
		Walk_Left,
		Walk_Right,
		Jump_Begin,
		Fall,
		Fall_Xfer_Idle,
		Excited_Begin,
		Excited,
	};
	
	private WalkingAnimationState currentAnimationState;
	
	/// <summary>
	/// -1 for the left-moving turn and walk states, including Turn_Xfer_Right_to_Left, and +1 for
	/// the right-moving ones. Idle, jump, fall and excited states give 0.
	/// </summary>
	public int Direction
	{
		get{
			switch(currentAnimationState)
			{
			case WalkingAnimationState.Turn_Left:
			case WalkingAnimationState.Turn_Xfer_Right_to_Left:
			case WalkingAnimationState.Walk_Left:
				return -1;
			case WalkingAnimationState.Turn_Right:
			case WalkingAnimationState.Turn_Xfer_Left_to_Right:
			case WalkingAnimationState.Walk_Right:
				return 1;
			default:
				return 0;
			}
		}
	}
	
	public WalkingAnimationState State
	{
		get{ return currentAnimationState; }
	}
	
	private float _ws;
	/// <summary>
	/// The sign of the value picks the direction and its magnitude becomes the clip playback speed.
	/// For example, -2.5 while in Walk_Left plays at 2.5. In Jump_Begin, Excited_Begin, Excited and
	/// Idle the playback is held at 1 instead.
	/// </summary>
	public float walkingSpeed
	{
		get{ return _ws; }
		set
		{
			_ws = value;
			if((currentAnimationState != WalkingAnimationState.Jump_Begin)
				&& (currentAnimationState != WalkingAnimationState.Excited)
				&& currentAnimationState != WalkingAnimationState.Excited_Begin
				&& (currentAnimationState != WalkingAnimationState.Idle))
			{ 
				animationChangedDelegate.animSpeed = Mathf.Abs(_ws);
			}else
			{
				animationChangedDelegate.animSpeed = 1f;
			} 
		}
	}
	
	/// <summary>
	/// Set from outside each frame. While falling is true, Idle moves to Fall, and clearing it ends
	/// Fall.
	/// </summary>
	public bool falling = false;
	public bool excited = false;
	
	public delegate void JumpComplete();
	/// <summary>
	/// While this is non-null in Idle, a jump starts. It is invoked when the Jump_Begin clip
	/// reaches its last frame, and WalkingHeroBehaviour.JumpReady clears it again.
	/// </summary>
	public JumpComplete prepJump;
	
	[SerializeField]
	private ChangeHeroWalkingMeshAnimation animationChangedDelegate;
	
	private SagoEngine.MeshAnimator ma;
	/// <summary>
	/// Time.time of the last state switch; the timed states measure their hold from this.
	/// </summary>
	private float animationBeganTime;
	
	// Use this for initialization
	void Start () 
	{
		ma = GetComponent<SagoEngine.MeshAnimator>();
	}
	
	/// <summary>
	/// Forces Idle and zeroes the timer, notifying the delegate even when the state was already
	/// Idle, which SwitchState would skip. It leaves the scale and animSpeed unchanged.
	/// </summary>
	public void Reset()
	{
		animationBeganTime = 0;
		currentAnimationState = WalkingAnimationState.Idle;
		
		animationChangedDelegate.SendMessage("AnimationStateChanged", currentAnimationState);
	}
	
	private void SwitchState(WalkingAnimationState nextState)
	{
		// Repeated requests for the current state are ignored, so the timer is not restarted and
		// the delegate is not re-notified every frame.
		if(nextState == currentAnimationState)
			return;
		
		animationBeganTime = Time.time;
		currentAnimationState = nextState;
		
		Vector3 s = Vector3.one;
		// Turn_Right, Walk_Right and Turn_Xfer_Right_to_Left flip x to -1; every other state
		// restores unit scale.
		if(currentAnimationState == WalkingAnimationState.Turn_Right
			|| currentAnimationState == WalkingAnimationState.Walk_Right
			|| currentAnimationState == WalkingAnimationState.Turn_Xfer_Right_to_Left)
		{
			s.x = -1;
		} 
		transform.localScale = s; 
		
		// This assignment bypasses the walkingSpeed setter, so on a switch into Idle or Jump_Begin
		// the speed is |_ws| until walkingSpeed is next assigned.
		animationChangedDelegate.animSpeed = Mathf.Abs(_ws);
		animationChangedDelegate.SendMessage("AnimationStateChanged", currentAnimationState);
	}
	
	void Update () 
	{
		float elapsedTime = Time.time - animationBeganTime;
		
		switch(currentAnimationState)
		{
		case WalkingAnimationState.Excited_Begin:
			// The excited intro clip runs to its last frame before looping in Excited. Only a
			// Reset leaves Excited.
			if(ma.CurrentFrame >= ma.LastFrame)
			{ 
				SwitchState(WalkingAnimationState.Excited);
			}
			break;
		case WalkingAnimationState.Excited:
			// triggered externally
			break;
		case WalkingAnimationState.Jump_Begin:
		{ 
			if(ma.CurrentFrame >= ma.LastFrame)
			{ 
				// The hero's jump callback runs before the switch, so the hero is already airborne
				// when Fall begins.
				prepJump();
				SwitchState(WalkingAnimationState.Fall);
			}
		}
			break;
		case WalkingAnimationState.Fall:
			// Landing happens when falling clears. The optional AudioSource plays only while the
			// main camera's y is below 400.
			if(!falling)
			{
				SwitchState(WalkingAnimationState.Fall_Xfer_Idle);
				
				// AUDIO: LANDED
				if(GetComponent<AudioSource>() != null)
				{
					if(Camera.main.transform.position.y < 400)
					{
						GetComponent<AudioSource>().Play ();
					}
				}
				
				return;
			}
			break;
		case WalkingAnimationState.Fall_Xfer_Idle:
			if(elapsedTime > TURN_SPEED)
			{
				SwitchState(WalkingAnimationState.Idle);
			}
			break;
		case WalkingAnimationState.Idle:
			// Idle checks its causes in priority order: falling, then a pending jump, then
			// excited, then the sign of the speed. A speed of exactly 0 stays in Idle.
			if(falling)
			{
				SwitchState(WalkingAnimationState.Fall);
				return;
			}

			if(prepJump != null)
			{
				SwitchState(WalkingAnimationState.Jump_Begin);
				return;
			}
			if(excited)
			{
				SwitchState(WalkingAnimationState.Excited_Begin);
				return;
			}
			
			if(walkingSpeed > 0)
			{
				SwitchState(WalkingAnimationState.Turn_Right);
			}else if(walkingSpeed < 0)
			{
				SwitchState(WalkingAnimationState.Turn_Left);
			} 
			break;
		case WalkingAnimationState.Turn_Left:
			// The hold shrinks as the speed grows. At speed 0.5 or 1 it is 0.15s, at 4 it is
			// 0.0375s, and at 20 it is clamped to 0.015s. After the hold, zero speed goes to Idle,
			// the same sign walks, and the opposite sign turns the other way.
			if(elapsedTime < TURN_SPEED / Mathf.Clamp(Mathf.Abs(walkingSpeed), 1, 10))
				return;
			
			if(walkingSpeed == 0)
			{
				SwitchState(WalkingAnimationState.Idle);
			}
			else if(walkingSpeed < 0)
			{
				SwitchState(WalkingAnimationState.Walk_Left);
			}else if(walkingSpeed > 0f)
			{
				SwitchState(WalkingAnimationState.Turn_Right);
			} 
			break;
		case WalkingAnimationState.Turn_Right:
			if(elapsedTime < TURN_SPEED / Mathf.Clamp(Mathf.Abs(walkingSpeed), 1f, 10f))
				return;
			
			if(walkingSpeed == 0)
			{
				SwitchState(WalkingAnimationState.Idle);
			}else if(walkingSpeed > 0)
			{ 
				SwitchState(WalkingAnimationState.Walk_Right);
			}
			else if(walkingSpeed < 0)
			{ 
				SwitchState(WalkingAnimationState.Turn_Left);
			}
			break;
		case WalkingAnimationState.Turn_Xfer_Left_to_Right:
			// A quarter of a turn hold, for example 0.0375s at speed 1, before the transfer
			// settles into the matching turn state.
			if(elapsedTime < TURN_SPEED  * (.25f / Mathf.Clamp(Mathf.Abs(walkingSpeed), 1f, 10f)))
				return;
			
			SwitchState(WalkingAnimationState.Turn_Right);
			break;
		case WalkingAnimationState.Turn_Xfer_Right_to_Left:
			if(elapsedTime < TURN_SPEED * (.25f / Mathf.Clamp(Mathf.Abs(walkingSpeed), 1f, 10f)))
				return;
			
			SwitchState(WalkingAnimationState.Turn_Left);
			break;

		case WalkingAnimationState.Walk_Left:
			// The walk is kept only while the speed is at or below -0.25. Slowing down or
			// reversing hands control back to Turn_Left, which then picks the next state.
			if(walkingSpeed > -.25f)
			{
				SwitchState(WalkingAnimationState.Turn_Left);
			}
			break;
		case WalkingAnimationState.Walk_Right:
			// This mirrors Walk_Left: any speed under 0.25 returns to Turn_Right.
			if(walkingSpeed < .25f)
			{
				SwitchState(WalkingAnimationState.Turn_Right);
			}
			break;
		// Every named state has its own case, so this branch only catches a value outside the enum
		// and falls back to Idle.
		default:
		{
			SwitchState(WalkingAnimationState.Idle);
		}
			break;
		} 
	}
}
