/*
 * Draws the in-game overlay for each game area: the house clock, tutorial icons and hint text,
 * subtitles, a vignette that can pulse darker, a headache texture and debug readouts, plus the
 * diary page. Transition methods set the private state and load the textures and materials each
 * area needs. Update then recomputes per-frame values for that state, and OnGUI draws them. House
 * drawing depends on TransitionToHouse having run with fadeIn, since that is where the clock, the
 * tutorial dictionary and the changed vignette material are created. viewState limits what is
 * drawn.
 */
using UnityEngine;

public class HUD : GUIBase {

	public enum ViewTypes {NOTHING, BOTTOM, ALL};

	private enum States {HOUSE, DIARY, DAWN, CORRIDOR, FOREST, DREAM, MAIN_MENU}

	//positions for clock
	private const float clockOffsetFromBorders = 20f;
	private const float clockShiftY = 150f;
	private const float debugLeft = 20f;
	private const float debugTop1 = 60f;
	private const float debugTop2 = 100f;
	private const float debugTop3 = 140f;
	private const float debugRightShift = 150f;
	//subtitles
	private const float subtitlesBottomForest = 75f;
	private const float subtitlesBottomCorridor = 100f;
	private const float subtitlesBaseWidth = 800f;
	//diary
	private const float doublePageWidth = 1200f;
	private const float doublePageHeight = 900f;
	private const float diaryTextBaseWidth = 960f;
	private const float diaryTextBaseHeight = 700f;
	//clock pulse and transitions
	private const float clockPulseThreshold = 0.85f;
	private const float fastTransitionDuration = 0.25f;
	private const float slowTransitionDuration = 0.83f;
	private const float darknessThreshold = 0.2f;

	/// <summary>
	/// Chooses both the per-frame update and the draw routine. DAWN, DREAM and MAIN_MENU have no
	/// draw branch, so nothing is drawn in them.
	/// </summary>
	private States state;
	private float labelLeft;
	private float labelRightShift;
	private float labelTop;
	private float debugTopPos1;
	private float debugTopPos2;
	private float debugTopPos3;
	//subtitles
	private float subtitlesTop;
	private float subtitlesWidth;
	private float subtitlesLeft;
	private float currentTime;
	//diary page
	private Texture2D diaryPage;
	private float diaryWidth;
	private float diaryHeight;
	private float diaryTextWidth;
	private float diaryTextHeight;
	private float diaryLeft;
	private float diaryTop;
	private float diaryTextLeft;
	private float diaryTextTop;
	//clock
	private Texture2D clockTexture;
	private Texture2D clockGradientTexture;
	private Texture2D clockTopTexture;
	private Texture2D clockArrowSmall;
	private Texture2D clockArrowBig;
	private Material clockMaterial;
	private Vector2 clockPosition;
	private Vector2 clockSize;
	private Vector2 clockCenter;
	private Vector2 scale;
	private Vector2 newScale;
	private Vector2 arrowPosition;
	private Vector2 clockArrowSize;
	private float staticAngle;
	private float dynamicAngle;
	private float angle;
	//rotation
	private float rotation;
	//hydro vignette
	private Texture2D forestRootsTexture;
	public Material hydroVignetteMaterial;
	private Material hydroVignetteChangedMaterial;
	private bool isHydroVignetteChanging;
	private float hydroVChangeTimer;
	private float hydroVChangeDuration;
	private float hydroCurrentThreshold;
	private float hydroTargetThreshold;
	private float currentBloodOpacity;
	private float targetBloodAlpha;
	//positions for headache
	private Texture2D headacheTexture;
	public Material headacheMaterial;
	private float headacheLeft;
	private float headacheWidth;
	private float headacheHeight;
	//tutorial
	private System.Collections.Generic.Dictionary<Tutorial.TutorialTypes, Texture2D> tutorialDict;
	private Tutorial.TutorialTypes tutorialCurrentType;
	private Texture2D sandClockSand;
	public Material sandClockMaterial;
	private Vector3 iconPosition;
	//public
	public ViewTypes viewState = ViewTypes.ALL;
	/// <summary>
	/// Distance of the subtitle box from the screen bottom in base pixels. Transitions set it to
	/// 150 (house), 100 (corridor) or 75 (forest).
	/// </summary>
	private float subtitlesBottom = 150f;

	public HUD () {

	}

