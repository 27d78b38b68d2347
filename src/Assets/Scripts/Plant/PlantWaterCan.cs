/*
 * Runs a draggable watering can with hand-rolled per-frame physics. While free, the can eases its
 * tilt back to upright, falls under a gravity of 0.5 per frame, and settles on a floor level
 * recorded at Start, squishing and playing a sound on impact. While grabbed, it moves toward the
 * touch, tilts with height up to 80 degrees, and sprays pairs of drops through WaterDropManager.
 * It releases only after enough drops have been counted. A can that ends up off screen and below
 * the floor is moved under its start point and tossed back up. A water loop fades in and out with
 * spraying.
 */
using UnityEngine;
using SagoTouch;
using Touch = SagoTouch.Touch;

public class PlantWaterCan : MonoBehaviour {
	private TouchArea m_TouchArea;
	private Transform m_Transform;
	private Renderer m_Renderer;
	private Transform m_Center;
	private Transform m_Left;
	private Transform m_Right;
	private SquishOnLandBehaviour m_SquishOnLand;
	private WaterDropManager m_WaterDropManager;
	private SoundSet m_SoundSet;
	
	public Bounds Bounds {
		get {
			return TouchArea.Bounds;
		}
	}
	
	public Bounds LocalBounds {
		get {
			return TouchArea.LocalBounds;
		}
	}

	public Camera Camera {
		get {
			return TouchArea.Camera;
		}
	}

	public bool IsAboveFloor {
		get {
			return DeltaFloor.y > 0;
		}
	}
	
	public bool IsGrabbed {
		get {
			// Touch is cleared only in Release, so the can counts as grabbed until then, even
			// after the finger lifts.
			return Touch != null;
		}
	}
	
	public Touch Touch {
		get; private set;
	}
	
	public TouchArea TouchArea {
		get {
			if( !m_TouchArea ) {
				// Built on first access, with touch-down routed to Grab. Start touches this
				// property, so the setup happens at startup.
				m_TouchArea = gameObject.AddComponent<TouchArea>();
				m_TouchArea.Camera = Camera.main;
				m_TouchArea.TouchAnywhere = true;
				m_TouchArea.UseRendererBounds = true;
				m_TouchArea.UseUnboundTouches = true;
				TouchAreaObserver observer = gameObject.AddComponent<TouchAreaObserver>();
				observer.TouchDownDelegate = OnTouchDown;
			}
			return m_TouchArea;
		}
	}

	public SquishOnLandBehaviour SquishOnLand {
		get {
			if( !m_SquishOnLand ) {
				m_SquishOnLand = gameObject.AddComponent<SquishOnLandBehaviour>();
				m_SquishOnLand.Damping = 0.2f;
				m_SquishOnLand.DurationInFrames = 40;
				m_SquishOnLand.Strength = 0.05f;
				// The squish pivots on the bottom centre of the local bounds.
				m_SquishOnLand.LocalBottom = LocalBounds.center + LocalBounds.extents.y * Vector3.down;
			}
			return m_SquishOnLand;
		}
	}

	public Vector3 Position {
		get {
			return Transform.position;
		}
		set {
			Transform.position = value;
		}
	}
	
	public float Rotation {
		get {
			return Transform.eulerAngles.z;
		}
		set {
			Transform.eulerAngles = value * Vector3.forward;
		}
	}
	
	public Vector3 Velocity {
		get; set;
	}
	
	public Renderer Renderer {
		get {
			m_Renderer = m_Renderer ?? GetComponent<Renderer>();
			return m_Renderer;
		}
	}
	
	public Transform Transform {
		get {
			m_Transform = m_Transform ?? GetComponent<Transform>();
			return m_Transform;
		}
	}
	
	public SoundSet SoundSet {
		get {
			m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>();
			return m_SoundSet;
		}
	}
	
	private Vector3 Floor {
		get; set;
	}
	
	private Vector3 StartPosition {
		get; set;
	}
	
	private WaterDropManager WaterDropManager {
		get {
			m_WaterDropManager = m_WaterDropManager ?? FindObjectOfType<WaterDropManager>();
			return m_WaterDropManager;
		}
	}
	
	private void Start() {
		TouchArea.enabled = true;

		StartPosition = Position;
		// The floor is the can's bottom at startup, and DeltaFloor measures height above it.
		Floor = Bottom;
	}
	
	private void Update() {
		UpdateFree();
		UpdateGrabbed();
		UpdateInvisible();
		UpdateWaterSound();
	}
	
	private void OnTouchDown( TouchArea touchArea, Touch touch ) {
		Grab( touch );
	}
	
	private void UpdateFree() {
		if( !IsGrabbed ) {
			UpdateRotation();
			ApplyGravity();
			ApplyVelocity();
			ApplyFloor();
		}
	}
	
	private void UpdateGrabbed() {
		if( IsGrabbed ) {
			// Lifting the finger releases the can only after more than MinDropsPerGrab drops have
			// been counted; until then it keeps dragging and spraying.
			if( Touch.IsCancelledOrEnded && HasSpawnedEnoughDrops ) {
				Release();
			} else {
				UpdateRotation();
				Drag();
				ApplyVelocity();
				Spray();
			}
		}
	}
	
