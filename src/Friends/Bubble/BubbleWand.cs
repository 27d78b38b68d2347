/*
 * Runs a draggable bubble wand as a state machine: SagoTouch touches pick it up, Update moves it
 * each frame by its BubbleWandState, and OnStateDidChange runs the entry actions for each new
 * state. While the wand is dragged, forward motion of the loop builds up a film accumulator. That
 * accumulator sizes a pooled bubble held on the loop, and fast or sideways motion breaks the
 * bubble off into ActiveBubbles. A tap, or holding the loop over a character's mouth, starts a
 * coroutine that carries the wand to a target; for a character it also runs a timed blow that ends
 * in a break-off. Pools and colored materials are built lazily on entering WaitingInBucket, which
 * OnEnable does before Start reads the first material. Once released, the wand falls under gravity
 * back to its parent's position and waits there.
 */
using UnityEngine;
using SagoTouch;
using System;
using System.Collections.Generic;
using Touch = SagoTouch.Touch;

namespace Friends.Bubble
{
	public class BubbleWand : MonoBehaviour, ISingleTouchObserver
	{
		/// <summary>
		/// Smoothing times, in seconds, passed to SmoothDamp and SmoothDampAngle; smaller values
		/// make the wand follow its target more tightly.
		/// </summary>
		const float			SMOOTH_TIME_NONDRAG					= 0.2f ;
		const float			SMOOTH_TIME_DRAG					= 0.1f ;
		const float			SMOOTH_TIME_AUTOMOVE				= 0.125f ;
		/// <summary>
		/// Squared distance at which an auto-move counts as arrived, about 0.022 units, paired with
		/// the 1 degree angle tolerance below.
		/// </summary>
		const float			AUTO_MOVE_MAX_DIST_SQUARED			= 0.0005f ;
		const float			AUTO_MOVE_MAX_ANGLE					= 1f ;
		/// <summary>
		/// Number of outer vertices in the circular film mesh, which makes 48 fan triangles around
		/// one center vertex.
		/// </summary>
		const int			FILM_NUM_SIDES						= 48 ;

		/// <summary>
		/// A position plus a z rotation in degrees; the copy constructor copies both values from
		/// the source.
		/// </summary>
		protected class WandKeyframe
		{
			public WandKeyframe()
			{
			}

			public WandKeyframe(Vector3 pos, float rot)
			{
				this.Position = pos ;
				this.Rotation = rot ;
			}

			public WandKeyframe(WandKeyframe src)
			{
				this.Position = src.Position ;
				this.Rotation = src.Rotation ;
			}

			public Vector3 Position { get ; set ; }
			public float Rotation { get ; set ; }
		}

		/// <summary>
		/// Dragging needs a live touch; the three AutoMove states run coroutines that end by going
		/// back to Dragging or ReturningToTable, and ReturningToTable ends in WaitingInBucket.
		/// </summary>
		public enum BubbleWandState
		{
			Unknown,
	
			WaitingInBucket,

			ReturningToTable,

			Dragging,

			AutoMove,

			AutoMoveGuest,

			AutoMoveHost,

			Exiting,
		}

		[SerializeField]
		[Tooltip("A child game object positioned at the center of this wand's loop")]
		[Header("Wand Setup")]
		protected GameObject		m_LoopCenter ;

		[Tooltip("The size of this wand's loop (gizmo shows size)")]
		[SerializeField]
		protected float 			m_LoopRadius ;

		[Tooltip("An offset of where to grab the wand (e.g. lower down on the handle)")]
		[SerializeField]
		protected Vector2			m_GrabOffset ;

		[SerializeField]
		[Header("Bubble Creation")]
		protected GameObject		m_BubblePrefab ;

		[SerializeField]
		protected GameObject[]		m_BubblePrefabs ;

		[SerializeField]
		protected GameObject		m_BubblePopPrefab ;

		[SerializeField]
		[Tooltip("The number of bubble and bubble pops to pre-spawn and hide in a pool until needed")]
		protected int				m_BubblePoolSize ;

		[SerializeField]
		[Tooltip("The rate in bubbles / meter that bubbles are emitted")]
		protected float				m_BubbleEmissionRate ;
		
		[Tooltip("At a given size of wand bubble film, the speed at which a bubble breaks off")]
		[SerializeField]
		protected AnimationCurve	m_SizeVsBreakOffSpeed ;
		

		[SerializeField]
		[Tooltip("The smallest size that can make a bubble, i.e. lowest X on Size Vs Break Off Speed curve")]
		protected float				m_MinAccumulation ;
		
		[Tooltip("How much the film is scaled down based on the speed of the wand")]
		[SerializeField]
		protected AnimationCurve	m_SpeedVsFilmDecayCurve ;
		
		[SerializeField]
		[Tooltip("The color of each bubble will cycle through this list")]
		[Header("Bubble Appearance")]
		protected Color[]			m_ColorCycle ;

		[SerializeField]
		[Tooltip("An alpha material for regular use")]
		protected Material			m_RegularBubbleMaterial ;
		
		[SerializeField]
		[Tooltip("A non-alpha material for better performance on older platforms")]
		protected Material			m_FastBubbleMaterial ;

		/// <summary>
		/// Backing field for Touch; only one touch drives the wand at a time.
		/// </summary>
		Touch						m_Touch ;
	
		/// <summary>
		/// SmoothDampAngle velocity, shared by every RotateTowards call so rotation stays
		/// continuous across states.
		/// </summary>
		[System.NonSerialized]
		float						m_AngularVelocity ;
	
		[System.NonSerialized]
		SagoAudio.AudioSet			m_AudioSet ;
	
		[System.NonSerialized]
		BubbleSceneController		m_BubbleSceneController ;
	
		[System.NonSerialized]
		Collider2D					m_Collider ;
	
		/// <summary>
		/// Filled in Start, when the MeshFilter and MeshRenderer are added to the loop center
		/// object.
		/// </summary>
		public MeshFilter			FilmMeshFilter { get ; protected set ; }

		[System.NonSerialized]
		Vector3[]					FilmMeshVertices ;
	
		public MeshRenderer			FilmMeshRenderer { get ; protected set ; }
	
		/// <summary>
		/// Angular velocity reused by both places that turn the loop center: UpdateFilmMesh while
		/// moving and the blow loop in UpdateAutoMoveAsync.
		/// </summary>
		[System.NonSerialized]
		float						FilmRotationSpeed ;

		[System.NonSerialized]
		Transform					m_LoopCenterTransform ;
	
		[System.NonSerialized]
		Renderer					m_Renderer ;

		[System.NonSerialized]
		Rigidbody2D					m_Rigidbody ;

		/// <summary>
		/// SmoothDamp velocity for the scale easing in UpdatePulse; StartPulse zeroes it.
		/// </summary>
		[System.NonSerialized]
		Vector3						ScaleVelocity ;

		[System.NonSerialized]
		protected BubbleWandState	m_State ;

		[System.NonSerialized]
		protected Transform			m_Transform ;

