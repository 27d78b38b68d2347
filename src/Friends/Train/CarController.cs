/*
 * A train car that drives in from the left when revealed, can be dragged horizontally and latches
 * onto the engine's current connector. Each update runs searching, magnet, connected, animation
 * and pulse in that order. Searching switches a free or grabbed car to the magnet state near the
 * connector. The magnet state pulls the car in and connects it, and the connected state then
 * follows OtherConnector at the engine's velocity. A free car uses a motor state machine (Off,
 * Wait, On, Idle) to steer toward MotorTarget and back inside MinPosition..MaxPosition. The pulse
 * plays while the car is free with its motor off.
 */
using UnityEngine;
using SagoEngine;
using SagoApp;

#pragma warning disable 0109

namespace Friends.Train
{
public class CarController : ItemController
{
	// Constants
	
	public new const int STATE_MAGNET = 3;
	public new const int STATE_CONNECTED = 4;
	
	
	// Properties
	
	public Vector3 AutoConnectPosition
	{
		// Uses the same offset that UpdateSearching checks before it allows connecting:
		// MinPosition.x plus half the bounds width plus MagnetThreshold.
		get
		{
			Vector3 position = Floor;
			position.x = MinPosition.x + Bounds.extents.x + MagnetThreshold;
			return position;
		}
	}
	
	public BallController Ball { get; protected set; }
	public EngineController Engine { get { return Scene.Engine; } }
	public Transform FrontConnector { get; protected set; }
	public bool IsVisible
	{
		get
		{
			// True if any child renderer is visible, and false when there are none.
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach(Renderer renderer in renderers)
			{
				if(renderer.isVisible)
				{
					return true;
				}
			}

			return false;
		}
	}

	public Transform OtherConnector { get; protected set; } 
	public Transform RearConnector { get; protected set; }
	public SceneController Scene { get; protected set; }

	private float ConnectThreshold { get; set; }
	private bool IsAllowedToConnect { get; set; }
	private float MagnetThreshold { get; set; }
	private Vector3 MaxPosition { get; set; }
	private Vector3 MinPosition { get; set; }
	private MeshSet MeshSet { get { return GetComponentInChildren<MeshSet>(); } }
	private float MotorAccel { get; set; } 
	private float MotorDistanceThreshold { get; set; } 
	private float MotorLimit { get; set; }
	private float MotorResponse { get; set; }
	private CarMotorState MotorState { get; set; }
	private Vector3 MotorTarget { get; set; }
	private float MotorVelocityThreshold { get; set; } 

	private PulseScaleBehaviour Pulse
	{
		get
		{
			if (m_Pulse == null)
			{
				m_Pulse = gameObject.AddComponent<PulseScaleBehaviour>();
				m_Pulse.AmplitudeInPercent = 5;
				m_Pulse.PeriodInFrames = 30;
				m_Pulse.enabled = false;
			}
			return m_Pulse;
		}
	}


	// Unity Methods

	protected override void Awake()
	{
		base.Awake();
		DragResponse = 0.2f;
		Friction = 0.1f;
		// With zero gravity the car stays on its floor and moves only horizontally.
		Gravity = 0f;
		SquishMaxAmp = 40f;
		SquishMaxSpeed = 0.3f;
		TableClearance = 0.2f;
		MagnetThreshold = 0.2f;
		ConnectThreshold = 0.05f;

		FrontConnector = GetComponent<Transform>().Find("Connectors/Front");
		RearConnector = GetComponent<Transform>().Find("Connectors/Rear");

		MotorAccel = 0.0005f;
		MotorDistanceThreshold = 0.01f;
		MotorLimit = 0.05f;
		MotorResponse = 0.1f;
		MotorVelocityThreshold = 0.001f;
		
		Scene = GetComponentInParent<SceneController>();
	}
	
	private void OnEnable()
	{
		// Bounds are recomputed from the screen on every enable, and the car is placed just past
		// the left screen edge.
		IsAllowedToConnect = false;
		MaxPosition = CalculateMaxPosition();
		MinPosition = CalculateMinPosition();
		Position = CalculateInitialPosition();
	}

	protected override void ApplyDragForce()
	{
		// Dragging moves only in x, at 0.2 times the gap between the touch and the grab point.
		Vector3 velocity = DragResponse * (TouchToWorldPoint(Touch) - GrabPoint);
		velocity.y = 0f;
		velocity.z = 0f;
		Velocity = velocity;
	}

	protected override void Grab(SagoTouch.Touch touch)
	{
		// A connected car is not detached. The touch goes to the engine, so grabbing a car drags
		// the whole train.
		if (State == STATE_CONNECTED)
		{
			Engine.OnCarGrabbed(this, touch);
			TriggerBounceScale();
			PlaySound("Grab");
		}
		else
		{
			base.Grab(touch);
		}
	}
	
	protected override void Release()
	{
		// Clears the touch and frees the car directly, without calling base.Release.
		Touch = null;
		State = STATE_FREE;
		base.RestoreItemToRestDepth();
		base.OnItemReleased();
	}

