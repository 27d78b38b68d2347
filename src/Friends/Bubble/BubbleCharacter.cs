/*
 * Runs one bubble-scene character as a state machine. The action methods and bubble events assign
 * State, and the State setter records the start time and calls OnStateDidChange, which starts that
 * state's intro animation. Update then moves intro animations on to loops, counts puppet timeouts
 * and picks the next state when an animation completes. Animators are looked up by name,
 * preferring host- or guest-specific variants. The character is also the delegate of every child
 * mesh animator, and each frame it eases its local position between a default offset and a
 * high-five offset. IsGuest stays false until Start, so any lookup made in Awake resolves as the
 * host.
 */
using UnityEngine;
using SagoEngine;
using SagoDebug;

namespace Friends.Bubble
{
	/// <summary>
	/// Implements IMeshAnimatorDelegate so every child animator reports to this object, which
	/// forwards each callback to the sibling MeshAnimatorDelegate.
	/// </summary>
	public class BubbleCharacter : MonoBehaviour, IMeshAnimatorDelegate
	{
		/* Serialized Properties */
		
		[SerializeField]
		[Tooltip("The puppet's mouth. An object representing the location of the character's mouth")]
		protected GameObject m_Mouth;
		
		[SerializeField]
		[Tooltip("An object placed where the BlowHold mouth position is")]
		protected GameObject m_BlowPosition;
		
		/* Cached Components */
		
		[System.NonSerialized]
		protected Collider2D m_Collider;
		
		/// <summary>
		/// Cached lazily by the properties below with ??, which tests for a plain null reference
		/// rather than using Unity's destroyed-object comparison.
		/// </summary>
		[System.NonSerialized]
		protected MeshAnimatorDelegate m_MeshAnimatorDelegate;
		
		[System.NonSerialized]
		protected MeshSet m_MeshSet;
		
		[System.NonSerialized]
		protected Transform m_MouthTransform;
		
		[System.NonSerialized]
		protected Transform m_MouthBlowTransform;
		
		[System.NonSerialized]
		protected BubbleCharacterState m_State;
		
		[System.NonSerialized]
		protected Transform m_Transform;
		
		/* Properties */
		
		public Bounds Bounds
		{
			get 
			{
				/* 	A character's bounds can only be known from its child renderer components.
				 	Always re-calculate: the puppet state changes the character's animator, thus its bounds */
				
				Bounds bounds = new Bounds();
				// Tracks whether any renderer has been seen, so the first renderer's bounds
				// replace the default Bounds instead of being merged with a zero box at the
				// origin.
				bool first = false;
				
				foreach (Renderer r in GetComponentsInChildren<Renderer>())
				{
					if (!first)
					{
						bounds = r.bounds;
						first = true;
					}
					else
					{
						bounds.Encapsulate(r.bounds);
					}
				}
				
				// With no child renderers the result is a zero-size box centred on the character's
				// position, not on the world origin.
				if (!first)
				{
					bounds = new Bounds();
					bounds.center = GetComponent<Transform>().position;
				}
				
				return bounds;
			}
		}
		
		public Collider2D Collider
		{
			get
			{
				m_Collider = m_Collider ?? GetComponent<Collider2D>();
				return m_Collider;
			}
		}
		
		public MeshAnimator CelebrateAnimator
		{
			// Unlike the GetAnimator-based properties, this lookup has no host or guest variant
			// and never gets mirrored.
			get { return MeshSet.FindAnimator("Celebrate"); }
		}
		
		public MeshAnimator CurrentAnimator
		{
			// Null while the MeshSet has no active element, so comparisons against it fail until
			// an animation has been played.
			get { return MeshSet.ActiveElement != null ? MeshSet.ActiveElement.Animator : null; }
		}
		
		public BubbleCharacter.BubbleCharacterDelegate GoodbyeCompleteAction { get; set; }
		
		public MeshAnimator BlowInAnimator
		{
			get { return GetAnimator("BlowIn"); }
		}
		
		public MeshAnimator BlowHoldAnimator
		{
			get { return GetAnimator("BlowHold"); }
		}
		
		public MeshAnimator BlowOutAnimator
		{
			get { return GetAnimator("BlowOut"); }
		}
		
		public MeshAnimator GoodbyeInAnimator
		{
			get	{ return GetAnimator("GoodbyeIn"); }
		}
		
		public MeshAnimator GoodbyeLoopAnimator 
		{
			get { return GetAnimator("GoodbyeLoop"); }
		}
		
