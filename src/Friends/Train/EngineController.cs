using System.Collections;
using System.Collections.Generic;
using SagoEngine;
using UnityEngine;

namespace Friends.Train
{
  /// <summary>
  /// Engine at the head of the train. Each connected car moves CurrentConnector to that car's rear.
  /// The motor keeps the engine within MinPosition..MaxPosition and centers the train once all cars
  /// are connected.
  /// </summary>
  public class EngineController : ItemController
  {
    protected override void Awake ()
    {
      base.Awake();

      DragResponse = 0.2f;
      Friction = 0.1f;
      Gravity = 0.0f;
      SquishMaxAmp = 40.0f;
      SquishMaxSpeed = 0.3f;
      TableClearance = 0.2f;

      ConnectedCars = new List<CarController>();
      RearConnector = GetComponent<Transform>().Find("Connectors/Rear");
      // Until a car connects, cars attach to the engine's own rear connector.
      CurrentConnector = RearConnector;
      MotorAccel = 0.0005f;
      MotorDistanceThreshold = 0.01f;
      MotorLimit = 0.05f;
      MotorResponse = 0.1f;
      MotorVelocityThreshold = 0.001f;
      Scene = GetComponentInParent<SceneController>();
    }

    private void OnEnable ()
    {
      // Put engine in it's default position (on the track)
      Position = CalculateInitialPosition();
    }

    protected override void ApplyDragForce ()
    {
      // Dragging moves the engine horizontally only.
      Vector3 velocity = DragResponse * (TouchToWorldPoint(Touch) - GrabPoint);
      velocity.y = 0.0f;
      velocity.z = 0.0f;

      Velocity = velocity;
    }

    protected override void Grab (SagoTouch.Touch touch)
    {
      base.Grab(touch);
    }

    protected override void Release ()
    {
      Touch = null;
      State = ActivityItemState.Free;

      ItemController.RestoreItemToRestDepth(this);
      ItemController.OnItemReleased(this);
    }

    protected override void Update ()
    {
      base.Update();

      UpdateAnimation();

      PreviousPosition = Position;
    }

    protected override void UpdateFree ()
    {
      // Jump out if we've been grabbed
      if (State != ActivityItemState.Free)
      {
        if (MotorState != EngineMotorState.Off)
        {
          MotorState = EngineMotorState.Wait;
        }

        return;
      }

      // Distance to the motor target along the track
      Vector3 delta = MotorTarget - Position;
      delta.y = 0.0f;
      delta.z = 0.0f;
      bool isFartherThanLimit = delta.magnitude * MotorResponse > MotorLimit;
      // Evaluated once per update, before any state change below.
      bool needsToCenter = !HasCenteredAfterAllCarsConnected && Scene.AllCarsConnected;
      bool isMotorOn = MotorState == EngineMotorState.On;

      // Step through each state of the motor
      if (MotorState == EngineMotorState.On)
      {
        // Close enough, start to stop
        if (delta.magnitude < MotorDistanceThreshold)
        {
          Position = MotorTarget;
          Velocity = Vector3.zero;
          MotorState = EngineMotorState.Idle;
        }

        // Too far, accelerate toward center at a constant velocity
        else if (delta.magnitude * MotorResponse > MotorLimit)
        {
          Vector3 velocity = Velocity + Vector3.right * Mathf.Sign(delta.x) * MotorAccel;
          velocity = Vector3.ClampMagnitude(velocity, MotorLimit);
          velocity.z = 0.0f;
          Velocity = velocity;
        }

        // Close to center, move to center proportionally
        else
        {
          Vector3 velocity = delta * MotorResponse;
          velocity = Vector3.ClampMagnitude(velocity, MotorLimit);
          velocity.z = 0.0f;
          Velocity = velocity;
        }
      }

      if (MotorState == EngineMotorState.Idle)
      {
        // Moved while idle, wait for the motor to restart
        if ((Velocity.magnitude > MotorVelocityThreshold) || (delta.magnitude > MotorDistanceThreshold))
        {
          MotorState = EngineMotorState.Wait;
        }
      }

      if (MotorState == EngineMotorState.Wait)
      {
        if (Velocity.magnitude < MotorVelocityThreshold)
        {
          // The release sound plays every time the motor restarts.
          SoundSet.Play("ReleaseBrake");
          MotorState = EngineMotorState.On;
        }
      }

      ApplyVelocity();

      // Friction is skipped only while the motor was on and accelerating.
      if (!isMotorOn || !isFartherThanLimit)
      {
        ApplyFriction();
      }

      // Select next motor state based on current conditions, only valid transitions are allowed
      if ((MotorState == EngineMotorState.Off) && needsToCenter)
      {
        MotorTarget = MidPosition;
        TurnMotorOn();
      }
      else if (MotorState == EngineMotorState.Off && Position.x > MaxPosition.x)
      {
        MotorTarget = MaxPosition;
        TurnMotorOn();
      }
      else if (MotorState == EngineMotorState.Off && Position.x < MinPosition.x)
      {
        MotorTarget = MinPosition;
        TurnMotorOn();
      }
      else if (MotorState == EngineMotorState.On)
      {
        Vector3 usableToMin = MinPosition - Position;
        Vector3 usableToMax = MaxPosition - Position;
        Vector3 toTarget = MotorTarget - Position;

        // A negative or zero usableToMin.x means Position is at or above MinPosition.
        if (usableToMin.x <= 0.0f && usableToMax.x >= 0.0f && Mathf.Abs(toTarget.x) < 0.01f)
        {
          TurnMotorOff();
        }

        // This still runs after the check above has turned the motor off, so reaching MidPosition
        // is recorded as the centering being done.
        if (Position.x >= MinPosition.x && Position.x <= MaxPosition.x)
        {
          if (Mathf.Abs(MotorTarget.x - Position.x) < 0.01f)
          {
            if (needsToCenter)
            {
              needsToCenter = false;
              HasCenteredAfterAllCarsConnected = true;
            }

            TurnMotorOff();
          }
        }
      }

      // Brakes play once after the engine has been moving and slows down
      // only when applying friction, not when motor forces applied
      if (!HasPlayedBrake && !isFartherThanLimit)
      {
        if (Mathf.Abs(Velocity.x) > 0.01f)
        {
          HasPlayedBrake = true;
          SoundSet.Play("Brake");
          return;
        }
      }

      // Wait to center until all the cars are attached
      if ((MotorState == EngineMotorState.Off) && Scene.AllCarsConnected && !HasCenteredAfterAllCarsConnected)
      {
        MotorTarget = MidPosition;
        TurnMotorOn();
      }
    }

