using Friends.Buttons;
using System;
using System.Collections;

using UnityEngine;

using Random = UnityEngine.Random;

namespace Friends.Bubble
{
	/// <summary>
	/// Handles state for the Bubbles Bright scene
	/// </summary>
	public class BubbleSceneController : MonoBehaviour
	{
		/// <summary>
		/// Playing moves to Exiting on timeout. Any interaction while Exiting returns to Playing.
		/// Exit follows when the host's goodbye finishes.
		/// </summary>
		public enum BubbleSceneControllerState
		{
			Unknown = 0,
			/// <summary>
			/// Main playing state
			/// </summary>
			Playing = 1,
			/// <summary>
			/// Saying goodbye state
			/// </summary>
			Exiting = 2,
			/// <summary>
			/// All done, remove self
			/// </summary>
			Exit = 3
		}

		[Tooltip("How long to wait after inactivity before timing out")]
		[SerializeField]
		protected float m_InactivityTimeout;

		/// <summary>
		/// -1 turns timeout off entirely, since CanTimeout requires a non-negative minimum.
		/// </summary>
		[SerializeField]
		[Range( -1, 10 )]
		[Tooltip( "The minimum number of actions required before timing out is possible" )]
		protected int m_MinimumActionCount;

		[SerializeField]
		[Tooltip( "Bubbles in this area are destroyed as if they touched the table" )]
		protected Bounds m_TableCollisionBounds;

		[Tooltip("GameObject representing the position of where the wand should go on a simple tap")]
		[SerializeField]
		protected GameObject m_DefaultAutoMoveTarget;
		[Tooltip("Below this the objects are considered gone")]
		[SerializeField]
		protected float m_OffscreenMinY;

		[NonSerialized]
		protected Camera m_Camera;
		[NonSerialized]
		protected Transform m_DefaultAutoMoveTargetTransform;
		[NonSerialized]
		protected BubbleCharacter m_Guest;
		[NonSerialized]
		protected BubbleCharacter m_Host;
		[NonSerialized]
		protected BubbleSceneControllerState m_State;
		[NonSerialized]
		protected Transform m_Transform;

		/// <summary>
		/// The number of major interactions
		/// </summary>
		protected int ActionCount { get; set; }

		/// <summary>
		/// Can we transition to exiting state
		/// </summary>
		protected bool CanTimeout =>
		       LastInteractionTime + InactivityTimeout < Time.time && 
		       ActionCount >= MinimumActionCount &&
		       MinimumActionCount >= 0;

		/// <summary>
		/// Cached time of most recent interaction
		/// </summary>
		protected float LastInteractionTime { get; set; }
		protected IEnumerator SayGoodbyeCoroutine { get; set; }

		/// <summary>
		/// Set in OnEnable. It is cleared only by the same instance, so the last enabled controller
		/// wins.
		/// </summary>
		public static BubbleSceneController Current { get; protected set; }

		/// <summary>
		/// Retrieve the camera
		/// </summary>
		public virtual Camera Camera
		{
			get
			{
				m_Camera = m_Camera ?? GetComponentInChildren<Camera>();

				return m_Camera;
			}
		}
		/// <summary>
		/// Retrieve the default auto move target transform
		/// </summary>
		public Transform DefaultAutoMoveTarget
		{
			get
			{
				m_DefaultAutoMoveTargetTransform = m_DefaultAutoMoveTargetTransform ?? m_DefaultAutoMoveTarget.GetComponent<Transform>();

				return m_DefaultAutoMoveTargetTransform;
			}
		}
		/// <summary>
		/// Retrieve the guest character
		/// </summary>
		public virtual BubbleCharacter Guest
		{
			get
			{
				// Needs scene objects named "Guests" and "Hosts". The first result is cached.
				m_Guest = m_Guest ?? GameObject.Find("Guests").GetComponentInChildren<BubbleCharacter>();

				return m_Guest;
			}
		}
		/// <summary>
		/// Retrieve the host character
		/// </summary>
		public virtual BubbleCharacter Host
		{
			get
			{
				m_Host = m_Host ?? GameObject.Find("Hosts").GetComponentInChildren<BubbleCharacter>();

				return m_Host;
			}
		}
		/// <summary>
		/// Retrieves the home button
		/// </summary>
		public virtual HomeButtonFriends HomeButtonFriends
		{
			get
			{
				// Searched on every access, not cached.
				return FindObjectOfType<HomeButtonFriends>();
			}
		}
		/// <summary>
		/// How long to wait before timing out
		/// </summary>
		public float InactivityTimeout
		{
			get
			{
				return m_InactivityTimeout;
			}
			protected set
			{
				m_InactivityTimeout = value;
			}
		}
		/// <summary>
		/// The minimum number of actions required before timing out is possible
		/// </summary>
		public int MinimumActionCount
		{
			get
			{
				return m_MinimumActionCount;
			}
			protected set
			{
				m_MinimumActionCount = value;
			}
		}
		/// <summary>
		/// Below this the bubbles are considered gone
		/// </summary>
		public float OffscreenMinY => m_OffscreenMinY;
		/// <summary>
		/// Exposes the current state
		/// </summary>
		public virtual BubbleSceneControllerState State
		{
			get
			{
				return m_State;
			}
			protected set
			{
				BubbleSceneControllerState originalState = m_State;
				BubbleSceneControllerState newState = value;

				// Same-state assignments fire no callbacks.
				if (originalState != newState)
				{
					OnStateWillChange(originalState, newState);
					m_State = value;
					OnStateDidChange(originalState, newState);
				}
			}
		}
		/// <summary>
		/// Bubbles in this area are considered to have hit the table
		/// </summary>
		public Bounds TableCollisionBounds => m_TableCollisionBounds;
		/// <summary>
		/// Retrieve the bubble scene controller transform
		/// </summary>
		public virtual Transform Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>();

