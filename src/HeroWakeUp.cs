/*
 * Plays the wake-up sequence while the world is paused. It shows a lying model, crossfades to a
 * sitting model, and then crossfades to the real hero. Each stage advances after a real-time
 * countdown, which halts while an overlay is up. At the end it restores the hero's state, resumes
 * the world, destroys itself and may start a wake sound.
 */
using UnityEngine;

public class HeroWakeUp : MonoBehaviour
{
	#region Stages

	private enum Stages
	{
		LAY = 1,
		SIT,
		STAND,
		END
	}

	#endregion Stages

	/// <summary>
	/// The hero.
	/// </summary>
	public Hero hero;
	/// <summary>
	/// Layer id
	/// </summary>
	public int LayerId;
	/// <summary>
	/// The position.
	/// </summary>
	public Vector3 position;
	private Transform myTransform;
	private GameObject preLay, preSit, preSneakers;
	private Visibility prelayVisibility, presitVisibility, presneakersVisibility;
	private float lastTime;
	private float showSneakersTimer;
	/// <summary>
	/// Starts at LAY, and each expired countdown increments it once: SIT, STAND, then END.
	/// </summary>
	private Stages stage = Stages.LAY;
	/// <summary>
	/// With these values the sequence takes about 3 + 3 + 0.5 = 6.5 seconds of overlay-free real
	/// time.
	/// </summary>
	private const float STAGE_TIMEOUT = 3f;
	private const float SNEAKERS_TIMEOUT = 0.5f;
	
	void Awake()
	{
		myTransform = transform;
		
		World.Pause(true);
	}
	
	void Start()
	{
		preLay = Instantiate(House.Models["hero_wake_up_lay"], position, World.identity) as GameObject;
		preSit = Instantiate(House.Models["hero_wake_up_sit"], position, World.identity) as GameObject;
		preSneakers = Instantiate(House.Models["hero_wake_up_sneakers"], position, World.identity) as GameObject;
		
		// Parenting all three models to this object means the final Destroy removes them too.
		preLay.transform.parent = preSit.transform.parent = preSneakers.transform.parent = myTransform;
		
		preLay.layer = preSit.layer = preSneakers.layer = LayerId;
		
		prelayVisibility = preLay.AddComponent<Visibility>();
		presitVisibility = preSit.AddComponent<Visibility>();
		presneakersVisibility = preSneakers.AddComponent<Visibility>();
		
		prelayVisibility.Renderer = preLay.renderer;
		presitVisibility.Renderer = preSit.renderer;
		presneakersVisibility.Renderer = preSneakers.renderer;
		
		prelayVisibility.Renderer.castShadows = presitVisibility.Renderer.castShadows = presneakersVisibility.Renderer.castShadows = false;
		
		// Only the sitting model starts hidden, because it fades in at SIT.
		presitVisibility.SetVisibility(Visibility.Layers.LAYER_AI, 0);
		
		showSneakersTimer = STAGE_TIMEOUT;
		
		// Seeds the real-time clock so the first Update's delta is small.
		lastTime = Time.realtimeSinceStartup;
	}
	
	void Update()
	{
		// Uses realtimeSinceStartup, which Time.timeScale does not affect, so the countdown runs
		// during the pause.
		float deltaTime = Time.realtimeSinceStartup - lastTime;
		// The clock is advanced before the overlay check, so time spent under an overlay is not
		// counted once it closes.
		lastTime = Time.realtimeSinceStartup;
		if (World.OverlayUp)
			return;

		if (showSneakersTimer > 0) {
			showSneakersTimer -= deltaTime;

		} else {
			// Advances the enum by one; the branches below act on the new stage.
			stage++;
			
			if (stage == Stages.SIT) {
				showSneakersTimer = STAGE_TIMEOUT;
				prelayVisibility.FadeTo(Visibility.Layers.LAYER_AI, 0, SNEAKERS_TIMEOUT);
				presitVisibility.FadeTo(Visibility.Layers.LAYER_AI, 1.0f, SNEAKERS_TIMEOUT);
			} else if (stage == Stages.STAND) {
				// The short timeout gives the hero's 0.5 s fade-in time to finish before END.
				showSneakersTimer = SNEAKERS_TIMEOUT;
				presitVisibility.FadeTo(Visibility.Layers.LAYER_AI, 0, SNEAKERS_TIMEOUT);
				hero.FadeTo(Visibility.Layers.LAYER_AI, 1.0f, SNEAKERS_TIMEOUT);
			} else if (stage == Stages.END) {
				World.logger.WriteLine("Hero woke up.", false);
				hero.State = Hero.States.NORMAL;
				// Destroy takes effect at the end of the frame, so the resume and sound code below
				// still run.
				Destroy(gameObject);
				World.Resume(-1);
				// The wake sound plays only when the visit count equals Midera's appear count and
				// Midera is not stopped; level 1 uses the home clip.
				if (!House.isMideraStoped && House.dreamNumber == Midera.appearsAfterVisitHomeCount) {
					// The sound component is attached to the game camera, so it outlives this
					// object.
					SoundPlayDestroy component = World.gameCamera.gameObject.AddComponent<SoundPlayDestroy>();
					if (House.level == 1) {
						component.clip = Sounds.sounds["wake_midera_home"];
						component.isWakeMidera_Home = true;
					} else {
						component.clip = Sounds.sounds["wake_midera_dreamhouse"];
					}
					Sounds.soundPlayDestroyAudioSource = component.audioSource;
					Sounds.soundPlayDestroyObjects.Add(component);
				}
			}
		}
	}
}
