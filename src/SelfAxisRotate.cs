using UnityEngine;

/// <summary>
/// Spins its object about its own axis direction at speed degrees per second, in real time like
/// the dreams that use it.
/// </summary>
public class SelfAxisRotate : MonoBehaviour
{
	public Vector3 direction = Vector3.up;
	public float speed;
	private float lastTime;

	private void Start()
	{
		lastTime = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		float dt = Time.realtimeSinceStartup - lastTime;
		lastTime = Time.realtimeSinceStartup;
		transform.Rotate(direction * (speed * dt));
	}
}