		/// <summary>
		/// World-space velocity, written by the SmoothDamp calls in MoveTowards and integrated by
		/// MoveGravity; it also drives film decay, break-off speed and the loop's facing.
		/// </summary>
		[System.NonSerialized]
		Vector3						Velocity ;

		[System.NonSerialized]
		TouchArea					m_TouchArea ;

		/// <summary>
		/// The most recently enabled wand; ResignCurrent clears it only if it still points at the
		/// wand being disabled.
		/// </summary>
		static public BubbleWand	Current { get ; protected set ; }
	
		public HashSet<Bubble>		ActiveBubbles { get ; protected set ; }
	
		public SagoAudio.AudioSet	AudioSet
		{
			get
			{
				// Lookups here and in the properties below are cached after the first non-null
				// result, so each search in the hierarchy runs only until it finds something.
				m_AudioSet = m_AudioSet ?? GetComponentInChildren<SagoAudio.AudioSet>() ;
				return m_AudioSet ;
			}
		}
	
		public virtual UnityEngine.Camera	Camera
		{
			get { return BubbleSceneController.Camera ; }
		}
	
		public Collider2D			Collider
		{
			get
			{
				m_Collider = m_Collider ?? GetComponentInChildren<Collider2D>() ;
				return m_Collider ;
			}
		}
	
		public Color[]				ColorCycle		{ get { return m_ColorCycle ; } }

		public Vector2				GrabOffset		{ get { return m_GrabOffset ; } }
	
		public BubbleCharacter		Guest			{ get { return BubbleSceneController.Guest ; } }
	
		/// <summary>
		/// False before Initialize has created the set, as well as when it is empty.
		/// </summary>
		public bool					HasActiveBubbles
		{
			get { return ActiveBubbles != null && ActiveBubbles.Count > 0 ; }
		}
	
		public BubbleCharacter		Host			{ get { return BubbleSceneController.Host ; } }
	
		bool						IsAtRestPosition()
		{
			// The position test passes when the local xy offset from the parent is under about
			// 0.032 units.
			return ((Vector2)this.Transform.localPosition).sqrMagnitude < 0.001f && Mathf.Abs(this.Rotation - this.Transform.rotation.eulerAngles.z) < 0.5f ;
		}
	
		public bool					IsBelowScreen
		{
			get { return this.Transform.position.y < BubbleSceneController.OffscreenMinY ; }
		}
	
		/// <summary>
		/// Checks only the horizontal extent: the collider center must lie strictly between the
		/// table bounds' min and max x.
		/// </summary>
		public bool					IsOverTable
		{
			get
			{
				var bounds = Collider.bounds ;
				return bounds.center.x < BubbleSceneController.TableCollisionBounds.max.x && bounds.center.x > BubbleSceneController.TableCollisionBounds.min.x ;
			}
		}
	
		public bool					IsSlowDevice
		{
			get { return false ; }
		}
	
		public Transform			LoopCenter
		{
			get
			{
				m_LoopCenterTransform = m_LoopCenterTransform ?? m_LoopCenter.GetComponent<Transform>() ;
				return m_LoopCenterTransform ;
			}
		}
	
		/// <summary>
		/// Converts the serialized radius to world units using the loop center's x scale; for
		/// example, radius 0.2 at a lossy scale of 2 gives 0.4.
		/// </summary>
		public float				LoopRadius					{ get { return m_LoopRadius * LoopCenter.lossyScale.x ; } }
	
		public float				MinAccumulation				{ get { return m_MinAccumulation ; } }
	
		public Vector3				Position
		{
			get { return this.Transform.position ; }
			set { this.Transform.position = value ; }
		}
	
		public virtual Renderer		Renderer
		{
			get
			{
				m_Renderer = m_Renderer ?? GetComponentInChildren<Renderer>() ;
				return m_Renderer ;
			}
		}
	
		public virtual Rigidbody2D	Rigidbody
		{
			get
			{
				m_Rigidbody = m_Rigidbody ?? GetComponent<Rigidbody2D>() ;
				return m_Rigidbody ;
			}
		}
	
		public float				Rotation
		{
			get { return this.Transform.eulerAngles.z ; }
			set { this.Transform.eulerAngles = new Vector3(0f, 0f, value) ; }
		}
	
		public AnimationCurve		SizeVsBreakOffSpeed			{ get { return m_SizeVsBreakOffSpeed ; } }
	
		public AnimationCurve		SpeedVsFilmDecayCurve		{ get { return m_SpeedVsFilmDecayCurve ; } }	
	
		/// <summary>
		/// Assigning the current value does nothing. Otherwise OnStateWillChange may veto the
		/// change, and only an accepted change records the previous state and start time before the
		/// entry actions run.
		/// </summary>
		public virtual BubbleWandState		State
		{
			get { return m_State ; }
			protected set
			{
				if (m_State != value)
				{
					var oldState = m_State ;
					var newState = value ;

					if (this.OnStateWillChange(oldState, newState))
					{
						m_State				= value ;
						this.PreviousState	= oldState ;
						this.CurrentStateStartTime = Time.time ;
						this.OnStateDidChange(oldState, newState) ;
					}
				}
			}
		}
	
		public Touch				PreviousTouch		{ get ; protected set ; }
	
		/// <summary>
		/// Setting a different touch shifts the old one into PreviousTouch. AutoMove entry relies
		/// on this: it clears Touch and then reads the tap position from PreviousTouch.
		/// </summary>
		public virtual Touch		Touch
		{
			get { return m_Touch ; }
			protected set
			{
				if (m_Touch != value)
				{
					this.PreviousTouch	= m_Touch ;
					m_Touch				= value ;
				}
			}
		}
	
		public virtual Transform	Transform
		{
			get
			{
				m_Transform = m_Transform ?? GetComponent<Transform>() ;
				return m_Transform ;
			}
		}

		/// <summary>
		/// Each pool's DestroyAll is called, and the active set is cleared without popping any
		/// bubbles.
		/// </summary>
		public void DestroyAllBubbles()
		{
			if (BubblePool != null)
			{
				BubblePool.DestroyAll() ;
				this.ActiveBubbles.Clear() ;
			}

			if (BubblePools != null)
			{
				foreach (var pool in BubblePools)
				{
					pool.DestroyAll() ;
				}
				this.ActiveBubbles.Clear() ;
			}
		}
	
		/// <summary>
		/// Plays a pop unless silent, then drops the bubble from ActiveBubbles and returns its
		/// object to the given pool, which must be the pool it came from.
		/// </summary>
		public void DestroyBubble(Bubble bubble, GameObjectPool pool, bool silent = false)
		{
			if (!silent)
			{
				this.SpawnBubblePop(bubble) ;
			}
			this.ActiveBubbles.Remove(bubble) ;

			pool.Destroy(bubble.gameObject) ;
		}

