/*
 * Moves the object in an ellipse around its starting local position, with x amplitude size, y
 * amplitude r and angular speed rSpeed, timed by real time so timeScale does not affect it.
 */
using UnityEngine;

public class Swing : MonoBehaviour
{
	private Transform trans;

	private float tempX;
	private float tempY;
	private float tempZ;

	public float startx;
	public float starty;

	private float currentTime;
	private float lastTime;

	public float size;
	public float r;
	public float rSpeed;

	public float xOffset = 0f;
	public float yOffset = 0f;

	private void Awake()
	{
		this.trans = base.transform;
		this.tempX = this.trans.localPosition.x;
		this.tempY = this.trans.localPosition.y;
		this.tempZ = this.trans.localPosition.z;
		// Overwrites any startx and starty set before Awake, so the ellipse is centred on the
		// object's position at that moment.
		this.startx = this.trans.localPosition.x;
		this.starty = this.trans.localPosition.y;
		this.currentTime = 0f;
	}

	private void Start()
	{
		GetStartTimes();
	}

	public void Setup(float Offset, float Offset2, float Speed, float x_off = 0, float y_off = 0)
	{
		size = Offset;
		r = Offset2;
		rSpeed = Speed;
		xOffset = x_off;
		yOffset = y_off;
	}

	private void GetStartTimes()
	{
		lastTime = Time.realtimeSinceStartup;
	}

	private void Update()
	{
		// Accumulates the real time elapsed since the previous frame; at currentTime 0 the object
		// sits at startx+xOffset and starty+r+yOffset.
		currentTime += Time.realtimeSinceStartup - lastTime;
		lastTime = Time.realtimeSinceStartup;
		this.tempX = size * Mathf.Sin(rSpeed * currentTime) + startx + xOffset;
		this.tempY = r * Mathf.Cos(rSpeed * currentTime) + starty + yOffset;
		this.trans.localPosition = new Vector3(this.tempX, this.tempY, this.tempZ);
	}
}
