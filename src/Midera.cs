/*
 * Manages the single Midera scene object and its approach progress. Init reads timing settings,
 * and InitMideraValueForAllLevels picks the dream number at which it starts approaching and resets
 * progress. MoveMidera accumulates a 0–1 movement rate each frame. Create rebuilds the object and
 * places it from that rate, with farther and larger at low rates and nearer and smaller toward 1.
 * The state is static and shared across calls.
 */
using UnityEngine;

public class Midera : MonoBehaviour
{
	private const float beapprochingScaleXZ = 4.3f;
	private const float corridorScaleXZ = 2.4f;
	private const float realScale = 1f;
	private const float beapprochingFinalZ = 260f;
	private const float corridorFinalZ = 140f;
	private const float finalZ = 10f;
	public const float maxMovementRate = 1f;
	public const float movementRateRandomIntervaleMax = 0.9f;
	
	/// <summary>
	/// The single live instance. Each Create destroys it before making a new one.
	/// </summary>
	private static GameObject _midera;
	private static float movementRateRandomIntervaleMin;
	private static int appearsAfterVisitHomeCountMin;
	private static int appearsAfterVisitHomeCountMax;
	public static int appearsAfterVisitHomeCount;
	
	public static float movementRateInForest;
	public static float movementRateInCorridor;
	public static float movementRateInOtherHouse;
	public static float movementRate;
	/// <summary>
	/// The rate seen by the previous Create, used to detect threshold crossings between calls.
	/// </summary>
	public static float lastMovementRate;

	private static int _type = 1;

	/// <summary>
	/// Initialize
	/// </summary>
	public static void Init()
	{
		appearsAfterVisitHomeCountMin = System.Convert.ToInt32(World.settings["mideraAppearsAfterVisitHomeCountMin"], World.invariantCultureInfo);
		appearsAfterVisitHomeCountMax = System.Convert.ToInt32(World.settings["mideraAppearsAfterVisitHomeCountMax"], World.invariantCultureInfo);
		
		// Each value is used as a duration in seconds for MoveMidera: the rate reaches 1 after
		// that many seconds of calls.
		movementRateInForest = System.Convert.ToSingle(World.settings["mideraMovementForestTime"], World.invariantCultureInfo);
		movementRateInCorridor = System.Convert.ToSingle(World.settings["mideraMovementCorridorTime"], World.invariantCultureInfo);
		movementRateInOtherHouse = System.Convert.ToSingle(World.settings["mideraMovementOtherHouseTime"], World.invariantCultureInfo);
		
		movementRateRandomIntervaleMin = 0.45f;
		
		// Midera movement in tetris
		if (World.isTestTetris) {
			movementRateInOtherHouse = 60;
		}

		// Lengthens each duration by 10%, so a setting of 100 becomes 110 seconds.
		movementRateInForest += movementRateInForest * 0.1f;
		movementRateInCorridor += movementRateInCorridor * 0.1f;
		movementRateInOtherHouse += movementRateInOtherHouse * 0.1f;
	}
	
	/// <summary>
	/// Init the appear count and movement rate
	/// </summary>
	public static void InitMideraValueForAllLevels()
	{
		// The integer overload of Random.Range excludes its upper bound, hence the +1. With min 2
		// and max 4 the result is 2, 3 or 4.
		appearsAfterVisitHomeCount = Random.Range(appearsAfterVisitHomeCountMin, appearsAfterVisitHomeCountMax + 1);
		movementRate = 0f;
		
		if (World.isTestTetris) {
			appearsAfterVisitHomeCount = 5;
		}
	}
	