		/// <summary>
		/// Rejects a second touch while one is held. The offset keeps the wand where it was
		/// grabbed, and Update then eases that offset toward the grab point. During AutoMove the
		/// touch is stored without switching state, so the coroutine can pick it up when it
		/// finishes.
		/// </summary>
		public virtual bool		OnTouchBegan(Touch touch)
		{
			if (this.Touch != null)
				return false ;
			
			this.Touch					= touch ;
			this.TouchOffset			= this.Position - TouchToWorldPoint(touch) ;
			this.TouchOffsetVelocity	= Vector2.zero ;
			
			if (this.State != BubbleWandState.AutoMove)
			{
				this.AudioSet.Play("Pick Up Sponge") ;
				this.State = BubbleWandState.Dragging ;
			}
			
			return true ;
		}

		public virtual void OnTouchMoved(Touch touch)
		{
			// Do Nothing
		}

		public virtual void OnTouchEnded(Touch touch)
		{
			// Do Nothing
		}

		public virtual void OnTouchCancelled(Touch touch)
		{
			// Do Nothing
		}

		/// <summary>
		/// Unity's editor Reset callback, which fills in the default tuning values; with these
		/// defaults a bubble breaks off at speed 1 when empty and at speed 0 at size 2.
		/// </summary>
		public virtual void Reset()
		{
			m_BubbleEmissionRate		= 2f ;
			m_BubblePoolSize			= 50 ;
			m_SizeVsBreakOffSpeed		= AnimationCurve.Linear(0f, 1f, 2f, 0f) ;
			m_MinAccumulation			= 0.5f ;
			m_SpeedVsFilmDecayCurve		= AnimationCurve.Linear(0f, 0f, 1f, 1f) ;
			m_LoopRadius				= 0.2f ;
			m_ColorCycle				= new Color[]{	Color.red,
														Color.yellow,
														Color.green,
														Color.blue,
														Color.magenta } ;
		}

		/// <summary>
		/// Order matters here: InitialScale must be recorded before the pulse scales the wand, and
		/// entering WaitingInBucket runs Initialize, which builds the pools and materials that
		/// Start and the first Update need.
		/// </summary>
		protected virtual void OnEnable()
		{
			MakeCurrent(this) ;
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Add(this) ;
			}
			this.InitialScale = this.Transform.localScale ;
			this.State = BubbleWandState.WaitingInBucket ;
		}

		/// <summary>
		/// Restores the scale the pulse may have changed, then undoes the registrations made in
		/// OnEnable.
		/// </summary>
		protected virtual void OnDisable()
		{
			this.Transform.localScale = this.InitialScale ;
			if (TouchDispatcher.Instance)
			{
				TouchDispatcher.Instance.Remove(this) ;
			}
			ResignCurrent(this) ;
		}

		/// <summary>
		/// Runs after OnEnable, so ColoredMaterials already exists when NextMaterial is read; that
		/// read also advances the color index once.
		/// </summary>
		protected virtual void Start()
		{
			this.Bounds			= this.Renderer.bounds ;
			this.FilmMeshRenderer	= this.LoopCenter.gameObject.AddComponent<MeshRenderer>() ;
			this.FilmMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off ;
			this.FilmMeshRenderer.receiveShadows = false ;
			this.FilmMeshRenderer.sharedMaterial	= this.NextMaterial ;

			this.FilmMeshFilter			= this.LoopCenter.gameObject.AddComponent<MeshFilter>() ;
			this.FilmMeshFilter.sharedMesh	= this.MakeFilmMesh() ;

			SagoDebug.DevUI.AddPage("Bubble Wand", this, this.DevUIPage) ;
		}

		/// <summary>
		/// The pulse and the film mesh are updated in every state before the state switch;
		/// UpdateFilmMesh also respawns the held bubble whenever none is attached.
		/// </summary>
		protected virtual void Update()
		{
			this.UpdatePulse() ;
			this.UpdateFilmMesh() ;

			switch (State)
			{
				case BubbleWandState.Unknown:
					
					break ;
				
				case BubbleWandState.WaitingInBucket:
					
					// Switch mode when touched
					if (this.Touch != null)
					{
						this.State = BubbleWandState.Dragging ;
					}
					
					break ;
				// Smoothly turns back to the parent's angle while falling. The drop counts as
				// finished only once MoveGravity reports landing and the angle is within 15
				// degrees, so a landing while still tilted keeps the state running.
				case BubbleWandState.ReturningToTable:
				{
					// Rotate back to neutral
					RotateTowards(this.Transform.parent.rotation.eulerAngles.z, SMOOTH_TIME_DRAG) ;

					// Drop towards table
					bool reached = this.MoveGravity() ;
					if (reached == true && Mathf.Abs(this.Rotation - this.Transform.parent.rotation.eulerAngles.z) < 15f)
					{
						this.AudioSet.Play("Drop Sponge") ;
						this.State = BubbleWandState.WaitingInBucket ;
					}
				}
				break ;

				// When the touch is gone or has ended, a tap chooses an auto-move target and a
				// drag release sends the wand back to the table. While the touch is live, the wand
				// follows the finger.
				case BubbleWandState.Dragging:
				{
					if (this.Touch == null)
					{
						this.State = BubbleWandState.ReturningToTable ;
					}
					else if (this.Touch.IsCancelledOrEnded)
					{
						if (this.Touch.IsTap == true)
						{
							// A tap that arrives just after an auto-move puts the wand away rather
							// than starting another move.
							if (WasAutoMove == true)
							{
								this.State = BubbleWandState.ReturningToTable ;
							}
							else
							{
								// Hit tests run in the same order as IsOverAnyCharacter: the Guest
								// is tested first and wins any overlap with the Host.
								Vector3 screenPoint = this.Touch.Position.ScreenToWorldPoint(this.Transform, this.Camera) ;
								if (this.Guest.HitTest(screenPoint) == true)
								{
									this.State = BubbleWandState.AutoMoveGuest ;
								}
								else if (this.Host.HitTest(screenPoint) == true)
								{
									this.State = BubbleWandState.AutoMoveHost ;
								}
								else
								{
									this.State = BubbleWandState.AutoMove ;
								}
							}
						}
						else
						{
							this.State = BubbleWandState.ReturningToTable ;
						}
					}
					else
					{
						RotateTowards(0f) ;

						Vector3 offsetVelocity		= this.TouchOffsetVelocity ;
						// Eases the grab offset from where the finger first touched toward
						// -GrabOffset, so the wand slides until it is held at its handle.
						this.TouchOffset			= (Vector2)Vector3.SmoothDamp(this.TouchOffset, this.TouchOffsetTarget, ref offsetVelocity, SMOOTH_TIME_NONDRAG) ;
						this.TouchOffsetVelocity	= offsetVelocity ;
						Vector3 destination = TouchToWorldPoint(this.Touch) ;
						this.MoveTowards(destination + (Vector3)this.TouchOffset, SMOOTH_TIME_DRAG) ;

						this.UpdateFilm() ;

						// Holding the loop within LoopRadius of a mouth for more than 0.5 seconds
						// of accumulated time triggers an auto blow; leaving both mouths resets
						// the timer.
						if (this.IsLoopOverMouth(this.Guest) == true)
						{
							this.AutoBlowTimer += Time.deltaTime ;
							if (this.AutoBlowTimer > 0.5f)
							{
								this.State = BubbleWandState.AutoMoveGuest ;
							}
						}
						else if (this.IsLoopOverMouth(this.Host) == true)
						{
							this.AutoBlowTimer += Time.deltaTime ;
							if (this.AutoBlowTimer > 0.5f)
							{
								this.State = BubbleWandState.AutoMoveHost ;
							}
						}
						else
						{
							this.AutoBlowTimer = 0f ;
						}	
					}
				}
				break ;
				
				case BubbleWandState.AutoMove:
				{
					// Do Nothing
				}
				break ;

				case BubbleWandState.AutoMoveGuest:
				case BubbleWandState.AutoMoveHost:
				{
					// A touch that differs from PreviousTouch marks a new press during the
					// auto-move, so control goes back to dragging and the entry actions stop the
					// coroutine.
					if (this.Touch != null && this.PreviousTouch != null && this.Touch != this.PreviousTouch)
					{
						this.State = BubbleWandState.Dragging ;
					}
				}
				break ;

				case BubbleWandState.Exiting:
				{
					// Do Nothing
				}
				break ;
	
				default:
	
					SagoDebug.Debug.LogWarning(string.Format("Unhandled set state: {0}", this.State), this) ;
					break ;
			}
		}

