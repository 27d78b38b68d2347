/*
 * Counts water hits and grows the plant in steps, swapping the visible mesh between the Small,
 * Medium and Large states. Water is called once per drop: exact hit counts of 20, 60 and 100
 * replay the current animation, change state where needed and, after a short delay, tell every
 * PlantWatcher in the scene to react. The plant sets itself as delegate of each mesh animator it
 * activates, so frame callbacks play per-frame audio and stop callbacks loop the Large animation.
 * The sparkle effect is shown only in Large.
 */
using UnityEngine;
using System.Collections;
using SagoEngine;

public class Plant : MonoBehaviour, IMeshAnimatorDelegate {
	public BoxCollider2D Collider {
		get {
			// Looked up on first access and kept in the field for later calls.
			m_Collider = m_Collider ?? GetComponent<BoxCollider2D>();
			return m_Collider;
		}
	}
	
	public int HitCount {
		get; private set;
	}
	
	public int LoopFrame;
	
	public MeshSet MeshSet {
		get {
			m_MeshSet = m_MeshSet ?? GetComponentInChildren<MeshSet>();
			return m_MeshSet;
		}
	}
	
	public MeshAnimator Animator {
		get {
			// Follows whichever mesh element is active, so the result changes after each state
			// switch.
			return MeshSet.ActiveElement.Animator;
		}
	}
	
	public SoundSet SoundSet {
		get {
			m_SoundSet = m_SoundSet ?? GetComponentInChildren<SoundSet>();
			return m_SoundSet;
		}
	}
	
	public MeshAnimator Sparkle {
		get {
			m_Sparkle = m_Sparkle ?? Transform.Find("Sparkle").GetComponent<MeshAnimator>();
			return m_Sparkle;
		}
	}
	
	public States State {
		get {
			return m_State;
		}
		set {
			// Goes through ActivateState without force, so assigning the state the plant already
			// has does nothing.
			ActivateState( value, false );
		}
	}
	
	public Transform Transform {
		get {
			m_Transform = m_Transform ?? GetComponent<Transform>();
			return m_Transform;
		}
	}
	
	public PlantWatcher[] Watchers {
		get {
			// Searched once and cached, so watchers created after the first access are never
			// notified.
			m_Watchers = m_Watchers ?? FindObjectsOfType<PlantWatcher>();
			return m_Watchers;
		}
	}
	
	public void Water (PlantWaterDrop drop) {
		// HitCount is incremented before the switch, so the 20th, 60th and 100th drops are the
		// ones that act; every other hit only counts. At 20 the plant stays Small and only replays
		// its animation.
		switch( ++HitCount ) {
			case 20:
				Animator.Play();
				AttentionWatchers();
				break;
			case 60:
				State = States.Medium;
				Animator.Play();
				AttentionWatchers();
				break;
			case 100:
				State = States.Large;
				Animator.Play();
				AttentionWatchers();
				break;
		}
	}
	
	private BoxCollider2D m_Collider;
	private MeshSet m_MeshSet;
	private SoundSet m_SoundSet;
	private MeshAnimator m_Sparkle;
	private States m_State;
	private Transform m_Transform;
	private PlantWatcher[] m_Watchers;
	
	private void OnEnable() {
		// Forced because m_State already defaults to Small, and an unforced call would skip
		// activating the mesh.
		ActivateState( States.Small, true );
	}
	
	// Delegate
	
	public void OnMeshAnimatorFrame( MeshAnimator animator ) {
		PlayMeshAudio( animator );
	}
	
	public void OnMeshAnimatorPlay( MeshAnimator animator ) { }
	
	public void OnMeshAnimatorStop( MeshAnimator animator ) {
		if( State == States.Large ) {
			// Once Large, each finished playback restarts at LoopFrame, so the grown plant keeps
			// animating.
			Animator.Play( LoopFrame );
		}
	}
	
	// Implementation
	
	private void PlayMeshAudio( MeshAnimator animator ) {
		AudioClip[] audio = null;
		if( animator.Animation != null && animator.Animation.Audio != null ) {
			// Fetches the clips attached to the frame that is currently showing.
			audio = animator.Animation.Audio.GetAudioClips( animator.CurrentIndex );
		}
		if( audio != null ) {
			foreach( AudioClip clip in audio ) {
				SagoAudio.AudioManager.Instance.Play( clip, transform );
			}
		}
	}
	
	private void ActivateState( States state, bool force ) {
		if( State != state || force ) {
			MeshSet.Block activateBlock = (element) => {
				element.Renderer.gameObject.SetActive( true );
				// Making this plant the delegate routes that element's frame and stop callbacks
				// back to it.
				element.Animator.Delegate = this;
			};
			
			MeshSet.Block deactivateBlock = (element) => {
				element.Renderer.gameObject.SetActive( false );
			};
			
			// The mesh element is chosen by the enum name, e.g. States.Medium selects "Medium".
			MeshSet.Activate( state.ToString(), activateBlock, deactivateBlock );
			// Stored before OnActivateState runs, so that method and anything it calls see the new
			// state.
			m_State = state;
			OnActivateState( state );
		}
	}
	
	private void OnActivateState( States state ) {
		Sparkle.AutoPlay = true;
		Sparkle.gameObject.SetActive( state == States.Large );
		if( state == States.Large ) {
			SoundSet.Play( "Sparkle" );
		}
	}
	
	private void AttentionWatchers() {
		StartCoroutine( RunAttentionWatchers( 0.3f ) );
	}
	
	private IEnumerator RunAttentionWatchers( float delay ) {
		// Waits 0.3 seconds, then calls ReactToPlant on each watcher.
		yield return new WaitForSeconds( delay );
		foreach( PlantWatcher watcher in Watchers ) {
			watcher.ReactToPlant( this );
		}
	}
	
	public enum States {
		Small,
		Medium,
		Large
	}
}
