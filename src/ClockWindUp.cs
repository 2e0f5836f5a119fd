using UnityEngine;

/// <summary>
/// The wound-up clock of room ClockRoomID: over WindUpTime its hands turn forward, then the night
/// clock gets the bonus the clock drew when it was placed (Room.CreateClock: between
/// House.clockTimeBonusMin and clockTimeBonusMax; House.DreamTime, which also keeps the clock
/// ticking) and the component removes itself, which frees the hero's actions.
/// </summary>
public class ClockWindUp : MonoBehaviour
{
	public int ClockRoomID;
	/// <summary>
	/// 1 or -1 as the clock faces; the hands turn the other way on a mirrored clock.
	/// </summary>
	public int ClockPlacementDirection = 1;
	private const float WindUpTime = 2f;
	private float timer;
	private float bonus;
	private Transform hourHand;
	private Transform minuteHand;

	private void Start()
	{
		bonus = House.Rooms[ClockRoomID].clock.clock_arrow_move_start_value;
		hourHand = House.Rooms[ClockRoomID].clock.clock_hour_hand.transform;
		minuteHand = House.Rooms[ClockRoomID].clock.clock_minute_hand.transform;
	}

	private void Update()
	{
		float dt = System.Math.Min(Time.deltaTime, WindUpTime - timer);
		timer += dt;
		// The bonus is a share of the night, 100 for all of it: one turn of the hour hand and
		// twelve of the minute hand.
		float angle = bonus / 100f * 360f * dt / WindUpTime * ClockPlacementDirection;
		hourHand.Rotate(Vector3.forward * angle);
		minuteHand.Rotate(Vector3.forward * (angle * 12f));
		if (timer >= WindUpTime)
		{
			House.DreamTime(bonus);
			Destroy(this);
		}
	}
}
