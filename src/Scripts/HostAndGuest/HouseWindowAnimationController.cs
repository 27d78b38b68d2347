/*
 * Animates a character appearing in and leaving a window, depending on where the walking hero and
 * the main camera are. Start matches each inspector clip to a state by looking for the state's
 * name inside the asset's name. Update plays window_in once and loops idle. Each frame it also
 * checks whether the hero is close enough and facing the window to open it, or whether an idle
 * window should close early. LeaveWindowToGreetGuest sets a flag that stops the window from
 * opening again, and WindowOutComplete reaches the parent once the window has closed.
 */
using UnityEngine;
using System.Collections.Generic;
using SagoEngine;

public class HouseWindowAnimationController : MonoBehaviour
{
		public enum WindowAnimationState { empty, window_in, idle, window_out };
		[SerializeField] private List<MeshAnimationAsset> windowAnimations;

		private GameObject animationCompleteDelegate;
		private WindowAnimationState currentState;
		private bool hasLeftWindowToGreetGuest;
		private MeshAnimator meshAnimator;
		private Dictionary<WindowAnimationState, MeshAnimationAsset> meshAnims;
		private MeshRenderer meshRenderer;
		private WalkingHeroBehaviour walkingHero;
		private Camera worldCamera;


		void Start()
		{
				meshAnimator = GetComponent<MeshAnimator>();
				meshRenderer = GetComponent<MeshRenderer>();

				walkingHero = FindObjectOfType<WalkingHeroBehaviour>();
				worldCamera = Camera.main;

				WindowAnimationState[] states = new WindowAnimationState[]{ WindowAnimationState.empty,
						WindowAnimationState.window_in, WindowAnimationState.window_out, WindowAnimationState.idle };
				meshAnims = new Dictionary<WindowAnimationState, MeshAnimationAsset>();
				// Matching is by substring, so two assets containing the same state name make Add
				// throw on the duplicate key, and a state with no asset makes SwitchState throw
				// when that state is entered.
				foreach( MeshAnimationAsset asset in windowAnimations )
						foreach( WindowAnimationState state in states )
								if( asset.name.Contains( state.ToString() ) )
										meshAnims.Add( state, asset );


				animationCompleteDelegate = transform.parent.gameObject;
				hasLeftWindowToGreetGuest = false;

				// currentState already defaults to empty, the first enum value, so this call
				// returns without assigning or playing any clip.
				SwitchState( WindowAnimationState.empty );
		}


		private void LeaveWindowToGreetGuest()
		{
				hasLeftWindowToGreetGuest = true;
				if( currentState != WindowAnimationState.empty )
						SwitchState( WindowAnimationState.window_out );
				// didnt have a chance to open so complete event immediately
				else
						animationCompleteDelegate.SendMessage( "WindowOutComplete" );
		}


		private void SwitchState( WindowAnimationState nextState )
		{
				// Leaving window_out, which Update does once its clip completes, is the moment the
				// close is reported upward.
				if( nextState != currentState )
				{
						// bubble close event up
						if( animationCompleteDelegate != null && currentState == WindowAnimationState.window_out )
								animationCompleteDelegate.SendMessage( "WindowOutComplete" );

						currentState = nextState;
						meshAnimator.Stop();
						meshAnimator.Animation = meshAnims[nextState];
						meshAnimator.Play( 0 );
				}
		}


		void Update()
		{
				switch( currentState )
				{
						case WindowAnimationState.window_in:
								{
										if( meshAnimator.IsComplete )
										{
												SwitchState( WindowAnimationState.idle );
										}
								}
								break;
						case WindowAnimationState.window_out:
								{
										if( meshAnimator.IsComplete )
										{
												SwitchState( WindowAnimationState.empty );
										}
								}
								break;
						case WindowAnimationState.idle:
								{
										// idle loops by replaying from frame 0 each time the clip
										// completes.
										if( meshAnimator.IsComplete )
										{
												meshAnimator.Play( 0 );
										}
								}
								break;
				}

				// Look for the hero to appear
				if( walkingHero && worldCamera )
				{
						// Only x matters here, because the differences are narrowed to Vector2 and
						// the on-screen tests compare horizontal distance with the half-width
						// aspect * orthographicSize; with aspect 1.5 and size 384, anything within
						// 576 units counts.
						Vector2 cameraToWindow = meshRenderer.bounds.center - worldCamera.transform.position;
						Vector2 heroToWindow = ( meshRenderer.bounds.center - walkingHero.transform.position );
						bool isAboveGround = walkingHero.IsAboveGround;
						bool heroIsStopped = walkingHero.Direction == 0;
						// Facing away means moving with a Direction that differs from the sign of
						// window x minus hero x; with the window at 100 and the hero at 40 that
						// sign is 1, so a hero with Direction -1 is facing away.
						bool heroIsFacingAway = !heroIsStopped && !( walkingHero.Direction == GetDirection( heroToWindow.x ) );
						bool heroIsOnScreen = Mathf.Abs( heroToWindow.x ) < ( worldCamera.aspect * worldCamera.orthographicSize );

						bool isCurrentStateEmpty = currentState == WindowAnimationState.empty;
						bool isCurrentStateIdle = currentState == WindowAnimationState.idle;
						bool isWindowOnscreen = Mathf.Abs( cameraToWindow.x ) < ( worldCamera.aspect * worldCamera.orthographicSize );

						// SWITCH STATES
						bool did_start_opening_window = ( isCurrentStateEmpty && isWindowOnscreen && heroIsOnScreen && !hasLeftWindowToGreetGuest && !isAboveGround && !heroIsFacingAway );
						// Opening needs an empty window, both window and hero on screen, the greet
						// flag unset, the hero on the ground, and the hero not walking away.
						if( did_start_opening_window )
								SwitchState( WindowAnimationState.window_in );

						// if window forgot to greeted guest b/c it was off screen
						bool should_close_early = ( isCurrentStateIdle && ( !isWindowOnscreen || isAboveGround || ( heroIsFacingAway && !heroIsOnScreen ) ) );
						// An idle window closes if it leaves the screen, if the hero leaves the
						// ground, or if the hero walks away while off screen.
						if( should_close_early )
								SwitchState( WindowAnimationState.window_out );
				}
		}


		/// <summary>
		/// Returns the sign of value as -1, 0 or 1.
		/// </summary>
		int GetDirection( float value )
		{
				return value == 0 ? 0 : ( ( value < 0 ) ? -1 : 1 );
		}
}
