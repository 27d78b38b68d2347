/*
 * Moves the player's hero along x toward targetX, applies a per-frame gravity down to the height
 * it started at, and passes the resulting frame-to-frame x movement to
 * WalkingCharacterAnimatorController as walkingSpeed. A touch that begins while the hero is
 * visible, grounded and accepting input starts following, and Update then retargets toward the
 * pointer while it is held. Other scripts drive it through SetTargetX, GetReadyToEnterHouse,
 * GetOnBalloonTarget and BecomeHero. LateUpdate runs a small state machine for walking to a house,
 * walking to a balloon, jumping, and floating away until the hero hides. The most recently awoken
 * instance is exposed as Current.
 */
using UnityEngine;
using SagoTouch;

public class WalkingHeroBehaviour : MonoBehaviour, ISingleTouchObserver
{
	/// <summary>
	/// These stages are stepped through in LateUpdate, where normal and wait_for_respawn do nothing
	/// and excited waits for outside code.
	/// </summary>
	private enum HeroState
	{
		normal,
		walking_next_to_house,
		excited,
		walking_to_balloon,
		prep_jump,
		jumping,
		float_away,
		wait_for_respawn,
	}
	
	[SerializeField]
	private GameObject spriteGO;
	
	private WalkingCharacterAnimatorController animator;
	
	private float lastFrameX;
	private float targetX;
	/// <summary>
	/// Ground height recorded in Start. Any y above it counts as airborne for gravity, touch
	/// handling and IsAboveGround.
	/// </summary>
	private float startY;
	/// <summary>
	/// Set during scripted walks. It blocks pointer following and makes LateUpdate chase targetX
	/// directly; it is cleared again when the float-away ends.
	/// </summary>
	public bool ignoreInput;
	private HeroState currentState;
	private Transform getOnBalloonTarget;
	
	private Transform m_Transform;
	
	private string _heroName = "harvey";
	
	private Vector3 velocity = Vector3.zero;
	
	/// <summary>
	/// -1000 means no touch is being followed. Update restores it whenever no touch or mouse button
	/// is down.
	/// </summary>
	private int followTouchID = -1000;
	
	public int Direction
	{
		get
		{
			return animator ? animator.Direction : 0;
		}
	}
	
    public bool IsAboveGround 
    {
        // True while the sprite is hidden or the hero is above its starting height.
        get { return spriteGO.GetComponent<Renderer>().enabled == false || this.Transform.position.y > this.startY; }
    }

    public Transform Transform 
    {
        get {
			this.m_Transform = this.m_Transform ?? this.GetComponent<Transform>();
			return this.m_Transform;
		}
    }

    public static WalkingHeroBehaviour Current { get; protected set; }

	private void Awake()
	{
		// A later-awoken instance replaces Current, and OnDestroy clears it only if it still
		// points here.
		Current = this;
	}

	// Use this for initialization
	private void Start () 
	{
		startY = Transform.position.y;
		lastFrameX = Transform.position.x;
		animator = GetComponentInChildren<WalkingCharacterAnimatorController>();
		
		TouchDispatcher.Instance.Add(this, 10, true);
	}
	
	private void OnDisable()
	{
		TouchDispatcher.Instance.Remove(this);
	}
	
	private void OnDestroy()
	{
		if (WalkingHeroBehaviour.Current == this)
		{
			WalkingHeroBehaviour.Current = null;
		}
	}
	
	/// <summary>
	/// The stored name is lowercased, but the sprite gets the name as passed. The animator is reset
	/// and marked falling so it sits in Fall until LateUpdate finds the hero grounded. lastFrameX
	/// is resynced so a prior teleport does not show up as walking speed, and yVel seeds the
	/// vertical velocity.
	/// </summary>
	public void BecomeHero(string heroname, float yVel = 0)
	{
		_heroName = heroname.ToLower();
		
		spriteGO.SendMessage("MeshAnimationChangeRequested", heroname);
		animator = GetComponentInChildren<WalkingCharacterAnimatorController>();
		animator.Reset();
		animator.falling = true;
		lastFrameX = Transform.position.x;
		velocity.y = yVel;
		this.Appear();
	}
	
	public string heroName
	{
		get
		{
			return _heroName;
		}
	}
	
	
	public void Appear()
	{
		spriteGO.GetComponent<Renderer>().enabled = true;
		Camera.main.SendMessage("FocusOnThis", gameObject);
	}
	