	/// <summary>
	/// Number of view types (3), used by ChangeViewState to wrap from the last one back to NOTHING.
	/// </summary>
	public static int enumLength = System.Enum.GetNames (typeof (ViewTypes)).Length;

	void Awake () {
		AdjustToCurrentResolution ();
	}

	#region set_parameters

	void Update () {
		AdjustToCurrentResolution ();

		if (state == States.HOUSE) {
			UpdateParametersHouse ();
		}
		if (state == States.DIARY) {
			SetParametersDiary ();
		}
		// The headache threshold follows Midera movement every frame in all three playable areas,
		// not only in the house.
		if (state == States.HOUSE || state == States.CORRIDOR || state == States.FOREST) {
			UpdateParametersRain ();
		}
	}

	override protected void Initialize () {
		World.styles [World.Styles.LABELS].SetStyleStates ();

		labelLeft = debugLeft * screenScaleW;
		labelRightShift = debugRightShift * screenScaleW;
		// The top offset reuses the left margin constant, so it is 20 base pixels scaled by the
		// width factor. DrawBlood also uses it as the headache texture's top.
		labelTop = debugLeft * screenScaleW;
		debugTopPos1 = debugTop1 * screenScaleW;
		debugTopPos2 = debugTop2 * screenScaleW;
		debugTopPos3 = debugTop3 * screenScaleW;
		// Derived from whatever subtitlesBottom holds at this point. Example: on a 1080-pixel
		// screen with scale 1 and bottom 150, the top is 930.
		subtitlesTop = Screen.height - subtitlesBottom * screenScaleW;

		subtitlesWidth = subtitlesBaseWidth * screenScaleW;
		subtitlesLeft = halfScreenWidth - subtitlesWidth / 2f;

		if (headacheTexture != null) {
			headacheWidth = headacheTexture.width * screenScaleH;
			// Height keeps the texture's aspect ratio. A 400x200 texture at scale 1.5 becomes 600
			// wide and 300 high.
			headacheHeight = headacheWidth * headacheTexture.height / headacheTexture.width;
			headacheLeft = halfScreenWidth - headacheWidth / 2f;
		}
	}

	void OnGUI () {
		if (state == States.HOUSE) {
			DrawHouse ();
		}
		if (state == States.DIARY) {
			DrawDiary ();
		}
		if (state == States.CORRIDOR) {
			DrawCorridor ();
		}
		if (state == States.FOREST) {
			DrawForest ();
		}
	}

	void SetParametersVignette () {
		forestRootsTexture = Resources.Load ("Interface/Bars/forest_roots_tex") as Texture2D;
		Shader shader = Shader.Find ("Custom/Bars/BarGradientBlack");
		// The previous material is destroyed before a new one replaces it, so repeated transitions
		// do not pile up materials. A threshold of 1.1 corresponds to zero vignette strength in
		// the encoding used by UpdateParametersHouse.
		Destroy (hydroVignetteMaterial);
		hydroVignetteMaterial = new Material (shader);
		hydroVignetteMaterial.SetFloat ("_Threshold", 1.1f);
		// The changed vignette material is rebuilt only in the house. The corridor and forest draw
		// the plain vignette, and SetViewModeForMainMenu and StartHydroVignetteChange expect this
		// material to exist.
		if (state == States.HOUSE) {
			Destroy (hydroVignetteChangedMaterial);
			hydroVignetteChangedMaterial = new Material (shader);
			hydroVignetteChangedMaterial.SetFloat ("_Threshold", 1.1f);
		}
	}

	void SetParametersRain () {
		// The headache texture and material exist only once the visit-home count reaches the
		// Midera threshold. Before that, DrawBlood and UpdateParametersRain skip them.
		if (House.dreamNumber >= Midera.appearsAfterVisitHomeCount) {
			headacheTexture = Resources.Load ("Interface/Bars/headache_tex") as Texture2D;
			// Unlike Initialize, this width scales by Screen.width over the base width rather
			// than screenScaleH.
			headacheWidth = headacheTexture.width * Screen.width / baseScreenWidth;
			headacheHeight = headacheWidth * headacheTexture.height / headacheTexture.width;
			headacheLeft = halfScreenWidth - headacheWidth / 2f;
			Shader shader = Shader.Find ("Custom/Bars/BarGradientAlpha");
			Destroy (headacheMaterial);
			headacheMaterial = new Material (shader);
			// On house level 1 the headache starts invisible; UpdateParametersRain later raises
			// its opacity with the camera zoom.
			if (state == States.HOUSE && House.level == 1) {
				headacheMaterial.SetFloat ("_Opacity", 0f);
			} else {
				headacheMaterial.SetFloat ("_Opacity", 1f);
			}
			headacheMaterial.SetFloat ("_Threshold", Midera.movementRate);
		}
	}