	private void UpdateInvisible() {
		// Respawn happens only when the can is not rendered, is left of, right of or below the
		// screen, and is not above the floor.
		if( !Renderer.isVisible && !IsOnOrAboveScreen && !IsAboveFloor ) {
			Rotation = 0;
			Velocity = Vector3.zero;
			// The can is placed one can-height below its start and launched toward 40 units above
			// the floor.
			Position = StartPosition + LocalBounds.size.y * Vector3.down;
			TossOntoFloor( 40 );
		}
	}
	
	private void Grab( Touch touch ) {
		if( !IsGrabbed ) {
			// The drop count resets only for a new grab, not when an already grabbed can gets
			// another touch.
			DropsSpawnedSinceGrab = 0;
			PlaySound( "Grab" );
		}
		Touch = touch;
	}
	
	private void Release() {
		if( !IsAboveFloor ) {
			TossOntoFloor( 40 );
		}
		Touch = null;
	}
	
	private void Drag() {
		// Each frame the can closes 20% of the gap to the touch point. For example, 100 units away
		// gives a velocity of 20.
		Velocity = 0.2f * ( TouchToWorldPoint( Touch ) + DragOffset - Position );
	}
	
	private Vector3 DragOffset {
		get {
			return Vector3.zero;
		}
	}
	
	private void UpdateRotation() {
		// Eases 35% of the remaining angle each frame.
		Rotation += 0.35f * ( TargetRotation - Rotation );
	}
	
	private float TargetRotation {
		get {
			return IsGrabbed ? GrabbedRotation : 0;
		}
	}
	
	private float GrabbedRotation {
		get {
			// The tilt grows linearly from the start height up to WateringHeight. For example,
			// with a start y of -300 and a current y of -225, delta is 75, length is 150, t is 0.5
			// and the tilt is 40 degrees; at -150 and above it is 80.
			float delta = Position.y - StartPosition.y;
			float length = WateringHeight - StartPosition.y;
			float t = Mathf.Clamp( delta / length, 0 , 1 );
			return WateringRotation * t;
		}
	}
	
	private bool HasReachedWateringRotation {
		get {
			// Counts as watering within 10 degrees of 80, i.e. between 70 and 90.
			return Mathf.Abs(WateringRotation - Rotation) < 10;
		}
	}
	
	private float WateringRotation {
		get {
			return 80;
		}
	}
	
	private void ApplyGravity() {
		Velocity += Gravity;
	}
	
	private Vector3 Gravity {
		get {
			return 0.5f * Vector3.down;
		}
	}
	
	private void ApplyVelocity() {
		Position += Velocity;
	}
	
	private void ApplyFloor() {
		// Acts when the can is not rising and its bottom is at or below the floor. Adding |vy|
		// zeroes any downward speed, the can is lifted back to floor level, and friction slows
		// horizontal motion.
		if( IsMovingUp == false && IsAboveFloor == false ) {
			Vector3 velocity = Velocity;
			Velocity += Mathf.Abs( Velocity.y ) * Vector3.up;
			Position += Mathf.Abs( DeltaFloor.y ) * Vector3.up;
			ApplyFriction();
			// Compares speed without this frame's gravity, so a resting can (vy = -0.5, minus -0.5
			// gives 0) does not count as a landing, while a real fall does.
			if( velocity.y - Gravity.y < 0 ) {
				OnHitFloor( velocity );
			}
		}
	}
	
	private void OnHitFloor( Vector3 velocity ) {
		Rotation = 0;
		TriggerSquishOnLand( velocity );
		if( Renderer.isVisible ) {
			PlaySound( "Land" );
		}
	}
	
	private void TriggerSquishOnLand( Vector3 velocity ) {
		float maxPercent = 40;
		float maxVelocity = 30;
		// Squish scales with impact speed: vy = -15 gives 40 * 15 / 30 = 20 percent, and any speed
		// of 30 or more is capped at 40.
		SquishOnLand.AmplitudeInPercent = Mathf.Min( maxPercent * Mathf.Abs( velocity.y ) / maxVelocity, maxPercent );
		SquishOnLand.Trigger();
	}
	
	private void TossOntoFloor( float height ) {
		// Uses v = sqrt(2gh) with g = 0.5 per frame. For example, a can 40 below the floor tossed
		// to 40 has delta 80 and speed sqrt(80) ≈ 8.9. An existing larger upward speed is kept,
		// and horizontal speed drops to 20%.
		float delta = height - DeltaFloor.y;
		float speed = Mathf.Sqrt( 2 * Mathf.Abs( delta * Gravity.y ) );
		Vector3 velocity = Velocity;
		velocity.x *= 0.2f;
		velocity.y = Mathf.Max( speed, velocity.y );
		Velocity = velocity;
		PlaySound( "Reappear" );
	}
	
	private void ApplyFriction() {
		Velocity = Vector3.Scale( Velocity, Friction );
	}
	
	private Vector3 Friction {
		get {
			// Slows only horizontal motion, by 10% per floor contact.
			return 0.9f * Vector3.right + Vector3.up + Vector3.forward;
		}
	}
	
