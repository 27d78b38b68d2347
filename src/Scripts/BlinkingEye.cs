/*
 * Blinks a pair of eyes together. Each eye finds another BlinkingEye under its parent and, when
 * its countdown runs out, plays both eyes' mesh animations. The countdown is 60, 120 or 180
 * frames. An eye with no sibling never blinks.
 */
using UnityEngine;
using System.Linq;
using SagoEngine;

[RequireComponent(typeof(TargetTrackingFacePart))]
public class BlinkingEye : MonoBehaviour, IMeshAnimatorDelegate
{
	// Properties

	public MeshAnimator Animator
	{
		get { m_Animator = m_Animator ?? GetComponent<MeshAnimator>(); return m_Animator; }
	}

	private BlinkingEye Slave { get; set; }
	private int FramesUntilBlink { get; set; }
	private int BlinkIntervalIndex { get; set; }


	// Constants

	private int BlinkIntervalDuration
	{
		get { return 60; }
	}

	private int NumBlinkIntervals
	{
		get { return 3; }
	}


	// Unity Methods

	private void Awake()
	{
		Slave = FindSlave();
	}

	private void OnEnable()
	{
		ResetFramesUntilBlink();
	}

	private void Update()
	{
		RunBlink();
	}


	// Private Methods

	#region IMeshAnimatorDelegate
	
	public void OnMeshAnimatorFrame(MeshAnimator animator)
	{
	}
	
	public void OnMeshAnimatorPlay(MeshAnimator animator)
	{
	}
	
	public void OnMeshAnimatorStop(MeshAnimator animator)
	{
	}
	
	#endregion

	private BlinkingEye FindSlave()
	{
		Transform parentTransform = GetComponent<Transform>().parent;
		BlinkingEye[] siblings = parentTransform.GetComponentsInChildren<BlinkingEye>();
		return siblings.FirstOrDefault(s => s != this);
	}

	private void ResetFramesUntilBlink()
	{
		if(Slave)
		{
			// Integer Random.Range(1, 3) returns 1 or 2, so the index moves by 1 or 2 modulo 3 and
			// never repeats the previous interval. For example, index 2 plus 1 gives 0, which is
			// 60 frames.
			BlinkIntervalIndex += Random.Range(1, NumBlinkIntervals);
			BlinkIntervalIndex %= NumBlinkIntervals;
			FramesUntilBlink = (BlinkIntervalIndex + 1) * BlinkIntervalDuration;
		}
	}

	private void RunBlink()
	{
		if(Slave)
		{
			if(--FramesUntilBlink < 1)
			{
				Animator.Play();
				Slave.Animator.Play();
				ResetFramesUntilBlink();
			}
		}
	}


	// Member Variables

	private MeshAnimator m_Animator;

}