	#endregion

	#region view_house

	public void TransitionToHouse (bool fadeIn = true) {
		state = States.HOUSE;
		viewState = ViewTypes.ALL;

		if (fadeIn) {
			//clock
			if (Screen.width < 1280) {
				clockPosition = new Vector2 (-5f, 0f);
				clockSize = new Vector2 (79f, 77f);
				clockArrowSize = new Vector2 (clockSize.x - 32f, clockSize.y - 32f);
				clockTexture = Resources.Load ("Interface/Bars/Clock/head_clock_bl_s") as Texture2D;
				clockGradientTexture = Resources.Load ("Interface/Bars/Clock/head_clock_fa_s") as Texture2D;
				clockTopTexture = Resources.Load ("Interface/Bars/Clock/head_clock_tl_s") as Texture2D;
				clockArrowSmall = Resources.Load ("Interface/Bars/Clock/head_clock_arrow_s_s") as Texture2D;
				clockArrowBig = Resources.Load ("Interface/Bars/Clock/head_clock_arrow_b_s") as Texture2D;
			} else {
				clockPosition = new Vector2 (-25f, -20f);
				clockSize = new Vector2 (158f, 154f);
				clockArrowSize = new Vector2 (clockSize.x - 64f, clockSize.y - 64f);
				clockTexture = Resources.Load ("Interface/Bars/Clock/head_clock_bl") as Texture2D;
				clockGradientTexture = Resources.Load ("Interface/Bars/Clock/head_clock_fa") as Texture2D;
				clockTopTexture = Resources.Load ("Interface/Bars/Clock/head_clock_tl") as Texture2D;
				clockArrowSmall = Resources.Load ("Interface/Bars/Clock/head_clock_arrow_s") as Texture2D;
				clockArrowBig = Resources.Load ("Interface/Bars/Clock/head_clock_arrow_b") as Texture2D;
			}
			// The arrows' top-left is the clock position shifted by the arrow size. Large clock
			// example: (-25,-20) plus (94,90) gives (69,70). Small clock: (-5,0) plus (47,45)
			// gives (42,45).
			arrowPosition = new Vector2 (clockPosition.x + clockArrowSize.x, clockPosition.y + clockArrowSize.y);

			Shader shader = Shader.Find ("Custom/Bars/Clock");
			clockMaterial = new Material (shader);
			clockMaterial.SetTexture ("_MainTex", clockTexture);
			clockMaterial.SetTexture ("_GradientTex", clockGradientTexture);

			// Pivot for the clock's scale and rotation. Large clock: (-25,-20) plus (158,154)
			// gives (133,134).
			clockCenter = new Vector2 (clockPosition.x + clockSize.x, clockPosition.y + clockSize.y);

			//vignette
			SetParametersVignette ();

			//headache
			SetParametersRain ();

			//tutorial
			tutorialDict = new System.Collections.Generic.Dictionary<Tutorial.TutorialTypes, Texture2D> ();
			tutorialDict [Tutorial.TutorialTypes.OPEN_DOOR] = Resources.Load ("Interface/Tutorial/open_door_icon") as Texture2D;
			// Several types share one texture. Both light types use the lamp icon, and the three
			// sand-clock types below are drawn through sandClockMaterial in DrawHouse.
			tutorialDict [Tutorial.TutorialTypes.TURN_ON_LIGHT] = tutorialDict [Tutorial.TutorialTypes.REPAIR_LIGHT] = Resources.Load ("Interface/Tutorial/lamp_icon") as Texture2D;
			tutorialDict [Tutorial.TutorialTypes.INTERIOR] = tutorialDict [Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS] = tutorialDict [Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS] = Resources.Load ("Interface/Tutorial/sand_clock") as Texture2D;
			tutorialDict [Tutorial.TutorialTypes.HIDE] = Resources.Load ("Interface/Tutorial/hide_icon") as Texture2D;
			sandClockSand = Resources.Load ("Interface/Tutorial/sand_clock_sand") as Texture2D;
			sandClockMaterial = new Material (Shader.Find ("Custom/SandClock"));
			sandClockMaterial.SetTexture ("_MainTex", tutorialDict [Tutorial.TutorialTypes.INTERIOR]);
			sandClockMaterial.SetTexture ("_GradientTex", sandClockSand);
			// The sand fill starts at 0 and is set elsewhere through the public sandClockMaterial.
			sandClockMaterial.SetFloat ("_Threshold", 0f);

			//diary
			diaryPage = Resources.Load ("Interface/Diary/diary_page1") as Texture2D;

			//subtitles
			subtitlesBottom = 150f;

			isHydroVignetteChanging = false;
		}
	}

