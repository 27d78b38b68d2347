/*
 * Drives a character that watches the plant and the watering can through a state machine of
 * looping states and their in and out transitions. Update runs the look, spray, giggle and goodbye
 * checks each frame and switches states. Animator stop callbacks advance the transitions, for
 * example from LookIn to Look. Plant calls ReactToPlant, and water-drop code calls
 * ReactToWaterDrop. Once the plant is large, two watchers start their goodbye together using a
 * shared timestamp. When the host finishes its goodbye, it disables the can and triggers the home
 * button.
 */
using UnityEngine;
using SagoEngine;

public class PlantWatcher : MonoBehaviour, IMeshAnimatorDelegate {
	public TargetTrackingFace Face {
		get {
			m_Face = m_Face ?? GetComponentInChildren<TargetTrackingFace>();
			return m_Face;
		}
	}
	
	public float GoodbyeTimestamp {
		get; set;
	}
	
	public PlantWatcher Friend {
		get {
			// The friend is the first other watcher found. If none exists, the search is repeated
			// on each access and null is returned.
			if( !m_Friend ) {
				foreach( PlantWatcher watcher in FindObjectsOfType<PlantWatcher>() ) {
					if( watcher != this ) {
						m_Friend = watcher;
						break;
					}
				}
			}
			return m_Friend;
		}
	}
	
	public bool IsGuest {
		get {
			// Guest or host is decided only by the parent object's name.
			return Transform.parent.name == "Guests";
		}
	}
	
	public bool IsHost {
		get {
			return IsGuest == false;
		}
	}
	
	public MeshSet MeshSet {
		get {
			m_MeshSet = m_MeshSet ?? GetComponentInChildren<MeshSet>();
			return m_MeshSet;
		}
	}
	
	public MeshAnimator Animator {
		get {
			return MeshSet.ActiveElement.Animator;
		}
	}
	
	public Plant Plant {
		get; set;
	}
	
	public States State {
		get {
			return m_State;
		}
		set {
			ActivateState( value, false );
		}
	}
	
	public Transform Transform {
		get {
			m_Transform = m_Transform ?? GetComponent<Transform>();
			return m_Transform;
		}
	}
	
	/// <summary>
	/// The spray collider is used only during SprayIn and Spray; every other state uses the default
	/// collider.
	/// </summary>
	public CircleCollider2D CurrentCollider {
		get {
			switch( State ) {
				case States.SprayIn:
				case States.Spray:
					return SprayCollider;
				default:
					return DefaultCollider;
			}
		}
	}
	
	public Transform DefaultColliderTransform {
		get {
			m_DefaultColliderTransform = m_DefaultColliderTransform ?? DefaultCollider.GetComponent<Transform>();
			return m_DefaultColliderTransform;
		}
	}
	
	public CircleCollider2D DefaultCollider {
		get {
			if( !m_DefaultCollider ) {
				m_DefaultCollider = Transform.Find( "Colliders/Default" ).GetComponent<CircleCollider2D>();
				// The attached PlantWatcherReference lets code that only has the collider get back
				// to this watcher. It is added once, when the collider is first looked up.
				m_DefaultCollider.gameObject.AddComponent<PlantWatcherReference>().PlantWatcher = this;
			}
			return m_DefaultCollider;
		}
	}
	
	public CircleCollider2D SprayCollider {
		get {
			if( !m_SprayCollider ) {
				m_SprayCollider = Transform.Find( "Colliders/Spray" ).GetComponent<CircleCollider2D>();
				m_SprayCollider.gameObject.AddComponent<PlantWatcherReference>().PlantWatcher = this;
			}
			return m_SprayCollider;
		}
	}
	
	public PlantWaterCan WaterCan {
		get {
			m_WaterCan = m_WaterCan ?? FindObjectOfType<PlantWaterCan>();
			return m_WaterCan;
		}
	}
	
	public SoundSet SoundSet {
		get {
			m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>();
			return m_SoundSet;
		}
	}
	
	public void ReactToPlant( Plant plant ) {
		// A grown plant makes the watcher say "ooh" and enables goodbye. Otherwise the watcher
		// stores the plant and restarts its 90-frame look budget.
		if( plant.State == Plant.States.Large ) {
			State = States.Ooh;
			PlantHasGrown = true;
		} else {
			PlantLookFrameCount = 0;
			Plant = plant;
		}
	}
	
	public void ReactToWaterDrop( WaterDrop drop ) {
		FramesSinceLastSprayed = 0;
		// Each drop restarts the spray-out countdown. The watcher enters SprayIn unless it is
		// already spraying or in Ooh.
		State = ShouldPlaySprayIn ? States.SprayIn : State;
	}
	
	private void Start() {
		// Forced because m_State defaults to Idle, and an unforced call would skip activating the
		// mesh.
		DefaultCollider.enabled = true;
		ActivateState( States.Idle, true );
	}
	