		public MeshAnimator HighFiveAnimator
		{
			get { return GetAnimator("HighFive"); }
		}
		
		public MeshAnimator HighFiveFxAnimator
		{
			get { return GetAnimator("HighFiveFx"); }
		}
		
		public MeshAnimator IdleAnimator
		{
			get { return MeshSet.FindAnimator("Idle"); }
		}
		
		public MeshAnimator IdleToPuppetAnimator
		{
			get { return MeshSet.FindAnimator("IdleToPuppet"); }
		}
		
		public MeshAnimator LaughAnimator
		{
			get { return MeshSet.FindAnimator("Laugh"); }
		}
		
		public MeshAnimator OohAnimator
		{
			get { return GetAnimator("Ooh"); }
		}
		
		public MeshAnimator PuppetAnimator
		{
			get { return MeshSet.FindAnimator("Puppet"); }
		}
		
		public MeshAnimator PuppetToIdleAnimator
		{
			get { return MeshSet.FindAnimator("PuppetToIdle"); }
		}
		
		public TargetTrackingFace Face { get; protected set; }
		
		public bool IsGuest { get; protected set; }
		
		public bool IsHost
		{
			get { return !IsGuest; }
		}
		
		public bool IsStatePuppet
		{
			get 
			{ 
				return State == BubbleCharacterState.Puppet
						|| State == BubbleCharacterState.PuppetWand
						|| State == BubbleCharacterState.PuppetOtherCharacter
						|| State == BubbleCharacterState.PuppetBubble;
			}
		}
		
		public bool IsBlowing
		{
			// True only in the hold phase, not while BlowIn or BlowOut is playing.
			get { return State == BubbleCharacterState.Blow && CurrentAnimator == BlowHoldAnimator; }
		}
		
		public MeshAnimatorDelegate MeshAnimatorDelegate
		{
			get
			{ 
				m_MeshAnimatorDelegate = m_MeshAnimatorDelegate ?? GetComponent<MeshAnimatorDelegate>();
				return m_MeshAnimatorDelegate;
			}
		}
		
		public MeshSet MeshSet
		{
			get 
			{
				m_MeshSet = m_MeshSet ?? GetComponentInChildren<MeshSet>();
				return m_MeshSet;
			}
		}
		
		public Transform MouthTransform
		{
			get
			{
				m_MouthTransform = m_MouthTransform ?? m_Mouth.GetComponent<Transform>();
				return m_MouthTransform;
			}
		}
		
		public Transform MouthBlowTransform
		{
			get
			{
				m_MouthBlowTransform = m_MouthBlowTransform ?? m_BlowPosition.GetComponent<Transform>();
				return m_MouthBlowTransform;
			}
		}
		
		public BubbleCharacter OtherHero
		{
			get { return IsGuest ? BubbleSceneController.Current.Host : BubbleSceneController.Current.Guest; }
		}
		
		public virtual BubbleCharacterState State
		{
			get { return m_State; }
			protected set
			{
				// Assigning the current state again does nothing, so calling Puppet() while
				// already puppeting does not restart the intro animation or reset the timeout.
				// StateStartTime is updated before OnStateDidChange runs, so handlers already see
				// the new elapsed time.
				BubbleCharacterState oldState = m_State;
				BubbleCharacterState newState = value;

				if (oldState != newState)
				{
					OnStateWillChange(oldState, newState);
					StateStartTime = Time.time;
					m_State = value;
					OnStateDidChange(oldState, newState);
				}
			}
		}
		
		public float StateElapsedTime
		{
			get { return Time.time - StateStartTime; }
		}
		
		public float StateStartTime { get; protected set; }
		
		/// <summary>
		/// TimeoutElapsed counts seconds spent without a visible face target and is compared
		/// against TimeoutDuration in Update's puppet branch.
		/// </summary>
		public float TimeoutElapsed { get; protected set; }
		
		public float TimeoutDuration { get; protected set; }
		
		public float IdleLookTimeout { get; protected set; }
		
		public virtual Transform Transform
		{
			get 
			{ 
				m_Transform = m_Transform ?? GetComponent<Transform>();
				return m_Transform;
			}
		}
		
		public BubbleWand Wand 
		{ 
			get { return BubbleSceneController.Current.Wand; } 
		}
		
		/* Actions */
		
		public void Blow()
		{
			State = BubbleCharacterState.Blow;
		}
		