	public void SetViewModeForMainMenu () {
		viewState = ViewTypes.ALL;
		rotation = 0f;
		// The scale is cleared here, but UpdateClockValues refills it straight away from the
		// current rotation, which is now 0.
		scale = Vector2.zero;

		UpdateClockValues ();

		// Both vignette materials must already exist, so a house transition must have run before
		// this is called.
		hydroVignetteMaterial.SetFloat ("_Threshold", 1.1f);
		hydroVignetteChangedMaterial.SetFloat ("_Threshold", 1.1f);

		DeleteHints ();

		if (House.dreamNumber >= Midera.appearsAfterVisitHomeCount && headacheTexture == null) {
			SetParametersRain ();
		}
	}

	#endregion

	#region view_update_house

	private void UpdateParametersHouse () {
		World.StyleStruct subtitlesStyle = World.styles [World.Styles.SUBTITLES];
		subtitlesStyle.SetStyleStates ();
		World.styles [World.Styles.TUTORIAL].SetStyleStates ();

		UpdateClockValues ();

		if (isHydroVignetteChanging) {
			// Timing uses real time since startup rather than frame time, so the pulse runs at the
			// same speed whatever the time scale.
			float deltaTime = Time.realtimeSinceStartup - currentTime;
			currentTime = Time.realtimeSinceStartup;
			hydroVChangeTimer += deltaTime;
			float progress = hydroVChangeTimer / hydroVChangeDuration;
			float targetThreshold;
			float targetColorR;
			// The change runs in two phases. The first rises from the current to the requested
			// strength. On reaching it, the target becomes 0 and the timer restarts, so the second
			// phase fades back. The change stops once a phase ends with the current value above
			// the target.
			if (progress >= 1f) {
				targetThreshold = hydroTargetThreshold;
				targetColorR = targetBloodAlpha;
				if (hydroTargetThreshold > hydroCurrentThreshold) {
					hydroVChangeTimer = 0f;
					hydroCurrentThreshold = hydroTargetThreshold;
					hydroTargetThreshold = 0f;
					currentBloodOpacity = targetBloodAlpha;
					targetBloodAlpha = 0f;
				} else if (hydroCurrentThreshold > hydroTargetThreshold) {
					isHydroVignetteChanging = false;
				}
			} else {
				// Linear interpolation. Example: from 0 toward 0.5 at progress 0.4 gives strength
				// 0.2 and blood red 0.08 when heading to 0.2.
				targetThreshold = hydroCurrentThreshold + (hydroTargetThreshold - hydroCurrentThreshold) * progress;
				targetColorR = currentBloodOpacity + (targetBloodAlpha - currentBloodOpacity) * progress;
			}
			// Strength s is stored as 1.1 - 1.1*s. Strength 0 gives 1.1 (no vignette), strength 1
			// gives 0, and StartHydroVignetteChange decodes it with the inverse formula.
			hydroVignetteChangedMaterial.SetFloat ("_Threshold", 1.1f - targetThreshold * 1.1f);
			hydroVignetteChangedMaterial.SetVector ("_ResultColor", new Vector4 (targetColorR, 0f, 0f, 1f));
		}
		// Tutorial icons only follow the hero while the camera is still and outside mode transitions.
		if (tutorialDict.ContainsKey (tutorialCurrentType) && World.gameCamera.cameraMoveState == GameCamera.CameraMoveStates.STILL && !World.isMovingToAnotherMode) {
			ResetOffsetPos ();
		}
		// Called every house frame, whatever the icon state.
		Tutorial.setHiden ();
	}

