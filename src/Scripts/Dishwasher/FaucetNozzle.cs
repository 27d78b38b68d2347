/*
 * Handles the draggable faucet nozzle. A touch on its lazily created TouchArea grabs it. While
 * grabbed, each Update pulls it toward a point above the finger, sprays water drops in bursts and
 * fades in a looping sound. Release waits until the touch has ended and more than 20 drops have
 * been spawned since the grab. FaucetHose also writes Position and Velocity each LateUpdate,
 * dragging the ungrabbed nozzle along. MinY records the lowest point reached during the grab,
 * which the hose uses to choose its grab position.
 */
using UnityEngine;
using SagoTouch;
using Touch = SagoTouch.Touch;

public class FaucetNozzle : MonoBehaviour {
	
	private TouchArea m_TouchArea;
	
	private Transform m_Transform;
	private Transform m_Left;
	private Transform m_Center;
	private Transform m_Right;
	
	private WaterDropManager m_WaterDropManager;

    void Start()
    {
		// Start disabled so it isn't interactable too early
		TouchArea.enabled = false;
    }

	void Update() {
		UpdateGrabbed();
		ApplyVelocity();
		UpdateRotation();

		UpdateSound();
	}
	
	private int DropsSpawnedSinceGrab {
		get;
		set;
	}
	
	private bool HasSpawnedEnoughDrops {
		// More than 20 means at least 21 drops, which is seven bursts of three.
		get { return DropsSpawnedSinceGrab > MinDropsPerGrab; }
	}
	
	private int MinDropsPerGrab {
		get { return 20; }
	}

	private int FramesBeforeNextWaterDrop {
		get;
		set;
	}

	private WaterDropManager WaterDropManager {
		get { return m_WaterDropManager = m_WaterDropManager ?? FindObjectOfType<WaterDropManager>(); }
	}

	private Vector3 Left {
		get { 
			m_Left = m_Left ?? Transform.Find("Left");
			return m_Left.position;
		}
	}

	private Vector3 Center {
        get { 
			m_Center = m_Center ?? Transform.Find("Center");
			return m_Center.position;
		}
    }

	private Vector3 Right {
		get { 
			m_Right = m_Right ?? Transform.Find("Right");
			return m_Right.position;
		}
    }

	public Bounds Bounds {
		get { return TouchArea.Bounds; }
	}

	public Camera Camera {
		get { return TouchArea.Camera; }
	}

	public bool IsGrabbed {
		get { return Touch != null; }
	}
	
	public float MinY {
		get;
		private set;
	}

	public Touch Touch {
		get;
		private set;
	}

	public TouchArea TouchArea {
		get { 
			// Created on first access together with an observer whose touch-down callback grabs
			// the nozzle.
			if (!m_TouchArea) {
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
	
	public Vector3 Position {
        get {
            return Transform.position;
        }
        set {
            Transform.position = value;
        }
    }
	
	public float Rotation {
        get { return Transform.eulerAngles.z; }
        set { Transform.eulerAngles = value * Vector3.forward; }
    }

	public Vector3 Velocity {
		get;
		set;
	}
	
	public Transform Transform {
		get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
	}
	
    private void OnTouchDown(TouchArea touchArea, Touch touch) {
        Grab(touch);
    }

    private void Grab(Touch touch) {
		// Counters reset only on the first grab; a new touch while held just replaces Touch.
		if (!IsGrabbed) {
			DropsSpawnedSinceGrab = 0;
			MinY = Position.y;
		}
		
		Touch = touch;
	}
	
	private void Release() {
		Touch = null;
	}
	
	private void UpdateGrabbed() {
		if (IsGrabbed) {
			// Until both conditions hold, Drag and Spray keep running even after the touch has
			// ended.
			if (Touch.IsCancelledOrEnded && HasSpawnedEnoughDrops) {
				Release();
			} else {
				Drag();
				Spray();
			}
		}
	}
	
	private void Drag() {
		Vector3 touchPoint = TouchToWorldPoint(Touch);
		Vector3 offset = 1.5f * Bounds.size.y * Vector3.up;
		
		// Velocity is 20% of the gap to a point 1.5 bounds heights above the touch. A 100-unit gap
		// moves 20 units this frame.
		Velocity = 0.2f * (touchPoint + offset - Position);
	}
	
	private void ApplyVelocity() {
		Position += Velocity;
        // MinY is reset in Grab and only falls afterwards.
        MinY = Mathf.Min(Position.y, MinY);
	}
	
	private void UpdateRotation() {
		Vector2 localPosition = (Vector2) Transform.localPosition;
		// Tilt comes from the local offset, with the vertical term held at 800 or more. At x=100,
		// y=-400 this gives atan2(100, 800), about 7.1 degrees.
		float rotation = Mathf.Atan2(localPosition.x, Mathf.Max(800f, -localPosition.y)) * Mathf.Rad2Deg;
		
		Rotation = rotation;
	}

	private void Spray() {
		// Starts at 0, so the first grabbed frame sprays. Each reset to 6 then gives three drops
		// every sixth frame.
		if (--FramesBeforeNextWaterDrop < 1) {
			SprayWaterDrop();
			SprayWaterDrop();
			SprayWaterDrop();
		}
	}
	
	private void SprayWaterDrop() {
		// Drops start at a random point between the Left and Right markers, one unit further in z.
		Vector3 position = Vector3.Lerp(Left, Right, Random.value) + Vector3.forward;
		Vector3 direction = (Center - Position).normalized;
		// Speed is 3 to 6 plus the nozzle's own velocity toward Center, clamped so it is never
		// negative.
		float force = 3.0f + 3.0f * Random.value + Vector3.Dot(Velocity, direction);
		
		force = Mathf.Max(0f, force);
		
		Vector3 velocity = force * direction;
		
		DropsSpawnedSinceGrab++;	
		WaterDropManager.SpawnWaterDrop(position, velocity);
		
		FramesBeforeNextWaterDrop = 6;
	}

	private void UpdateSound() {
		// Without an AudioSource the nozzle stays silent.
		if (!GetComponent<AudioSource>()) {
			return;
		}

		float targetVolume = (IsGrabbed) ? 0.5f : 0f;

		if (IsGrabbed && !GetComponent<AudioSource>().isPlaying) {
			GetComponent<AudioSource>().volume = 0f;
			GetComponent<AudioSource>().Play();
		}

		float delta = targetVolume - GetComponent<AudioSource>().volume;
		float incrementalFactor = 0.05f;
		// Volume moves at most 0.05 per frame toward 0.5 or 0, so fading from 0.5 to silence takes
		// 10 frames before Stop.
		float increment = Mathf.Sign(delta) * Mathf.Min(Mathf.Abs(delta), incrementalFactor); 

		GetComponent<AudioSource>().volume += increment;

		if (GetComponent<AudioSource>().volume == 0f) {
			GetComponent<AudioSource>().Stop();
		}
	}
	
	private Vector3 ScreenToWorldPoint(Vector2 screenPoint) {
		// Projects the screen point at the nozzle's depth along the camera's z.
		return Camera.ScreenToWorldPoint((Vector3) screenPoint + (Position.z - Camera.transform.position.z) * Vector3.forward);
	}
	
	private Vector3 TouchToWorldPoint(Touch touch) {
		return ScreenToWorldPoint(touch.Position);
	}
}
