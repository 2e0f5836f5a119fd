using UnityEngine;

/// <summary>
/// Plays the given AnimationState of its object in a loop at animationSpeed.
/// </summary>
public class AnimationHandler : MonoBehaviour
{
	public new AnimationState animation;
	public float animationSpeed = 1f;

	private void Start()
	{
		animation.wrapMode = WrapMode.Loop;
		animation.weight = 1f;
		animation.normalizedTime = 0f;
		animation.enabled = true;
	}

	private void Update()
	{
		animation.speed = animationSpeed;
	}
}
