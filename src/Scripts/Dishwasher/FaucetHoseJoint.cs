/*
 * Point mass of the hose. ApplyForce adds force divided by Mass to velocity, ApplyVelocity adds
 * velocity to position once per step, and a fixed joint ignores all three calls, which anchors the
 * hose base.
 */
using UnityEngine;

public class FaucetHoseJoint : MonoBehaviour {
	
	
	private Transform m_Transform;
	
	public bool IsFixed {
		get;
		set;
	}
	
	public float Mass {
		get;
		set;
	}
	
	public Vector3 Position {
		get {
			return Transform.position;
		}
		set {
			Transform.position = value;
		}
	}
	
	public Transform Transform {
		get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
	}
	
	public Vector3 Velocity {
		get;
		set;
	}
	
	public void ApplyForce(Vector3 force) {
		if (!IsFixed) {
			Velocity += force / Mass;
		}
	}
	
	public void ScaleVelocity(float scale) {
		if (!IsFixed) {
			Velocity *= scale;
		}
	}
	
	public void ApplyVelocity() {
		if (!IsFixed) {
			Position += Velocity;
		}
	}
}