		/// <summary>
		/// Blue sphere: the loop at its world radius. Green sphere: the grab point, drawn at a
		/// quarter of that radius.
		/// </summary>
		protected virtual void OnDrawGizmosSelected()
		{
			if (this.LoopCenter)
			{
				Gizmos.color		= new Color(0.25f, 0.25f, 1f, 0.5f) ;
				Gizmos.DrawWireSphere(this.LoopCenter.position, this.LoopRadius) ;
			}

			Gizmos.color			= new Color(0.25f, 0.75f, 0.25f, 0.5f) ;
			Gizmos.DrawWireSphere(this.Transform.TransformPoint(this.GrabOffset), 0.25f * this.LoopRadius) ;
		}

		protected Bubble			AttachedBubble { get ; set ; }

		protected float				AutoBlowTimer { get ; set ; }

		protected System.Collections.IEnumerator	AutoMoveCoroutine { get ; set ; }

		protected GameObject		BubblePrefab		{ get { return m_BubblePrefab ; } }

		protected GameObject[]		BubblePrefabs		{ get { return m_BubblePrefabs ; } }

		protected float				BubbleEmissionRate	{ get { return m_BubbleEmissionRate ; } }

		protected int				BubblePoolSize		{ get { return m_BubblePoolSize ; } }

		protected GameObject		BubblePopPrefab		{ get { return m_BubblePopPrefab ; } }

		/// <summary>
		/// Read from the static scene controller, not the cached parent controller the other
		/// properties use.
		/// </summary>
		protected Transform			DefaultAutoMoveTarget
		{
			get { return Friends.Bubble.BubbleSceneController.Current.DefaultAutoMoveTarget ; }
		}

		/// <summary>
		/// The absolute value of the accumulator, which UpdateFilm can push negative when the wand
		/// moves backward.
		/// </summary>
		protected float				FilmScaleFactor
		{
			get { return Mathf.Abs(BubbleFilmAccumulator) ; }
		}

		protected Vector3			TouchOffset { get ; set ; }
	
		protected Vector2			TouchOffsetTarget
		{
			get { return -this.GrabOffset ; }
		}
	
		protected Vector2			TouchOffsetVelocity { get ; set ; }

		protected float				CurrentStateStartTime { get ; set ; }

		/// <summary>
		/// Seconds since the last accepted state change.
		/// </summary>
		protected float				CurrentStateTime
		{
			get { return Time.time - this.CurrentStateStartTime ; }
		}

		protected int				CurrentColorIndex { get ; set ; }

		protected BubbleWandState	PreviousState { get ; set ; }

		protected BubbleWandState	LastCharacterState { get ; set ; }
	
		protected Vector3			InitialScale { get ; set ; }
	
		protected bool				IsAutoMove
		{
			get { return this.State == BubbleWandState.AutoMove || this.State == BubbleWandState.AutoMoveGuest || this.State == BubbleWandState.AutoMoveHost ; }
		}
	
		protected bool				WasAutoMove
		{
			get { return this.PreviousState == BubbleWandState.AutoMove || this.PreviousState == BubbleWandState.AutoMoveGuest || this.PreviousState == BubbleWandState.AutoMoveHost ; }
		}

		protected bool				IsPulsing { get ; set ; }
	
		protected float				BubbleFilmAccumulator { get ; set ; }
	
		protected Vector3			LastApplyBubblesPosition { get ; set ; }
	
		protected bool				LastApplyBubblesValid { get ; set ; }
	
		protected float				LastBubbleSpawnTime { get ; set ; }

		protected List<Material>	ColoredMaterials { get ; set ; }

		/// <summary>
		/// Both this and NextMaterial advance the shared index before returning, wrapping modulo
		/// the color count; for example, with five colors index 4 becomes 0. ColorCycle must be
		/// non-empty for the modulo to work.
		/// </summary>
		protected int				NextColorIndex
		{
			get
			{
				this.CurrentColorIndex = (this.CurrentColorIndex + 1) % this.ColorCycle.Length ;
				return this.CurrentColorIndex ;
			}
		}

		protected Material			NextMaterial
		{
			get
			{
				this.CurrentColorIndex = (this.CurrentColorIndex + 1) % this.ColorCycle.Length ;
				return this.ColoredMaterials[this.CurrentColorIndex] ;
			}
		}

		protected float				BubbleDripAccumulator { get ; set ; }

		protected GameObjectPool	BubblePool { get ; set ; }

		protected List<GameObjectPool>BubblePools { get ; set ; }

		protected BubbleSceneController	BubbleSceneController
		{
			get
			{
				m_BubbleSceneController = m_BubbleSceneController ?? GetComponentInParent<BubbleSceneController>() ;
				return m_BubbleSceneController ;
			}
		}

		protected GameObjectPool	BubblePopPool { get ; set ; }

		protected Bounds			Bounds { get ; set ; }
		
		protected List<WandKeyframe>AutoApplyKeys { get ; set ; }

		protected int				CurrentAutoApplyKey { get ; set ; }

		/// <summary>
		/// MakeCurrent always takes over; ResignCurrent compares first, so disabling an older wand
		/// does not clear a newer one.
		/// </summary>
		protected static void MakeCurrent(BubbleWand instance)
		{
			Current = instance ;
		}

		protected static void ResignCurrent(BubbleWand instance)
		{
			if (Current == instance)
			{
				Current = null ;
			}
		}