	public override void Reveal()
	{
		// Reveal acts only on a hidden car. It starts the motor toward MinPosition, moving right
		// at MotorLimit (0.05 per update).
		if (State == CarState.Hidden)
		{
			base.Reveal();
			Engine.OnCarRevealed(this);
			Scene.OnCarRevealed(this);
			MotorTarget = MinPosition;
			MotorState = CarMotorState.On;
			Velocity = Vector3.right * MotorLimit;
		}
	}
	
	protected override void Update()
	{
		base.Update();
		UpdateSearching();
		UpdateMagnet();
		UpdateConnected();
		UpdateAnimation();
		UpdatePulse();
	}
	
	protected override void UpdateFree()
	{
		// Outside the free state, a running motor is parked in Wait, so it restarts only after the
		// car has nearly stopped.
		if(State != STATE_FREE)
		{
			if (MotorState != CarMotorState.Off)
			{
				MotorState = CarMotorState.Wait;
			}
			return;
		}

		// Until connecting is allowed, none of the motor, velocity, friction or bounds steps below
		// run.
		if(!IsAllowedToConnect)
		{
			return;
		}
		
		// Calculate the desired velocity and decide if the
		// motor is at limit velocity drag...

		Vector3 distance = (MotorTarget - Position);
		distance.y = 0f;
		distance.z = 0f;
		// With MotorResponse 0.1 and MotorLimit 0.05, atLimitDrag is true when the target is more
		// than 0.5 away.
		bool atLimitDrag = distance.magnitude * MotorResponse > MotorLimit;

		// On...
		bool wasOn = MotorState == CarMotorState.On;
		if(MotorState == CarMotorState.On)
		{
			// Just stop when close...
			if (distance.magnitude < MotorDistanceThreshold)
			{
				// Within 0.01 of the target, the car snaps onto it and stops.
				Position = MotorTarget;
				Velocity = Vector3.zero;
				MotorState = CarMotorState.Idle;
			}
			// Accelerate if above the limit drag velocity...
			else if (distance.magnitude * MotorResponse > MotorLimit)
			{
				// Far from the target, the car speeds up by 0.0005 per update toward it, capped at
				// 0.05.
				Vector3 acceleratedVelocity = Velocity + Vector3.right * Mathf.Sign(distance.x) * MotorAccel;
				acceleratedVelocity = Vector3.ClampMagnitude(acceleratedVelocity, MotorLimit);
				acceleratedVelocity.z = 0;
				Velocity = acceleratedVelocity;
			}
			// Otherwise, decelerate...
			else
			{
				// Near the target, speed is 10% of the remaining gap: 0.3 away gives 0.03.
				Vector3 decceleratedVelocity = distance * MotorResponse;
				decceleratedVelocity = Vector3.ClampMagnitude(decceleratedVelocity, MotorLimit);
				decceleratedVelocity.z = 0;
				Velocity = decceleratedVelocity;
			}
		}

		// Idle...
		if (MotorState == CarMotorState.Idle)
		{
			// An idle car that is pushed or moved off its target goes to Wait.
			if (Velocity.magnitude > MotorVelocityThreshold || distance.magnitude > MotorDistanceThreshold)
			{
				MotorState = CarMotorState.Wait;
			}
		}
		
		// Wait...
		if (MotorState == CarMotorState.Wait)
		{
			// Wait becomes On once speed drops below 0.001.
			if (Velocity.magnitude < MotorVelocityThreshold)
			{
				MotorState = CarMotorState.On;
			}
		}

		// Always apply the motor velocity...
		ApplyVelocity();
		
		// Apply friction always, unless the motor is accelerating...
		if (!wasOn || !atLimitDrag)
		{
			// Friction is skipped only when the motor was already on at the start of this update
			// and is far from the target.
			ApplyFriction();
		}

		// Stop at bounds...
		if (MotorState == CarMotorState.Off)
		{
			// A car with its motor off that is past a bound targets that bound. The return skips
			// the in-bounds check below, which would turn the motor off again.
			if(Position.x > MaxPosition.x)
			{
				MotorTarget = MaxPosition;
				TurnMotorOn();
				return;
			}
		}

		if(MotorState == CarMotorState.Off)
		{
			if (Position.x < MinPosition.x)
			{
				MotorTarget = MinPosition;
				TurnMotorOn();
				return;
			}
		}
		
		// Inside the bounds the motor is switched off, even while On. A revealed car therefore
		// stops driving once it passes MinPosition.x and then slows by friction.
		if (Position.x >= MinPosition.x && Position.x <= MaxPosition.x)
		{
			TurnMotorOff();
		}
	}
	
	protected override void UpdateInvisible()
	{
		if(!IsVisible)
		{
			// When off screen and more than 0.5 past a bound, only velocity heading further
			// outward is zeroed.
			if(Position.x < MinPosition.x - 0.5f)
			{
				if(Velocity.x < 0)
				{
					Velocity = Vector3.zero;
				}
			}
			
			if(Position.x > MaxPosition.x + 0.5f)
			{
				if(Velocity.x > 0)
				{
					Velocity = Vector3.zero;
				}
			}
		}
	}


