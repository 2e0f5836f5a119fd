using UnityEngine;

/// <summary>
/// Fades the intensity of the Light on its object to a target over a number of seconds.
/// </summary>
public class LightFade : MonoBehaviour
{
	private Light fadedLight;
	private float startIntensity;
	private float targetIntensity;
	private float fadeTime;
	private float fadeTimer;
	private bool isFading;

	private void Awake()
	{
		fadedLight = GetComponent<Light>();
	}

	public void FadeTo(float intensity, float seconds)
	{
		startIntensity = fadedLight.intensity;
		targetIntensity = intensity;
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
			fadedLight.intensity = targetIntensity;
			isFading = false;
		}
		else
		{
			fadedLight.intensity = startIntensity + (targetIntensity - startIntensity) * fadeTimer / fadeTime;
		}
	}
}