		/// <summary>
		/// Any running auto-move coroutine is stopped first, together with its blow sound, so a new
		/// state never races it. When the coroutine itself sets the state as its last step, this
		/// stops it at that point.
		/// </summary>
		protected void OnStateDidChange(BubbleWandState oldState, BubbleWandState newState)
		{
			if (this.AutoMoveCoroutine != null)
			{
				StopCoroutine(this.AutoMoveCoroutine) ;
				this.AutoMoveCoroutine = null ;
				this.AudioSet.Stop("Blow") ;
			}

			switch (newState)
			{
				case BubbleWandState.Unknown:
					
					break ;
				
				case BubbleWandState.WaitingInBucket:
				{
					// Initialize only builds objects that are still null, so entering this state
					// again does not recreate pools or materials.
					Initialize() ;
					this.BubbleFilmAccumulator = 0f ;
					this.Touch = null ;
					this.StartPulse() ;
					this.Velocity = Vector2.zero ;
				}
				break ;

				case BubbleWandState.ReturningToTable:
				{
					this.BubbleFilmAccumulator = 0f ;
					this.Touch = null ;
					this.StopPulse() ;
				}
				break ;

				case BubbleWandState.Dragging:
				{
					// Restarts the spawn timestamp and zeroes velocity, so the drag begins from
					// rest, and gives both characters the loop center transform.
					this.LastBubbleSpawnTime = Time.time ;
				
					this.StopPulse() ;
					
					this.Guest.PuppetWand(LoopCenter) ;
					this.Host.PuppetWand(LoopCenter) ;

					this.Velocity = Vector2.zero ;
				}
				break ;

				case BubbleWandState.AutoMove:
				{
					// Clearing Touch first moves the tapping touch into PreviousTouch, which the
					// next line converts to the auto-move target.
					this.Touch = null ;

					Vector3 target = TouchToWorldPoint(this.PreviousTouch) ;
					this.AutoMoveCoroutine = UpdateAutoMoveSimpleAsync(target) ;
					this.StartCoroutine(this.AutoMoveCoroutine) ;
				
					this.StopPulse() ;

					this.Velocity = Vector2.zero ;
				}
				break ;

				// Starts the move to the Guest's blow point and points the Host at the Guest. A
				// touch that has already ended is dropped here so a finished tap is not mistaken
				// for a held one when the coroutine ends.
				case BubbleWandState.AutoMoveGuest:
				{
					this.StopPulse() ;
					this.AutoMoveCoroutine = UpdateAutoMoveAsync(this.Guest.MouthBlowTransform, this.Guest) ;
					this.StartCoroutine(this.AutoMoveCoroutine) ;

					this.Host.PuppetOtherCharacter(this.Guest.Transform) ;

					if (this.Touch != null && this.Touch.IsCancelledOrEnded)
					{
						this.Touch = null ;
					}

					this.LastCharacterState = BubbleWandState.AutoMoveGuest ;
					this.Velocity = Vector2.zero ;
					this.AutoBlowTimer = 0f ;
				}
				break ;

				case BubbleWandState.AutoMoveHost:
				{
					this.StopPulse() ;
					this.AutoMoveCoroutine = UpdateAutoMoveAsync(this.Host.MouthBlowTransform, this.Host) ;
					this.StartCoroutine(this.AutoMoveCoroutine) ;
		
					this.Guest.PuppetOtherCharacter(this.Host.Transform) ;
					
					if (Touch != null && Touch.IsCancelledOrEnded)
					{
						this.Touch = null ;
					}

					// Remembers which character was last targeted, in the same way as the Guest
					// branch.
					this.LastCharacterState = BubbleWandState.AutoMoveHost ;
					this.Velocity = Vector2.zero ;
					this.AutoBlowTimer = 0f ;
				}
				break ;

				case BubbleWandState.Exiting:
				{
					this.Touch = null ;
				}
				break ;

				default:
	
					SagoDebug.Debug.LogWarning(string.Format("Unhandled set state: {0}", newState), this) ;
					break ;
			}

		}

		/// <summary>
		/// Vetoes Dragging without a touch. Invalidating the last film position makes UpdateFilm
		/// skip one frame of movement, so a jump between states does not count as loop motion.
		/// </summary>
		protected bool				OnStateWillChange(BubbleWandState oldState, BubbleWandState newState)
		{
			if (newState == BubbleWandState.Dragging && this.Touch == null)
			{
				SagoDebug.Debug.LogWarning(string.Format("Cannot switch to {0} if Touch is null", newState), this) ;
				return false ;
			}

			this.LastApplyBubblesValid = false ;

			return true ;
		}

		void StartPulse()
		{
			if (!this.IsPulsing)
			{
				this.IsPulsing = true ;
				this.ScaleVelocity = Vector3.zero ;
			}
		}

		void StopPulse()
		{
			this.IsPulsing = false ;
		}

		/// <summary>
		/// While pulsing with no free bubbles, the scale follows 1 + 0.1·sin(2π·t) over the time in
		/// the state, a 1 second cycle between 0.9 and 1.1 times InitialScale; for example, at t =
		/// 0.25 it is 1.1. Otherwise the scale eases back to InitialScale.
		/// </summary>
		void UpdatePulse()
		{
			if (this.IsPulsing == true && this.HasActiveBubbles == false)
			{
				float time = Mathf.PI * (Time.time - CurrentStateStartTime) / (SMOOTH_TIME_DRAG * 5f) ;
				float scale = 1f + Mathf.Sin(time) * SMOOTH_TIME_DRAG ;
				this.Transform.localScale = scale * InitialScale ;
			}
			else
			{
				this.Transform.localScale = Vector3.SmoothDamp(this.Transform.localScale, this.InitialScale, ref this.ScaleVelocity, SMOOTH_TIME_NONDRAG) ;
			}
		}

		/// <summary>
		/// Keeps the current z, so only x and y ever move toward the target.
		/// </summary>
		void MoveTowards(Vector3 targetPosition, float smoothTime = 0.2f)
		{
			targetPosition.z	= this.Position.z ;
			this.Position		= Vector3.SmoothDamp(this.Position, targetPosition, ref this.Velocity, smoothTime) ;
		}

		void MoveInstant(Vector3 targetPosition)
		{
			targetPosition.z	= this.Position.z ;
			this.Position		= targetPosition ;
			this.Velocity		= Vector2.zero ;
		}

		/// <summary>
		/// Integrates gravity into Velocity each frame. When below the screen and falling, the wand
		/// is moved to the parent's x and launched back with GetThrowVelocity. When over the table
		/// and crossing the table height downward this frame, it is snapped to that height,
		/// stopped, and reported as landed.
		/// </summary>
		bool MoveGravity()
		{
			bool hitCollision = false ;

			Vector3 beforePos = this.Position ;
			this.Velocity += (Vector3)(Physics2D.gravity * Time.deltaTime) ;
			Vector3 afterPos = this.Position + this.Velocity * Time.deltaTime ;
			Vector2 tablePos = (Vector2)this.Transform.parent.position ;

			if (this.IsBelowScreen && Velocity.y < 0f)
			{
				afterPos.x = this.Transform.parent.position.x ;
				Velocity = GetThrowVelocity(afterPos, tablePos, 0.5f) ;
			}
			else if (this.IsOverTable && beforePos.y > tablePos.y && afterPos.y <= tablePos.y)
			{
				this.Velocity = Vector3.zero ;
				afterPos.y = tablePos.y ;
				hitCollision = true ;
			}
			
			this.Position = afterPos ;

			return hitCollision ;
		}
		