	private void UpdateClockValues () {
		float pulse;
		if (World.hero.ClockWindUp != null) {
			// With a midera present the clock pulses at a fixed rate and half strength.
			rotation += 3.1415f * Time.deltaTime * 5f;
			pulse = 0.5f;
		} else if (House.dawnTimeReversed >= 0f) {
			rotation += 3.1415f * Time.deltaTime * House.dawnTimeReversed * 5f;
			// Near dawn the pulse grows from 0 at 0.85 to full at 1. Example: 0.925 gives
			// (0.925-0.85)/0.15 = 0.5. The rotation speed is also scaled by the dawn value.
			if (House.dawnTimeReversed > clockPulseThreshold) {
				pulse = (House.dawnTimeReversed - clockPulseThreshold) / (1f - clockPulseThreshold);
			} else {
				pulse = 0f;
			}
		} else {
			rotation += 3.1415f * Time.deltaTime * 2.5f;
			pulse = 0.5f;
		}
		// The pulse stretches the clock by at most 5 percent, with x and y out of phase by one
		// radian. newScale holds the reciprocals that DrawHouse uses to undo the scaling.
		scale.x = 1f + 0.05f * pulse * Mathf.Sin (rotation);
		scale.y = 1f + 0.05f * pulse * Mathf.Sin (rotation + 1f);
		newScale = new Vector2 (1f / scale.x, 1f / scale.y);

		// The small arrow turns once over the whole dawn range, offset by -150 degrees, and the
		// big arrow turns 60 times as fast. Example: dawn 0.5 gives 30 and 10800 degrees, so angle
		// is -10830 and cancels both.
		staticAngle = 360f * House.dawnTimeReversed - 150f;
		dynamicAngle = 360f * (House.dawnTimeReversed * 60f);
		angle = - dynamicAngle - staticAngle;

		// The clock face's fill threshold falls as the dawn value rises: 1 at 0, and 0 at 1.
		clockMaterial.SetFloat ("_Threshold", 1f - House.dawnTimeReversed);
	}

