/*
 * Shows a centered disclaimer text on its own GameObject, then moves on to the main menu when a
 * countdown ends or the player presses a key. Show creates the object and sets the text. While the
 * shared static state is RUN, Update runs the countdown and checks for input. Hide sets the state
 * to STOP and darkens the screen toward the main menu.
 */
using UnityEngine;

public class Disclaimer : GUIBase {

	private enum States {RUN, STOP}

	public static GameObject gameObj;

	/// <summary>
	/// Static, so the RUN/STOP flag is shared by every Disclaimer instance rather than held per
	/// object.
	/// </summary>
	private static States state;

	private const float labelWidth = 1000f;
	private const float labelHeight = 62f;
	private float textWidth;
	private float textHeight;
	private float posX;
	private float posY;
	private string text;
	private float timer;
	private bool firstUpdate;

	public Disclaimer () {

	}

	void Awake () {
		state = States.RUN;
		AdjustToCurrentResolution ();
		// The countdown starts at 62 seconds, taken from the label height constant, and falls by
		// the frame time in UpdateRun.
		timer = labelHeight;
		firstUpdate = true;
	}

	void Update () {
		AdjustToCurrentResolution ();
		if (state == States.RUN) {
			UpdateRun ();
		}
	}

	#region set_parameters

	override protected void Initialize () {
		World.StyleStruct labelStyle = World.styles [World.Styles.DISCLAIMER];
		labelStyle.SetStyleStates ();

		textWidth = screenScaleW * labelWidth;
		textHeight = World.styles [World.Styles.DISCLAIMER].style.CalcHeight (new GUIContent (text), textWidth);

		posX = halfScreenWidth - textWidth / 2f;
		posY = halfScreenHeight - textHeight / 2f;
	}

	#endregion

	private void UpdateRun () {
		if (timer > 0f) {
			timer -= Time.deltaTime;
		} else {
			// After the first Hide the static state is STOP, so Update no longer calls UpdateRun
			// and this call is not repeated each frame.
			Hide ();
		}

		if (!World.logger.enabled) {
			// A key still held when the disclaimer appears does not skip it: presses count only
			// after a frame with no key down. Tab never skips, and no key skips while the logger
			// is enabled.
			if (firstUpdate) {
				if (!Input.anyKey) {
					firstUpdate = false;
				}
			} else {
				if (Input.anyKeyDown && (!Input.GetKeyDown (KeyCode.Tab))) {
					Hide ();
				}
			}
		}
	}

	#region gui

	void OnGUI () {
		GUI.Label (new Rect (posX, posY, textWidth, textHeight), text, World.styles [World.Styles.DISCLAIMER].style);
	}

	public static void Show (string key) {
		World.logger.WriteLine ("Show DISCLAIMER.", false);
		World.gameCamera.AssignForBlackBackground (false);

		gameObj = new GameObject ("Disclaimer");
		Disclaimer disclaimer = gameObj.AddComponent<Disclaimer> ();
		// The text is looked up in World.texts only after AddComponent, which has already run
		// Awake on the new component.
		disclaimer.text = World.texts [key];
	}

	public static void Hide () {
		World.logger.WriteLine ("Hide DISCLAIMER.", false);
		state = States.STOP;
		ScreenDarken.DarkenScreen (ScreenDarken.Actions.MAIN_MENU);
	}

	#endregion
}
