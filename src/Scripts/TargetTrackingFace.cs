/*
 * Turns a face toward a target. It aims a generated Head transform at an eased look point and
 * moves each face part in x and y onto an anchor under the Head. Awake creates one anchor per
 * TargetTrackingFacePart, and each Update eases the look point toward the projected target and
 * re-places the parts. With no target set, the face looks at its own transform.
 */
using UnityEngine;
using System.Collections.Generic;

#pragma warning disable 0109

public class TargetTrackingFace : MonoBehaviour
{
	// Inspector

	public float LookResponse;
	public float MaxLookAngle;


	// Properties

	public new virtual Camera Camera
	{
		get { return Camera.main; }
		// The setter ignores its value, so the camera is always Camera.main.
		set { }
	}

	public bool Enabled
	{
		get { return gameObject.activeSelf; }
		set { gameObject.SetActive(value); }
	}

	public bool IsFacingForward
	{
		// Facing forward means the head is within 1 degree of a 180-degree turn about y.
		get { return Quaternion.Angle(Head.rotation, Quaternion.Euler(180f * Vector3.up)) < 1f; }
	}

	public bool IsTargeting
	{
		get { return m_Target != null; }
	}

	public Transform Target
	{
		get { return m_Target ?? Transform; }
		set { m_Target = value; }
	}

	public Transform Transform
	{
		get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
	}

	protected Dictionary<TargetTrackingFacePart, Transform> AnchorsByFacePart
	{
		get { m_AnchorsByFacePart = m_AnchorsByFacePart ?? new Dictionary<TargetTrackingFacePart,Transform>(); return m_AnchorsByFacePart; }
	}

	protected Transform Head
	{
		get
		{
			// Created lazily as a child at local origin, turned 180 degrees about y.
			if (!m_Head)
			{
				m_Head = new GameObject("Head").GetComponent<Transform>();
				m_Head.parent = Transform;
				m_Head.localPosition = Vector3.zero;
				m_Head.eulerAngles = 180f * Vector3.up;
			}
			return m_Head;
		}
	}

	protected Vector3 LookPoint { get; set; }


	// Unity Methods

	protected virtual void Awake()
	{
		InitHead();
	}

	protected virtual void OnEnable()
	{
		FaceForward();
	}

	protected virtual void OnDisable()
	{
	}

	protected virtual void Reset()
	{
		LookResponse = 0.25f;
		MaxLookAngle = 15f;
	}

	protected virtual void Update()
	{
		TurnToward(Target.position);
	}


	// Protected Methods

	protected void InitHead()
	{
		TargetTrackingFacePart[] faceParts = GetComponentsInChildren<TargetTrackingFacePart>();
		foreach(TargetTrackingFacePart facePart in faceParts)
		{
			Transform anchor = new GameObject("Anchor" + facePart.name).GetComponent<Transform>();
			anchor.parent = Head;
			anchor.position = facePart.OffsetPosition;
			// Dictionary.Add throws on a duplicate key, so running this twice for the same parts
			// fails.
			AnchorsByFacePart.Add(facePart, anchor);
		}
	}

	protected void FaceForward()
	{
		Head.eulerAngles = 180f * Vector3.up;
		LookPoint = CalculateLookPoint(Transform.position);
		PositionFaceParts();
	}

	protected void TurnToward(Vector3 worldPoint)
	{
		Vector3 desiredLookPoint = CalculateLookPoint(worldPoint);
		// Response is clamped to 0.01..1. At 0.25 the look point covers a quarter of the remaining
		// gap each frame.
		float response = Mathf.Clamp(LookResponse, 0.01f, 1f);
		LookPoint += response * (desiredLookPoint - LookPoint);
		Head.LookAt(LookPoint);
		PositionFaceParts();
	}

	protected void PositionFaceParts()
	{
		foreach(TargetTrackingFacePart facePart in AnchorsByFacePart.Keys)
		{
			PositionFacePart(facePart, AnchorsByFacePart[facePart]);
		}
	}

	protected void PositionFacePart(TargetTrackingFacePart facePart, Transform anchor)
	{
		// Only x and y come from the anchor, and each part keeps its own z.
		facePart.Transform.position = (Vector3)(Vector2)anchor.position + facePart.Transform.position.z * Vector3.forward;
	}

	protected Vector3 CalculateLookPoint(Vector3 worldPoint)
	{
		return CalculateLookPoint(worldPoint, true);
	}

	protected Vector3 CalculateLookPoint(Vector3 worldPoint, bool clamp)
	{
		Camera camera = Camera;
		if (camera == null) { return Vector3.zero; }
		Transform cameraTransform = Camera.GetComponent<Transform>();
		// The point is projected to the screen and back at the face's depth from the camera. Its z
		// is then set halfway between the camera and that point: camera at z -10 and face at 0
		// give z -5.
		Vector3 viewPoint = camera.WorldToScreenPoint(worldPoint);
		viewPoint.z = Transform.position.z - cameraTransform.position.z;
		worldPoint = camera.ScreenToWorldPoint(viewPoint);
		worldPoint.z = 0.5f * (cameraTransform.position.z + worldPoint.z);
		return clamp ? ClampLookPoint(worldPoint) : worldPoint;
	}

	protected Vector3 ClampLookPoint(Vector3 point)
	{
		Vector3 origin = Transform.position;
		Vector3 forward = CalculateLookPoint(origin, false);
		Vector3 a = forward - origin;
		Vector3 b = point - origin;
		float angle = Vector3.Angle(a, b);
		if (angle > MaxLookAngle)
		{
			// Beyond MaxLookAngle, the point is pulled toward the forward point to a radius of
			// |a|*tan(MaxLookAngle). With |a| 5 and 15 degrees, that radius is about 1.34.
			point = forward + (point - forward).normalized * a.magnitude * Mathf.Tan(MaxLookAngle * Mathf.Deg2Rad);
		}
		return point;
	}


	// Member Variables

	private Dictionary<TargetTrackingFacePart, Transform> m_AnchorsByFacePart;
	private Transform m_Head;
	private Transform m_Target;
	private Transform m_Transform;

}