    protected override void UpdateGrabbed ()
    {
      if (State != ActivityItemState.Grabbed)
      {
        return;
      }

      base.UpdateGrabbed();

      // Resets the brake sound so it can play again after release.
      HasPlayedBrake = false;

      // Dragging inside the range turns the motor off.
      if (Position.x >= MinPosition.x && Position.x <= MaxPosition.x)
      {
        TurnMotorOff();
      }
    }

    protected override void UpdateInvisible ()
    {
      // When the train goes off screen, kill any velocity that might cause it to go
      // off the track when it infinitely heads toward the motor target
      if (!IsVisibleIncludingConnectedCars)
      {
        // Only when the engine and every connected car are off-screen.
        if (Position.x < MotorTarget.x && Velocity.x < 0.0f)
        {
          Velocity = Vector3.zero;
        }

        if (Position.x > MotorTarget.x && Velocity.x > 0.0f)
        {
          Velocity = Vector3.zero;
        }
      }
    }

    // Events

    public void OnCarConnected (CarController car)
    {
      // CurrentConnector must be updated before the limits are computed. MidPosition depends on
      // Max and Min, so it is computed last.
      ConnectedCars.Add(car);
      CurrentConnector = car.RearConnector;
      MaxPosition = CalculateMaxPosition();
      MinPosition = CalculateMinPosition();
      MidPosition = CalculateMidPosition();
      Toot();

      // Sync engine grab point to car
      if (car.Touch != null)
      {
        OnCarGrabbed(car, car.Touch);

        // Stopped by name first, so only one sync runs at a time.
        StopCoroutine("SyncGrabPoint");
        StartCoroutine("SyncGrabPoint", car);
      }
    }

    public void OnCarGrabbed (CarController car, SagoTouch.Touch touch)
    {
      Grab(touch);
    }

    public void OnCarRevealed (CarController car)
    {
      MaxPosition = CalculateMaxPosition();
      MinPosition = CalculateMinPosition();
      MidPosition = CalculateMidPosition();

      // Re-centers only when at least one car is attached and the engine is left of the middle.
      if (Position.x < MidPosition.x && ConnectedCars.Count > 0)
      {
        MotorTarget = MidPosition;
        TurnMotorOn();
      }
    }

    public void Toot ()
    {
      MeshSet.Play("Toot");
    }

    private void UpdateAnimation ()
    {
      // Moving is started or stopped only once no Toot is playing, so a toot is not cut off.
      if (((MeshSet.ActiveElement == null) || (MeshSet.ActiveElement.Key != "Toot")) || MeshSet.ActiveElement.Animator.IsComplete)
      {
        // Start/Stop engine sputter
        if (Mathf.Abs(Velocity.x) > MotorVelocityThreshold)
        {
          MeshSet.Play("Moving");
        }
        else
        {
          MeshSet.Stop("Moving");
        }
      }
    }

    private void TurnMotorOn ()
    {
      if (MotorState == EngineMotorState.Off)
      {
        HasPlayedBrake = false;
        MotorState = EngineMotorState.Wait;
      }
    }

    private void TurnMotorOff ()
    {
      MotorState = EngineMotorState.Off;
    }

    // Vector3

    private Vector3 CalculateInitialPosition ()
    {
      Vector3 target = Floor;
      target.x = 0.0f;
      return target;
    }

