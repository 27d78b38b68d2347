/*
 * Simulates a hanging hose as a chain of point-mass joints joined by spring segments. Start builds
 * the chain by cloning the "Joint" and "Segment" template children in a straight line from this
 * transform to the nozzle. Each LateUpdate eases the fixed base joint toward a retract, reveal or
 * grab position, then steps the springs. A grabbed nozzle then pins the last joint, while an
 * ungrabbed nozzle is carried along by it. Reveal and Retract also switch the nozzle's touch area
 * on or off.
 */
using System.Collections.Generic;
using UnityEngine;

public class FaucetHose : MonoBehaviour {

    public enum States {
        Retract,
        Reveal
    }
    
    public float HoseMass;
    public float NozzleMass;

    /// <summary>
    /// Must be at least 1: InitJoints divides by it, and NozzleSegment reads the last segment.
    /// </summary>
    public int NumSegments; //for smoothness of bend

    private Transform m_Transform;
    private FaucetNozzle m_Nozzle;

    public States State {
        get;
        private set;
    }

    public FaucetNozzle Nozzle {
        get { return m_Nozzle = m_Nozzle ?? FindObjectOfType<FaucetNozzle>(); }
    }
    public FaucetHoseSegment NozzleSegment {
        get { return Segments[Segments.Count-1]; }
    }
    public FaucetHoseSegment StartSegment {
        get { return Segments[0]; }
    }
    public List<FaucetHoseSegment> Segments {
        get;
        private set;
    }
    public Vector3 RetractPosition {
        get { return Transform.position; }
    }
    public Vector3 RevealPosition {
        get { return RetractPosition + (80f * Vector3.down); }
    }
    public Vector3 GrabPosition {
        get { return RetractPosition + (230f * Vector3.down); }
    }


    public Transform Transform {
        get { return m_Transform = m_Transform ?? GetComponent<Transform>(); }
    }

    public void Reveal() {
        Nozzle.TouchArea.enabled = true;
        State = States.Reveal;
    }

    public void Retract() {
        Nozzle.TouchArea.enabled = false;
        State = States.Retract;
    }


    void Start() {
        Segments = InitSegments(InitJoints());
    }

    void LateUpdate() {
        UpdatePosition();
        UpdateSegments();
    }

    private void UpdatePosition() {
        // When revealed, the hose drops to the lower grab position only while the nozzle is held
        // and has reached y of -80 or below during this grab, as tracked by MinY.
        Vector3 targetPosition = (State == States.Retract) ? RetractPosition : ((Nozzle.IsGrabbed && Nozzle.MinY <= -80f)  ? GrabPosition : RevealPosition);
        Vector3 shift = targetPosition - StartSegment.StartJoint.Position;

        // Closes 10% of the remaining gap each frame: a gap of 80 moves 8 units, then 7.2, and so
        // on.
        StartSegment.StartJoint.Position += shift * 0.1f;
    }


    private List<FaucetHoseJoint> InitJoints() {
        GameObject jointTemplate = Transform.Find("Joint").gameObject;
        // Only x and y are used, so the chain lies in this transform's depth plane.
        Vector3 offset = (Vector3) ((Vector2) (Nozzle.Position - Transform.position));
        float totalNumJoints = NumSegments + 1; //fixed base + NumSegments-1 joints + moveable end
        float restDistance = offset.magnitude / NumSegments;
        Vector3 direction = offset.normalized;
        List<FaucetHoseJoint> joints = new List<FaucetHoseJoint>();

        while (joints.Count < totalNumJoints)
        {
            FaucetHoseJoint joint = Component.Instantiate(jointTemplate).GetComponent<FaucetHoseJoint>();

            joint.name = "Joint" + joints.Count;
            joint.IsFixed = (joints.Count == 0);
            // Joints 0 to NumSegments-1 share HoseMass divided by the joint count, and the last
            // joint gets NozzleMass. With 4 segments and HoseMass 10, joints 0 to 3 weigh 2 each.
            // Joint 0 is fixed, so its mass never moves it.
            joint.Mass = (joints.Count < NumSegments) ? HoseMass / totalNumJoints : NozzleMass;
            joint.Position = Transform.position + (joints.Count * restDistance * direction);
            joint.Transform.parent = this.Transform;

            joints.Add(joint);
        }

        Component.Destroy(jointTemplate);

        return joints;
    }

    private List<FaucetHoseSegment> InitSegments(List<FaucetHoseJoint> joints) {
        GameObject segmentTemplate = Transform.Find("Segment").gameObject;
        List<FaucetHoseSegment> segments = new List<FaucetHoseSegment>();

        // Segment i joins joint i to joint i+1, so the last segment's end joint is the nozzle
        // joint.
        while (segments.Count < NumSegments) {
            FaucetHoseJoint startJoint = joints[segments.Count];
            FaucetHoseJoint endJoint = joints[segments.Count + 1];
            FaucetHoseSegment segment = Component.Instantiate(segmentTemplate).GetComponent<FaucetHoseSegment>();

            segment.name = "Segment" + segments.Count;
            segment.StartJoint = startJoint;
            segment.EndJoint = endJoint;
            segment.Position = startJoint.Position;
            // A rest length of zero makes every spring pull its joints together; only gravity and
            // the nozzle keep the hose stretched.
            segment.RestLength = 0f;
            segment.Transform.parent = this.Transform;

            segments.Add(segment);
        }

        Component.Destroy(segmentTemplate);

        return segments;
    }

    private void UpdateSegments() {
        // All forces are applied before any velocity, so each spring reads joint positions from
        // the same frame.
        foreach (FaucetHoseSegment segment in Segments) {
            segment.ApplyForces();
        }

        foreach (FaucetHoseSegment segment in Segments) {
            segment.ApplyVelocities();
            segment.Render();
        }

        // A held nozzle leads the hose tip; otherwise the tip leads the nozzle. The Vector2 casts
        // leave z unchanged either way.
        if (Nozzle.IsGrabbed) {
            NozzleSegment.EndJoint.Velocity = (Vector3) ((Vector2) Nozzle.Velocity);
            NozzleSegment.EndJoint.Position += (Vector3) ((Vector2) (Nozzle.Position - NozzleSegment.EndJoint.Position));
            NozzleSegment.Render();
        } else {
            Nozzle.Velocity = (Vector3) ((Vector2) NozzleSegment.EndJoint.Velocity);
            Nozzle.Position += (Vector3) ((Vector2) (NozzleSegment.EndJoint.Position - Nozzle.Position));
        }
    }
}
