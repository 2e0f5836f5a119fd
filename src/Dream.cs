/*
 * Runs one full-screen animated dream scene, then hands control back to the scene that started it.
 * The static Play picks a dream type, switches World.gameState to DREAM and creates a GameObject
 * carrying this component. Its Start then loads that dream's prefab, adds its moving parts and
 * starts a music-box track. Each Update advances the dream by real time, and the dream ends when
 * the track's length runs out or the player presses a skip input; either way ScreenDarken is asked
 * to end it. StopDream restores the previous state and destroys the object, and OnDestroy removes
 * the loaded image with it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class Dream : BehaviourBase{

	/// <summary>
	/// INTRO waits five seconds before a dream's extra moving parts start, NORMAL runs them, and
	/// SCREEN_DARKEN is set once the dream has been told to end. The field starts at SCREEN_DARKEN
	/// so Update does nothing for the dream until Start moves it on.
	/// </summary>
	public enum States{INTRO, NORMAL, SCREEN_DARKEN};
	/// <summary>
	/// The order of these values matters: Play casts an int index to this enum, and dreamsCount is
	/// read from its length.
	/// </summary>
	public enum DreamTypes{MOON_HORN_BERRIES, HEAD_CLOUDS_GEARS, PHRENOLOGY, CUPOLA_INSCRIPTIONS, CUPOLA_FORMULAS, COURT, HOUSE, ANIMALS};
	public States dreamState = States.SCREEN_DARKEN;
	public bool canPauseQuit = true;

	private const float HEAD_CLOUDS_GEARS_NONBLICK_TIME = 5;
	private const float HEAD_CLOUDS_GEARS_BLICK_TIME = 10;
	private const float BLICK_STEP = .12f;
	private const float COURT_FISH_Z = -.05f;
	private const float COURT_WAIT_MIN = 5;
	private const float COURT_WAIT_MAX = 7;
	private const float COURT_FISH_X = 10;
	private const float COURT_SWAP_TIME = 10;
	private const float COURT_FISH_Y_RANGE = 2;
	private const float COURT_SCALE_MIN = .5f;
	private const float COURT_SCALE_MAX = 1;
	private const float HOUSE_CLOUD_TIME_MIN = 5;
	private const float HOUSE_CLOUD_TIME_MAX = 10;
	private const float HOUSE_CLOUD_SPEED = 20;
	private const float HOUSE_CLOUD_X = 10;
	private const float HOUSE_LEAF_SPEED = 10;
	private const float HOUSE_CLOUD_Y_RANGE = 3;
	private const float HOUSE_LEAF_SIZE_MIN = 1;
	private const float HOUSE_LEAF_SIZE_MAX = 1.25f;
	private const float HOUSE_LEAF_SCALE_MIN = .8f;
	private const float HOUSE_LEAF_SCALE_MAX = 1;
	private const float HOUSE_LEAF_SHIFT_X = 6;
	private const float HOUSE_LEAF_SHIFT_Y = 4.5f;
	private const float HOUSE_LEAF_Z = -.6f;
	private const float ANIMALS_OFFSET = 6;
	private const float ANIMALS_LOOK_AROUND_MIN = 3;
	private const float ANIMALS_LOOK_AROUND_MAX = 7;
	private const float ANIMALS_HEAD_ANGLE = 20;
	private const float ANIMALS_BALL_TIME_MIN = .8f;
	private const float ANIMALS_BALL_TIME_MAX = 1;
	private const float ANIMALS_BALL_SPEED = 20;
	private const float ANIMALS_BALL_SIZE_MIN = .6f;
	private const float ANIMALS_SIZE_MIN = .8f;
	private const float ANIMALS_BALL_RANGE = 6;
	private const float ANIMALS_BALL_SHIFT_Y = 4.5f;
	private const float ANIMALS_BALL_Z = -.6f;

	/// <summary>
	/// Count of dream types (8 here). It sets both the range of indexList and its refill size.
	/// </summary>
	public static int dreamsCount = Enum.GetNames(typeof(DreamTypes)).Length;
	public static int lastIndex = dreamsCount - 1 - 1;

	/// <summary>
	/// Dreams not yet picked in the current round. Play removes each random pick from it, so no
	/// dream repeats until all have been seen. Initialize must fill it before the first random
	/// Play.
	/// </summary>
	public static List<int> indexList;
	public static int seenCount;
	/// <summary>
	/// Game state that was active when Play was called. StopDream restores exactly this value.
	/// </summary>
	static World.States prevState;
	/// <summary>
	/// Static so that Play can set it before AddComponent runs; Start and Update read it on the new
	/// instance.
	/// </summary>
	static DreamTypes curDream = DreamTypes.MOON_HORN_BERRIES;

	public static GameObject obj;
	public static Dream dreamManager;

	private GameObject _dreamImage;
	private Transform _dreamImageTransform;

	/// <summary>
	/// Seconds that the prefab's cutout animation takes to run from start to end. NORMAL divides
	/// the elapsed time by this value.
	/// </summary>
	private float _cutoutDuration;
	/// <summary>
	/// Starts at the music clip's length and counts down each frame; the dream ends naturally when
	/// it reaches zero or below.
	/// </summary>
	private float _musicDuration;
	/// <summary>
	/// Real seconds between two Updates, taken from realtimeSinceStartup, so Time.timeScale does
	/// not slow the dream.
	/// </summary>
	private float _deltaTime;
	private float _timer;
	private float _durationTimer;
	public float prevTime;
	private Renderer _mainRenderer;
	/// <summary>
	/// Wait before the next eye glint. _blickTimer measures how long the current glint has been
	/// playing and is compared against BLICK_STEP.
	/// </summary>
	private float _blickWTimer;
	private float _blickTimer;

	/// <summary>
	/// Fish that crosses the court image. It is created only when the dream leaves INTRO.
	/// </summary>
	private Transform _court_fish;
	private float _court_WaitTime;
	private float _court_fishY;
	private float _court_startX;
	private float _court_targetX;
	private float _court_single_dist;

	/// <summary>
	/// The last cloud and leaf variants used. They start at -1, so the first draw accepts any
	/// variant.
	/// </summary>
	private int _house_prevSingle = -1;
	private int _house_prevPlace = -1;
	private float _house_singleWTime;
	private float _house_leafWTime;
	/// <summary>
	/// X range (-4 to 10) in which house leaves spawn. It is set in Start.
	/// </summary>
	private float _house_projMin;
	private float _house_projMax;

	private float _animals_girWTime;
	private float _animals_girTimer;
	private float _animals_ravWTime;
	private float _animals_ravTimer;
	private Transform _animals_girHead;
	private Transform _animals_ravHead;
	private float _animals_ball_Wtime;

	private AnimationState _anim;

	/// <summary>
	/// Starts a new round: resets the seen count and refills indexList with indices 0 to
	/// dreamsCount-1.
	/// </summary>
	public static void Initialize(){
		seenCount = 0;
		indexList = new List<int>();
		for(int i = 0; i < dreamsCount; i++){
			indexList.Add(i);
		}
	}

	/// <summary>
	/// Each branch loads its prefab at y = -500, turned 180 degrees about Y. Spawned extras later
	/// use y values near -500 so that they land on that image.
	/// </summary>
	private void Start(){

		Sounds.Audio audio = Sounds.getRandomSound("music_box");
		_musicDuration = audio.audioClip.length;
		Sounds.play(Sounds.musicAudioSource, audio, -1f, true);

		if(curDream == DreamTypes.MOON_HORN_BERRIES){
			// This dream has no cutout animation and no INTRO. It moves only through the Swing
			// components added below, and Update never calls NORMAL for it.
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/Dream1/dream1"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_dreamImageTransform = _dreamImage.transform;
			Swing script = _dreamImageTransform.FindChild("dream1_moon").gameObject.AddComponent<Swing>();
			script.Setup(0, .05f, .33f, 0, 0);
			script = _dreamImageTransform.FindChild("dream1_clouds4_1").gameObject.AddComponent<Swing>();
			script.Setup(.1f, .1f, .25f, .1f, 0);
			script = _dreamImageTransform.FindChild("dream1_clouds4_002").gameObject.AddComponent<Swing>();
			script.Setup(.1f, .1f, .25f, -.1f, 0);
			script = _dreamImageTransform.FindChild("dream1_clouds3_1").gameObject.AddComponent<Swing>();
			script.Setup(-.1f, -.1f, .33f, .1f, 0);
			script = _dreamImageTransform.FindChild("dream1_clouds3_2").gameObject.AddComponent<Swing>();
			script.Setup(-.1f, -.1f, .33f, -.1f, 0);
			script = _dreamImageTransform.FindChild("dream1_clouds2").gameObject.AddComponent<Swing>();
			script.Setup(0, .15f, .33f, 0, -.2f);
			script = _dreamImageTransform.FindChild("dream1_clouds1").gameObject.AddComponent<Swing>();
			script.Setup(-.2f, -.2f, .33f, 0, -.2f);
			script = _dreamImageTransform.FindChild("dream1_horn").gameObject.AddComponent<Swing>();
			script.Setup(.175f, .175f, .4f, 0, 0);
			script = _dreamImageTransform.FindChild("dream1_tree").gameObject.AddComponent<Swing>();
			script.Setup(-.175f, -.175f, .4f, 0, 0);
			script = _dreamImageTransform.FindChild("dream1_bushes").gameObject.AddComponent<Swing>();
			script.Setup(0, -.15f, .33f, 0, -.2f);
			script = _dreamImageTransform.FindChild("dream1_bushes2_1").gameObject.AddComponent<Swing>();
			script.Setup(.1f, .1f, .33f, 0, 0);
			script = _dreamImageTransform.FindChild("dream1_bushes2_2").gameObject.AddComponent<Swing>();
			script.Setup(-.1f, -.1f, .33f, 0, -.15f);
			script = _dreamImageTransform.FindChild("dream1_bushes2_3").gameObject.AddComponent<Swing>();
			script.Setup(.1f, .1f, .33f, 0, 0);
		}else if(curDream == DreamTypes.HEAD_CLOUDS_GEARS){
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/new_man_dream/new_man_dream"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_dreamImageTransform = _dreamImage.transform;
			// The eye glint is a four-frame cutout shader animation. Its renderer starts hidden
			// and is switched on by the glint timer in NORMAL.
			_mainRenderer = _dreamImageTransform.FindChild("new_man_face/new_man_eye_blick").gameObject.renderer;
			_mainRenderer.material.shader = Shader.Find("Custom/CutoutAnimationX");
			_mainRenderer.material.SetFloat("_FramesCount", 4);
			_mainRenderer.material.SetFloat("_FPS", 30);
			_mainRenderer.material.SetFloat("_BuiltinTime", 0);
			_mainRenderer.enabled = false;
			SelfAxisRotate script = _dreamImageTransform.FindChild("new_man_g1").gameObject.AddComponent<SelfAxisRotate>();
			script.speed = 12; script.direction = Vector3.down;
			script = _dreamImageTransform.FindChild("new_man_g2").gameObject.AddComponent<SelfAxisRotate>();
			script.speed = 15; script.direction = Vector3.down;
			script = _dreamImageTransform.FindChild("new_man_g3").gameObject.AddComponent<SelfAxisRotate>();
			script.speed = 30; script.direction = Vector3.down;
			script = _dreamImageTransform.FindChild("new_man_g4").gameObject.AddComponent<SelfAxisRotate>();
			script.speed = 15; script.direction = Vector3.down;
			script = _dreamImageTransform.FindChild("new_man_g5").gameObject.AddComponent<SelfAxisRotate>();
			script.speed = 15; script.direction = Vector3.down;
			script = _dreamImageTransform.FindChild("new_man_g6").gameObject.AddComponent<SelfAxisRotate>();
			script.speed = 20; script.direction = Vector3.forward;
			_cutoutDuration = 5;
			_blickWTimer = UnityEngine.Random.Range(HEAD_CLOUDS_GEARS_NONBLICK_TIME, HEAD_CLOUDS_GEARS_BLICK_TIME);
			// Starting at BLICK_STEP puts NORMAL in its waiting branch, so the first glint comes
			// after the 5 to 10 s wait drawn above.
			_blickTimer = BLICK_STEP;
			SetupCutoutAnimation();
		}else if(curDream == DreamTypes.PHRENOLOGY){
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/phrenology_dream/phrenology_dream"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_cutoutDuration = 5;
			SetupCutoutAnimation();
		}else if(curDream == DreamTypes.CUPOLA_INSCRIPTIONS){
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/Cupola1/cupol1"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_cutoutDuration = 5;
			_dreamImageTransform = _dreamImage.transform;
			GameObject temp_obj = _dreamImageTransform.Find("cupol1_back/cupol1_sky_day").gameObject;
			SelfAxisRotate temp_script = temp_obj.AddComponent<SelfAxisRotate>();
			temp_script.direction = Vector3.up;
			temp_script.speed = 5;

			temp_obj = _dreamImageTransform.Find("cupol1_back/cupol1_sky_night").gameObject;
			temp_script = temp_obj.AddComponent<SelfAxisRotate>();
			temp_script.direction = Vector3.down;
			temp_script.speed = 5;
			SetupCutoutAnimation();
		}else if(curDream == DreamTypes.CUPOLA_FORMULAS){
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/Cupola2/cupol2"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_cutoutDuration = 5;
			_dreamImageTransform = _dreamImage.transform;
			GameObject temp_obj = _dreamImageTransform.Find("cupol2_back/cupol2_sky_night").gameObject;
			SelfAxisRotate temp_script = temp_obj.AddComponent<SelfAxisRotate>();
			temp_script.direction = Vector3.up;
			temp_script.speed = 1.5f;
			SetupCutoutAnimation();
		}else if(curDream == DreamTypes.COURT){
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/Court/dvorik"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_dreamImageTransform = _dreamImage.transform;
			_cutoutDuration = 5;
			SetupCutoutAnimation();
		}else if(curDream == DreamTypes.HOUSE){
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/House/dom_endless"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_dreamImageTransform = _dreamImage.transform;
			// A 16.67 s cutout duration; NORMAL restarts this animation each time it reaches its
			// end, so the house loops.
			_house_projMin = -4; _house_projMax = 10;
			_cutoutDuration = 16.67f;
			SetupCutoutAnimation();
		}else if(curDream == DreamTypes.ANIMALS){
			_dreamImage = UnityEngine.Object.Instantiate(Resources.Load("Dreams/Animals/animals"), new Vector3(0, -500, 0), Quaternion.AngleAxis(180, new Vector3(0,1,0))) as GameObject;
			_dreamImage.name = "DreamImage";
			_dreamImageTransform = _dreamImage.transform;
			_animals_girHead = _dreamImageTransform.FindChild("animals_back2/animals_giraffe/animals_giraffe_head");
			_animals_ravHead = _dreamImageTransform.FindChild("animals_back2/animals_raven/animals_raven_head");
			_cutoutDuration = 5;
			SetupCutoutAnimation();
			_animals_ball_Wtime = UnityEngine.Random.Range(ANIMALS_BALL_TIME_MIN, ANIMALS_BALL_TIME_MAX);
		}

		//set up timer
		prevTime = Time.realtimeSinceStartup;
		// Dream 1 skips the five-second intro and goes straight to NORMAL; all other dreams start
		// in INTRO.
		if (curDream == DreamTypes.MOON_HORN_BERRIES){
			WALK_ScreenDarken();
		}else{
			Init();
		}
	}

	private void Init(){
		dreamState = States.INTRO;
		// Length of the intro in seconds, counted down by INTRO().
		_timer = 5;
	}

	/// <summary>
	/// Drives the prefab's clip by hand: NORMAL sets normalizedTime from _durationTimer rather than
	/// letting the clip play. Resetting _durationTimer here makes a later call restart the clip
	/// from its first frame.
	/// </summary>
	private void SetupCutoutAnimation(){
		_anim = _dreamImage.animation["Take 001"];
		_anim.weight = 1;
		_anim.blendMode = AnimationBlendMode.Blend;
		// Once means the clip does not wrap by itself. Looping the house is done by calling this
		// method again.
		_anim.wrapMode = WrapMode.Once;
		_anim.normalizedTime = .0f;
		_anim.enabled = true;

		_durationTimer = 0;
	}

	private void Update(){
		// While the logger is enabled the dream is frozen. prevTime is still kept current, so that
		// on resume the first delta is one frame long and not the whole frozen time.
		if(World.logger.enabled){prevTime = Time.realtimeSinceStartup; return;}

		_deltaTime = Time.realtimeSinceStartup - prevTime;
		prevTime = Time.realtimeSinceStartup;
		if(World.logger.enabled){return;}
		if(World.gameState != World.States.DREAM){return;}

		// INTRO only counts down. Both INTRO and NORMAL also run the end and skip checks below.
		if(dreamState == States.INTRO){
			INTRO();
		}
		if(dreamState == States.INTRO || dreamState == States.NORMAL){

			//output
			if(_musicDuration > 0){
				_musicDuration -= _deltaTime;
			}else{
				// Natural end: the music clip's full length has played.
				World.logger.WriteLine("DREAM finished.");
				dreamState = States.SCREEN_DARKEN;
				// Only the natural end calls House.ChangeSettingsOnDreamFinish; the skip path below goes
				// straight to the transition.
				if(House.settingsChangeOnDreamFinish){
					House.ChangeSettingsOnDreamFinish();
				}
				ScreenDarken.DarkenScreen(ScreenDarken.Actions.END_DREAM);
			}
			// Pressing down, Use or Action skips the rest of the dream. Setting SCREEN_DARKEN
			// stops both checks from firing again on later frames.
			if(Input.GetAxis("Vertical") < 0 || Input.GetButtonDown("Use") || Input.GetButtonDown("Action") ){
				World.logger.WriteLine("DREAM did NOT finished.");
				dreamState = States.SCREEN_DARKEN;
				ScreenDarken.DarkenScreen(ScreenDarken.Actions.END_DREAM);
			}
		}
		
		// NORMAL runs in every state, so the animation keeps moving while the screen darkens.
		// Dream 1 is excluded because it never sets _anim, which NORMAL reads.
		if(curDream != DreamTypes.MOON_HORN_BERRIES){
			NORMAL();
		}
	}

	private void INTRO(){
		if(_timer > 0){
			_timer -= _deltaTime;
		}else{
			WALK_ScreenDarken();
		}
		
	}

	/// <summary>
	/// Runs once when the dream enters NORMAL and starts the per-dream extras that must wait for
	/// the intro to end.
	/// </summary>
	private void WALK_ScreenDarken(){
		if(curDream == DreamTypes.COURT){
			GameObject temp_obj = UnityEngine.Object.Instantiate(Resources.Load("Dreams/Court/dvorik_fish")) as GameObject;
			_court_fish = temp_obj.transform;
			_court_fish.parent = _dreamImageTransform;
			// The y of -500 is replaced at once by StartFish, which picks the real height and
			// side.
			_court_fish.position = new Vector3(COURT_FISH_X, -500, COURT_FISH_Z);
			StartFish();
		}else if(curDream == DreamTypes.HOUSE){
			SpawnCloud();
			SpawnLeaf();
		}else if(curDream == DreamTypes.ANIMALS){
			_animals_girWTime = UnityEngine.Random.Range(ANIMALS_LOOK_AROUND_MIN, ANIMALS_LOOK_AROUND_MAX);
			_animals_ravWTime = UnityEngine.Random.Range(ANIMALS_LOOK_AROUND_MIN, ANIMALS_LOOK_AROUND_MAX);	
		}
		
		dreamState = States.NORMAL;
	}

	/// <summary>
	/// Sets up one crossing. The fish waits 5 to 7 s and then moves 20 units across. It enters from
	/// the left or the right with equal chance, and a negative X scale mirrors it when it swims
	/// leftward. For example, a start of -10 and a scale of 0.7 give a scale of (0.7, 0.7, 0.7) and
	/// a target of 10.
	/// </summary>
	private void StartFish(){
		_court_WaitTime = UnityEngine.Random.Range(COURT_WAIT_MIN, COURT_WAIT_MAX);
		_court_fishY = -500 + UnityEngine.Random.Range(-COURT_FISH_Y_RANGE, COURT_FISH_Y_RANGE);
		float temp_scale = UnityEngine.Random.Range(COURT_SCALE_MIN, COURT_SCALE_MAX);
		if(UnityEngine.Random.value >= .5f){
			_court_startX = -COURT_FISH_X;
			_court_targetX = COURT_FISH_X;
			_court_fish.localScale = new Vector3 (temp_scale, temp_scale, temp_scale);
		}else{
			_court_startX = COURT_FISH_X;
			_court_targetX = -COURT_FISH_X;
			_court_fish.localScale = new Vector3 (-temp_scale, temp_scale, temp_scale);
		}
		_court_fish.position = new Vector3 (_court_startX, _court_fishY, COURT_FISH_Z);
		_court_single_dist = 0;
	}

	/// <summary>
	/// Schedules the next cloud in 5 to 10 s and spawns one of three cloud prefabs, never the same
	/// one twice in a row.
	/// </summary>
	private void SpawnCloud(){
		_house_singleWTime = UnityEngine.Random.Range(HOUSE_CLOUD_TIME_MIN, HOUSE_CLOUD_TIME_MAX);
		
		int temp_int = _house_prevSingle;
		while(temp_int == _house_prevSingle){
			// Int Random.Range excludes its upper bound, so this picks 1, 2 or 3. With three
			// choices the loop always ends.
			temp_int = UnityEngine.Random.Range(1, 4);
		}
		_house_prevSingle = temp_int;
		
		float temp_y = -500 + UnityEngine.Random.Range(-HOUSE_CLOUD_Y_RANGE, HOUSE_CLOUD_Y_RANGE);
		float temp_z;
		// There is a one-in-three chance of the nearer depth (-0.1) and a two-in-three chance of
		// -0.5.
		if(UnityEngine.Random.Range(1, 4) == 1){
			temp_z = -.1f;
		}else{
			temp_z = -.5f;
		}

        GameObject temp_obj = UnityEngine.Object.Instantiate(Resources.Load("Dreams/House/dom_cloud" + _house_prevSingle.ToString(World.invariantCultureInfo)), new Vector3(HOUSE_CLOUD_X, temp_y, temp_z), World.identity) as GameObject;

		temp_obj.transform.parent = _dreamImageTransform;
		InterpolatedMove temp_script = temp_obj.AddComponent<InterpolatedMove>();
		temp_script.f_targetX = HOUSE_CLOUD_X;
		temp_script.b_targetX = -HOUSE_CLOUD_X;
		temp_script.f_posY = temp_script.b_posY = temp_y;
		temp_script.f_posZ = temp_script.b_posZ = temp_z;
		temp_script.speed = HOUSE_CLOUD_SPEED;
	}

	/// <summary>
	/// Schedules the next leaf in 1 to 1.25 s and spawns one of three leaf prefabs, never repeating
	/// the last one. The leaf is scaled 0.8 to 1 and turns at speed 40 in a randomly chosen
	/// direction.
	/// </summary>
	private void SpawnLeaf(){
		_house_leafWTime = UnityEngine.Random.Range(HOUSE_LEAF_SIZE_MIN, HOUSE_LEAF_SIZE_MAX);
		
		int temp_int = _house_prevPlace;
		while(temp_int == _house_prevPlace){
			temp_int = UnityEngine.Random.Range(1, 4);
		}
		_house_prevPlace = temp_int;
		
		float temp_x = UnityEngine.Random.Range(_house_projMin, _house_projMax);
		// -495.5 is 4.5 above the image's y. The second Y target below is 9 lower, at 4.5 below
		// the image's y.
		float shift_y = -495.5f;
		float temp_scale = UnityEngine.Random.Range(HOUSE_LEAF_SCALE_MIN, HOUSE_LEAF_SCALE_MAX);

        GameObject temp_obj = UnityEngine.Object.Instantiate(Resources.Load("Dreams/House/dom_leaf" + _house_prevPlace.ToString(World.invariantCultureInfo)), new Vector3(temp_x, shift_y, HOUSE_LEAF_Z), World.identity) as GameObject;
		
		Transform temp_tr = temp_obj.transform;
		temp_tr.parent = _dreamImageTransform;
		temp_tr.localScale = new Vector3 (temp_scale, temp_scale, temp_scale);
		InterpolatedMove temp_script = temp_obj.AddComponent<InterpolatedMove>();
		temp_script.f_targetX = temp_x;
		temp_script.b_targetX = temp_x - 6;
		temp_script.f_posY = shift_y;
		temp_script.b_posY = shift_y - 9;
		temp_script.f_posZ = temp_script.b_posZ = HOUSE_LEAF_Z;
		temp_script.speed = HOUSE_LEAF_SPEED;
		SelfAxisRotate temp_script2 = temp_obj.AddComponent<SelfAxisRotate>();
		// This returns 1 or 2, giving each spin direction an equal chance.
		temp_int = UnityEngine.Random.Range(1, 3);
		if(temp_int == 1){
			temp_script2.direction = Vector3.down;
		}else{
			temp_script2.direction = Vector3.up;
		}
		temp_script2.speed = 40;
	}

	/// <summary>
	/// Schedules the next light in 0.8 to 1 s and spawns it at a random x within ±6, scaled 0.6 to
	/// 0.8. Both X targets are the same, so only Y and Z vary between them.
	/// </summary>
	private void SpawnLights(){
		_animals_ball_Wtime = UnityEngine.Random.Range(ANIMALS_BALL_TIME_MIN, ANIMALS_BALL_TIME_MAX);
		float temp_x = UnityEngine.Random.Range(-ANIMALS_BALL_RANGE, ANIMALS_BALL_RANGE);
		float shift_y = -495.5f;
		float temp_scale = UnityEngine.Random.Range(ANIMALS_BALL_SIZE_MIN, ANIMALS_SIZE_MIN);
		
		GameObject temp_obj = UnityEngine.Object.Instantiate(Resources.Load("Dreams/Animals/a_lights"), new Vector3(temp_x, shift_y, ANIMALS_BALL_Z), Quaternion.identity) as GameObject;
		Transform temp_tr = temp_obj.transform;
		temp_tr.parent = _dreamImageTransform;
		temp_tr.localScale = new Vector3 (temp_scale, temp_scale, temp_scale);
		InterpolatedMove temp_script = temp_obj.AddComponent<InterpolatedMove>();
		temp_script.f_targetX = temp_script.b_targetX = temp_x;
		temp_script.f_posY = shift_y;
		temp_script.b_posY = shift_y - 9;
		temp_script.f_posZ = temp_script.b_posZ = ANIMALS_BALL_Z;
		temp_script.speed = ANIMALS_BALL_SPEED;
	}

	/// <summary>
	/// Runs every frame for every dream except dream 1. It advances the cutout animation, then runs
	/// the per-dream effect.
	/// </summary>
	private void NORMAL(){
		_durationTimer += _deltaTime;
		if(_anim.normalizedTime < 1){
			// With a duration of 5 s and 2 s elapsed this gives 0.4; from 5 s onward the frame is
			// held at 1.
			float local_anim_time = _durationTimer / _cutoutDuration; // normalized time
			if(local_anim_time < 1){
				_anim.normalizedTime = local_anim_time;
			}else{
				_anim.normalizedTime = 1;
			}
		}else if (curDream == DreamTypes.HOUSE){
			// Only the house restarts its clip. The other dreams stay on their last frame.
			SetupCutoutAnimation();
		}
			
		if(curDream == DreamTypes.HEAD_CLOUDS_GEARS){
			// Glint state machine. While waiting, it counts down and keeps the glint hidden. When
			// the wait ends, it resets _blickTimer, draws a new wait and shows the glint. The next
			// frames add to _blickTimer and pass it to the shader as _TimePassed until it reaches
			// 0.12 s, and then the waiting branch hides the glint again.
			if(_blickWTimer > 0 && _blickTimer >= BLICK_STEP){
				_blickWTimer -= _deltaTime; 
				if(_mainRenderer.enabled){
					_mainRenderer.enabled = false;
				}
			}else if(_blickTimer >= BLICK_STEP){
				_blickTimer = 0;
				_blickWTimer = UnityEngine.Random.Range(HEAD_CLOUDS_GEARS_NONBLICK_TIME, HEAD_CLOUDS_GEARS_BLICK_TIME);
				_mainRenderer.enabled = true;
			}else{
				_blickTimer += _deltaTime;
				_mainRenderer.material.SetFloat("_TimePassed", _blickTimer);
			}

		}else if(curDream == DreamTypes.COURT){
			// Fish movement is limited to NORMAL, so it freezes once the dream starts ending.
			if(dreamState == States.NORMAL){
				if(_court_WaitTime > 0){
					_court_WaitTime -= _deltaTime;
				}else{
					_court_single_dist += _deltaTime;
					float t = (_court_single_dist / COURT_SWAP_TIME);
					if(t >= 1){
						_court_fish.position = new Vector3(_court_targetX, _court_fishY, COURT_FISH_Z);
						StartFish();
					}else{
						// This is a linear move. With a start of -10, a target of 10 and t = 0.25,
						// the fish is at x = -5.
						float temp_x = _court_startX + (_court_targetX - _court_startX) * t;
						_court_fish.position = new Vector3(temp_x, _court_fishY, COURT_FISH_Z);
					}
				}
			}
			
		}else if(curDream == DreamTypes.HOUSE){
			// Nothing here checks dreamState. With both waits still at 0, the first frame of the
			// house dream spawns a cloud and a leaf even during INTRO.
			if(_house_singleWTime > 0){
				_house_singleWTime -= _deltaTime;
			}else{
				SpawnCloud();
			}
			if(_house_leafWTime > 0){
				_house_leafWTime -= _deltaTime;
			}else{
				SpawnLeaf();
			}
			
		}else if(curDream == DreamTypes.ANIMALS){
			// Lights keep spawning in every state, once per wait of 0.8 to 1 s.
			if(_animals_ball_Wtime > 0){
				_animals_ball_Wtime -= _deltaTime;
			}else{
				SpawnLights();
			}
			if(dreamState == States.NORMAL){
				if(_animals_girWTime > 0){
					_animals_girWTime -= _deltaTime;
				}else{
					// The timer grows at twice real time. The sine stays positive while the timer
					// is below π, so one glance lasts about π/2 ≈ 1.57 s, peaking at 20 degrees
					// after about 0.79 s.
					_animals_girTimer += _deltaTime * 2;
					float girAngleY = -Mathf.Sin(_animals_girTimer) * ANIMALS_HEAD_ANGLE;
					if(girAngleY < 0){
						// The negative sign makes the giraffe turn one way. The raven below uses
						// the positive sine and turns the other way.
						_animals_girHead.localRotation = Quaternion.AngleAxis(girAngleY, new Vector3(0, 1, 0));
					}else{
						// When the sine crosses zero the glance is over. The head is near 0
						// degrees again, and the next glance waits 3 to 7 s.
						_animals_girWTime = UnityEngine.Random.Range(ANIMALS_LOOK_AROUND_MIN, ANIMALS_LOOK_AROUND_MAX);
						_animals_girTimer = 0;
					}
				}
				if(_animals_ravWTime > 0){
					_animals_ravWTime -= _deltaTime;
				}else{
					_animals_ravTimer += _deltaTime * 2;
					float ravAngleY = Mathf.Sin(_animals_ravTimer) * ANIMALS_HEAD_ANGLE;
					if(ravAngleY > 0){
						_animals_ravHead.localRotation = Quaternion.AngleAxis(ravAngleY, new Vector3(0, 1, 0));
					}else{
						_animals_ravWTime = UnityEngine.Random.Range(ANIMALS_LOOK_AROUND_MIN, ANIMALS_LOOK_AROUND_MAX);
						_animals_ravTimer = 0;
					}
				}
			}


		}

	}

	// dream magic
	public static void Play(World.States state, int index = -1){
		// Hides the HUD of whichever scene the dream interrupts. The same state is later used by
		// StopDream to restore that scene.
		prevState = state;
		if(prevState == World.States.HOUSE){
			House.hud.viewState = HUD.ViewTypes.NOTHING;
		}else if(prevState == World.States.CORRIDOR){
			Corridor.hud.viewState = HUD.ViewTypes.NOTHING;
		}else if(prevState == World.States.FOREST){
			Forest.HUD_CONTROLLER.viewState = HUD.ViewTypes.NOTHING;
		}
        World.gameState = World.States.DREAM;

		// An index of -1 draws a random unseen dream and removes it from the round. An explicit
		// index leaves indexList untouched.
		if(index == -1){
			int temp_index = UnityEngine.Random.Range(0, indexList.Count);
			index = indexList[temp_index];
			indexList.RemoveAt(temp_index);
			// After the last unseen dream is drawn, the full-set achievement unlocks and the list
			// is refilled at once, so the next round can repeat any dream.
			if(indexList.Count == 0){
				Achievements.UnlockAchievement("DREAM_ALL");
				for(int i = 0; i < dreamsCount; i++){
					indexList.Add(i);
				}
			}
		}
		// curDream must be set before the component is added, because the new instance reads it in
		// Start.
		curDream = (DreamTypes)index;
		World.logger.WriteLine("Play dream " + curDream.ToString() + ".");
        World.gameCamera.AssignForBlackBackground(true);
        obj = new GameObject("Dream");
         dreamManager = obj.AddComponent<Dream>();
		Sounds.play(Sounds.audioSource2, Sounds.sounds["dream_in"], -1, true);
		seenCount++;
		// seenCount counts every played dream, including forced indices and dreams in later
		// rounds. The achievements fire only at exactly 1 and 3.
		if(seenCount == 1){
			Achievements.UnlockAchievement("DREAM");
		}else if(seenCount == 3){
			Achievements.UnlockAchievement("DREAM_3");
		}
	}

	// instructions for Dream closing
	public static void StopDream(){
		World.logger.WriteLine("Stop DREAM.");
		// Only CORRIDOR, FOREST and HOUSE get their HUD and camera restored below. Any other
		// previous state is only written back to gameState.
		World.gameState = prevState;

		if(World.gameState == World.States.CORRIDOR){
			Corridor.hud.viewState = HUD.ViewTypes.ALL;
			World.hero.IsActiveMouseDown = false;
			World.gameCamera.AssignForCorridor();
			Corridor.PlayMusicTheme();
		}else if(World.gameState == World.States.FOREST){
			Forest.HUD_CONTROLLER.viewState = HUD.ViewTypes.ALL;
			World.gameCamera.AssignForForest();
		}else if(World.gameState == World.States.HOUSE){
			House.hud.viewState = HUD.ViewTypes.ALL;
			World.gameCamera.AssignForHouse();
		}
		TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "after_dream", 1, false, true, false);
		// Destroying the manager's object triggers OnDestroy, which also removes the loaded dream
		// image.
		UnityEngine.Object.Destroy(dreamManager.gameObject);
		World.gameCamera.isShakeOn = false;
		if(World.debugMode){
			World.logger.WriteLine("Hero has seen " + seenCount.ToString(World.invariantCultureInfo) + " dreams. Unseen dreams count is " + indexList.Count.ToString(World.invariantCultureInfo) + ".");
		}
	}


	public void SetPauseQuit(bool value){
		canPauseQuit = value;
	}
	
	// destroy _dreamImage if Dream object is destroyed by other direct method
	private void OnDestroy(){
		// The image is a separate root object, not a child of this one, so it has to be destroyed
		// here explicitly.
		UnityEngine.Object.Destroy(_dreamImage);
	}
}