	private Vector3 Bottom {
		get {
			// Rotation is zeroed briefly so the bottom is taken from the upright can's bounds,
			// then restored.
			float oldRotation = Rotation;
			Rotation = 0;
			Bounds bounds = Bounds;
			Rotation = oldRotation;
			return bounds.center + bounds.extents.y * Vector3.down;
		}
	}
	
	private Vector3 DeltaFloor {
		get {
			return Bottom - Floor;
		}
	}
	
	private bool IsMovingUp {
		get {
			return Velocity.y > 0;
		}
	}
	
	private void Spray() {
		bool spawnWaterDrop;
		
		// The countdown runs on every grabbed frame. Once tilted, a pair of drops is sprayed and
		// the countdown resets to 7.
		--FramesBeforeNextWaterDrop;
		spawnWaterDrop = FramesBeforeNextWaterDrop < 1;
		
		if( spawnWaterDrop && HasReachedWateringRotation ) {
			SprayWaterDrop();
			SprayWaterDrop();
			return;
		}
		
		// A low can that cannot tilt enough still counts one drop per due frame, so it can be
		// released without spraying.
		if( spawnWaterDrop && !IsAboveWateringHeight ) {
			++DropsSpawnedSinceGrab;
		}
	}
	
	private void SprayWaterDrop() {
		// Each drop starts at a random point between the Left and Right markers, one unit forward
		// in z. It moves away from the Center marker at a speed between 1 and 2.
		Vector3 from = Vector3.Lerp( Left, Right, Random.value ) + Vector3.forward;
		Vector3 direction = ( from - Center ).normalized;
		float acceleration = 1 + Random.value;
		Vector3 velocity = acceleration * direction;
		++DropsSpawnedSinceGrab;
		WaterDropManager.SpawnWaterDrop( from, velocity );
		FramesBeforeNextWaterDrop = 7;
	}
	
	private int DropsSpawnedSinceGrab {
		get; set;
	}
	
	private bool HasSpawnedEnoughDrops {
		get {
			// Strictly greater, so at least 21 drops are needed.
			return DropsSpawnedSinceGrab > MinDropsPerGrab;
		}
	}
	
	private int MinDropsPerGrab {
		get {
			return 20;
		}
	}
	
	private int FramesBeforeNextWaterDrop {
		get; set;
	}
	
	private Vector3 Center {
		get {
			m_Center = m_Center ?? Transform.Find("Center");
			return m_Center.position;
		}
	}
	
	private Vector3 Left {
		get {
			m_Left = m_Left ?? Transform.Find("Left");
			return m_Left.position;
		}
	}
	
	private Vector3 Right {
		get {
			m_Right = m_Right ?? Transform.Find("Right");
			return m_Right.position;
		}
	}
	
	private bool IsAboveWateringHeight {
		get {
			return Position.y > WateringHeight;
		}
	}
	
	private float WateringHeight {
		get {
			return -150;
		}
	}
	
	private void UpdateWaterSound() {
		if( !GetComponent<AudioSource>() ) {
			return;
		}
		
		// Volume moves at most 0.05 per frame toward 1 while watering and toward 0 otherwise, so a
		// full fade takes 20 frames. The loop starts silent and stops once it reaches 0.
		bool state = IsGrabbed && HasReachedWateringRotation;
		float target = state ? 1 : 0;
		if( state && !GetComponent<AudioSource>().isPlaying ) {
			GetComponent<AudioSource>().volume = 0;
			GetComponent<AudioSource>().Play();
		}
		
		float delta = target - GetComponent<AudioSource>().volume;
		float maxDelta = 0.05f;
		float adjustment = Mathf.Sign( delta ) * Mathf.Min( Mathf.Abs( delta ), maxDelta );
		GetComponent<AudioSource>().volume += adjustment;
		if( GetComponent<AudioSource>().volume == 0 ) {
			GetComponent<AudioSource>().Stop();
		}
	}
	
	private void PlaySound( string key ) {
		if( SoundSet ) {
			SoundSet.Play( key );
		}
	}
	private void PlaySound( string key, float delay ) {
		if( SoundSet ) {
			SoundSet.PlayDelayed( key, delay );
		}
	}
	
	private bool IsOnOrAboveScreen {
		get {
			Vector3 min = ScreenToWorldPoint( Vector2.zero );
			Vector3 max = ScreenToWorldPoint( new Vector2( Screen.width, Screen.height ) );
			Vector3 position = Position;
			// Only the left, right and bottom screen edges are checked, so positions above the
			// screen count as on screen.
			return position.x > min.x && position.x < max.x && position.y > min.y;
		}
	}

	private Vector3 ScreenToWorldPoint( Vector2 screenPoint ) {
		// Shifts the point along z by the can's depth from the camera, so screen points map onto
		// the can's plane.
		return Camera.ScreenToWorldPoint( (Vector3)screenPoint + ( Position.z - Camera.transform.position.z ) * Vector3.forward );
	}
	
	private Vector3 TouchToWorldPoint( Touch touch ) {
		return ScreenToWorldPoint( touch.Position );
	}
}