	private void Update() {
		UpdateLookTarget();
		UpdateSpray();
		UpdateGiggles();
		UpdateGoodbye();
	}
	
	// Delegate
	
	public void OnMeshAnimatorFrame( MeshAnimator animator ) {
		PlayMeshAudio( animator );
	}
	
	public void OnMeshAnimatorPlay( MeshAnimator animator ) { }
	
	public void OnMeshAnimatorStop( MeshAnimator animator ) {
		// When an in animation stops, its loop state starts, and out animations return to Idle.
		// Idle, Look and Spray are not listed, so their animations stopping changes nothing; Spray
		// is left through UpdateSpray instead.
		switch( State ) {
			case States.LookIn: State = States.Look; break;
			case States.LookOut:
			case States.Ooh: State = States.Idle; break;
			case States.SprayIn: State = States.Spray; break;
			case States.SprayOut: OnSprayOutComplete(); break;
			case States.GoodbyeIn: State = States.Goodbye; break;
			case States.Goodbye: OnGoodbyeComplete(); break;
		}
	}
	
	// Implementation
	
	public enum States {
		Idle,
		LookIn,
		Look,
		LookOut,
		SprayIn,
		Spray,
		SprayOut,
		Ooh,
		GoodbyeIn,
		Goodbye
	}
	
	private TargetTrackingFace m_Face;
	private PlantWatcher m_Friend;
	private MeshSet m_MeshSet;
	private Transform m_Transform;
	private States m_State;
	private Transform m_DefaultColliderTransform;
	private CircleCollider2D m_DefaultCollider;
	private CircleCollider2D m_SprayCollider;
	private PlantWaterCan m_WaterCan;
	private SoundSet m_SoundSet;
	public int OohStartFrame;
	
	private void PlayMeshAudio( MeshAnimator animator ) {
		AudioClip[] audio = null;
		if( animator.Animation != null && animator.Animation.Audio != null ) {
			audio = animator.Animation.Audio.GetAudioClips( animator.CurrentIndex );
		}
		if( audio != null ) {
			foreach( AudioClip clip in audio ) {
				SagoAudio.AudioManager.Instance.Play( clip, transform );
			}
		}
	}
	
	// Giggles
	
	private void UpdateGiggles() {
		if( State == States.SprayIn || State == States.Spray ) {
			// While sprayed, one giggle plays every 3 seconds. Entering SprayIn plays one right
			// away and resets the timer.
			if( Time.time - GiggleTimestamp > GiggleInterval ) {
				PlayRandomGiggle();
			}
		}
	}
	
	private void PlayRandomGiggle() {
		// The integer Random.Range excludes 6, so keys run from "Giggle1" to "Giggle5".
		PlaySound( "Giggle" + Random.Range( 1, 6 ) );
		GiggleTimestamp = Time.time;
	}
	
	private float GiggleTimestamp {
		get; set;
	}
	
	private float GiggleInterval {
		get {
			return 3;
		}
	}
	
	// Audio
	
	private void PlaySound( string key ) {
		// Sounds are skipped when the watcher has no SoundSet.
		if( SoundSet ) {
			SoundSet.Play( key );
		}
	}
	private void PlaySound( string key, float delay ) {
		if( SoundSet ) {
			SoundSet.PlayDelayed( key, delay );
		}
	}
	
	// State
	
	private void OnActivateState( States state ) {
		// The spray collider is active only while spraying. During that time the default collider
		// is scaled up by 1.25; otherwise it stays at scale 1.
		SprayCollider.gameObject.SetActive( CurrentCollider == SprayCollider );
		DefaultColliderTransform.localScale = ( CurrentCollider == DefaultCollider ? 1 : 1.25f ) * Vector3.one;
		// Face tracking runs only in Look.
		Face.Enabled = state == States.Look;
		if( GoodbyeEnabled ) {
			// GoodbyeEnabled requires Idle, so this runs when the watcher returns to Idle. It also
			// stamps the friend, so both countdowns start together: the guest waits 2 seconds and
			// the host 2.5, so the guest leaves first.
			Friend.GoodbyeTimestamp = GoodbyeTimestamp = Time.time;
		}
		if( state == States.SprayIn ) {
			PlayRandomGiggle();
		}
		if( state == States.Ooh ) {
			// Ooh starts at OohStartFrame rather than at the frame 0 the activate block just
			// played.
			Animator.Jump( OohStartFrame );
			Animator.Play();
		}
	}
	
	private void ActivateState( States state, bool force ) {
		if( State != state || force ) {
			MeshSet.Block activateBlock = (element) => {
				element.Renderer.gameObject.SetActive( true );
				element.Animator.Delegate = this;
				// Every newly activated element restarts its animation from frame 0.
				element.Animator.Play(0);
			};
			
			MeshSet.Block deactivateBlock = (element) => {
				element.Renderer.gameObject.SetActive( false );
			};
			
			MeshSet.Activate( state.ToString(), activateBlock, deactivateBlock );
			m_State = state;
			OnActivateState( state );
		}
	}
	