		public void Celebrate()
		{
			// Celebrate, Laugh and Ooh are all ignored during Blow, so a bubble event cannot cut
			// off a blow in progress.
			if (State != BubbleCharacterState.Blow)
				State = BubbleCharacterState.Celebrate;
		}
		
		public void Goodbye()
		{
			State = BubbleCharacterState.Goodbye;
		}
		
		public void HighFive()
		{
			State = BubbleCharacterState.HighFive;
		}
		
		public void Idle()
		{
			State = BubbleCharacterState.Idle;
		}
		
		public void Laugh()
		{
			if (State != BubbleCharacterState.Blow)
				State = BubbleCharacterState.Laugh;
		}
		
		public void Ooh(Transform watchAfterOooh)
		{
			if (State != BubbleCharacterState.Blow)
			{
				// The target is set before the state so that, once OohAnimator completes, Update
				// can switch to PuppetBubble on that same transform.
				Face.Target = watchAfterOooh;
				State = BubbleCharacterState.Ooh;
			}			
		}
		
		public void Puppet()
		{
			State = BubbleCharacterState.Puppet;
		}
		
		public void Puppet(Component target)
		{
			// Uses Unity's bool conversion on the component, so a null or destroyed target clears
			// the face target.
			Face.Target = target ? target.GetComponent<Transform>() : null;
			State = BubbleCharacterState.Puppet;
		}
		
		public void PuppetBubble(Transform target)
		{
			Face.Target = target;
			State = BubbleCharacterState.PuppetBubble;
		}
		
		public void PuppetWand(Transform target)
		{
			Face.Target = target;
			State = BubbleCharacterState.PuppetWand;
		}
		
		public void PuppetOtherCharacter(Transform target)
		{
			Face.Target = target;
			State = BubbleCharacterState.PuppetOtherCharacter;
		}
		
		public void BubbleCreated(Bubble bubble)
		{
			// Only these three states react to a new bubble; busy states such as Laugh or Blow
			// ignore it.
			if (State == BubbleCharacterState.Idle || State == BubbleCharacterState.PuppetWand || State == BubbleCharacterState.PuppetBubble)
				PuppetBubble(bubble.Transform);
		}
		
		public void BubbleBlown(BubbleCharacter blower, Bubble bubble)
		{
			// The blower plays BlowOut without changing state, so it stays in Blow. Update's Blow
			// case then moves it to PuppetBubble, because the face is now targeting the bubble.
			if (blower == this)
			{
				Face.Target = bubble.Transform;
				MeshSet.Play(BlowOutAnimator.name);
			}
			else
			{
				Ooh(bubble.Transform);
			}
		}
		
		public void BubblePopped(Bubble bubble)
		{
			// Celebrates only if this character was puppeting and looking at the bubble that
			// popped. Every other case laughs, and both calls are still ignored during Blow.
			if (IsStatePuppet && Face.Target == bubble.Transform)
				Celebrate();
			else
				Laugh();
		}
		
		public bool HitTest(Vector2 point)
		{
			Bounds bounds = Collider.bounds;
			// Sets the box centre's z to 0 so the Vector2 point, which converts with z = 0, is
			// tested in the plane regardless of the collider's depth.
			bounds.center = (Vector2)bounds.center;
			return bounds.Contains(point);
		}
		
		public virtual void OnMeshAnimatorPlay(MeshAnimator animator)
		{
			MeshAnimatorDelegate.OnMeshAnimatorPlay(animator);
		}
		
		public virtual void OnMeshAnimatorFrame(MeshAnimator animator)
		{
			MeshAnimatorDelegate.OnMeshAnimatorFrame(animator);
			
			// Frame 11 of the high five starts the effect. The check requires IsHost, so only the
			// host's callback starts it, and the renderer is enabled before Play.
			if (IsHost && animator == HighFiveAnimator && animator.CurrentIndex == 11 && HighFiveFxAnimator != null)
			{
				HighFiveFxAnimator.GetComponent<Renderer>().enabled = true;
				HighFiveFxAnimator.Play();
			}
		}
		
		public virtual void OnMeshAnimatorStop(MeshAnimator animator)
		{
			MeshAnimatorDelegate.OnMeshAnimatorStop(animator);
		}
		
		protected virtual void Awake()
		{
			// Animators get their delegate and Face is found before the first state change,
			// because OnStateDidChange uses Face and plays animations. InitOffset stores
			// localPosition before any Update moves it.
			InitAnimators();
			
			InitFace();
			InitOffset();
			InitTimeout();

			State = BubbleCharacterState.Idle;
		}
		
