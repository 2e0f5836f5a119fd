using UnityEngine;

/// <summary>
/// Spins its object about its own axis direction at speed degrees per second, in real time like
/// the dreams that use it. Callers name the two values differently; each name below shares them.
/// </summary>
public class SelfAxisRotate : MonoBehaviour
{
	public Vector3 direction = Vector3.up;
	public float speed;
	private float lastTime;

	// The same axis and speed under the names the poltergeist ball and the room fan use.
	public Vector3 rotationVector { get { return direction; } set { direction = value; } }
	public Vector3 uc { get { return direction; } set { direction = value; } }
	public float rotationSpeed { get { return speed; } set { speed = value; } }
	public float ࠇ { get { return speed; } set { speed = value; } }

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
