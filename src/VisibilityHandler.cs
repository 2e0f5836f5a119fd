/*
 * Cycles the AI visibility layer: it fades in over 2.5 seconds when hidden, holds for five seconds
 * once fully visible, then fades out.
 */
using UnityEngine;

public class VisibilityHandler : MonoBehaviour
{
	private const float START_MIN_WAIT = 2.5f;

	private const float MAX_WAIT = 5f;

	public Visibility visibility;

	private float timer;

	private void Start()
	{
		// A value of -1 means no hold countdown is running.
		this.timer = -1f;
	}

	private void Update()
	{
		if (this.visibility.visibility == 0f)
		{
			this.visibility.FadeTo(Visibility.Layers.LAYER_AI, 1f, 2.5f);
		}
		if (this.timer > 0f)
		{
			this.timer -= Time.deltaTime;
		}
		else if (this.timer != -1f)
		{
			this.visibility.FadeTo(Visibility.Layers.LAYER_AI, 0f, 2.5f);
			this.timer = -1f;
		}
		else if (this.visibility.visibility == 1f)
		{
			this.timer = MAX_WAIT;
		}
	}
}
