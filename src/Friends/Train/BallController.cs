/*
 * A ball item that can be tossed onto a train car that has no ball, connect to it and ride along.
 * UpdateMode picks Front or Back mode from the state and the nearest free car, and sets z to -1 or
 * 1. It runs from UpdateFree and also from the Floor getter, which in Back mode uses the car's
 * bottom as the floor. A slow release tosses the ball at the nearest car. Landing in Back mode
 * while allowed connects it, notifying the car and the scene, and a grab disconnects it. While it
 * rests free on the table, a pulse animation plays.
 */
using UnityEngine;
using System.Linq;
using SagoEngine;
using SagoApp;

#pragma warning disable 0109

namespace Friends.Train
{
public class BallController : ItemController
{
	// Constants
	
	public new const int STATE_CONNECTED = 3;
	
	
	// Properties
	
	public CarController Car { get; protected set; }
	
	/// <summary>
	/// Setting the color also plays the MeshSet entry named after the enum value, from frame 0.
	/// </summary>
	public BallColor Color
	{
		get { return m_Color; }
		set
		{
			m_Color = value;
			MeshSet.Play(value.ToString(), 0);
		}
	}

	public bool IsAllowedToConnect { get; protected set; }
	
	/// <summary>
	/// Both resting checks test only the vertical part of DeltaFloor, with tolerances of 0.01 and
	/// 0.001.
	/// </summary>
	public bool IsRestingOnCarOrTable
	{
		get { return Mathf.Abs(DeltaFloor.y) < 0.01f; }
	}

	public bool IsRestingOnTable
	{
		get { return Mathf.Abs(DeltaFloor.y) < 0.001f; }
	}

	public MeshSet MeshSet
	{
		// Looked up on every access rather than cached.
		get { return GetComponentInChildren<MeshSet>(); }
	}
	
	public BallMode Mode { get; protected set; }
	
	public CarController NearestCar { get; protected set; }