				return m_Transform;
			}
		}
		/// <summary>
		/// Retrieves the bubble wand
		/// </summary>
		public BubbleWand Wand => BubbleWand.Current;

		/// <summary>
		/// Does nothing without a Current controller. While Exiting, any interaction returns to
		/// Playing. Entering Playing calls this again, refreshing the time without counting an
		/// action.
		/// </summary>
		public static void Interaction( bool major=false )
		{
			if( Current )
			{
				if( Current.State == BubbleSceneControllerState.Playing )
				{
					Current.LastInteractionTime = Time.time;

					if( major )
					{
						Current.ActionCount++;
					}
				}
				else if( Current.State == BubbleSceneControllerState.Exiting )
				{
					Current.State = BubbleSceneControllerState.Playing;
				}
			}
		}
		/// <summary>
		/// Unity Editor Tools method to reset serialized values to their default.
		/// </summary>
		public virtual void Reset()
		{
			m_InactivityTimeout = 5;
			m_MinimumActionCount = 1;
			m_TableCollisionBounds.SetMinMax( new Vector3( -1, -1, -1 ), Vector3.one );
		}
		/// <summary>
		/// Unity Engine callback to initialize an instance.
		/// </summary>
		protected virtual void Start()
		{
			// Wire the host completion
			Host.GoodbyeCompleteAction = new BubbleCharacter.BubbleCharacterDelegate( OnActivityComplete );

			// Prepare the SayGoodbye coroutine
			SayGoodbyeCoroutine = SayGoodbyeAsync();

			// Start the Game
			State = BubbleSceneControllerState.Playing;

			SagoDebug.DevUI.AddPage( "Bubble Scene", this, DevUIPage, null );
		}
		/// <summary>
		/// Unity Engine callback to react to being enabled.
		/// </summary>
		protected virtual void OnEnable()
		{
			MakeCurrent( this );
		}
		/// <summary>
		/// Unity Engine callback to react to being disabled.
		/// </summary>
		protected virtual void OnDisable()
		{
			ResignCurrent( this );
		}
		/// <summary>
		/// Unity Editor Tools callback to visualize gizmos.
		/// </summary>
		protected virtual void OnDrawGizmosSelected()
		{
			Gizmos.color = new Color( 0.25f, 0.5f, 0.25f, 0.75f );

			Bounds bounds = TableCollisionBounds;

			Gizmos.DrawLine( bounds.min, new Vector3( bounds.min.x, bounds.min.y, bounds.max.z ) );
			Gizmos.DrawLine( bounds.min, new Vector3( bounds.min.x, bounds.max.y, bounds.min.z ) );
			Gizmos.DrawLine( bounds.min, new Vector3( bounds.max.x, bounds.min.y, bounds.min.z ) );

			Gizmos.DrawLine( bounds.max, new Vector3( bounds.max.x, bounds.max.y, bounds.min.z ) );
			Gizmos.DrawLine( bounds.max, new Vector3( bounds.max.x, bounds.min.y, bounds.max.z ) );
			Gizmos.DrawLine( bounds.max, new Vector3( bounds.min.x, bounds.max.y, bounds.max.z ) );

			Gizmos.color = new Color( 0.75f, 1f, 0.25f, 0.75f );
			Gizmos.DrawLine( new Vector3( -10f, OffscreenMinY, 0f ), new Vector3( 10f, OffscreenMinY, 0f ) );
		}
		/// <summary>
		/// Unity Engine callback.
		/// Each tick we check to see if we should set the time-out state.
		/// </summary>
		protected virtual void Update()
		{
			// A held touch or mouse postpones the timeout every frame. Only a touch or click that
			// began this frame counts as a major action.
			if( Input.touchCount > 0 ||
				Input.GetMouseButton( 0 ) )
			{
				// Are any of these new touches?
				bool newTouch = Input.GetMouseButtonDown( 0 );

				foreach( Touch touch in Input.touches )
				{
					if( touch.phase == TouchPhase.Began )
					{
						newTouch = true;
						break;
					}
				}

				Interaction( newTouch );
			}

			switch( State )
			{
				case BubbleSceneControllerState.Playing:
					if( CanTimeout )
					{
						State = BubbleSceneControllerState.Exiting;
					}
					break;
				case BubbleSceneControllerState.Exiting:
					break;
				case BubbleSceneControllerState.Exit:
					break;
			}
		}

		/// <summary>
		/// Makes the given instance the current instance
		/// </summary>
		protected static void MakeCurrent( BubbleSceneController instance )
		{
			Current = instance;
		}
		/// <summary>
		/// Resigns the given instance as the current instance if it's the current one.
		/// </summary>
		protected static void ResignCurrent( BubbleSceneController instance )
		{
			if( Current == instance )
			{
				Current = null;
			}
		}
		/// <summary>
		/// React to state changing
		/// </summary>
		protected void OnStateDidChange( BubbleSceneControllerState oldState, BubbleSceneControllerState newState )
		{
			switch( newState )
			{
				case BubbleSceneControllerState.Playing:
					// Stops a pending goodbye sequence. Characters already playing Goodbye are not
					// reset here.
					StopCoroutine( SayGoodbyeCoroutine );
					Interaction();
					break;
				case BubbleSceneControllerState.Exiting:
					// A fresh enumerator, so the sequence restarts with the guest instead of
					// resuming a stopped one.
					SayGoodbyeCoroutine = SayGoodbyeAsync();
					StartCoroutine( SayGoodbyeCoroutine );
					break;
				case BubbleSceneControllerState.Exit:
					// Bubbles are cleared before navigating home.
					Wand.DestroyAllBubbles();
					DisableAllTouchAreas();
					HomeButtonFriends.Action(); // <-- NAVIGATE AWAY!
					break;
			}
		}
		/// <summary>
		/// React when state is about to change
		/// </summary>
		protected void OnStateWillChange( BubbleSceneControllerState oldState, BubbleSceneControllerState newState )
		{

		}
		/// <summary>
		/// React to activity completing
		/// </summary>
		private void OnActivityComplete( BubbleCharacter sender )
		{
			State = BubbleSceneControllerState.Exit;
		}
		/// <summary>
		/// Handles Goodbye process
		/// </summary>
		private IEnumerator SayGoodbyeAsync()
		{
			Guest.Goodbye();
			// The guest waves 1 s before the host.
			yield return new WaitForSeconds( 1f );
			Host.Goodbye();
		}
		/// <summary>
		/// Disables all touch areas
		/// </summary>
		private void DisableAllTouchAreas()
		{
		}
		/// <summary>
		/// Draw the DevUIPage.
		/// </summary>
		/// <param name="page">The dev UI page being drawn</param>
		private void DevUIPage( SagoDebug.DevUI.DevUIPage page )
		{
			GUILayoutOption[] options = new GUILayoutOption[] { GUILayout.Width( 200 ) };

			GUILayout.BeginHorizontal();
			GUILayout.Label( string.Format( "Timeout ({0:F1}s)", InactivityTimeout ), options );
			InactivityTimeout = GUILayout.HorizontalSlider( InactivityTimeout, 0, 10 );
			GUILayout.EndHorizontal();

			GUILayout.BeginHorizontal();
			GUILayout.Label( string.Format( "Min Actions To Timeout: {0}", ( MinimumActionCount < 0 ) ? "Infinite" : MinimumActionCount.ToString() ), options );
			// Rounded slider from -1 to 10. -1 disables timeout and shows as "Infinite".
			MinimumActionCount = Mathf.RoundToInt( GUILayout.HorizontalSlider( MinimumActionCount, -1, 10 ) );
			GUILayout.EndHorizontal();

			GUILayout.Label( string.Format( "Current Action Count: {0}", ActionCount ) );
			GUILayout.Label( string.Format( "Time Since Last Action: {0:F1}s", Time.time - LastInteractionTime ) );
		}
	}
}