		protected virtual void Start() 
		{
			// The host or guest role comes from the nearest ActivateChildByHeroName in the
			// parents.
			IsGuest = GetComponentInParent<ActivateChildByHeroName>().HeroType == ActivateChildByHeroName.HeroTypes.Guest;
			DevUI.AddDebugOnGUI(IsGuest ? "Guest" : "Host", this, DebugOnGUI);
		}
		
		protected virtual void Update() 
		{
			switch (State)
			{
			case BubbleCharacterState.Celebrate:
				if (CelebrateAnimator.IsComplete)
				{
					FindBubbleToWatchOrIdle();
				}
				break;
				
			case BubbleCharacterState.Goodbye:
				// Once GoodbyeIn completes the loop starts and CurrentAnimator changes, so
				// GoodbyeCompleteAction fires once per goodbye.
				if (GoodbyeInAnimator == CurrentAnimator && GoodbyeInAnimator.IsComplete)
				{
					MeshSet.Play(GoodbyeLoopAnimator.name);
					
					if (GoodbyeCompleteAction != null)
						GoodbyeCompleteAction(this);
				}
				break;
				
			case BubbleCharacterState.HighFive:
				if (HighFiveAnimator.IsComplete)
				{
					Idle();
				}
				break;
				
			case BubbleCharacterState.Idle:
				// The Idle state may begin with a transition animation (PuppetToIdle or BlowOut),
				// and the idle loop starts only when that finishes.
				if (CurrentAnimator == PuppetToIdleAnimator && PuppetToIdleAnimator.IsComplete)
				{
					MeshSet.Play(IdleAnimator.name);
				}
				else if (CurrentAnimator == BlowOutAnimator && BlowOutAnimator.IsComplete)
				{
					MeshSet.Play(IdleAnimator.name);
				}
				
				// After more than 5 seconds idle with no active bubbles the character looks at the
				// wand. StateElapsedTime resets on every state change, so each new Idle period
				// waits the full 5 seconds.
				if (StateElapsedTime > 5.0f && Wand.ActiveBubbles.Count == 0)
				{
					PuppetWand(Wand.LoopCenter);
				}
				break;
				
			case BubbleCharacterState.Laugh:
				if (LaughAnimator.IsComplete)
				{
					FindBubbleToWatchOrIdle();
				}
				break;
				
			case BubbleCharacterState.Ooh:
				if (OohAnimator.IsComplete)
				{
					if (Face.IsTargeting)
					{
						PuppetBubble(Face.Target);
					}
					else
					{
						FindBubbleToWatchOrIdle();
					}
				}
				break;
				
			case BubbleCharacterState.Puppet:
			case BubbleCharacterState.PuppetWand:
			case BubbleCharacterState.PuppetOtherCharacter:
			case BubbleCharacterState.PuppetBubble:
				// The face is enabled only after IdleToPuppet completes. While that intro is still
				// playing, the later branches still run, so the timeout can already count.
				if (IdleToPuppetAnimator == CurrentAnimator && IdleToPuppetAnimator.IsComplete)
				{
					Face.Enabled = true;
					MeshSet.Play(PuppetAnimator.name);
					TimeoutElapsed = 0;
				}
				else if (Face.IsTargeting && Face.Target.gameObject.activeInHierarchy)
				{
					// A target that is still active in the hierarchy keeps the timeout at 0, so
					// the character can watch it forever.
					TimeoutElapsed = 0;
				}
              	else if (TimeoutElapsed < TimeoutDuration)
				{
					TimeoutElapsed += Time.deltaTime;
					
					// In PuppetBubble without a visible target it searches again each frame.
					// Finding a bubble keeps the state and only retargets the face; finding none
					// goes straight to Idle.
					if (State == BubbleCharacterState.PuppetBubble)
						FindBubbleToWatchOrIdle();
				}
				else
				{
					Idle();
				}
				break;
				
			case BubbleCharacterState.Blow:
				// BlowHold has no exit here; it holds until BubbleBlown plays BlowOut.
				if (BlowInAnimator == CurrentAnimator && BlowInAnimator.IsComplete)
				{
					MeshSet.Play(BlowHoldAnimator.name);
				}
				else if (BlowOutAnimator == CurrentAnimator && BlowOutAnimator.IsComplete)
				{
					if (Face.IsTargeting)
					{
						State = BubbleCharacterState.PuppetBubble;
					}
					else
					{
						State = BubbleCharacterState.Idle;
					}
				}
				break;
			}
			
			// Outside HighFive the target is DefaultOffset, so the position stays at the offset
			// recorded in Awake. During HighFive the envelope eases it toward HighFiveOffset and
			// back.
			Transform.localPosition = SagoEasing.Cubic.EaseInOut(DefaultOffset, GetOffsetTarget(State), GetOffsetEnvelope(State));
		}
		
