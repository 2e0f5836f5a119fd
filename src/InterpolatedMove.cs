using UnityEngine;

/// <summary>
/// Moves its object in a straight line from the front point (f_*) to the back point (b_*) over
/// speed seconds of real time, like the dream that spawns it, and destroys it at the back point.
/// </summary>
public class InterpolatedMove : MonoBehaviour
{
	public float f_targetX;
	public float b_targetX;
	public float f_posY;
	public float b_posY;
	public float f_posZ;
	public float b_posZ;
	public float speed;
	private float timer;
	private float lastTime;

	private void Start()
	{
		lastTime = Time.realtimeSinceStartup;
		transform.position = new Vector3(f_targetX, f_posY, f_posZ);
	}

	private void Update()
	{
		timer += Time.realtimeSinceStartup - lastTime;
		lastTime = Time.realtimeSinceStartup;
		float t = speed > 0f ? timer / speed : 1f;
		if (t >= 1f)
		{
			transform.position = new Vector3(b_targetX, b_posY, b_posZ);
			Destroy(gameObject);
		}
		else
		{
			transform.position = new Vector3(f_targetX + (b_targetX - f_targetX) * t, f_posY + (b_posY - f_posY) * t, f_posZ + (b_posZ - f_posZ) * t);
		}
	}
}