	public void Disappear()
	{
		spriteGO.GetComponent<Renderer>().enabled = false;
		Camera.main.SendMessage("FocusOnThis", GameObject.Find("SelectHouseUI"));
		
		// WorldRoot.Start treats a guestName of "guest" as starting from the title.
		HostGuestActivities.guestName = "guest";
	}
	
	/// <summary>
	/// The hero walks to the target's x. On the first LateUpdate frame with no x movement, it hands
	/// JumpReady to the animator, which starts the jump from Idle.
	/// </summary>
	public void GetOnBalloonTarget(Transform target)
	{
		currentState = HeroState.walking_to_balloon;
		getOnBalloonTarget = target;
		targetX = target.position.x;
		ignoreInput = true;
	}
	
	public void GetReadyToEnterHouse(Vector3 doorPosition)
	{
		ignoreInput = true;
		// The hero is sent 80 units past the door's x, with a kick of 4; arriving there turns the
		// hero excited.
		SetTargetX(doorPosition.x + 80f, 4);
		currentState = HeroState.walking_next_to_house;
	}
	
	public bool IsVisible()
	{
		return spriteGO.GetComponent<Renderer>().enabled;
	}
	
	/// <summary>
	/// A hidden hero is moved straight to tx on x. A nonzero kick seeds velocity.x, which only
	/// moves the hero in LateUpdate's coasting branch; the chasing branch overwrites it.
	/// </summary>
	public void SetTargetX(float tx, float kickVelocity = 0)
	{
		if(!IsVisible())
		{
			Transform.Translate(tx - Transform.position.x, 0, 0);
		} 
		if(kickVelocity != 0)
		{
			velocity.x = kickVelocity;
		}
		targetX = tx;
	}
	