    private Vector3 CalculateMaxPosition ()
    {
      // We start at far right of the screen ...
      Vector3 maxPosition = ScreenToWorldPoint(new Vector2(Screen.width, Screen.height * 0.5f));

      // ... adjust based on where we are now in relation to the connector we're attached to ...
      CarController carController = CurrentConnector.GetComponentInParent<CarController>();
      Vector3 target = Floor;
      if (carController != null)
      {
        // Shifted by the engine's offset from the car owning CurrentConnector, so that car can
        // reach the right edge. The offset is null-free only when that connector belongs to a car;
        // otherwise it is the engine's own and no shift applies.
        target.x = maxPosition.x + (Position.x - carController.Position.x);
      }
      else
      {
        target.x = maxPosition.x;
      }

      // .. and that's your max position.
      return target;
    }

    private Vector3 CalculateMidPosition ()
    {
      Bounds bounds = Bounds;
      Vector3 usableMax = MaxPosition;
      Vector3 usableMin = MinPosition;

      // For maximum tension, we try to center on the left side of the last car ...
      Vector3 limitMax = usableMax;
      limitMax.x = ScreenToWorldPoint(new Vector2(Screen.width, Screen.height * 0.5f)).x - bounds.size.x;

      // ... and the right edge of the engine ...
      Vector3 limitMin = usableMin;
      limitMin.x = ScreenToWorldPoint(new Vector2(0.0f, Screen.height * 0.5f)).x + bounds.size.x + (RearConnector.position.x - CurrentConnector.position.x);

      // ... if that middle spot is within the usable range.
      Vector3 max = limitMax.x < usableMax.x ? limitMax : usableMax;
      Vector3 min = limitMin.x > usableMin.x ? limitMin : usableMin;

      // Midpoint of the narrowed range: min 1 and max 3 give 2.
      return Vector3.Lerp(min, max, 0.5f);
    }

    private Vector3 CalculateMinPosition ()
    {
      // The engine can't go all the way back to the default position because there's nothing attached,
      // so figure out what the closest car is
      CarController carController = FindNextCar();

      // If there's a car ...
      Vector3 target = Floor;
      if (carController != null)
      {
        // ... line the engine connector with the next car connector.
        target.x = carController.AutoConnectPosition.x + Position.x - CurrentConnector.position.x;
      }
      // Else if there are no cars ...
      else
      {
        // ... the engine can go all the way to the left of the screen.
        target.x = ScreenToWorldPoint(new Vector2(0.0f, Screen.height * 0.5f)).x;
      }

      return target;
    }

    // Helpers

    private CarController FindNextCar ()
    {
      // Returns the first free car in Scene.Cars order, not the nearest.
      foreach (CarController car in Scene.Cars)
      {
        if (car.State == ActivityItemState.Free)
        {
          return car;
        }
      }

      return null;
    }

    // Coroutines

    private IEnumerator SyncGrabPoint (CarController car)
    {
      Vector3 localGrabPoint = car.LocalGrabPoint;

      // Each frame, keeps the engine's grab point on the spot where the car was touched. The loop
      // ends once the engine is no longer grabbed or neither object has a SquishOnLandBehaviour.
      while (State == ActivityItemState.Grabbed && (GetComponent<SquishOnLandBehaviour>() || car.GetComponent<SquishOnLandBehaviour>()))
      {
        GrabPoint = car.GetComponent<Transform>().TransformPoint(localGrabPoint);
        yield return null;
      }
    }

    private MeshSet MeshSet
    {
      get { return GetComponentInChildren<MeshSet>(); }
    }

    // Public Properties

    public List<CarController> ConnectedCars { get; protected set; }
    public Transform CurrentConnector { get; protected set; }
    public bool IsVisible
    {
      get
      {
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
        {
          if (renderer.isVisible)
          {
            return true;
          }
        }

        return false;
      }
    }
    private bool IsVisibleIncludingConnectedCars
    {
      get
      {
        if (IsVisible)
        {
          return true;
        }

        foreach (CarController car in ConnectedCars)
        {
          if (car.IsVisible)
          {
            return true;
          }
        }

        return false;
      }
    }
    private Vector3 MaxPosition { get; set; }
    private Vector3 MidPosition { get; set; }
    private Vector3 MinPosition { get; set; }
    private float MotorAccel { get; set; }
    private float MotorDistanceThreshold { get; set; }
    private float MotorLimit { get; set; }
    private float MotorResponse { get; set; }
    private EngineMotorState MotorState { get; set; }
    private Vector3 MotorTarget { get; set; }
    private float MotorVelocityThreshold { get; set; }
    public Transform RearConnector { get; protected set; }
    private bool HasCenteredAfterAllCarsConnected { get; set; }
    private bool HasPlayedBrake { get; set; }
    private Vector3 PreviousPosition { get; set; }
    public SceneController Scene { get; protected set; }
  }
}
