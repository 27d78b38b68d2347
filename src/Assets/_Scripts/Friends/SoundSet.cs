using UnityEngine;

// A set of named sounds: each key is a child holding an AudioSource.
public class SoundSet : MonoBehaviour
{
	public void Play(string key)
	{
		AudioSource source = Find(key);
		if (source)
			source.Play();
	}

	public void PlayDelayed(string key, float delay)
	{
		AudioSource source = Find(key);
		if (source)
			source.PlayDelayed(delay);
	}

	private AudioSource Find(string key)
	{
		Transform t = transform.Find(key);
		return t ? t.GetComponent<AudioSource>() : null;
	}
}
