/*
 * Builds and draws an IMGUI menu with a main button stack, two yes/no confirmation screens and a
 * language picker, and currentState selects which one is active. OpenMainMenu creates the host
 * GameObject and records the game state to restore. Awake decides which buttons exist and computes
 * their unscaled offsets, and Initialize, the GUIBase override, scales those offsets by
 * GUIBase.screenScaleW and centres them for the current state. OnGUI sends each frame to the view
 * that matches currentState, and its buttons change currentState, start a ScreenDarken action,
 * resume the game or quit. Preload must run first, because the views read the static strings and
 * texture it fills.
 */
using System;
using UnityEngine;

/// <summary>
/// Menu shown both at start-up and as an in-game pause overlay (World.OverrideMenu). Layout fields
/// are computed once in Awake in unscaled units, then multiplied by GUIBase.screenScaleW in
/// Initialize.
/// </summary>
public class MainMenu : GUIBase {
	
	/// <summary>
	/// Unscaled layout sizes that Initialize multiplies by GUIBase.screenScaleW. labelHeight is
	/// also used as the width of the Yes/No buttons and as an offset in yesButtonBaseX, not only as
	/// a label height.
	/// </summary>
	private const float buttonWidth				= 300.00f;
	private const float labelHeight				= 125.00f;
	private const float buttonHeight			= 50.00f;
	private const float buttonMargin			= 65.00f;
	private const float confirmWidth			= 1000.00f;
	private const float confirmMargin			= 25.00f;
	private const float confirmLabelHeight		= 50.00f;

	/// <summary>
	/// Set by OpenMainMenu. ContinueGame and Movie.PlayScene destroy MainMenuObject to close the
	/// menu.
	/// </summary>
	public static GameObject MainMenuObject;
	public static MainMenu MainMenuMono;
	/// <summary>
	/// Starts at MAIN, the enum's zero value, and both OnGUI and Initialize branch on it. OnGUI has
	/// no view for EXIT or OPTIONS, so in those states it draws only the optional background and
	/// the cursor.
	/// </summary>
	public States currentState;
	
	/// <summary>
	/// ContinueGame writes this state back to World.gameState. It is static, so the latest
	/// OpenMainMenu call sets it.
	/// </summary>
	private static World.States gameStateToGo;
	
	/// <summary>
	/// Localised labels that Preload fills from World.texts, using keys with World.LanguageToUse as
	/// a suffix. They are not refreshed if the language changes while they are loaded.
	/// </summary>
	private static string newGameString;
	private static string newGameConfirmString;
	private static string continueString;
	private static string creditsString;
	private static string exitString;
	private static string exitConfirmString;
	private static string labelYesString;
	private static string labelNoString;
	
	private static Texture2D backgroundTexture;
	
	/// <summary>
	/// True only for the pause overlay over a running game. OnGUI then covers the whole screen with
	/// backgroundTexture before drawing anything else.
	/// </summary>
	private bool isOverlayVisible;
	/// <summary>
	/// totalButtonHeight, confirmHeight, the Base X values, the PreWW2 offsets and the
	/// ...ButtonPosY offsets are unscaled values set in Awake, and -1 in a slot offset marks a
	/// hidden button. The remaining fields are scaled results written by Initialize.
	/// </summary>
	private float totalButtonHeight;
	private float confirmHeight;
	private float yesButtonBaseX;
	private float noButtonBaseX;
	private float totalButtonPosY;
	private float totalButtonWidth;
	private float buttonHeightWW2;
	private float overlayPosX;
	private float overlayPosY;
	private float confirmButtonPosX;
	private float confirmButtonPosY;
	private float confirmLabelWidth;
	private float confirmTextHeight;
	private float confirmButtonWidth;
	private float confirmLabelPosX;
	private float yesButtonPosX;
	private float noButtonPosX;
	private float confirmLabelPosY;
	private float contPosYPreWW2;
	private float newGamePosYPreWW2;
	private float optionsButtonPosY;
	private float creditsButtonPosY;
	private float exitButtonPosY;
	/// <summary>
	/// Scaled Y offsets inside the MainView group. Initialize writes them only in the MAIN or
	/// OPTIONS state.
	/// </summary>
	private float contPosY;
	private float newGamePosY;
	private float creditsPosY;
	private float exitPosY;
	/// <summary>
	/// Set on the Main Menu button's press, so ContinueGame runs only on a release that follows a
	/// press this menu has seen. A button already held when the menu opened therefore does not
	/// close it on release.
	/// </summary>
	private bool mainMenuKeyPressed;
	/// <summary>
	/// Set in Awake when PlayerPrefs holds an Autosave key. It adds the Continue slot and makes New
	/// Game ask for confirmation first.
	/// </summary>
	private bool hasAutosave = false;
	/// <summary>
	/// Cleared after a click that starts a transition, so later clicks are ignored. Nothing in this
	/// class sets it back to true.
	/// </summary>
	private bool buttonsReady = true;
	/// <summary>
	/// Changed through ToggleLabel. When it is false, OnGUI draws no views and no cursor, and
	/// Update stops adjusting the layout.
	/// </summary>
	private bool showLabel = true;
	
