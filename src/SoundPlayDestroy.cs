using UnityEngine;

/// <summary>
/// Plays clip once on an AudioSource of its own, added to its object in Awake so callers can keep
/// the source at once, and removes the source and itself when the sound has ended. Sounds keeps
/// the playing ones in soundPlayDestroyObjects and may destroy them earlier.
/// </summary>
public class SoundPlayDestroy : MonoBehaviour
{
	public Sounds.Audio clip;
	public AudioSource audioSource;
	/// <summary>
	/// Marks the home version of Midera's wake sound.
	/// </summary>
	public bool isWakeMidera_Home;

	private void Awake()
	{
		audioSource = gameObject.AddComponent<AudioSource>();
	}

	private void Start()
	{
		audioSource.clip = clip.audioClip;
		audioSource.volume = clip.volume;
		audioSource.loop = false;
		audioSource.Play();
	}

	private void Update()
	{
		if (!audioSource.isPlaying)
		{
			Destroy(audioSource);
			Destroy(this);
		}
	}

	private void OnDestroy()
	{
		Sounds.soundPlayDestroyObjects.Remove(this);
	}
}