		protected Vector3 DefaultOffset { get; set; }
		
		protected Vector3 HighFiveOffset { get; set; }
		
		/* Response */
		
		protected void OnStateWillChange(BubbleCharacterState oldState, BubbleCharacterState newState) {}

        protected void OnStateDidChange(BubbleCharacterState oldState, BubbleCharacterState newState)
		{
            switch (newState)
            {
			case BubbleCharacterState.Celebrate:
				Face.Enabled = false;
				MeshSet.Play(CelebrateAnimator.name);
				break;
				
			case BubbleCharacterState.Goodbye:
				Face.Enabled = false;
				MeshSet.Play(GoodbyeInAnimator.name);
				break;
				
			case BubbleCharacterState.HighFive:
				Face.Enabled = false;
				MeshSet.Play(HighFiveAnimator.name);
				break;
				
			// Picks the transition from the animation being left: PuppetToIdle after the puppet
			// loop, BlowOut after a held blow, otherwise the idle loop directly.
			case BubbleCharacterState.Idle:
				Face.Enabled = false;
                if (CurrentAnimator == PuppetAnimator)
                {
					MeshSet.Play(PuppetToIdleAnimator.name);
                }
				else if (CurrentAnimator == BlowHoldAnimator)
				{
					MeshSet.Play(BlowOutAnimator.name);
				}
				else
				{
					MeshSet.Play(IdleAnimator.name);
				}
				break;
				
			case BubbleCharacterState.Laugh:
				Face.Enabled = false;
				MeshSet.Play(LaughAnimator.name);
				break;
				
			case BubbleCharacterState.Ooh:
				Face.Enabled = false;
				MeshSet.Play(OohAnimator.name);
				break;
				
			case BubbleCharacterState.Puppet:
			case BubbleCharacterState.PuppetWand:
			case BubbleCharacterState.PuppetOtherCharacter:
			case BubbleCharacterState.PuppetBubble:
				// Resets the timeout and keeps the face off until Update sees IdleToPuppet
				// complete.
				TimeoutElapsed = 0.0f;
				Face.Enabled = false;
				MeshSet.Play(IdleToPuppetAnimator.name);
				break;
				
			case BubbleCharacterState.Blow:
				Face.Enabled = false;
				MeshSet.Play(BlowInAnimator.name);
				break;
				
			// Reached for Unknown, which has no animation.
			default:
				Face.Enabled = false;
				MeshSet.Stop("None");
				break;
            }
		}
		
		protected void FindBubbleToWatchOrIdle()
		{
			Bubble bubbleToWatch = null;
			
			if (Wand.ActiveBubbles.Count > 0)
			{
				// Starting below any possible weight means the first free bubble is always chosen
				// over none.
				float maxWeight = -1;
				Vector2 mouthPosition = MouthTransform.position;
				
				foreach (Bubble bubble in Wand.ActiveBubbles)
				{
					if (!bubble.IsFree)
						continue;
				
					// The weight is radius squared over distance, so size counts more than
					// nearness. Example: r = 1 at distance 2 gives 0.5, while r = 2 at distance 4
					// gives 1, and the larger, farther bubble wins.
					float weight = bubble.TargetRadius * bubble.TargetRadius / (((Vector2)bubble.Transform.position - mouthPosition).magnitude);

					if (weight > maxWeight)
					{
						maxWeight = weight;
						bubbleToWatch = bubble;
					}
				}
			}
			
			if (bubbleToWatch)
			{
				PuppetBubble(bubbleToWatch.Transform);
			}
			else
			{
				Idle();
			}
		}
		
		/// <summary>
		/// Reads the current State: HighFiveOffset during a high five, DefaultOffset otherwise.
		/// </summary>
		protected Vector3 GetOffsetTarget(BubbleCharacterState state)
		{
			if (State == BubbleCharacterState.HighFive)
				return HighFiveOffset;
				
			return DefaultOffset;
		}
		