	private void Update()
	{
		// Retargeting only happens while the hero is visible, accepting input, following a touch
		// and within 0.01 of the ground. The pointer's x becomes the target when it is over 30
		// units from the hero, or more than about half-way from the camera centre to the screen
		// edge.
		if(Input.touches.Length < 1 && !Input.GetMouseButton(0))
		{ 
			followTouchID = -1000;
		}else if(IsVisible() && !ignoreInput 
			&& followTouchID > -1000)
		{
			if(Transform.position.y <= startY + .01f)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				
				float diff = ray.origin.x - Transform.position.x;
				float camDiff = ray.origin.x - Camera.main.transform.position.x;
				if(Mathf.Abs(diff) > 30
					|| Mathf.Abs(camDiff) > (Camera.main.orthographicSize * Camera.main.aspect) * .501f)
				{
					targetX = ray.origin.x;
				}
			}	
		}
	}
	
	// Update is called once per frame
	private void LateUpdate()
	{
		// The step is capped at 180 units per second. Beyond an 80-unit gap the cap grows by 1 +
		// (gap - 80)/80, clamped to 1..3; for example, a 160-unit gap moves at up to 360 units per
		// second.
		float diff = targetX - Transform.position.x;
		
		float maxSpeed = 180f * Time.deltaTime;
		bool falling = Transform.position.y > startY;
		
		// easing just for mouse input
		if(Mathf.Abs(diff) > 80f)
		{ 
			float mult = (Mathf.Abs(diff) - 80f) / 80f;
			mult = Mathf.Clamp(mult + 1, 1, 3);
			maxSpeed *= mult;
		}
		
		diff = Mathf.Clamp(diff, -maxSpeed, maxSpeed);
		
		// With the mouse held, during scripted input, or while airborne, the hero chases the
		// target. Otherwise it coasts on velocity.x, which decays 5% per frame and snaps to 0
		// below 1.
		if(Input.GetMouseButton(0) || ignoreInput || falling)
		{
			velocity.x = diff;
		}else
		{
			diff = velocity.x;
			velocity.x *= .95f;
			if(Mathf.Abs(velocity.x) < 1)
			{
				velocity.x = 0;
			}
		}
		
		// Airborne, velocity.y loses 9.81·dt each frame and is applied as units per frame.
		// Grounded, it is set to startY - y, which puts the hero exactly back on startY this
		// frame.
		if(falling)
		{
			velocity.y -= Time.deltaTime * 9.81f;
			animator.falling = true;
		}else
		{
			velocity.y = startY - Transform.position.y;
			animator.falling = false;
		}
		
		Vector3 p = Transform.position;
		p.x += diff;
		p.y += velocity.y;
		Transform.position = p;
		
		// The animator gets the x movement per 40 units per second: moving at 180 units/s gives
		// 4.5 at any frame rate.
		float walkingSpeed = 40f * Time.deltaTime;
		animator.walkingSpeed = (Transform.position.x - lastFrameX) / walkingSpeed;
		
		switch(currentState)
		{
		case HeroState.walking_next_to_house:
			// A frame with no x movement counts as arrival.
			if( (Transform.position.x - lastFrameX) == 0 )
			{
				animator.excited = true;
				currentState = HeroState.excited;
			}
			break;
		case HeroState.excited:
			// triggered externally
			break;
		case HeroState.walking_to_balloon:
			if( (Transform.position.x - lastFrameX) == 0 )
			{
				// This is reassigned every still frame; the animator only acts on it from Idle,
				// and JumpReady clears it.
				animator.prepJump = JumpReady;
			}
			break;
		case HeroState.jumping:
			// When the hero is descending and reaches 40.50687 above the balloon, it lands: the
			// balloon's TweenSquish is enabled, the camera focus is dropped, and the hero is
			// pushed upward at 1 unit per frame.
			if(velocity.y < 0 && Transform.position.y <= (this.getOnBalloonTarget.position + (Vector3.up * 40.50687f)).y)
			{
				getOnBalloonTarget.GetComponent<TweenSquish>().enabled = true;
				currentState = HeroState.float_away;
				
				Camera.main.GetComponent<WorldSceneCamera>().FocusOnThis(null);
				
				velocity.y = 1;
			}
			break;
		case HeroState.float_away:
			// While floating, the upward speed grows by 15·dt each frame, and the balloon is
			// carried 40.50687 below the hero and one unit further in z. The animator is kept out
			// of Fall. Above y 320 the balloons are hidden, input is restored, and the hero
			// disappears.
			velocity.y += Time.deltaTime * 15f;
			getOnBalloonTarget.position = Transform.position - (Vector3.up * 40.50687f) + Vector3.forward;
			animator.falling = false;
			if(Transform.position.y > 320)
			{
			 	currentState = HeroState.wait_for_respawn;
				getOnBalloonTarget = null;
				 
				ignoreInput = false;
				
				HeavenBalloonRideBehaviour[] balloons = GameObject.FindObjectsOfType<HeavenBalloonRideBehaviour>();
				foreach(HeavenBalloonRideBehaviour heavenBalloon in balloons)
				{
					heavenBalloon.Hide();
				}
				
				Disappear();
			 	Camera.main.GetComponent<WorldSceneCamera>().FocusOnThis(GameObject.Find("SelectHouseUI"));
			}
			break;
		case HeroState.wait_for_respawn:
			break;
		} 
		
		// Recorded last, so the next frame's walking speed and arrival checks measure only that
		// frame's movement.
		lastFrameX = Transform.position.x; 
	}
	
	/// <summary>
	/// Called by the animator when the jump-begin clip ends. The one-unit lift puts the hero above
	/// startY, so the next LateUpdate applies gravity to the upward velocity of 3.
	/// </summary>
	public void JumpReady()
	{
		currentState = HeroState.jumping;
		velocity.y = 3f;
		animator.prepJump = null;
		Transform.Translate(0, 1, 0);
	}
	
	public bool OnTouchBegan(SagoTouch.Touch touch)
	{
		// If I'm not visible, ignore.
		// Or if input is ignored, ignore
		// Or if above the ground, ignore
		if(!IsVisible() || ignoreInput || Transform.position.y > startY)
		{
			return false;
		} 
		
		// The touch is followed and coasting is stopped before the raycast, so a touch that misses
		// the collider still retargets the hero. It returns true only for a hit within 100 units.
		followTouchID = touch.Identifier;
		
		Ray ray = Camera.main.ScreenPointToRay(touch.Position);
		
		
		velocity.x = 0;
		RaycastHit hit;
		if(GetComponent<Collider>().Raycast(ray, out hit, 100f))
		{
			return true;
		}
		
		return false;
	}

	public void OnTouchMoved(SagoTouch.Touch touch)
	{
		
	}
	
	public void OnTouchEnded(SagoTouch.Touch touch)
	{
		
	}
	
	public void OnTouchCancelled(SagoTouch.Touch touch)
	{
		
	}
}
