/*
 * Plays the world scene's music, fading it in when a curtain transition into the scene starts and
 * out when a transition out starts. It registers with the scene's CurtainCallToScene while
 * enabled. The fade coroutines ease BaseVolume. Each LateUpdate scales that by a factor
 * interpolated from the main camera's height and writes the result to the AudioSource.
 */
using System.Collections;
using SagoAudio;
using SagoEasing;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class WorldMusicController : MonoBehaviour, ICurtainCallNotificationDelegate, ICurtainCallExtrasNotificationDelegate
{
	[SerializeField]
	private float m_MaxY;

	[SerializeField]
	private float m_MinY;

	[SerializeField]
	private float m_MultiplierAtMaxY;

	[SerializeField]
	private float m_MultiplierAtMinY;

	[System.NonSerialized]
	private AudioSource m_Source;

	[System.NonSerialized]
	private CurtainCallToScene m_Transition;

	/// <summary>
	/// The fade level, before the height multiplier is applied.
	/// </summary>
	private float BaseVolume
	{
		get;
		set;
	}

	private float MultipliedVolume
	{
		get
		{
			if (Camera.main)
			{
				float y = Camera.main.GetComponent<Transform>().position.y;
				// With the Reset defaults, a camera at y 323 gives tY = 197/394 = 0.5, so the
				// multiplier is 0.05 + 0.25·0.5 = 0.175. A camera below 126 gets 0.05 and one
				// above 520 gets 0.3. MaxY must differ from MinY.
				float tY = Mathf.Clamp((y - MinY) / (MaxY - MinY), 0f, 1f);
				float multiplier = MultiplierAtMinY + (MultiplierAtMaxY - MultiplierAtMinY) * tY;
				return BaseVolume * multiplier;
			} 
			// With no main camera the music is silent.
			return 0f;
		}
	}

	private float MaxY
	{
		get
		{
			return m_MaxY;
		}
	}

	private float MinY
	{
		get
		{
			return m_MinY;
		}
	}

	private float MultiplierAtMaxY
	{
		get
		{
			return m_MultiplierAtMaxY;
		}
	}

	private float MultiplierAtMinY
	{
		get
		{
			return m_MultiplierAtMinY;
		}
	}

	private AudioSource Source
	{
		get
		{
			if (m_Source == null)
			{
				m_Source = GetComponent<AudioSource>();
			}
			return m_Source;
		}
	}

	private WorldMusicState State
	{
		get;
		set;
	}

	/// <summary>
	/// The AudioSource volume captured in Awake, before LateUpdate starts overwriting it; it is the
	/// level a fade-in ends at.
	/// </summary>
	private float Target
	{
		get;
		set;
	}

	private CurtainCallToScene Transition
	{
		get
		{
			if (m_Transition == null)
			{
				// Found on first use. If no transition exists, the controller never registers and
				// no fades start.
				m_Transition = FindObjectOfType<CurtainCallToScene>();
			} 
			return m_Transition;
		}
	}

	private void Awake()
	{
		this.Target = this.Source.volume;
		if (AudioManager.Instance)
		{
			AudioManager.Instance.Volume = 1f;
		}
	}

	private void OnEnable()
	{
		if (this.Transition != null)
		{
			this.Transition.AddDelegate (this);
		}
	}

	private void OnDisable()
	{
		if (this.Transition != null)
		{
			this.Transition.RemoveDelegate (this);
		}
	}


	/// <summary>
	/// Unity's editor reset fills in the default height range and multipliers.
	/// </summary>
	private void Reset()
	{
		m_MaxY = 520;
		m_MinY = 126;
		m_MultiplierAtMaxY = .3f;
		m_MultiplierAtMinY = .05f;
	}

	private void LateUpdate()
	{
		// This runs every frame, so any other write to Source.volume lasts at most one frame.
		this.Source.volume = this.MultipliedVolume;
	}

	public void TransitionInStart()
	{
		// Stopping the running fade keeps a fade-out from fighting the new fade-in; the same
		// applies in the other direction.
		StopAllCoroutines();
		StartCoroutine(PlayAndFadeIn(3f));
	}

	public void TransitionInComplete()
	{
	}

	public void TransitionOutStart()
	{
		StopAllCoroutines();
		StartCoroutine(FadeOutAndStop(.75f));
	}

	public void TransitionOutComplete()
	{
	}

	/// <summary>
	/// Without an AudioManager nothing plays. Otherwise the music restarts from time 0 and
	/// BaseVolume is eased 0→Target with Sine.EaseInOut over the duration, then pinned to Target in
	/// case the last frame fell short.
	/// </summary>
	private IEnumerator PlayAndFadeIn(float duration)
	{
		if (!AudioManager.Instance)
		{
			yield break;
		}
		this.State = WorldMusicState.FadeIn;
		this.BaseVolume = 0f;
		this.Source.time = 0;
		this.Source.volume = this.MultipliedVolume;
		this.Source.Play ();

		float initial = 0;
		float target = this.Target;
		float elapsed = 0;
		float time = 0;
		while(elapsed < duration)
		{
			elapsed += Time.deltaTime;
			time = Mathf.Clamp (elapsed / duration, 0, 1);
			BaseVolume = Sine.EaseInOut (initial, target, time);
			yield return null; 
		}
		this.BaseVolume = target;
		this.State = WorldMusicState.Playing;
	}

	private IEnumerator FadeOutAndStop(float duration)
	{
		if (!AudioManager.Instance)
		{
			yield break;
		}
		this.State = WorldMusicState.FadeOut;

		// The fade starts from the current BaseVolume, so interrupting a fade-in fades down from
		// wherever it had reached before stopping the source.
		float initial = BaseVolume;
		float target = 0;
		float elapsed = 0;
		float time = 0;
		while(elapsed < duration)
		{
			elapsed += Time.deltaTime;
			time = Mathf.Clamp (elapsed / duration, 0, 1);
			BaseVolume = Sine.EaseInOut (initial, target, time);
			yield return null; 
		}
		this.BaseVolume = target;
		this.Source.Stop ();
		this.State = WorldMusicState.Stopped;
	}
}