		/// <summary>
		/// vy is the launch speed that rises by clearance plus the height difference under gravity;
		/// for example, with gravity −9.81 and byHeight 0.5, vy = √9.81 ≈ 3.13. Horizontal speed is
		/// the x distance divided by the computed rise and fall time.
		/// </summary>
		Vector3 GetThrowVelocity(Vector2 currentPos, Vector2 targetPos, float clearance)
		{
			Vector2 toTarget = targetPos - currentPos ;
			float vx = toTarget.x ;
			float byHeight = clearance + toTarget.y ;
			float vy = Mathf.Sqrt(-2f * Physics2D.gravity.y * byHeight) ;
			float tRise = vy / Physics2D.gravity.y ;
			float tFall = Mathf.Sqrt(-2.0f * clearance / Physics2D.gravity.y) ;
			float time = tRise + tFall ;

			Vector3 velocity = Vector3.zero ;
			velocity.x = vx / time ;
			velocity.y = vy ;

			return velocity ;
		}

		void RotateTowards(float angle, float smoothTime = 0.25f)
		{
			this.Rotation = Mathf.SmoothDampAngle(this.Rotation, angle, ref this.m_AngularVelocity, smoothTime) ;
		}

		Vector3 TouchToWorldPoint(Touch touch)
		{
			return touch.Position.ScreenToWorldPoint(this.Transform, this.Camera) ;
		}

		/// <summary>
		/// Each resource is created only while still null. ActiveBubbles is created together with
		/// the single-prefab pool. Only non-null prefabs get a color pool. Every color gets its own
		/// material instance cloned from the chosen base material.
		/// </summary>
		void Initialize()
		{
			if (this.BubblePool == null)
			{
				this.BubblePool = GameObjectPool.Create(this.BubblePrefab, this.BubblePoolSize, this.Transform.root) ;
				this.ActiveBubbles = new HashSet<Bubble>() ;
			}
		
			if (this.BubblePools == null)
			{
				this.BubblePools = new List<GameObjectPool>() ;
				foreach (var prefab in this.BubblePrefabs)
				{
					if (prefab)
					{
						this.BubblePools.Add(GameObjectPool.Create(prefab, this.BubblePoolSize, this.Transform.root)) ;
					}
				}
			}

			if (this.BubblePopPool == null)
			{
				this.BubblePopPool = GameObjectPool.Create(this.BubblePopPrefab, this.BubblePoolSize, this.Transform.parent) ;
			}

			if (this.ColoredMaterials == null)
			{
				Material baseMaterial = this.IsSlowDevice ? this.m_FastBubbleMaterial : this.m_RegularBubbleMaterial ;

				this.ColoredMaterials = new List<Material>(this.ColorCycle.Length) ;
				for (int i = 0 ; i < this.ColorCycle.Length ; ++i)
				{
					var material = new Material(baseMaterial) ;
					material.color = this.ColorCycle[i] ;

					this.ColoredMaterials.Add(material) ;
				}
			}
		}

		/// <summary>
		/// A nearly still wand, with speed under 0.1, launches the bubble 5 units per second along
		/// the loop's up direction; otherwise it uses half the wand's velocity. Switching to
		/// NextMaterial also advances the color index, so the replacement bubble spawned by
		/// UpdateFilmMesh next frame takes the new color.
		/// </summary>
		Bubble BreakOffBubble()
		{
			Vector3 velocity ;
			if (this.Velocity.sqrMagnitude < 0.01f)
			{
				velocity = this.LoopCenter.TransformDirection(0f, 5f, 0f) ;
			}
			else
			{
				velocity = this.Velocity * 0.5f ;
			}
			this.BubbleFilmAccumulator	= 0f ;
			this.FilmMeshRenderer.sharedMaterial = this.NextMaterial ;

			AttachedBubble.BreakOff(velocity) ;
			Bubble oldAttachedBubble = this.AttachedBubble ;
			// Hands the bubble over to ActiveBubbles and clears AttachedBubble, which makes
			// UpdateFilmMesh spawn a fresh one.
			this.ActiveBubbles.Add(oldAttachedBubble) ;
			this.AttachedBubble = null ;
			
			return oldAttachedBubble ;
		}
		
		/// <summary>
		/// Picks the pool by the current color index, so BubblePools needs an entry for every index
		/// of ColorCycle. The velocity argument is not used.
		/// </summary>
		GameObject SpawnBubble(Vector3 position, Vector2 velocity, float radius)
		{
			var material = this.ColoredMaterials[this.CurrentColorIndex] ;
			GameObject bubbleObject = this.BubblePools[this.CurrentColorIndex].Spawn(position) ;
			var bubble = bubbleObject.GetComponent<Bubble>() ;
			bubble.Reinitialize(radius, material.color) ;

			this.LastBubbleSpawnTime = Time.time ;
			
			return bubbleObject ;
		}
	
		protected GameObject		SpawnBubblePop(Bubble bubble)
		{
			Vector3 position	= bubble.Transform.position ;
			Color color			= bubble.Color ;
			var poof			= this.BubblePopPool.Spawn(position) ;
			var particles		= poof.GetComponentInChildren<ParticleSystem>() ;

			const float targetParticleCount = 6f ;
			// Particle count scales with bubble size relative to the serialized loop radius; for
			// example, a target radius of 0.3 against 0.2 gives ceil(6 × 1.5) = 9 particles, each
			// placed randomly within the bubble's radius.
			int particleCount = Mathf.CeilToInt(targetParticleCount * (bubble.TargetRadius / this.m_LoopRadius)) ;
			for (int i = 0 ; i < particleCount ; ++i)
			{
				particles.Emit(
						position + (Vector3)UnityEngine.Random.insideUnitCircle * bubble.TargetRadius,
						Vector3.zero,
						particles.startSize,
						particles.startLifetime,
						color) ;
			}

			this.AudioSet.Play("Pop") ;

			return poof ;
		}
	
		BubbleCharacter			IsOverAnyCharacter(Vector3 position)
		{
			if (this.Guest.HitTest(position))
			{
				return this.Guest ;
			}
			else if (this.Host.HitTest(position))
			{
				return this.Host ;
			}
			else
			{
				return null ;
			}
		}
	
		/// <summary>
		/// Compares xy distance only, against the world-scaled loop radius.
		/// </summary>
		bool					IsLoopOverMouth(BubbleCharacter character)
		{
			float sqrDist = this.LoopRadius * this.LoopRadius ;
			return ((Vector2)LoopCenter.position - (Vector2)character.MouthTransform.position).sqrMagnitude < sqrDist ;
		}

