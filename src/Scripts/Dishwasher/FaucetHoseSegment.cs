/*
 * Spring between two hose joints that also draws itself. FaucetHose calls ApplyForces on every
 * segment, then ApplyVelocities and Render. Gravity, damping and movement are applied only to a
 * segment's end joint, so each non-base joint is stepped once, by the segment that ends there.
 */
using UnityEngine;

public class FaucetHoseSegment : MonoBehaviour {

	/// <summary>
	/// Shared by all segments: damping removes 10% of the end joint's velocity per step.
	/// </summary>
	public static float Damping = 0.1f;
	public static float Gravity = 1.0f;
	public static float Strength = 0.1f;
	
	private Transform m_Transform;
	
	public FaucetHoseJoint StartJoint {
		get;
		set;
	}
	
	public FaucetHoseJoint EndJoint {
		get;
		set;
	}
	
	public float RestLength {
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
	
	public float Scale {
		get {
			return Transform.localScale.x;
		}
		set {
			// Stretches only the x axis, leaving y and z at 1.
			Transform.localScale = Vector3.one + (value - 1f) * Vector3.right;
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
	
	public Transform Transform {
		get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
	}

	public void ApplyForces() {
		ApplyGravity();
		ApplySpringForces();
	}
	
	public void ApplyVelocities() {
		EndJoint.ScaleVelocity(1f - Damping);    
		EndJoint.ApplyVelocity();
	}
	
	public void Render() {
		Position = StartJoint.Position;
		Scale = (EndJoint.Position - StartJoint.Position).magnitude;
		// atan2 of the joint offset points the segment's x axis from the start joint toward the
		// end joint.
		Rotation = Mathf.Atan2(EndJoint.Position.y - StartJoint.Position.y, EndJoint.Position.x - StartJoint.Position.x) * Mathf.Rad2Deg;
	}

	private void ApplyGravity() {
		EndJoint.ApplyForce(EndJoint.Mass * Gravity * Vector3.down);
	}
	
	private void ApplySpringForces() {
		Vector3 joint = (EndJoint.Position - StartJoint.Position);
		Vector3 restJoint = RestLength * joint.normalized;
		Vector3 springForce = joint - restJoint;
		
		StartJoint.ApplyForce(Strength * springForce);
		// Equal and opposite forces pull both joints toward each other, in proportion to their
		// distance since the rest length is zero.
		EndJoint.ApplyForce(-Strength * springForce);
	}
}
