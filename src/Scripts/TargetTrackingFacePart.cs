/*
 * Marks a face part for TargetTrackingFace, giving its anchor position shifted DepthOffset along
 * negative z. Parts whose name contains "eye" get a BlinkingEye added.
 */
using UnityEngine;

public class TargetTrackingFacePart : MonoBehaviour
{
	// Inspector
	
	public float DepthOffset;
	

	// Properties

	public Vector3 OffsetPosition
	{
		get { return transform.position + DepthOffset * Vector3.back; }
	}

	public Transform Transform
	{
		get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; }
	}


	// Unity Methods

	private void Awake()
	{
		if(name.ToLower().Contains("eye"))
		{
			gameObject.AddComponent<BlinkingEye>();
		}
	}


	// Member Variables

	private Transform m_Transform;
}