	private void DrawHouse () {
		if (viewState == ViewTypes.ALL) {
			// Debug readouts for level, visits, level time and insanity, shown only in HPF view
			// mode.
			if (World.HPFViewMode) {
				GUI.Label (new Rect (Screen.width - labelRightShift, labelTop, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Level: " + House.level.ToString (World.invariantCultureInfo), World.styles [World.Styles.LABELS].style);
				GUI.Label (new Rect (Screen.width - labelRightShift, debugTopPos1, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Visit home: " + House.dreamNumber.ToString (World.invariantCultureInfo), World.styles [World.Styles.LABELS].style);
				GUI.Label (new Rect (Screen.width - labelRightShift, debugTopPos2, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Time: " + Mathf.Floor (House.levelTime) + " s", World.styles [World.Styles.LABELS].style);
				GUI.Label (new Rect (Screen.width - labelRightShift, debugTopPos3, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Insanity: " + Mathf.RoundToInt (World.hero.Insanity * 100f), World.styles [World.Styles.LABELS].style);
			}

			// Graphics.DrawTexture is used only during the Repaint event, so layout and input
			// passes do not draw the vignette.
			if (Event.current.type.Equals (EventType.Repaint)) {
				Graphics.DrawTexture (new Rect (0f, 0f, Screen.width, Screen.height), forestRootsTexture, hydroVignetteChangedMaterial);
			}

			//draw item in tutorial
			if (tutorialDict.ContainsKey (tutorialCurrentType) && World.gameCamera.cameraMoveState == GameCamera.CameraMoveStates.STILL && !World.isMovingToAnotherMode) {
				// The icon size comes from the Tutorial table, and its position from
				// ResetOffsetPos.
				Rect iconRect = new Rect (iconPosition.x, iconPosition.y, Tutorial.tutStruct [tutorialCurrentType].size.x, Tutorial.tutStruct [tutorialCurrentType].size.y);
				if (tutorialCurrentType == Tutorial.TutorialTypes.INTERIOR || tutorialCurrentType == Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS || tutorialCurrentType == Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS) {
					Graphics.DrawTexture (iconRect, tutorialDict [tutorialCurrentType], sandClockMaterial);
				} else {
					GUI.DrawTexture (iconRect, tutorialDict [tutorialCurrentType]);
				}
			}

			// On house level 1 the headache is drawn only once the zoom-out reaches 0.2.
			if (House.level != 1 || (House.level == 1 && World.gameCamera.zoomValue >= darknessThreshold)) {
				DrawBlood ();
			}

			// The GUI matrix changes add up. The clock is scaled, then each arrow is drawn after
			// one more rotation. Rotating by angle undoes both rotations, and newScale undoes the
			// scale, so hints and subtitles drawn afterwards are not transformed. Rotation is
			// undone before scale, reversing the order they were applied.
			GUIUtility.ScaleAroundPivot (new Vector2 (scale.x, scale.y), clockCenter);
			Graphics.DrawTexture (new Rect (clockPosition.x, clockPosition.y, clockTexture.width, clockTexture.height), clockTexture, clockMaterial);
			Graphics.DrawTexture (new Rect (clockPosition.x, clockPosition.y, clockTopTexture.width, clockTopTexture.height), clockTopTexture);
			GUIUtility.RotateAroundPivot (staticAngle, clockCenter);
			Graphics.DrawTexture (new Rect (arrowPosition.x, arrowPosition.y, clockArrowSmall.width, clockArrowSmall.height), clockArrowSmall);
			GUIUtility.RotateAroundPivot (dynamicAngle, clockCenter);
			Graphics.DrawTexture (new Rect (arrowPosition.x, arrowPosition.y, clockArrowBig.width, clockArrowBig.height), clockArrowBig);
			GUIUtility.RotateAroundPivot (angle, clockCenter);
			GUIUtility.ScaleAroundPivot (newScale, clockCenter);
		}
		// Hints and subtitles are drawn even when viewState is not ALL; those methods check
		// viewState themselves.
		DrawHints ();
		DrawAdditionalMessage ();
	}

	#endregion

	#region view_diary

	public void SetViewModeForDiary () {
		state = States.DIARY;
		SetParametersDiary ();
	}

	private void SetParametersDiary () {
		World.styles [World.Styles.DIARY].SetStyleStates ();

		// Both page dimensions use the width factor, which keeps the 1200x900 page's 4:3 shape.
		// Page and text box are centered on the screen.
		diaryWidth = screenScaleW * doublePageWidth;
		diaryHeight = screenScaleW * doublePageHeight;

		diaryTextWidth = screenScaleW * diaryTextBaseWidth;
		diaryTextHeight = screenScaleW * diaryTextBaseHeight;

		diaryLeft = halfScreenWidth - diaryWidth / 2f;
		diaryTop = halfScreenHeight - diaryHeight / 2f;
		diaryTextLeft = halfScreenWidth - diaryTextWidth / 2f;
		diaryTextTop = halfScreenHeight - diaryTextHeight / 2f;
	}

	#endregion

	#region gui_diary

	private void DrawDiary () {
		GUI.DrawTexture (new Rect (diaryLeft, diaryTop, diaryWidth, diaryHeight), diaryPage);
		GUI.Label (new Rect (diaryTextLeft, diaryTextTop, diaryTextWidth, diaryTextHeight), Diary.diaryInst.paper, World.styles [World.Styles.DIARY].style);
	}

	#endregion

	#region other_modes

	public void TransitionToDawn () {
		state = States.DAWN;
	}

	public void TransitionToCorridor () {
		state = States.CORRIDOR;
		viewState = ViewTypes.ALL;
		SetParametersVignette ();
		SetParametersRain ();
		subtitlesBottom = subtitlesBottomCorridor;
	}

	private void DrawCorridor () {
		if (viewState == ViewTypes.ALL) {
			// Corridor debug readouts show corridor time on the right and insanity on the left.
			if (World.corridorViewMode) {
				GUI.Label (new Rect (Screen.width - labelRightShift, debugTopPos1, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Time: " + Mathf.Floor (Corridor.corridorTime) + " s", World.styles [World.Styles.LABELS].style);
				GUI.Label (new Rect (labelLeft, debugTopPos1, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Insanity: " + Mathf.RoundToInt (World.hero.Insanity * 100f), World.styles [World.Styles.LABELS].style);
			}
			DrawHydroVignette ();
			DrawBlood ();
		}
		DrawAdditionalMessage ();
	}

	public void TransitionToForest () {
		state = States.FOREST;
		viewState = ViewTypes.ALL;
		SetParametersVignette ();
		SetParametersRain ();
		// A new empty dictionary means no tutorial icon can be drawn or placed in the forest. The
		// current hint is also cleared.
		tutorialDict = new System.Collections.Generic.Dictionary<Tutorial.TutorialTypes, Texture2D> ();
		DeleteHints ();
		subtitlesBottom = subtitlesBottomForest;
	}

	private void DrawForest () {
		if (viewState == ViewTypes.ALL) {
			if (World.corridorViewMode) {
				GUI.Label (new Rect (Screen.width - labelRightShift, debugTopPos1, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Time: " + Mathf.Floor (Forest.PLAY_TIME) + " s", World.styles [World.Styles.LABELS].style);
				GUI.Label (new Rect (labelLeft, debugTopPos1, 100f, World.styles [World.Styles.LABELS].style.fontSize), "Insanity: " + Mathf.RoundToInt (World.hero.Insanity * 100f), World.styles [World.Styles.LABELS].style);
			}
			DrawHydroVignette ();
			DrawBlood ();
		}

		DrawHints ();
		DrawAdditionalMessage ();
	}

	private void UpdateParametersRain () {
		if (House.dreamNumber >= Midera.appearsAfterVisitHomeCount) {
			// On house level 1, once the zoom reaches 0.2, the headache opacity equals the zoom
			// value. This matches the draw condition in DrawHouse.
			if ((state == States.HOUSE) && House.level == 1 && World.gameCamera.zoomValue >= darknessThreshold) {
				headacheMaterial.SetFloat ("_Opacity", World.gameCamera.zoomValue);
			}
			// Per frame, the threshold is the Midera movement rate scaled by 1.1/0.9, so 0.45
			// becomes 0.55. This replaces the unscaled value set in SetParametersRain.
			headacheMaterial.SetFloat ("_Threshold", Midera.movementRate * 1.1f / 0.9f);
		}
	}

	public void StartHydroVignetteChange (float threshold) {
		// The current strength is decoded from the material, so a new request continues from
		// whatever the vignette shows now.
		hydroCurrentThreshold = 1f - hydroVignetteChangedMaterial.GetFloat ("_Threshold") / 1.1f;
		currentBloodOpacity = hydroVignetteChangedMaterial.GetVector ("_ResultColor").x;
		// Only requests stronger than the current strength start a change; weaker or equal ones
		// are ignored.
		if (hydroCurrentThreshold < threshold) {
			hydroTargetThreshold = threshold;
			// The blood tint always rises toward 0.2, whatever strength is requested.
			targetBloodAlpha = darknessThreshold;
			isHydroVignetteChanging = true;
			hydroVChangeTimer = 0f;
			// A full-strength request (1) runs each phase in 0.25 seconds. Any other runs each
			// phase in 0.83 seconds.
			if (threshold == 1f) {
				hydroVChangeDuration = fastTransitionDuration;
			} else {
				hydroVChangeDuration = slowTransitionDuration;
			}
			currentTime = Time.realtimeSinceStartup;
		}
	}

	public void TransitionToDream () {
		state = States.DREAM;
	}

	public void TransitionToMainMenu () {
		state = States.MAIN_MENU;
	}

	#endregion

	#region draw_effects

	private void DrawHydroVignette () {
		if (Event.current.type.Equals (EventType.Repaint)) {
			Graphics.DrawTexture (new Rect (0f, 0f, Screen.width, Screen.height), forestRootsTexture, hydroVignetteMaterial);
		}
	}

	private void DrawBlood () {
		// Drawn only once the visit-home count reaches the Midera threshold, which is also when
		// the headache texture is loaded, and only during Repaint.
		if (House.dreamNumber >= Midera.appearsAfterVisitHomeCount && Event.current.type.Equals (EventType.Repaint)) {
			Graphics.DrawTexture (new Rect (headacheLeft, labelTop, headacheWidth, headacheHeight), headacheTexture, headacheMaterial);
		}
	}

	private void DrawHints () {
		if (viewState == ViewTypes.ALL || viewState == ViewTypes.BOTTOM) {
			// In the house, hints show only while the camera is still; other areas always allow them.
			if (state != States.HOUSE || (state == States.HOUSE && World.gameCamera.cameraMoveState == GameCamera.CameraMoveStates.STILL)) {
				// Hints share the subtitle box with the hero's speech, so they are hidden while
				// the hero talks.
				if (!World.isMovingToAnotherMode && !Hero.IsTalking) {
					Tutorial.TutorialStruct hint = Tutorial.tutStruct [tutorialCurrentType];
					// Types with empty text, such as NONE after DeleteHints, draw nothing.
					if (hint.text != string.Empty) {
						DrawLabel (new Rect (subtitlesLeft, subtitlesTop, subtitlesWidth, Screen.height), Tutorial.tutStruct [tutorialCurrentType].text, World.Styles.TUTORIAL);
					}
				}
			}
		}
	}

	private void DrawAdditionalMessage () {
		if (viewState == ViewTypes.ALL || viewState == ViewTypes.BOTTOM) {
			// Speech is shown only while the camera is on its target.
			if (Hero.IsTalking && World.gameCamera.isOnTarget) {
				DrawLabel (new Rect (subtitlesLeft, subtitlesTop, subtitlesWidth, Screen.height), World.hero.HeroSpeech, World.Styles.SUBTITLES);
			}
		}
	}

	#endregion

	#region UPDATE_HUD
	#region tutorial

	public void SetTutorialType (string key) {
		// Maps a text key to a tutorial type. An unknown key leaves the current type unchanged.
		switch (key) {
		case "tutorial_open_door":
			tutorialCurrentType = Tutorial.TutorialTypes.OPEN_DOOR;
			break;
		case "tutorial_open_door_progress":
			tutorialCurrentType = Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS;
			break;
		case "tutorial_turn_on_light":
			tutorialCurrentType = Tutorial.TutorialTypes.TURN_ON_LIGHT;
			break;
		case "tutorial_repair_light":
			tutorialCurrentType = Tutorial.TutorialTypes.REPAIR_LIGHT;
			break;
		case "tutorial_repair_light_progress":
			tutorialCurrentType = Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS;
			break;
		case "tutorial_interior":
			tutorialCurrentType = Tutorial.TutorialTypes.INTERIOR;
			break;
		case "tutorial_clock":
			tutorialCurrentType = Tutorial.TutorialTypes.CLOCK;
			break;
		case "tutorial_hide":
			tutorialCurrentType = Tutorial.TutorialTypes.HIDE;
			break;
		case "tutorial_portal":
			tutorialCurrentType = Tutorial.TutorialTypes.PORTAL;
			break;
		case "tutorial_zoom_out_win":
			tutorialCurrentType = Tutorial.TutorialTypes.ZOOM_OUT_WIN;
			break;
		case "tutorial_zoom_out_mac":
			tutorialCurrentType = Tutorial.TutorialTypes.ZOOM_OUT_MAC;
			break;
		case "tutorial_forest_ver_move":
			tutorialCurrentType = Tutorial.TutorialTypes.FOREST_VER_MOVE;
			break;
		case "tutorial_forest_house":
			tutorialCurrentType = Tutorial.TutorialTypes.FOREST_HOUSE;
			break;
		}
		
		// Only types with an icon need a screen position.
		if (tutorialDict.ContainsKey (tutorialCurrentType)) {
			ResetOffsetPos ();
		}
	}

	public void ResetOffsetPos () {
		float iconOffset;
		if (tutorialCurrentType == Tutorial.TutorialTypes.REPAIR_LIGHT_PROGRESS) {
			// The height above the hero where the icon sits depends on the type: 2.05 for light
			// repair progress, 1.7 for door progress, 1.9 otherwise.
			iconOffset = 2.05f;
		} else if (tutorialCurrentType == Tutorial.TutorialTypes.OPEN_DOOR_PROGRESS) {
			iconOffset = 1.7f;
		} else {
			iconOffset = 1.9f;
		}
		Vector3 pos = World.gameCamera.thisCamera.WorldToScreenPoint (new Vector3 (World.hero.XPos, World.hero.YPos + iconOffset, 1.45f));
		// Screen y is flipped because WorldToScreenPoint counts from the bottom while GUI counts
		// from the top. The icon is then centered on the point by subtracting half its size.
		iconPosition = new Vector3 (pos.x - Tutorial.tutStruct [tutorialCurrentType].size.x / 2f, Screen.height - pos.y - Tutorial.tutStruct [tutorialCurrentType].size.y / 2f, 0f);
	}

	public void DeleteHints () {
		tutorialCurrentType = Tutorial.TutorialTypes.NONE;
		// The shared Tutorial.lastTut is reset too so both sides agree that no hint is active.
		Tutorial.lastTut = tutorialCurrentType;
	}

	#endregion

	public void ChangeViewState (int stateIndex) {
		// -1 cycles NOTHING, BOTTOM, ALL and wraps back to NOTHING. Any other value is cast
		// straight to ViewTypes.
		if (stateIndex != -1) {
			viewState = (ViewTypes)stateIndex;
		} else {
			if ((int)viewState == enumLength - 1) {
				viewState = ViewTypes.NOTHING;
			} else {
				viewState = (ViewTypes)((int)viewState + 1);
			}
		}
	}
	#endregion
}
