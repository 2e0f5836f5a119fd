/*
 * Plays full-screen movie clips with optional timed subtitles, then hands control to the next game
 * phase. Preload builds static tables: scene data, a name lookup, the queue of opening clips and,
 * for PL and GE only, subtitle queues. PlayScene pauses the world, tears down or hides the current
 * location and creates a Movie component. Start loads and plays the clip, Update advances
 * subtitles and watches for the clip's end or a skip key, and StopMovie picks what follows from
 * the scene type. Opening clips play one after another on a single component until IntroMovies is
 * empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Movie : GUIBase {

	/// <summary>
	/// Unscaled width of the subtitle box and its distance above the movie's bottom edge.
	/// </summary>
	private const float subtitlesWidth			= 800.00f;
	private const float subtitlesMargin			= 80.00f;

	public static GameObject movieObject;
	private static Movie MovieMono;

	/// <summary>
	/// Maps text keys such as hard_work to scenes. Only intro and ending scenes have entries, and
	/// createSubtitles looks scenes up through it.
	/// </summary>
	public static Dictionary<string, SceneNames> AllScenesNames;

	private static Dictionary<SceneNames, Scene> AllScenesInfo;
	/// <summary>
	/// Per-scene subtitle queues that Update consumes as lines expire. They are never refilled
	/// unless Preload runs again, so a scene's subtitles show only on its first play.
	/// </summary>
	private static Dictionary<SceneNames, Queue<Subtitle>> AllSubtitles;
	
	private string currentSubtitle;
	private Scene currentScene;
	private float gameContPosX;
	private float gameContPosY;
	private MovieTexture movieTexture;
	private AudioSource movieSound;
	private float movieWidth;
	private float movieHeight;
	private float subContPosY;
	private float subContWidth;
	private float subContPosX;
	/// <summary>
	/// Holds the opening clips. Play() and StopMovie each remove one entry per clip.
	/// </summary>
	private static Queue<SceneNames> IntroMovies;
	/// <summary>
	/// Subtitle clock measured with Time.realtimeSinceStartup, so it does not depend on
	/// Time.timeScale.
	/// </summary>
	private float currentTime;
	private float lastTime;
	/// <summary>
	/// All keys must be released once before a key press can skip, so a key held from before the
	/// clip does not skip it.
	/// </summary>
	private bool isFirstKeyUp;
	/// <summary>
	/// Start time of the current clip. Skip keys are ignored for the first second after it.
	/// </summary>
	private float introMovieTime;

	public static void Preload() {
		AllScenesInfo 					= new Dictionary<SceneNames, Scene>();

		AllScenesInfo[SceneNames.LOGO_TORLALOR]		= new Scene( SceneNames.LOGO_TORLALOR,  "torlalor_logo",        SceneTypes.LOGO);
		AllScenesInfo[SceneNames.LOGO_IPL]			= new Scene( SceneNames.LOGO_IPL,       "logo_icepick",         SceneTypes.LOGO);
		AllScenesInfo[SceneNames.TITLE]				= new Scene( SceneNames.TITLE,          "knock-knock",          SceneTypes.LOGO);
		// Intro file names carry World.resolution as a suffix, so a different file is loaded per
		// resolution. The Scene constructor keeps a bare textureName for these scenes.
		AllScenesInfo[SceneNames.HARD_WORK]		    = new Scene( SceneNames.HARD_WORK,      "hardwork_"+World.resolution,    SceneTypes.INTRO);
		AllScenesInfo[SceneNames.LOST_DIARY]		= new Scene( SceneNames.LOST_DIARY,     "diary_"+World.resolution, 	 SceneTypes.INTRO);

		AllScenesInfo[SceneNames.MAX_HEADACHE]		= new Scene( SceneNames.MAX_HEADACHE,   "final1",               SceneTypes.FINAL_BAD);
		AllScenesInfo[SceneNames.STAY_IN_HOUSE]		= new Scene( SceneNames.STAY_IN_HOUSE,  "final3",               SceneTypes.FINAL_GOOD);
		AllScenesInfo[SceneNames.MEET_GIRL]			= new Scene( SceneNames.MEET_GIRL,      "final4",               SceneTypes.FINAL_GOOD);

		AllScenesNames					= new Dictionary<string, SceneNames>();
		AllScenesNames["hard_work"]		= SceneNames.HARD_WORK;
		AllScenesNames["lost_diary"]	= SceneNames.LOST_DIARY;
		
		AllScenesNames["max_headache"]	= SceneNames.MAX_HEADACHE;
		AllScenesNames["stay_in_house"]	= SceneNames.STAY_IN_HOUSE;
		AllScenesNames["meet_girl"]		= SceneNames.MEET_GIRL;
		
		// Queue order sets the opening sequence: LOGO_IPL, then LOGO_TORLALOR, then TITLE.
		IntroMovies						= new Queue<SceneNames>();
		IntroMovies.Enqueue(SceneNames.LOGO_IPL);
		IntroMovies.Enqueue(SceneNames.LOGO_TORLALOR);
		IntroMovies.Enqueue(SceneNames.TITLE );
		
		AllSubtitles					= new Dictionary<SceneNames, Queue<Subtitle>>();
		
		// Subtitles exist only for PL and GE. In other languages AllSubtitles stays empty, and
		// Update and Initialize skip subtitle work through ContainsKey.
		if (World.LanguageToUse == "PL" || World.LanguageToUse == "GE") {
			Dictionary<string, string> subtitles = new Dictionary<string, string>();
			World.ReadFile("subtitles", subtitles, string.Empty, false);
			
			createSubtitles(subtitles, "hard_work");
			createSubtitles(subtitles, "lost_diary");
		}
	}
	
	/// <summary>
	/// Reads the scene's _time entry as a list of Vector2 start/end pairs and matches the i-th pair
	/// with the key scene_number_language, counting from 1. For hard_work in GE, the second pair
	/// goes with hard_work_2_GE. A missing text key drops that pair, and later lines keep their own
	/// times.
	/// </summary>
	private static void createSubtitles(Dictionary<string, string> subtitles, string sceneName) {
		AllSubtitles[AllScenesNames[sceneName]] = new Queue<Subtitle>();
		
		List<Vector2> timesList = Parsing.ParseStringToVector2List(subtitles[sceneName + "_time"]);
		
		for (int i = 0; i < timesList.Count; i++) {
			string linePosition			= sceneName + "_" + (i + 1).ToString(World.invariantCultureInfo) + "_" + World.LanguageToUse;
			
			if (subtitles.ContainsKey(linePosition)) {
				AllSubtitles[AllScenesNames[sceneName]].Enqueue(new Subtitle(timesList[i], subtitles[linePosition]));
			}
		}
	}
	
	public static void Play(SceneNames sceneName, bool ignoreSaveLoad = false) {
		PlayScene(sceneName, ignoreSaveLoad);
	}
	
	/// <summary>
	/// Plays the next opening clip. Queue.Dequeue throws InvalidOperationException once the queue
	/// is empty.
	/// </summary>
	public static void Play() {
        SceneNames movieName = IntroMovies.Dequeue();
        PlayScene(movieName, false);
    }
	
	/// <summary>
	/// Copies the scene's ending flags to World before branching. For endings, panic attacks or
	/// ignoreSaveLoad, it destroys the current location object and the hero and clears the overlay
	/// flag. Otherwise the location stays and only its HUD is hidden, so the game can resume after
	/// the clip.
	/// </summary>
	public static void PlayScene(SceneNames sceneName, bool ignoreSaveLoad = false) {
        World.logger.WriteLine("Play the movie " + sceneName.ToString() + ".", false);
		World.Pause(true);
		Sounds.stopAllSources();

		Scene currScene = AllScenesInfo[sceneName];
		
		World.GameCanBeFinished			= currScene.finishingGame;
		World.hadPanicAttack			= AllScenesInfo[sceneName].panicAttack;
		
		if (ignoreSaveLoad || World.GameCanBeFinished || World.hadPanicAttack) {
			World.OverrideMenu 				= false;
			
			if (World.gameState == World.States.MAIN_MENU) {
				Destroy(MainMenu.MainMenuObject);
			} else if (World.gameState == World.States.HOUSE) {
				House.PreClean(false);
			} else if (World.gameState == World.States.CORRIDOR) {
				Destroy(Corridor.corridorObject);
			} else if (World.gameState == World.States.FOREST) {
				Destroy(Forest.FOREST_GAME_OBJECT);
			} else if (World.gameState == World.States.MOVIE) {
				Destroy(movieObject);
			}
			
			Destroy(World.HERO_OBJECT);
		} else {
			if (World.gameState == World.States.HOUSE) {
				House.hud.viewState			= HUD.ViewTypes.NOTHING;
			} else if (World.gameState == World.States.CORRIDOR) {
				Corridor.hud.viewState		= HUD.ViewTypes.NOTHING;
			} else if (World.gameState == World.States.FOREST) {
				Forest.HUD_CONTROLLER.viewState			= HUD.ViewTypes.NOTHING;
			}
		}

		// A new Movie object is created each time. Unity runs Start before the first Update, so
		// currentScene is already set here when Start reads it.
		World.gameState 				= World.States.MOVIE;

		movieObject						= new GameObject("Movie");
		MovieMono						= movieObject.AddComponent<Movie>();
		MovieMono.currentScene			= AllScenesInfo[sceneName];
		World.gameCamera.AssignForBlackBackground(false);
	}
	
	/// <summary>
	/// StopMovie also calls this directly to chain opening clips on the same component. It
	/// therefore resets the subtitle clock and reuses movieSound instead of adding a second
	/// AudioSource.
	/// </summary>
	private void Start() {
		AdjustToCurrentResolution();
		
		currentSubtitle					= string.Empty;
		
		currentTime						= 0.0f;
		lastTime						= Time.realtimeSinceStartup;
		
        try {
            movieTexture					= Resources.Load("Video/" + currentScene.movieName) as MovieTexture; 
            movieTexture.Play();

            if (movieSound == null) {
                movieSound					= gameObject.AddComponent<AudioSource>();
            }

            movieSound.clip					= movieTexture.audioClip;
            movieSound.Play();

            isFirstKeyUp					= true;
            introMovieTime					= Time.realtimeSinceStartup;
        }
        catch (Exception e) {
            World.logger.WriteLine("EXCEPTION: an error occured while trying to play movie " + currentScene.sceneName.ToString() + ".", false);
            World.logger.WriteLine(e.Message, false);

            StopMovie();
        }
	}
	
	private void Update() {
		AdjustToCurrentResolution();
		
		if (AllSubtitles.ContainsKey(currentScene.sceneName)) {
			if (AllSubtitles[currentScene.sceneName].Count > 0) {
				Subtitle currSubtitle		= AllSubtitles[currentScene.sceneName].Peek();
				// Each frame checks only the head subtitle: it shows once currentTime passes x and
				// is removed once currentTime passes y. With a pair (2, 5), the text appears at 2
				// s and clears at 5 s, and the next pair is tested after that.
				float dTime					= Time.realtimeSinceStartup - lastTime;
				currentTime					+= dTime;
				lastTime					= Time.realtimeSinceStartup;
				
				if (currSubtitle.tStart.x <= currentTime) {
					currentSubtitle			= currSubtitle.text;
				}
				
				if (currSubtitle.tStart.y <= currentTime) {
					AllSubtitles[currentScene.sceneName].Dequeue();
					currentSubtitle			= string.Empty;
				}
			}
		}
		
		// Reaching the end of the clip ends the scene the same way a skip does.
		if (movieTexture.isPlaying == false) {
			StopMovie();
		}
		
		// Skipping is disabled while World.logger is enabled, and Tab never skips.
		if (Time.realtimeSinceStartup - introMovieTime > 1.0f && !World.logger.enabled) {
			if (isFirstKeyUp) {
				if (!Input.anyKey) {
					isFirstKeyUp 		= false;
				}
			} else if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Tab)) {
				StopMovie();
			}
		}
	}
	
	/// <summary>
	/// Fits the 1280x720 frame to the screen, first at full width and then at full height if full
	/// width would be too tall. On 1920x1200 the width-fit height is 1080, which fits. On 2560x1080
	/// the width fit gives 1440, so the height drops to 1080 and the width becomes 1920.
	/// </summary>
	protected override void Initialize () {
		movieWidth						= Screen.width;
		movieHeight						= movieWidth * currentScene.sceneResolution.y / currentScene.sceneResolution.x;
		
		if (movieHeight > Screen.height) {
			movieHeight					= Screen.height;
			movieWidth					= movieHeight * currentScene.sceneResolution.x / currentScene.sceneResolution.y;
		}

		float movieHeightHalf			= movieHeight / 2f;
		gameContPosX					= halfScreenWidth - movieWidth / 2f;
		gameContPosY					= halfScreenHeight - movieHeightHalf;

		if (AllSubtitles.ContainsKey(currentScene.sceneName)) {
			World.styles[World.Styles.SUBTITLES].SetStyleStates();
			
			// The subtitle box sits 80 scaled units above the movie's bottom edge and is centred
			// horizontally.
			subContPosY					= halfScreenHeight + movieHeightHalf - subtitlesMargin * GUIBase.screenScaleW;
			subContWidth				= subtitlesWidth * GUIBase.screenScaleW;
			subContPosX					= halfScreenWidth - subContWidth / 2f;
		}
	}
	
	private void OnGUI() {
		GUI.DrawTexture(new Rect(gameContPosX, gameContPosY, movieWidth, movieHeight), movieTexture, ScaleMode.ScaleToFit, false, 0f);
		DrawLabel(new Rect(subContPosX, subContPosY, subContWidth, Screen.height), currentSubtitle, World.Styles.SUBTITLES);
	}
	
	/// <summary>
	/// Releases the clip, then routes by scene type. LOGO plays the next queued opening clip on
	/// this component, or resumes and shows the disclaimer when the queue is empty. INTRO returns
	/// to the house with the HUD and hero restored, FINAL_GOOD goes to the credits, and any other
	/// type resets all player progress and resumes.
	/// </summary>
	private void StopMovie() {
        World.logger.WriteLine("Stop the movie.", false);
        if (movieTexture != null) {
			movieTexture.Stop();
		}
		
		if (movieSound != null) {
			movieSound.Stop();
		}

		Resources.UnloadAsset(movieTexture);
		if (movieSound != null) {
			Resources.UnloadAsset(movieSound.clip);
		}
	
		if (currentScene.sceneType == SceneTypes.LOGO) {
			if (IntroMovies.Count > 0) {
				Resources.UnloadUnusedAssets();

				SceneNames movie						= IntroMovies.Dequeue();
				MovieMono.currentScene					= AllScenesInfo[movie];
                World.logger.WriteLine("Play the movie " + movie.ToString() + ".", false);
				// Start is called directly because Unity calls it only once per component.
				MovieMono.Start();
			} else {
				World.Resume();
                ScreenDarken.DarkenScreen(ScreenDarken.Actions.DISCLAIMER);
				Destroy(this.gameObject);
			}
		} else if (currentScene.sceneType == SceneTypes.INTRO) {
			World.gameState 						= World.States.HOUSE;
			World.gameCamera.AssignForHouse();
			House.hud.viewState			= HUD.ViewTypes.ALL;

			// LOST_DIARY also plays a one-shot sound through a SoundPlayDestroy added to the
			// camera.
			if (currentScene.sceneName == SceneNames.LOST_DIARY) {
				SoundPlayDestroy SPD		= World.gameCamera.gameObject.AddComponent<SoundPlayDestroy>();				
				SPD.clip				= Sounds.sounds["diary_lost"];
				Sounds.soundPlayDestroyAudioSource			= SPD.audioSource;
				Sounds.soundPlayDestroyObjects.Add(SPD);
			}
			
			World.startWithCollider					= World.GlobalStartWithCollider;

			World.ResumeGame(-1.0f);

			if (World.hero != null) {
				World.hero.IsOnLocation = true;
			}
			
			Destroy(this.gameObject);
		} else if (currentScene.sceneType == SceneTypes.FINAL_GOOD) {
			Destroy(this.gameObject);
			ScreenDarken.DarkenScreen(ScreenDarken.Actions.CREDITS);
		} else {
			World.ResetAllPlayerProgress();
			World.ResumeGame(-1.0f);
			Destroy(this.gameObject);
		}
	}

	private void OnDestroy() {
		Resources.UnloadUnusedAssets();
	}

	/// <summary>
	/// Contains every possible scene (intro movies, finisher screens).
	/// </summary>
	public enum SceneNames {
		LOGO_IPL,
		LOGO_TORLALOR,
        TITLE,
		
		HARD_WORK,
		LOST_DIARY,
		
		MAX_HEADACHE,
		STAY_IN_HOUSE,
		MEET_GIRL
	};
	
	/// <summary>
	/// Different types of scenes.
	/// </summary>
	private enum SceneTypes {
		LOGO,
		INTRO,
		FINAL_GOOD,
		FINAL_BAD
	};
	
	/// <summary>
	/// Holds informations set for each scene separately.
	/// </summary>
	private struct Scene {
		public SceneNames sceneName;
		public string movieName;
		public string textureName;
		public Vector2 sceneResolution;
		public SceneTypes sceneType;
		public bool finishingGame;
		public bool panicAttack;
		
		public Scene(SceneNames name, string movie, SceneTypes sType) {
			sceneName						= name;
			// textureName starts equal to the file name and is replaced by a bare name for the two
			// intro scenes, whose file names carry a resolution suffix.
			textureName						= movieName = movie;
			
			if (sceneName == SceneNames.HARD_WORK) {
				textureName					= "hardwork";
			} else if (sceneName == SceneNames.LOST_DIARY) {
				textureName					= "diary";
			}
			
			sceneResolution					= new Vector2(1280.0f, 720.0f);
			sceneType						= sType;
			
			if (sceneType == SceneTypes.FINAL_GOOD) {
				finishingGame 				= true;
				panicAttack 				= false;
			} else if (sceneType == SceneTypes.FINAL_BAD) {
				finishingGame 				= false;
				panicAttack 				= true;
			}
			else {
				finishingGame = panicAttack = false;
			}
		}
	}
	
	/// <summary>
	/// tStart holds both times: x is when the line appears and y is when it is removed, in seconds
	/// of playback.
	/// </summary>
	private struct Subtitle {
		public Vector2 tStart;
		public string text;
		
		public Subtitle(Vector2 t, string stext) {
			tStart							= t;
			text							= stext;
		}
	}
}