	private PulseScaleBehaviour Pulse
	{
		// The pulse component is added lazily on first use, at 5% amplitude and a 30-frame period,
		// and starts disabled.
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
	
	public Vector3 RevealPosition { get; protected set; }
	
	public SceneController Scene { get; protected set; }


	// Unity Methods

	protected override void Awake()
	{
		base.Awake();
		DragResponse = 0.2f;
		Friction = 0.2f;
		Gravity = 0.005f;
		SquishMaxAmp = 40f;
		SquishMaxSpeed = 0.3f;
		TableClearance = 0.2f;

		// Connecting stays off until the ball is grabbed or lands on the table in Front mode.
		IsAllowedToConnect = false;
		Mode = BallMode.Front;
		Scene = GetComponentInParent<SceneController>();
	}

	protected override void Update()
	{
		base.Update();
		UpdateConnected();
		UpdatePulse();
	}


	// InternalMethods

	protected override Vector3 Floor
	{
		// This getter has a side effect: it recomputes Mode and the ball's z before choosing the
		// floor.
		get
		{
			UpdateMode();
			if (Mode == BallMode.Back)
			{
				Vector3 floor = Position;
				floor.y = BottomOfCar(NearestCar).y;
				return floor;
			}
			return base.Floor;
		}
	}
	
	protected override void Grab(SagoTouch.Touch touch)
	{
		// A connected ball is detached from its car and the scene before the base grab runs.
		if (State == STATE_CONNECTED)
		{
			State = STATE_FREE;
			Car.OnBallDisconnected(this);
			Car = null;
			Scene.OnBallDisconnected(this);
		}

		base.Grab(touch);
		IsAllowedToConnect = true;
		LocalGrabPoint = Vector3.zero;
		Mode = BallMode.Front;
	}
	
	protected override void Release()
	{
		base.Release();

		// Only a ball released nearly still, below 0.1 per update, is tossed onto a car.
		if(Velocity.magnitude < 0.1f)
		{
			UpdateMode();
			if (Mode == BallMode.Back)
			{
				// Clearance is the current height above the car's bottom, at least 0.01, so
				// TossOntoCar gets no extra rise. Above the car's top, 0.25 is added to arc over
				// the rim: with Gravity 0.005, vy = sqrt(2*0.005*0.25) = 0.05.
				float clearance = Mathf.Max((Bottom - BottomOfCar(NearestCar)).y, 0.01f);
				if (BottomIsAboveTopOfCar(NearestCar))
				{
					clearance += 0.25f;
				}
				TossOntoCar(NearestCar, clearance);
			}
			// Covers a ball still in Front mode that sits within the car's sides with its center
			// above the car's bottom. It is tossed up by 0.5 so it can drop in.
			if (Mode == BallMode.Front && NearestCar != null && CenterIsBetweenSidesOfCar(NearestCar) && CenterIsAboveBottomOfCar(NearestCar))
			{
				float clearance = 0.5f;
				TossOntoCar(NearestCar, clearance);
			}
		}
	}

	public override void Reveal()
	{
		Vector3 position = Position;
		Vector3 revealPosition = RevealPosition;
		// Slide distance runs from the off-screen start set by PrepareToReveal to the stored
		// reveal position.
		float slideDistance = revealPosition.x - position.x;
		float clearance = 2f;
		base.Reveal();
		TossOntoTable(clearance, slideDistance);
	}
	
	protected override void OnHitTable(Vector3 velocity)
	{
		RestoreDepth();

		if(!Pulse.enabled)
		{
			TriggerSquishOnLand(velocity);
			PlaySound("Land");
		}
		
		// A landing in Back mode is a landing in a car. The nearest free car is searched again at
		// this moment.
		if (Mode == BallMode.Back && IsAllowedToConnect)
		{
			Car = FindNearestCar();
			State = STATE_CONNECTED;
			Car.OnBallConnected(this);
			Scene.OnBallConnected(this);
			PlaySparkle();
		}
		
		if (Mode == BallMode.Front)
		{
			IsAllowedToConnect = true;
		}
	}

	protected override void TriggerBounceScale()
	{
		TurnPulseOff();
		base.TriggerBounceScale();
	}
	
	protected override void TriggerSquishOnLand(Vector3 velocity)
	{
		TurnPulseOff();
		base.TriggerSquishOnLand(velocity);
	}
	
	protected override void UpdateFree()
	{
		base.UpdateFree();
		UpdateMode();
	}

	protected override void UpdateInvisible()
	{
		// The base invisible handling runs only once the ball may connect.
		if(IsAllowedToConnect)
		{
			base.UpdateInvisible();
		}
	}


	// Public Methods

	public void PrepareToReveal()
	{
		// Stores the current position as the reveal target, then moves the ball 0.5 down and 0.5
		// left of the screen's left edge.
		Vector3 initialPosition = Position + Vector3.down * 0.5f;
		initialPosition.x = ScreenToWorldPoint(Vector2.zero).x - 0.5f;
		RevealPosition = Position;
		Position = initialPosition;
	}

	// Private Methods

	private void TossOntoCar(CarController car, float clearance)
	{
		// Ballistic toss. vy lifts the bottom by clearanceRemaining, so the apex is clearance
		// above the car's bottom. Flight time is the rise time vy/g plus the fall time
		// sqrt(2*clearance/g), and vx = dx/time lands the ball at the car's x. With g 0.005,
		// clearance 0.5 and the bottom level with the car's bottom, vy is about 0.0707 and time
		// about 28.3 updates.
		float dx = (car.Position - Position).x;
		Vector3 toTop = Bottom - BottomOfCar(car);
		float clearanceRemaining = clearance - toTop.y;
		float vy = Mathf.Sqrt(2f * Gravity * clearanceRemaining);
		float time = vy / Gravity + Mathf.Sqrt(2f * clearance / Gravity);
		
		Vector3 velocity = Vector3.zero;
		velocity.x = dx / time;
		velocity.y = vy;
		Velocity = velocity;
	}

	private void UpdateConnected()
	{
		if(State == STATE_CONNECTED)
		{
			// Each update the ball is snapped so its bottom-center sits 0.065 above the car's
			// position, and it takes the car's velocity.
			Vector2 ballConnectPoint = Bounds.center + Bounds.extents.y * Vector3.down;
			Vector2 carConnectPoint = Car.Position + 0.065f * Vector3.up;
			Vector3 delta = carConnectPoint - ballConnectPoint;
			Position += delta;
			Velocity = Car.Velocity;
		}
	}
	
	private void UpdateMode()
	{
		// In the free state, Back is set only once the bottom clears the car's top. Front is set
		// when the ball may not connect, has no free car or is outside the car's sides. Between
		// these cases the previous mode is kept.
		switch(State)
		{
		case STATE_FREE:
			NearestCar = FindNearestCar();
			if (!IsAllowedToConnect || NearestCar == null || !CenterIsBetweenSidesOfCar(NearestCar))
			{
				Mode = BallMode.Front;
			}
			else if (BottomIsAboveTopOfCar(NearestCar))
			{
				Mode = BallMode.Back;
			}
			break;
		case STATE_GRABBED:
			Mode = BallMode.Front;
			break;
		case STATE_CONNECTED:
			Mode = BallMode.Back;
			break;
		}

		Vector3 position = Position;
		// Front mode draws at z -1 and Back mode at z 1.
		position.z = Mode == BallMode.Front ? -1 : 1;
		Position = position;
	}

	private void UpdatePulse()
	{
		// Pulses only when the ball is free, resting on the table and not bouncing or squishing.
		if (State == STATE_FREE && IsRestingOnTable && !IsBouncingOrSquishing)
		{
			TurnPulseOn();
		}
		else
		{
			TurnPulseOff();
		}
	}
	
	private void TurnPulseOn()
	{
		if (!Pulse.enabled)
		{
			BounceScale.enabled = false;
			SquishOnLand.enabled = false;
			// The bounce and squish behaviours are disabled before the pulse is triggered.
			Pulse.Trigger();
		}
	}
	
	private void TurnPulseOff()
	{
		if(Pulse.enabled)
		{
			Pulse.enabled = false;
			// Scale is reset to one because the pulse can stop partway through a cycle.
			GetComponent<Transform>().localScale = Vector3.one;
		}
	}

	private Vector3 BottomOfCar(CarController car)
	{
		// A car's bottom is 0.065 and its top 0.32 above the car's position. Its sides are 0.35
		// either side of center.
		return car.Position + Vector3.up * 0.065f;
	}
	
	private Vector3 TopOfCar(CarController car)
	{
		return car.Position + Vector3.up * 0.32f;
	}

	private bool BottomIsAboveBottomOfCar(CarController car)
	{
		return Bounds.min.y >= BottomOfCar(car).y;
	}

	private bool BottomIsAboveTopOfCar(CarController car)
	{
		return Bounds.min.y >= TopOfCar(car).y;
	}

	private bool CenterIsAboveBottomOfCar(CarController car)
	{
		return Position.y >= BottomOfCar(car).y;
	}

	private bool CenterIsBetweenSidesOfCar(CarController car)
	{
		if (Position.x < car.Position.x - 0.35f) { return false; }
		if (Position.x > car.Position.x + 0.35f) { return false; }
		return true;
	}

	private CarController FindNearestCar()
	{
		// Returns the car in Scene.Engine.ConnectedCars that is nearest in x and y and holds no
		// ball, or null if there is none.
		float nearestCarDistance = float.PositiveInfinity;
		CarController nearestCar = null;
		
		foreach(CarController car in Scene.Engine.ConnectedCars)
		{
			float distance = ((Vector2)car.Position - (Vector2)Position).magnitude;
			if(distance < nearestCarDistance && car.Ball == null)
			{
				nearestCarDistance = distance;
				nearestCar = car;
			}
		}

		return nearestCar;
	}


	// Member Variables

	private BallColor m_Color;
	private PulseScaleBehaviour m_Pulse;

}

}
