/*
 * Drives a door-and-character mesh animation as a small state machine, playing one
 * MeshAnimationAsset per state and reporting progress to the parent GameObject through
 * SendMessage. OnEnable builds the state-to-asset table and starts in closed. OpenDoor and
 * OpenDoorAndWave are the entry points that start the opening or host-opening sequences. Update
 * advances the state when the current clip reaches its last frame: opening goes to open and then
 * straight to closed, while host_opening goes to host_waving and then to closed.
 */
using UnityEngine;
using System.Collections.Generic;
using SagoEngine;


/// <summary>
/// this script is activated on the character himself and communicates back up to the Door GameObject
/// </summary>
[RequireComponent( typeof( MeshAnimator ) )]
public class HouseDoorAnimatorController : MonoBehaviour
{
		public enum HouseDoorAnimationState {
				closed,
				opening,
				open,
				host_opening, // character walks out
				host_waving  // animation loop
		};

		public MeshAnimationAsset closedDoor;
		public MeshAnimationAsset openingDoor;
		public MeshAnimationAsset openDoor;
		public MeshAnimationAsset hostOpenAnimation;
		public MeshAnimationAsset hostWaveAnimation;

		[SerializeField] private HouseDoorAnimationState currentAnimationState;

		private GameObject animationCompleteDelegate;
		private Dictionary<HouseDoorAnimationState, MeshAnimationAsset> maLookup;
		private MeshAnimator ma;


		void OnEnable()
		{
				ma = GetComponent<MeshAnimator>();

				maLookup = new Dictionary<HouseDoorAnimationState, MeshAnimationAsset>() {
						{ HouseDoorAnimationState.closed, closedDoor },
						{ HouseDoorAnimationState.opening, openingDoor },
						{ HouseDoorAnimationState.open, openDoor },
						{ HouseDoorAnimationState.host_opening, hostOpenAnimation },
						{ HouseDoorAnimationState.host_waving, hostWaveAnimation },
				};

				// A parent transform must exist, because DoorOpenComplete and WaveComplete are
				// sent to its GameObject.
				animationCompleteDelegate = transform.parent.gameObject;
				currentAnimationState = HouseDoorAnimationState.closed;
		}


		private void OpenDoor()
		{
				SwitchState( HouseDoorAnimationState.opening );
		}


		private void OpenDoorAndWave()
		{
				// the door got closed before the wave could happen, so
				// reset the animation and play it again.
				if( currentAnimationState == HouseDoorAnimationState.host_opening )
				{
						// Restarting from frame 0 here is needed because SwitchState would return
						// early, since the state is unchanged.
						ma.Jump( 0 );
						ma.Play();
				}
				else
				{
						SwitchState( HouseDoorAnimationState.host_opening );

				}
		}


		// switches the states for both the character MeshAnimator and the door's
		private void SwitchState( HouseDoorAnimationState nextState )
		{
				// Asking for the current state does nothing, so a clip that is already playing is
				// not restarted.
				if( currentAnimationState == nextState )
						return;

				// bubble up door opened event
				if( currentAnimationState == HouseDoorAnimationState.opening )
						animationCompleteDelegate.SendMessage( "DoorOpenComplete" );

				currentAnimationState = nextState;
				// Every state needs an entry in maLookup, which OnEnable fills from the five
				// inspector fields.
				ma.Animation = maLookup[nextState];
				ma.Play( 0 );
		}


		void Update()
		{
				switch( currentAnimationState )
				{
						case HouseDoorAnimationState.closed:
								break;
						case HouseDoorAnimationState.opening:
								{
										if( ma.CurrentFrame >= ma.LastFrame )
												SwitchState( HouseDoorAnimationState.open );
								}
								break;
						// open lasts a single Update, because the next Update switches to closed
						// and plays the closed clip.
						case HouseDoorAnimationState.open:
								{
										SwitchState( HouseDoorAnimationState.closed );
								}
								break;
						case HouseDoorAnimationState.host_opening:
								{
										if( ma.CurrentFrame >= ma.LastFrame )
												SwitchState( HouseDoorAnimationState.host_waving );
								}
								break;
						case HouseDoorAnimationState.host_waving:
								{
										// WaveComplete is sent on every Update while the frame is
										// above LastFrame - 5, so the parent can receive it
										// several times; with LastFrame 30 that covers frames
										// above 25 and below 30.
										if( ma.CurrentFrame >= ma.LastFrame )
												SwitchState( HouseDoorAnimationState.closed );
										else if( ma.CurrentFrame > ( ma.LastFrame - 5 ) )
												animationCompleteDelegate.SendMessage( "WaveComplete" );
								}
								break;
				}
		}
}