		/// <summary>
		/// Builds a trapezoid over the high-five animation's progress: it rises from frame 0 to 8,
		/// holds, and falls from frame 16 to 19. Example with LastIndex 19: p1 ≈ 0.421, p2 ≈ 0.842,
		/// p3 = 1. Progress 0.2 gives about 0.475, 0.5 gives 1, and 0.9 gives about 0.63.
		/// </summary>
		protected float GetOffsetEnvelope(BubbleCharacterState state)
		{
			float weight = 1;
			
			if (State == BubbleCharacterState.HighFive)
			{
				int last = HighFiveAnimator.LastIndex;
				float progress = HighFiveAnimator.Progress;
				
				float p0 = Mathf.Clamp((float)0 / last, 0, 1);
				// The clamps keep the frame fractions within 0 to 1 when the animation has fewer
				// than 19 frames.
				float p1 = Mathf.Clamp((float)8 / last, 0, 1);
				float p2 = Mathf.Clamp((float)16 / last, 0, 1);
				float p3 = Mathf.Clamp((float)19 / last, 0, 1);
				
				if (progress < p1)
				{
					weight = (progress - p0) / (p1 - p0);
				}
				
				if (progress > p2)
				{
					weight = 1 - (progress - p2) / (p3 - p2);
				}
			}
			
			return Mathf.Clamp(weight, 0, 1);
		}
		
		protected MeshAnimator GetAnimator(string name)
		{
			// First tries "<name>Host" or "<name>Guest" by role, then falls back to the shared
			// name.
			if (IsHost)
			{
				MeshAnimator host = MeshSet.FindAnimator(name + "Host");
				
				if (host != null)
					return host;
			}
			else
			{
				MeshAnimator guest = MeshSet.FindAnimator(name + "Guest");
				
				if (guest != null)
					return guest;
			}
			
			MeshAnimator animator = MeshSet.FindAnimator(name);

			// A host using the shared animator gets it mirrored by a 180° Y rotation. This is
			// reapplied on every lookup.
			if (IsHost && animator != null)
				animator.GetComponent<Transform>().localEulerAngles = new Vector3(0, 180, 0);
				
			return animator;
		}
		
		protected void InitAnimators()
		{
			// Passing true includes inactive children, so animators that are not yet shown still
			// report to this delegate.
			foreach (MeshAnimator animator in GetComponentsInChildren<MeshAnimator>(true))
			{
				animator.Delegate = this;
			}
		}
		
		protected void InitFace()
		{
			Face = GetComponentInChildren<TargetTrackingFace>();
			Face.Enabled = false;
		}

		protected void InitOffset()
		{
			DefaultOffset = Transform.localPosition;
			// This is an absolute local position eased toward, not an amount added to
			// DefaultOffset.
			HighFiveOffset = Vector3.up * 0.35f;
		}

		protected void InitTimeout()
		{
			// Measured in seconds, since Update adds Time.deltaTime to TimeoutElapsed.
			TimeoutDuration = 2;
		}
		
		protected void DebugOnGUI()
		{
			Camera camera = BubbleSceneController.Current.Camera;
			Vector2 screenPosition = camera.WorldToScreenPoint(MouthTransform.position);
			
			// Flips y because screen coordinates start at the bottom while GUI coordinates start
			// at the top. The 200 × 50 box is centred horizontally 50 pixels below the mouth.
			screenPosition.y = Screen.height - screenPosition.y;
			
			Rect rect = new Rect(screenPosition.x - 100, screenPosition.y + 50, 200, 50);
			GUILayout.BeginArea(rect, GUI.skin.box);
			GUILayout.Label(State.ToString());
			
			if (Face.IsTargeting)
			{
				GUILayout.Label(string.Format("{0} {1}", Face.Target.name, Face.Target.gameObject.activeInHierarchy));
			}
			else
			{
				GUILayout.Label("No target");
			}
			
			GUILayout.EndArea();
		}
		
		/* Public Classes */
		
		public enum BubbleCharacterState
		{
			/// <summary>
			/// The default value of m_State, so the assignment to Idle in Awake counts as a change
			/// and runs OnStateDidChange.
			/// </summary>
			Unknown,
			Celebrate,
			Goodbye,
			HighFive,
			Idle,
			Laugh,
			Ooh,
			Puppet,
			PuppetWand,
			PuppetOtherCharacter,
			PuppetBubble,
			Blow
		}
		
		/// <summary>
		/// Signature of GoodbyeCompleteAction, which receives the character that finished its
		/// goodbye intro.
		/// </summary>
		public delegate void BubbleCharacterDelegate(BubbleCharacter sender);
	}
}