	public enum States {
		MAIN,
		OPTIONS,
		NEW_GAME_CONFIRM,
		EXIT_CONFIRM,
		EXIT,
		CHANGE_LANGUAGE
	};

    /// <summary>
    /// Loads the background once and looks up each label with the same key pattern, for example
    /// menuExit_ followed by the language code in World.LanguageToUse.
    /// </summary>
    public static void Preload()
    {
        MainMenu.backgroundTexture = Resources.Load("Interface/Background/menu_back") as Texture2D;

        MainMenu.newGameString = World.texts["menuNewGame_" + World.LanguageToUse];
        MainMenu.newGameConfirmString = World.texts["menuNewGameConfirm_" + World.LanguageToUse];
        MainMenu.continueString = World.texts["menuContinue_" + World.LanguageToUse];
        MainMenu.creditsString = World.texts["menuCredits_" + World.LanguageToUse];
        MainMenu.exitString = World.texts["menuExit_" + World.LanguageToUse];
        MainMenu.exitConfirmString = World.texts["menuExitConfirm_" + World.LanguageToUse];
        MainMenu.labelYesString = World.texts["menuYes_" + World.LanguageToUse];
        MainMenu.labelNoString = World.texts["menuNo_" + World.LanguageToUse];
    }

    private void Awake() {
		// The background is drawn only over a paused game that has not reached an ending or a
		// panic attack.
		if (World.OverrideMenu && !World.GameCanBeFinished && !World.hadPanicAttack) {
			this.isOverlayVisible = true;
		} else {
			this.isOverlayVisible = false;
		}
		
		if (PlayerPrefs.HasKey("Autosave")) {
			this.hasAutosave = true;
		}
		
		this.totalButtonHeight 			= 0;
		// Continue takes the first slot whenever a game is in progress or saved. Otherwise
		// contPosYPreWW2 stays at -1, which MainView and Initialize read as "no Continue
		// button", and New Game moves up to 0.
		if (World.OverrideMenu || this.hasAutosave) {
			this.contPosYPreWW2 		= 0;
			// With Continue present, Continue sits at 0 and New Game at 0 + 50 + 65 = 115.
			this.newGamePosYPreWW2 		= this.contPosYPreWW2 + buttonHeight + buttonMargin;
			totalButtonHeight += buttonHeight + buttonMargin;
		} else {
			this.contPosYPreWW2 		= -1;
			this.newGamePosYPreWW2 		= 0;
		}
		
		// New Game's slot is always counted, whether or not Continue exists.
		totalButtonHeight += buttonHeight + buttonMargin;
		
		// This value is overwritten with -1 two lines below, so the options slot is never laid
		// out, and its height is not counted toward totalButtonHeight.
		this.optionsButtonPosY 			= this.newGamePosYPreWW2 + buttonHeight + buttonMargin;
		
		this.optionsButtonPosY 			= -1;
		
		// The credits slot is hidden during the in-game overlay and after an
		// ending or a panic attack. -1 means hidden both here and in MainView.
		if (World.OverrideMenu || World.GameCanBeFinished || World.hadPanicAttack) {
			this.creditsButtonPosY 	= -1;
		} else {
			if (this.optionsButtonPosY != -1) {
				this.creditsButtonPosY = this.optionsButtonPosY + buttonHeight + buttonMargin;
			} else {
				// Because options is -1, Credits follows New Game directly, at 115 + 115 = 230
				// when Continue exists.
				this.creditsButtonPosY = this.newGamePosYPreWW2 + buttonHeight + buttonMargin;
			}
			
			totalButtonHeight += buttonHeight + buttonMargin;
		}
		
		// Exit follows the last visible slot above it. With Continue and Credits, the slots are
		// Continue 0, New Game 115, Credits 230 and Exit 345, and totalButtonHeight is 115 + 115 +
		// 115 + 50 = 395.
		if (this.creditsButtonPosY != -1) {
			this.exitButtonPosY = this.creditsButtonPosY + buttonHeight + buttonMargin;
		} else if (this.optionsButtonPosY != -1) {
			this.exitButtonPosY = this.optionsButtonPosY + buttonHeight + buttonMargin;
		} else {
			this.exitButtonPosY = this.newGamePosYPreWW2 + buttonHeight + buttonMargin;
		}
		
		// The last button adds no trailing margin, so centring in Initialize uses the
		// real stack height.
		totalButtonHeight += buttonHeight;
		
		// The confirm label height comes from the menu style's size. Polish confirm text
		// gets four times that height, which also pushes the Yes/No row further down.
		this.confirmTextHeight 			= World.styles[World.Styles.MENU].size;
		
		if (World.LanguageToUse == "PL") {
			this.confirmTextHeight *= 4;
		}
		
		// totalButtonPosY is the Y of the Yes/No row in both confirm views, placed below the text
		// plus a margin, and confirmHeight adds one button so the group can be centred. With a
		// style size of 30, the row sits at 95 and confirmHeight is 145. For Polish, the same size
		// gives 120 + 65 = 185 and 235.
		this.totalButtonPosY 				= confirmTextHeight + buttonMargin;
		this.confirmHeight 					= this.totalButtonPosY + buttonHeight;
		
		// 500 is half of confirmWidth, so the Yes and No buttons sit either side of the group's
		// centre. Yes starts at 500 - 50 - 125 = 325 and, being 125 wide, ends at 450. No starts
		// at 550, which leaves a 100-unit gap between them.
		float confirmCenterX 				= 500f;
		this.yesButtonBaseX 				= confirmCenterX - buttonHeight - labelHeight;
		this.noButtonBaseX 					= confirmCenterX + buttonHeight;
		
		this.AdjustToCurrentResolution();
	}