	// Private Methods

	private void UpdateAnimation()
	{
		if(Mathf.Abs(Velocity.x) > MotorVelocityThreshold)
		{
			MeshSet.Play("Moving");
		}
		else
		{
			MeshSet.Stop("Moving");
		}
	}

	private void UpdateSearching()
	{
		// Connecting is allowed once the engine's connector is far enough right. After that, a
		// front connector within 0.2 (in x and y) puts the car into the magnet state.
		if(State == STATE_FREE || State == STATE_GRABBED)
		{
			if(IsAllowedToConnect)
			{
				Vector3 frontConnectorPosition = FrontConnector.position;
				Vector3 currentConnectorPosition = Engine.CurrentConnector.position;
				Vector3 error = (Vector2)(currentConnectorPosition - frontConnectorPosition);
				if(error.magnitude < MagnetThreshold)
				{
					State = STATE_MAGNET;
				}
			}
			else if(Engine.CurrentConnector.position.x > MinPosition.x + MagnetThreshold + Bounds.extents.x)
			{
				IsAllowedToConnect = true;
			}
		}
	}

	private void UpdateConnected()
	{
		if(State == STATE_CONNECTED)
		{
			Vector3 frontConnectorPosition = FrontConnector.position;
			Vector3 otherConnectorPosition = OtherConnector.position;
			// The Vector2 cast drops z, so only x and y are aligned to the other connector.
			Vector3 delta = (Vector2)(otherConnectorPosition - frontConnectorPosition);
			Position += delta;
			Velocity = Engine.Velocity;
		}
	}
	
	private void UpdateMagnet()
	{
		if(State == STATE_MAGNET)
		{
			Vector3 frontConnectorPosition = FrontConnector.position;
			Vector3 currentConnectorPosition = Engine.CurrentConnector.position;
			Vector3 delta = (Vector2)(currentConnectorPosition - frontConnectorPosition);
			// A negative x gap means the front connector has passed the engine's connector, which
			// also counts as connected.
			if(delta.magnitude < ConnectThreshold || delta.x < 0)
			{
				OtherConnector = Engine.CurrentConnector;
				State = STATE_CONNECTED;
				Engine.OnCarConnected(this);
				Scene.OnCarConnected(this);
				// Release sets the state to free, so the connected state is set again right after
				// it.
				Release();
				State = STATE_CONNECTED;

				SoundSet.Play("Connect");

				TriggerSquishOnLand(Vector3.down);
				PlaySparkle();
			}
			else
			{
				// Pulled toward the connector at 30% of the remaining gap per update.
				Velocity = delta * 0.3f;
				ApplyVelocity();
			}
		}
	}
	
	private void UpdatePulse()
	{
		if (State == STATE_FREE && MotorState == CarMotorState.Off && !IsBouncingOrSquishing)
		{
			TurnPulseOn();
		}
		else
		{
			TurnPulseOff();
		}
	}

	public void OnBallConnected(BallController ball)
	{
		Ball = ball;
	}
	
	public void OnBallDisconnected(BallController ball)
	{
		Ball = null;
	}

	private void TurnMotorOn()
	{
		if (MotorState == CarMotorState.Off)
		{
			MotorState = CarMotorState.Wait;
		}
	}
	
	private void TurnMotorOff()
	{
		MotorState = CarMotorState.Off;
	}

	private void TurnPulseOn()
	{
		if(!Pulse.enabled)
		{
			BounceScale.enabled = false;
			SquishOnLand.enabled = false;
			Pulse.enabled = true;
		}
	}
	
	private void TurnPulseOff()
	{
		if(Pulse.enabled)
		{
			Pulse.enabled = false;
			GetComponent<Transform>().localScale = Vector3.one;
		}
	}
	
	private Vector3 CalculateInitialPosition()
	{
		Bounds bounds = Bounds;
		Vector3 position = base.Floor;
		// The start x is the left screen edge minus half the bounds width.
		position.x = ScreenToWorldPoint(new Vector2(0, Screen.height * 0.5f)).x - bounds.extents.x;
		return position;
	}

	private Vector3 CalculateMaxPosition()
	{
		Bounds bounds = Bounds;
		Vector3 position = base.Floor;
		// Both limits sit 0.6 of the car's width inside each screen edge.
		position.x = ScreenToWorldPoint(new Vector2(Screen.width, Screen.height * 0.5f)).x - bounds.size.x * 0.6f;
		return position;
	}

	private Vector3 CalculateMinPosition()
	{
		Bounds bounds = Bounds;
		Vector3 position = base.Floor;
		position.x = ScreenToWorldPoint(new Vector2(0, Screen.height * 0.5f)).x + bounds.size.x * 0.6f;
		return position;
	}


	// Member Variables

	private PulseScaleBehaviour m_Pulse;

}

}