	/// <summary>
	/// Create midera object
	/// </summary>
	/// <param name="type">
	/// A <see cref="System.Int32"/>
	/// </param>
	public static void Create(int type = 0)
	{
		// Type 0 means automatic: type 2 once every dream has been seen, otherwise type 1.
		_type = type;
		if (_type == 0) {
			if (Dream.seenCount >= Dream.dreamsCount) {
				_type = 2;
			} else {
				_type = 1;
			}
		}
		
		World.logger.WriteLine("Create Midera object (type " + _type.ToString(World.invariantCultureInfo) + ").", false);
		
		Destroy(_midera);
		
		// Rates above 0.9 snap to the full value 1.
		if (movementRate > movementRateRandomIntervaleMax) {
			movementRate = maxMovementRate;
		}
		
		// The view is refreshed at the appear count or when the rate crosses 0.45 or first reaches 1.
		if (House.dreamNumber == appearsAfterVisitHomeCount || lastMovementRate < movementRateRandomIntervaleMin && movementRate >= movementRateRandomIntervaleMin || lastMovementRate < maxMovementRate && movementRate == maxMovementRate) {
			World.gameCamera.playRoarOnRoomAdded = true;
		}
		
		if (House.dreamNumber > appearsAfterVisitHomeCount && World.isMideraAlive) {
			World.logger.WriteLine("House time is " + Mathf.Round(House.levelTime).ToString(World.invariantCultureInfo) + " sec, corridor time is " + Mathf.Round(Corridor.corridorTime).ToString(World.invariantCultureInfo) + " sec, forest time is " + Mathf.Round(Forest.PLAY_TIME).ToString(World.invariantCultureInfo) + " sec.", false);
		}
		World.logger.WriteLine("Midera movement rate is " + movementRate.ToString(World.invariantCultureInfo) + ".", false);
		// Stored after the check so the next Create compares against this call's rate.
		lastMovementRate = movementRate;
		
		// A rate of 0 leaves the farthest, largest setup: z 260 and scale 4.3.
		float zPos = beapprochingFinalZ;
		float k = beapprochingScaleXZ;
		if (movementRate > 0 && movementRate <= movementRateRandomIntervaleMin) {
			// Over (0, 0.45], z = 260 - 240*rate and scale = 4.3 - 3.8*rate. At 0.25 this gives z
			// 200 and scale 3.35.
			float maxZposChangeBy = movementRate * (beapprochingFinalZ - corridorFinalZ) / 0.5f;
			float maxKchangeBy = movementRate * (beapprochingScaleXZ - corridorScaleXZ) / 0.5f;
			
			zPos = beapprochingFinalZ - maxZposChangeBy;
			k = beapprochingScaleXZ - maxKchangeBy;
		} else if (movementRate > movementRateRandomIntervaleMin && movementRate <= maxMovementRate) {
			// Over (0.45, 1], z = 140 - 130*rate and scale = 2.4 - 1.4*rate. At 1 this gives z 10
			// and scale 1; at 0.5 it gives z 75 and scale 1.7.
			float maxZposChangeBy = movementRate * (corridorFinalZ - finalZ);
			float maxKchangeBy = movementRate * (corridorScaleXZ - realScale);
			
			zPos = corridorFinalZ - maxZposChangeBy;
			k = corridorScaleXZ - maxKchangeBy;
		}
		
		// Type 1 always gets a season suffix, type 2 only in winter.
		string path = "Midera" + _type.ToString(World.invariantCultureInfo) + "/midera" + _type.ToString(World.invariantCultureInfo);
		// Type 1 in winter loads "Personage/Midera1/midera1_winter"; type 2 outside winter loads
		// "Personage/Midera2/midera2".
		if (_type == 1) {
			path = path + "_" + House.levelSeason;
		} else if (_type == 2 && House.levelSeason == "winter") {
			path = path + "_" + House.levelSeason;
		}
		// The 180-degree turn about Y makes the model face back toward the origin from its
		// positive-Z position.
		_midera = Instantiate(Resources.Load("Personage/" + path), new Vector3(0, 0, zPos), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
		_midera.name = "Midera";
		
		Transform _transform = _midera.transform;
		_transform.parent = House.tEnvironment;
		_transform.localScale = new Vector3(k, k, k);
		
		AnimationHandler animationHandler = _midera.AddComponent<AnimationHandler>();
		animationHandler.animation = _midera.animation["Take 001"];
		if (_type == 1) {
			// Type 1 plays its "Take 001" clip at a third of the speed of type 2.
			animationHandler.animationSpeed = 0.33f;
		} else {
			animationHandler.animationSpeed = 1;
		}
	}
	
	/// <summary>
	/// Move buffalo to scene
	/// </summary>
	/// <param name="movementTime">
	/// Time for movement
	/// </param>
	public static void MoveMidera(float movementTime)
	{
		// Progress only accumulates from the appear dream onward. Each call adds deltaTime /
		// movementTime; with 110 s this is about 0.009 per second, capped at 1.
		if (House.dreamNumber >= appearsAfterVisitHomeCount) {
			movementRate += Time.deltaTime / movementTime;
			if (movementRate > maxMovementRate) {
				movementRate = maxMovementRate;
			}
		}
	}
}