		/// <summary>
		/// Each frame the wand is moved by the offset that brings the loop center, not the wand
		/// pivot, onto the target, while rotating upright. This repeats until it is within about
		/// 0.022 units and 1 degree.
		/// </summary>
		System.Collections.IEnumerator UpdateAutoMoveSimpleAsync(Vector3 targetPosition)
		{
			float dist2, angleDelta ;
			do
			{
				yield return null ;

				Vector3 targetPos = targetPosition + (this.Transform.position - this.LoopCenter.position) ;

				this.RotateTowards(0f, SMOOTH_TIME_AUTOMOVE) ;
				this.MoveTowards(targetPos, SMOOTH_TIME_AUTOMOVE) ;

				dist2 = ((Vector2)this.Transform.position - (Vector2)targetPos).sqrMagnitude ;
				angleDelta = Mathf.DeltaAngle(this.Rotation, 0f) ;
			}
			while (dist2 > AUTO_MOVE_MAX_DIST_SQUARED || Mathf.Abs(angleDelta) > AUTO_MOVE_MAX_ANGLE) ;

			Velocity = Vector3.zero ;

			// Keeps the loop's local angle outside the 120–240 degree span by clamping to the
			// nearer edge; for example, 150 becomes 120 and 200 becomes 240.
			float angle = Mathf.Repeat(this.LoopCenter.localEulerAngles.z, 360f) ;
			if (angle > 120f && angle <= 180f)
			{
				angle = 120f ;
			}
			else if (angle > 180f && angle < 240f)
			{
				angle = 240f ;
			}
			this.LoopCenter.localEulerAngles = new Vector3(0, 0, angle) ;

			// Guarantees a film of at least half the emission rate, 1 with the default of 2. The
			// extra frame lets UpdateFilmMesh draw it before the break-off.
			BubbleFilmAccumulator = Mathf.Max(BubbleFilmAccumulator, BubbleEmissionRate * 0.5f) ;
			yield return null ;

			this.BreakOffBubble() ;

			yield return new WaitForSeconds(0.25f) ;

			// After a short pause the wand keeps being dragged if a touch is still live, and
			// otherwise returns to the table.
			if (this.Touch == null || this.Touch.IsCancelledOrEnded)
			{
				this.State = BubbleWandState.ReturningToTable ;
			}
			else
			{
				this.State = BubbleWandState.Dragging ;
			}
		}

		/// <summary>
		/// Tracks the moving target transform and matches its angle, clearing any ended touch each
		/// frame. It then starts the character's blow and grows the film, breaks off the bubble,
		/// and returns or resumes dragging.
		/// </summary>
		System.Collections.IEnumerator UpdateAutoMoveAsync(Transform target, BubbleCharacter character)
		{
			float dist2, angleDelta ;
			do
			{
				yield return null ;

				float targetAngle = target.eulerAngles.z ;
				Vector3 targetPos = target.position + (this.Transform.position - this.LoopCenter.position) ;
				this.RotateTowards(targetAngle, SMOOTH_TIME_AUTOMOVE) ;
				this.MoveTowards(targetPos, SMOOTH_TIME_AUTOMOVE) ;

				dist2 = ((Vector2)this.Transform.position - (Vector2)targetPos).sqrMagnitude ;
				angleDelta = Mathf.DeltaAngle(this.Rotation, targetAngle) ;

				if (this.Touch != null && this.Touch.IsCancelledOrEnded)
				{
					this.Touch = null ;
				}
			}
			while (dist2 > AUTO_MOVE_MAX_DIST_SQUARED || Mathf.Abs(angleDelta) > AUTO_MOVE_MAX_ANGLE) ;
			
			Velocity = Vector3.zero ;

			character.Blow() ;

			SagoAudio.AudioPlayer blowAudio = null ;
			this.BubbleFilmAccumulator = 0f ;
			// BubbleEmissionRate doubles as the blow duration in seconds. While the character is
			// blowing, the film grows at a rate falling linearly from twice the emission rate to
			// zero; with the default of 2 that adds about 4 over 2 seconds. Frames where the
			// character is not blowing push endTime back, so only blowing time counts.
			float duration = this.BubbleEmissionRate ;

			float endTime = Time.time + duration ;
			while (Time.time < endTime)
			{
				if (character.IsBlowing == true)
				{
					if (blowAudio == null)
					{
						blowAudio = this.AudioSet.FadeIn("Blow", SMOOTH_TIME_NONDRAG) ;
					}
					float curAmount = 1f - Mathf.Clamp01((endTime - Time.time) / duration) ;
					BubbleFilmAccumulator += Mathf.Lerp(BubbleEmissionRate * 2f, 0f, curAmount) * Time.deltaTime ;

					// The aim point bobs between 0 and 1 units above the other character's mouth
					// on a 2 second cycle, and the loop's up axis is turned away from that point.
					Vector2 mouthNoisePos = new Vector2(0f, 0.5f * (Mathf.Sin(Mathf.PI * Time.time) + 1f)) ;
					Vector2 lookAtPoint = (Vector2)character.OtherHero.MouthTransform.position + mouthNoisePos ;
					Vector2 delta = (Vector2)LoopCenter.position - lookAtPoint ;
					float targetAngle = Mathf.Rad2Deg * (Mathf.PI / 2f + Mathf.Atan2(delta.y, delta.x)) ;
					float angle = Mathf.SmoothDampAngle(LoopCenter.localEulerAngles.z, targetAngle, ref FilmRotationSpeed, SMOOTH_TIME_NONDRAG * 1.5f) ;
					LoopCenter.localEulerAngles = new Vector3(0f, 0f, angle) ;

					if (this.Touch != null && this.Touch.IsCancelledOrEnded)
					{
						this.Touch = null ;
					}
				}
				else
				{
					endTime += Time.deltaTime ;
				}
				yield return null ;
			}
			
			this.AudioSet.Play("CreateBlow") ;
			
			Bubble bubble = BreakOffBubble(); 
			
			// Both characters are told which character blew, and which bubble resulted, whenever
			// the character reference is valid.
			if (character)
			{
				this.Guest.BubbleBlown(character, bubble) ;
				this.Host.BubbleBlown(character, bubble) ;
			}

			this.AudioSet.FadeOut("Blow", SMOOTH_TIME_DRAG) ;
			
			yield return new WaitForSeconds(0.75f) ;

			if (this.Touch == null || this.Touch.IsCancelledOrEnded)
			{
				this.State = BubbleWandState.ReturningToTable ;
			}
			else
			{
				this.State = BubbleWandState.Dragging ;
			}
		}
		
