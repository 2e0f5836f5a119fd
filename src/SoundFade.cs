using UnityEngine;

/// <summary>
/// Fades the volume of src to a target over a number of seconds. A fade up starts clip on src
/// when it is not playing; a fade down to 0 stops src at its end.
/// </summary>
public class SoundFade : MonoBehaviour
{
	public AudioSource src;
	public Sounds.Audio clip;
	private float startVolume;
	private float targetVolume;
	private float fadeTime;
	private float fadeTimer;
	private bool isFading;

	public void Fade(float volume, float seconds)
	{
		if (volume > 0f && !src.isPlaying)
		{
			src.clip = clip.audioClip;
			src.loop = true;
			src.Play();
		}
		startVolume = src.volume;
		targetVolume = volume;
		fadeTime = seconds;
		fadeTimer = 0f;
		isFading = true;
	}

	private void Update()
	{
		if (!isFading)
		{
			return;
		}
		fadeTimer += Time.deltaTime;
		if (fadeTime <= 0f || fadeTimer >= fadeTime)
		{
			src.volume = targetVolume;
			isFading = false;
			if (targetVolume == 0f)
			{
				src.Stop();
			}
		}
		else
		{
			src.volume = startVolume + (targetVolume - startVolume) * fadeTimer / fadeTime;
		}
	}
}
