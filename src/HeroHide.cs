using UnityEngine;

public class HeroHide : Visibility
{
	#region PoseTypes

	public enum PoseTypes
	{
		STAND = 0, 
		SIT
	}

	#endregion PoseTypes

	#region States

	private enum States
	{
		APPEAR = 0, 
		STABLE, 
		DISAPPEAR
	}

	#endregion States
	
	public PoseTypes PoseType;
	/// <summary>
	/// Layer id
	/// </summary>
	public int LayerId = 0;
	private States state = States.APPEAR;
	private float disappearTimer = 0f;
	/// <summary>
	/// Length in seconds of both the slide-in and the fade-out.
	/// </summary>
	private float elevatorTimer = 0.25f;
	private float startHeroY;
	private float endHeroY;
	
	void Awake()
	{
		// Set here so the appear countdown starts full on the first Update.
		disappearTimer = elevatorTimer;
	}
	
	// Use this for initialization
	void Start()
	{
		transformBase = gameObject.transform;
		
		XPos = transformBase.position.x;
		YPos = transformBase.position.y;
		ZPos = transformBase.position.z;
		
		// A standing pose renders from this object itself, while a sitting pose renders from the
		// child "hero_hide_sit". Only the chosen object gets LayerId.
		if (PoseType == PoseTypes.STAND) {
			Renderer = gameObject.renderer;
			gameObject.layer = LayerId;
		} else if (PoseType == PoseTypes.SIT) {
			var child = gameObject.transform.FindChild("hero_hide_sit").gameObject;
			Renderer = child.renderer;
			child.layer = LayerId;
		}
		
		// Starts fully hidden and then fades to visible over the same 0.25 seconds as the slide.
		SetVisibility(Layers.LAYER_AI, 0);
		FadeTo(Layers.LAYER_AI, 1, elevatorTimer);
		
		startHeroY = gameObject.transform.position.y;
		// The target height is read once, so later hero movement is not followed.
		endHeroY = World.hero.YPos;
	}
	
	void Update()
	{
		if (state == States.APPEAR) {
			OnStateAppear();
		}
		
		if (state == States.DISAPPEAR) {
			OnStateDisappear();
		}
		
		if (base.state == VisibilityStates.CHANGE) {
			UpdateVisibilty();
		}
	}
	
	/// <summary>
	/// On stage appear
	/// </summary>
	private void OnStateAppear()
	{
		if (disappearTimer > 0) {
			disappearTimer -= Time.deltaTime;
			// t is the fraction of time elapsed. With a start of 2, an end of 0 and 0.1 s passed,
			// t=0.4 and Y=1.2.
			float t = (elevatorTimer - disappearTimer) / elevatorTimer;
			// Forces the exact end height when the last frame overshoots.
			if (t >= 1.0f) {
				YPos = endHeroY;
				transformBase.position = new Vector3(XPos, YPos, ZPos);
			} else {
				YPos = startHeroY + (endHeroY - startHeroY) * t;
				transformBase.position = new Vector3(XPos, YPos, ZPos);
			}
		} else {	
			state = States.STABLE;
		}
	}
	
	/// <summary>
	/// Disappear
	/// </summary>
	public void Disappear()
	{
		// Restarts the shared timer, so the destroy happens as the fade-out ends.
		disappearTimer = elevatorTimer;
		FadeTo(Layers.LAYER_AI, 0, elevatorTimer);
		state = States.DISAPPEAR;
	}
	
	/// <summary>
	/// On stage disappear
	/// </summary>
	private void OnStateDisappear()
	{
		if (disappearTimer > 0) {
			disappearTimer -= Time.deltaTime;
		} else {
			Destroy(gameObject);
		}
	}
}