		/// <summary>
		/// Builds a triangle fan in the loop center's local space: vertex 0 is the center and
		/// vertices 1–48 lie on a circle of LoopRadius. Each triangle is (i+1, 0, i+2), and the
		/// last one wraps back to vertex 1, giving 49 vertices and 144 indices.
		/// </summary>
		Mesh MakeFilmMesh()
		{
			const int	numSides	= FILM_NUM_SIDES ;
			float		angleStep	= (2 * Mathf.PI) / numSides ;
			float		x			= this.LoopRadius ;

			var mesh = new Mesh() ;

			this.FilmMeshVertices = new Vector3[numSides + 1] ;
			var triangles = new int[numSides * 3] ;

			this.FilmMeshVertices[0] = Vector3.zero ;
			for (int i = 1 ; i <= numSides ; ++i)
			{
				float angle = (i - 1) * angleStep ;
				this.FilmMeshVertices[i] = new Vector3(x * Mathf.Cos(angle), x * Mathf.Sin(angle), 0f) ;
			}

			for (int i = 0 ; i < numSides ; ++i)
			{
				int j = 3 * i ;
				triangles[j + 0] = i + 1 ;
				triangles[j + 1] = 0 ;

				if (i >= numSides - 1)
				{
					triangles[j + 2] = 1 ;
				}
				else
				{
					triangles[j + 2] = i + 2 ;
				}
			}

			mesh.vertices	= this.FilmMeshVertices ;
			mesh.triangles	= triangles ;

			mesh.Optimize() ;
			mesh.RecalculateBounds() ;

			return mesh ;
		}
	
		/// <summary>
		/// The held bubble's size comes from the film: scaleFactor is |accumulator| while dragging
		/// or auto-moving, and 0 otherwise. For example, radius 0.2 and factor 1 give a bubble
		/// radius of 0.3, offset √(0.09 − 0.04) ≈ 0.224 along the loop's up axis, so its edge
		/// passes through the rim.
		/// </summary>
		void UpdateFilmMesh()
		{
			float radius = m_LoopRadius ;

			float scaleFactorTarget = this.State == BubbleWandState.Dragging || this.IsAutoMove ? 1f : 0f ;
			float scaleFactor = this.FilmScaleFactor * scaleFactorTarget ;

			if (this.AttachedBubble == null)
			{
				GameObject bubbleGameObject = this.SpawnBubble(this.LoopCenter.position, Vector2.zero, radius : radius) ;
				this.AttachedBubble = bubbleGameObject.GetComponent<Bubble>() ;
			}

			float bubbleRadius		= radius * (1f + scaleFactor * 0.5f) ;
			float verticalOffset	= Mathf.Sign(scaleFactor) * Mathf.Sqrt(bubbleRadius * bubbleRadius - radius * radius) ;
			var offset				= new Vector3(0f, verticalOffset, 0f) ;

			this.AttachedBubble.Transform.position	= LoopCenter.TransformPoint(offset) ;
			this.AttachedBubble.Transform.localScale	= new Vector3(bubbleRadius, bubbleRadius, bubbleRadius) ;

			// While moving, the loop center turns so its up axis trails opposite the velocity and
			// the film bulges behind the motion.
			if (this.Velocity.magnitude > 0.01f)
			{
				float targetAngle	= Mathf.Rad2Deg * (Mathf.PI / 2f + Mathf.Atan2(Velocity.y, Velocity.x)) ;
				float angle			= Mathf.SmoothDampAngle(LoopCenter.localEulerAngles.z, targetAngle, ref FilmRotationSpeed, SMOOTH_TIME_NONDRAG * 1.5f) ;
				LoopCenter.localEulerAngles = new Vector3(0f, 0f, angle) ;
			}

			// The bubble is hidden until the film is non-trivial.
			this.AttachedBubble.Renderer.enabled = Mathf.Abs(scaleFactor) > 0.01f ;
		}
	
		/// <summary>
		/// Each frame the film is first scaled by the clamped speed-vs-decay curve, then grows by
		/// the emission rate times the loop's forward movement. Movement against the loop's up
		/// direction shrinks it and can make it negative. Growth is skipped during the first 0.125
		/// seconds of a state.
		/// </summary>
		void UpdateFilm()
		{
			Vector3 currentPosition		= this.LoopCenter.position ;
			float velocity				= this.Velocity.magnitude ;
			float accumLoss				= Mathf.Clamp01(this.SpeedVsFilmDecayCurve.Evaluate(velocity)) ;
		
			BubbleFilmAccumulator *= accumLoss ;
		
			if (this.LastApplyBubblesValid == true && (Vector2)this.LastApplyBubblesPosition != (Vector2)currentPosition)
			{
				Vector2 delta			= currentPosition - this.LastApplyBubblesPosition ;
				float forwardAmount		= Vector2.Dot(delta, this.LoopCenter.up) ;
		
				if (this.CurrentStateTime > SMOOTH_TIME_AUTOMOVE)
				{
					BubbleFilmAccumulator += BubbleEmissionRate * forwardAmount ;
				}
		
				Vector2 direction			= ((Vector2)this.Velocity).normalized ;
				float negativeForwardAmount	= Vector2.Dot(this.LoopCenter.right, direction) ;
				// Once the film exceeds MinAccumulation, it breaks off when speed exceeds the
				// curve value for its size, or when the motion points mostly against the loop's
				// right axis. With the default curve, size 1 gives a threshold of 0.5.
				if (Mathf.Abs(BubbleFilmAccumulator) > MinAccumulation)
				{
					float speedForce		= SizeVsBreakOffSpeed.Evaluate(Mathf.Abs(BubbleFilmAccumulator)) ;
				
					if (this.Velocity.sqrMagnitude > speedForce * speedForce || negativeForwardAmount < -0.5f)
					{
						this.AudioSet.Play("Create") ;
						
						Bubble bubble = BreakOffBubble(); 
						
						this.Guest.BubbleCreated(bubble) ;
						this.Host.BubbleCreated(bubble) ;
					}
				}
			}
		
			// Always updated, so the next frame measures movement from here even when this frame
			// skipped the film step.
			this.LastApplyBubblesValid		= true ;
			this.LastApplyBubblesPosition		= currentPosition ;
		}
	
		/// <summary>
		/// Debug page registered in Start, showing the state, motion and each character's state and
		/// face target.
		/// </summary>
		protected void DevUIPage(SagoDebug.DevUI.DevUIPage page)
		{
			GUILayout.Label(string.Format("State: {0}", this.State)) ;
			GUILayout.Label(string.Format("Active Bubbles: {0}", this.HasActiveBubbles)) ;
			GUILayout.Label(string.Format("IsPulsing: {0}", this.IsPulsing)) ;
			GUILayout.Label(string.Format("Velocity: {0} (|{1}|)", this.Velocity.ToString("F3"), this.Velocity.magnitude)) ;

			var guest = this.Guest ;
			var host = this.Host ;
			GUILayout.Label(string.Format("Guest: {0} ({1})", guest.State, guest.Face.Target ? guest.Face.Target.name : "null")) ;
			GUILayout.Label(string.Format("Host: {0} ({1})", host.State, host.Face.Target ? host.Face.Target.name : "null")) ;
		}
	}
}