	// Goodbye
	
	private void UpdateGoodbye() {
		// Entering GoodbyeIn leaves Idle, which makes GoodbyeEnabled false, so the switch happens
		// only once.
		if( GoodbyeEnabled && Time.time - GoodbyeTimestamp > GoodbyeDelay ) {
			State = States.GoodbyeIn;
		}
	}
	
	private void OnGoodbyeComplete() {
		// Only the host ends the scene; a guest just stops after its goodbye animation.
		if( IsHost ) {
			WaterCan.TouchArea.enabled = false;
			HomeButtonFriends.Action();
		}
	}

	private bool GoodbyeEnabled {
		get {
			// Goodbye needs a grown plant, this watcher in Idle, and the friend either idle or
			// already saying goodbye.
			return PlantHasGrown && State == States.Idle && ( Friend.State == States.Idle || Friend.State == States.GoodbyeIn || Friend.State == States.Goodbye );
		}
	}
	
	private float GoodbyeDelay {
		get {
			return IsGuest ? 2 : 2.5f;
		}
	}
	
	private bool PlantHasGrown {
		get; set;
	}
	
	private Friends.Buttons.HomeButtonFriends HomeButtonFriends {
		get {
			// Searched again on every access; nothing is cached.
			return FindObjectOfType<Friends.Buttons.HomeButtonFriends>();
		}
	}
	
	// Spray
	
	private void UpdateSpray() {
		// Counts frames since the last drop. For example, with no new drop, the 11th frame after
		// one exceeds the limit of 10 and spraying ends.
		++FramesSinceLastSprayed;
		if( ShouldPlaySprayOut ) {
			State = States.SprayOut;
		}
	}
	
	private void OnSprayOutComplete() {
		// If the can is still held, the watcher goes straight back to Look; otherwise it looks
		// away.
		State = WaterCan.IsGrabbed ? States.Look : States.LookOut;
	}
	
	private bool ShouldPlaySprayIn {
		get {
			switch( State ) {
				case States.SprayIn:
				case States.Spray:
				case States.Ooh:
					return false;
				default:
					return true;
			}
		}
	}
	
	private bool ShouldPlaySprayOut {
		get {
			return State == States.Spray && FramesSinceLastSprayed > FramesBeforeSprayOut;
		}
	}
	
	private int FramesSinceLastSprayed {
		get; set;
	}
	
	private int FramesBeforeSprayOut {
		get {
			return 10;
		}
	}
	
	// Look
	
	private void UpdateLookTarget() {
		switch( State ) {
			case States.Ooh:
				break;
			default:
				UpdateLookAtPlant();
				UpdateLookAtWaterCan();
				break;
		}
	}
	
	private void UpdateLookAtPlant() {
		// While being sprayed, the watcher forgets the plant, so plant reactions are ignored
		// during SprayIn and Spray.
		Plant = ( State == States.SprayIn || State == States.Spray ) == false ? Plant : null;
		
		if( !Plant ) {
			return;
		}
		
		if( State == States.Look ) {
			// The counter is incremented before the check, so frames 1 to 89 keep the plant as
			// target and frame 90 drops it. If the can is still grabbed, the state stays Look, and
			// UpdateLookAtWaterCan retargets the can in the same frame.
			if( ++PlantLookFrameCount < PlantLookFrameLimit ) {
				Face.Target = Plant.Transform;
				return;
			}
			
			Plant = null;
			State = WaterCan.IsGrabbed == false ? States.LookOut : State;
			return;
		}
		
		// Before reaching Look, the watcher targets the plant and starts LookIn if the current
		// state allows it.
		Face.Target = Plant.Transform;
		State = ShouldPlayLookIn ? States.LookIn : State;
	}
	
	private void UpdateLookAtWaterCan() {
		// A remembered plant takes priority over the can.
		if( Plant ) {
			return;
		}
		if( WaterCan.IsGrabbed ) {
			Face.Target = WaterCan.Transform;
			State = ShouldPlayLookIn ? States.LookIn : State;
			return;
		}

		// A released can that is still in the air keeps the current target. Only once it is down
		// to the floor does the watcher look away, and only from LookIn or Look.
		if( WaterCan.IsAboveFloor == false ) {
			Face.Target = null;
			State = ShouldPlayLookOut ? States.LookOut : State;
		}
	}
	
	private int PlantLookFrameCount {
		get; set;
	}
	
	private int PlantLookFrameLimit {
		get {
			return 90;
		}
	}
	
	private bool ShouldPlayLookIn {
		get {
			// LookIn never interrupts an existing look or any spray state.
			switch( State ) {
				case States.LookIn:
				case States.Look:
				case States.SprayIn:
				case States.Spray:
				case States.SprayOut:
					return false;
				default:
					return true;
			}
		}
	}
	
	private bool ShouldPlayLookOut {
		get {
			return State == States.LookIn || State == States.Look;
		}
	}
}