	private void Update() {
		// Runs every frame while the menu is shown, not only in Awake, so the layout follows the
		// current screen size.
		if(this.showLabel) {
			this.AdjustToCurrentResolution();
		}
		
		// The Main Menu key closes the menu only when it is an overlay, because a start-up menu
		// has no running game to return to.
		if (World.OverrideMenu) {
			if (this.mainMenuKeyPressed) {
				if (Input.GetButtonUp("Main Menu")) {
					this.mainMenuKeyPressed 	= false;
					ContinueGame();
				}
			} else if (Input.GetButtonDown("Main Menu")) {
				this.mainMenuKeyPressed 		= true;
			}
		}
		
		if (!World.OverrideMenu) {
			Sounds.changeVolumeTick();
		}
	}


	/// <summary>
	/// Converts the unscaled offsets from Awake into screen pixels, but only for the current state.
	/// Fields for other states keep their old values until this runs in that state. Hidden slots
	/// (-1) are skipped, so their scaled Y is never written.
	/// </summary>
	protected override void Initialize() {
		World.styles[World.Styles.MENU].SetStyleStates();
		
		buttonHeightWW2 				= GUIBase.screenScaleW * buttonHeight;

		if (currentState == States.CHANGE_LANGUAGE) {
			// CHANGE_LANGUAGE needs only the width, because LanguageView computes its own group
			// origin every frame.
			totalButtonWidth 			= GUIBase.screenScaleW * buttonWidth;
		} else if (this.currentState == States.MAIN || this.currentState == States.OPTIONS) {
			totalButtonWidth 			= GUIBase.screenScaleW * buttonWidth;
			
			if (contPosYPreWW2 != -1) {
				contPosY 				= GUIBase.screenScaleW * this.contPosYPreWW2;
			}
			
			newGamePosY 				= GUIBase.screenScaleW * this.newGamePosYPreWW2;
			
			if (creditsButtonPosY != -1) {
				creditsPosY 			= GUIBase.screenScaleW * this.creditsButtonPosY;
			}
			
			exitPosY 					= GUIBase.screenScaleW * this.exitButtonPosY;
			float scaledTotalHeight 	= GUIBase.screenScaleW * this.totalButtonHeight;
			float halfTotalHeight		= scaledTotalHeight / 2f;
			// Centres the button stack. With the 395-unit example and a scale of 1, the group's
			// top is halfScreenHeight - 197.5.
			overlayPosX 				= GUIBase.halfScreenWidth - totalButtonWidth / 2f;
			overlayPosY 				= GUIBase.halfScreenHeight - halfTotalHeight;
		} else if (currentState == States.NEW_GAME_CONFIRM || currentState == States.EXIT_CONFIRM) {
			// The 1000-unit confirm group is centred on both axes using confirmHeight.
			// confirmLabelPosY holds the scaled Y of the Yes/No row and is used by both buttons.
			confirmLabelWidth 			= GUIBase.screenScaleW * confirmWidth;
			confirmButtonWidth 			= GUIBase.screenScaleW * labelHeight;
			float scaledConfirmHeight 	= GUIBase.screenScaleW * this.confirmHeight;
			float halfCont				= scaledConfirmHeight / 2f;
			confirmButtonPosX 			= GUIBase.halfScreenWidth - confirmLabelWidth / 2f;
			confirmButtonPosY 			= GUIBase.halfScreenHeight - halfCont;
			confirmLabelPosX 			= GUIBase.screenScaleW * confirmMargin;
			confirmLabelPosY 			= GUIBase.screenScaleW * this.totalButtonPosY;
			yesButtonPosX 				= GUIBase.screenScaleW * yesButtonBaseX;
			noButtonPosX 				= GUIBase.screenScaleW * noButtonBaseX;
		}
	}
	
	private void OnGUI() {
		// GUI.depth orders this script against other OnGUI scripts, and lower values draw on top.
		GUI.depth = 0;

		if (isOverlayVisible) {
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), backgroundTexture);
		}
		
		if (showLabel) {
			if (currentState == States.MAIN) {
				MainView();
			}
			
			if (currentState == States.NEW_GAME_CONFIRM) {
				NewGameConfirmView();
			}
			
			if (currentState == States.EXIT_CONFIRM) {
				ExitConfirmView();
			}
			
			if (currentState == States.CHANGE_LANGUAGE) {
				LanguageView();
			}
			
			// Draw mouse.
			Vector2 mousePosition = Event.current.mousePosition;
			// Drawn last so the cursor texture appears over the buttons, offset 3 pixels up and
			// left of the pointer.
			GUI.DrawTexture(
			                new Rect(
		                	mousePosition.x - 3,
			                Event.current.mousePosition.y - 3,
			                World.guiMouse.width,
			                World.guiMouse.height),
	                World.guiMouse);
		}
	}
	
	/// <summary>
	/// Contains objects displayed on the main menu screen.
	/// </summary>
	private void MainView() {
		// The group origin is the top-left of the centred stack, so each button uses x 0 and its
		// scaled slot Y. The group spans the full screen size, so it does not clip its contents.
		GUI.BeginGroup(new Rect(overlayPosX, overlayPosY, Screen.width, Screen.height));

		// Draw Continue button when game has been saved once or player's been playing game before.
		if (this.contPosYPreWW2 != -1) { 
			// buttonsReady is tested after GUI.Button, so the button is still drawn and still
			// reacts to the mouse even when clicks are ignored.
			if (GUI.Button(new Rect(0, contPosY, totalButtonWidth, buttonHeightWW2), continueString, World.styles[World.Styles.MENU].style) && buttonsReady) {
				// In the overlay, Continue only closes the menu. From start-up, it starts
				// ScreenDarken with LOAD_LEVEL instead.
				if (World.OverrideMenu) {
					ContinueGame();
				}
				else {
					ScreenDarken.DarkenScreen(ScreenDarken.Actions.LOAD_LEVEL);
				}
				Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
				this.buttonsReady 		= false;
			}
		}

		if (GUI.Button(new Rect(0, newGamePosY, totalButtonWidth, buttonHeightWW2), newGameString, World.styles[World.Styles.MENU].style) && buttonsReady) {
			// With a save present, New Game asks for confirmation first. That path leaves
			// buttonsReady set so the confirm view can still take clicks.
			if (hasAutosave) {
				this.currentState 		= States.NEW_GAME_CONFIRM;
			} else {
				ScreenDarken.DarkenScreen(ScreenDarken.Actions.NEW_GAME);
				this.buttonsReady 		= false;
			}
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
		}

		if (creditsButtonPosY != -1) {
			// Credits reacts only once World.GameFinishedOnce is set. Before that, the button is
			// drawn but does nothing.
			if (GUI.Button(new Rect(0, creditsPosY, totalButtonWidth, buttonHeightWW2), creditsString, World.styles[World.Styles.MENU].style) && buttonsReady && World.GameFinishedOnce) {
				ScreenDarken.DarkenScreen(ScreenDarken.Actions.CREDITS);
				Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
				this.buttonsReady 		= false;
			}
		}

		if (GUI.Button(new Rect(0, exitPosY, totalButtonWidth, buttonHeightWW2), exitString, World.styles[World.Styles.MENU].style) && buttonsReady) {
			// Exit never quits directly; it always goes through the EXIT_CONFIRM view.
			this.currentState 			= States.EXIT_CONFIRM;
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
		}
		
		GUI.EndGroup();
	}
	
	
	/// <summary>
	/// Each button saves its language code in PlayerPrefs under Language and then quits the
	/// application. Choosing the language already in use only returns to MAIN, and Escape also
	/// returns to MAIN.
	/// </summary>
	private void LanguageView() {
		float btnPos 					= 0;

		if (Input.GetKeyUp(KeyCode.Escape)) {
			this.currentState 			= States.MAIN;
			return;
		}

		this.overlayPosX				= halfScreenWidth - totalButtonWidth / 2f;
		// The group's top is fixed at 230 scaled units above centre. Four buttons spaced 115 apart
		// and 50 high span 395 units.
		overlayPosY 					= halfScreenHeight - 230 * screenScaleW;
		
		GUI.BeginGroup(new Rect(overlayPosX, overlayPosY, Screen.width, Screen.height));
		
		if (GUI.Button(new Rect(0.0f, btnPos, totalButtonWidth, buttonHeightWW2), World.texts["menuLanguageEnglish_" + World.LanguageToUse], World.styles[World.Styles.MENU].style) && buttonsReady) {
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);

			if (World.LanguageToUse == "EN") {
				this.currentState 		= States.MAIN;
				return;
			} else {
				// A failed save is logged, and the application still quits afterwards.
				try {
					PlayerPrefs.SetString("Language", "EN");
					PlayerPrefs.Save();
				} catch (Exception e) {
					World.logger.WriteLine("EXCEPTION: an error occured while trying to save 'Language' setting.", false);
					World.logger.WriteLine(e.Message, false);
				}
				
				Application.Quit();
			}
		}
		
		// 115 equals buttonHeight + buttonMargin, the same spacing MainView uses.
		btnPos += 115 * screenScaleW;
		
		if (GUI.Button(new Rect(0.0f, btnPos, totalButtonWidth, buttonHeightWW2), World.texts["menuLanguageGerman_" + World.LanguageToUse], World.styles[World.Styles.MENU].style) && buttonsReady) {
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
			
			if (World.LanguageToUse == "GE") {
				this.currentState 		= States.MAIN;
				return;
			} else {
				try {
					PlayerPrefs.SetString("Language", "GE");
					PlayerPrefs.Save();
				} catch (Exception e) {
					World.logger.WriteLine("EXCEPTION: an error occured while trying to save 'Language' setting.", false);
					World.logger.WriteLine(e.Message, false);
				}
				
				Application.Quit();
			}
		}
		
		btnPos += 115 * screenScaleW;
		
		if (GUI.Button(new Rect(0.0f, btnPos, totalButtonWidth, buttonHeightWW2), World.texts["menuLanguagePolish_" + World.LanguageToUse], World.styles[World.Styles.MENU].style) && buttonsReady) {
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
			
			if (World.LanguageToUse == "PL") {
				this.currentState 		= States.MAIN;
				return;
			} else {
				try {
					PlayerPrefs.SetString("Language", "PL");
					PlayerPrefs.Save();
				} catch (Exception e) {
					World.logger.WriteLine("EXCEPTION: an error occured while trying to save 'Language' setting.", false);
					World.logger.WriteLine(e.Message, false);
				}
				
				Application.Quit();
			}
		}
		
		btnPos += 115 * screenScaleW;
		
		if (GUI.Button(new Rect(0.0f, btnPos, totalButtonWidth, buttonHeightWW2), World.texts["menuLanguageRussian_" + World.LanguageToUse], World.styles[World.Styles.MENU].style) && buttonsReady) {
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
			
			if (World.LanguageToUse == "RU") {
				this.currentState 		= States.MAIN;
				return;
			} else {
				try {
					PlayerPrefs.SetString("Language", "RU");
					PlayerPrefs.Save();
				} catch (Exception e) {
					World.logger.WriteLine("EXCEPTION: an error occured while trying to save 'Language' setting.", false);
					World.logger.WriteLine(e.Message, false);
				}

				Application.Quit();
			}
		}

		btnPos += 115 * screenScaleW;
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Contains objects displayed on the new game confirm menu screen.
	/// </summary>
	private void NewGameConfirmView() {
		// The group origin comes from the confirm branch of Initialize. The label sits at the top
		// and the Yes/No row at confirmLabelPosY.
		GUI.BeginGroup(new Rect(confirmButtonPosX, confirmButtonPosY, Screen.width, Screen.height)); 
		// The label height here is confirmTextHeight, which is four times larger for Polish. The
		// exit confirm below uses the font size instead.
		GUI.Label(new Rect(confirmLabelPosX, 0, confirmLabelWidth, confirmTextHeight), newGameConfirmString, World.styles[World.Styles.MENU].style);

		if (GUI.Button(new Rect(yesButtonPosX, confirmLabelPosY, confirmButtonWidth, buttonHeightWW2), labelYesString, World.styles[World.Styles.MENU].style) && buttonsReady) {
			// Yes starts the same NEW_GAME transition that New Game starts directly when no
			// autosave exists.
			ScreenDarken.DarkenScreen(ScreenDarken.Actions.NEW_GAME);
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
			this.buttonsReady 		= false;
		}
		
		if (GUI.Button(new Rect(noButtonPosX, this.confirmLabelPosY, this.confirmButtonWidth, buttonHeightWW2), labelNoString, World.styles[World.Styles.MENU].style) && buttonsReady) {
			// No only returns to MAIN and leaves buttonsReady set.
			this.currentState 		= States.MAIN;
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
		}
		
		GUI.EndGroup();
	}
	
	/// <summary>
	/// Contains objects displayed on the exit confirm menu screen.
	/// </summary>
	private void ExitConfirmView() {
		GUI.BeginGroup(new Rect(confirmButtonPosX, confirmButtonPosY, Screen.width, Screen.height)); 
		GUI.Label(new Rect(confirmLabelPosX, 0, confirmLabelWidth, World.styles[World.Styles.MENU].style.fontSize), exitConfirmString, World.styles[World.Styles.MENU].style);
		
		if (GUI.Button(new Rect(yesButtonPosX, confirmLabelPosY, confirmButtonWidth, buttonHeightWW2), labelYesString, World.styles[World.Styles.MENU].style) && buttonsReady) {
			// OnGUI has no view for EXIT, so if the application keeps running, it draws only the
			// background and the cursor.
			this.currentState 		= States.EXIT;
			Application.Quit();
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
			this.buttonsReady 		= false;
		}
		
		if (GUI.Button(new Rect(noButtonPosX, confirmLabelPosY, confirmButtonWidth, buttonHeightWW2), labelNoString, World.styles[World.Styles.MENU].style) && buttonsReady) {
			this.currentState 		= States.MAIN;
			Sounds.play(Sounds.audioSource2, Sounds.getSoundByMood("click_aka_sanity", null), -1f, true);
		}

		GUI.EndGroup();
	}
	
	/// <summary>
	/// Shared by the Continue button and the Main Menu key. It destroys the menu object when the
	/// menu is an overlay, resumes the world and restores the state passed to OpenMainMenu.
	/// </summary>
	private void ContinueGame() {
		World.logger.WriteLine("Continue game.", false);

		if (World.OverrideMenu) {
			Destroy(MainMenu.MainMenuObject);
		}
		World.ResumeGame(-1.0f);
		World.gameState 				= gameStateToGo;
	}

	/// <param name='enableLabel'>
	/// Enable label.
	/// </param>
	public void ToggleLabel(bool enableLabel) {
		this.showLabel 					= enableLabel;
	}
	
	/// <summary>
	/// Creates a new GameObject on every call and replaces both static references. The component's
	/// Awake runs inside AddComponent, so World.OverrideMenu and the ending flags must already hold
	/// their values before this call.
	/// </summary>
	public static void OpenMainMenu(World.States gameStateToSet) {
		World.logger.WriteLine("MAIN MENU opened.", false);
        MainMenuObject 					= new GameObject("MainMenu");
        MainMenu.MainMenuMono				= MainMenuObject.AddComponent<MainMenu>();
		gameStateToGo 					= gameStateToSet;
		
		// The ambient loop starts only for a plain start-up menu, not for the overlay or after an
		// ending or a panic attack.
		if (!World.hadPanicAttack && !World.GameCanBeFinished && !World.OverrideMenu) {
			Sounds.play(Sounds.audioSource1, Sounds.continuousSounds["forest_crickets_hum"], true, true, -1f, true);
		}
	}
}
