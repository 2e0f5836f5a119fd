using UnityEngine;


public class PoltergeistStatic : PoltergeistBase {
    public static float distanceFromHero;
    public static float defaultFadeTime;
    public static float lifeTime;
    public float radius;
    private bool isStaySoundPlayed;
    public static float floorOffset = 0.05f;                            // Static objects position offset from floor
    
    
    void Awake () {
        CommonInAwake();

        // Total lifetime starts from the shared lifeTime value; the observation countdown time is seeded
        // in Start.
        timeout = lifeTime;
        isStaySoundPlayed = false;
    }

	void Start () {
		if (World.gameState == World.States.HOUSE)
            gameObject.layer = House.Rooms[CurrentLocationID].layer;
            
        if (World.gameState == World.States.HOUSE && House.Rooms[CurrentLocationID].LightState == Room.LightStates.ON) {
			SetVisibility(Visibility.Layers.LAYER_AI, 0f);
            WatchModeOn();
        }
        else
            AppearModeOn(defaultFadeTime);                                               // Light is off - sneak away
            
        time = checkTime;
    }

    void Update () {
        if (stateAction == Behaviours.APPEAR)
            AppearBehaviour();

		if (stateAction == Behaviours.WATCH) {              // Stand and watch (only when light is on)
            CountDownLifetime();
            CheckHeroBump();

            // The "too long stay" sound plays once per poltergeist, only while the hero shares its
            // room and the light there is not on.
            if (!isStaySoundPlayed && World.gameState == World.States.HOUSE && House.Rooms[CurrentLocationID].LightState != Room.LightStates.ON && CurrentLocationID == World.hero.CurrentLocationID)
                Sounds.checkViolin(this, ref isStaySoundPlayed, "ghost_to_long_stay");
		}

        if (stateAction == Behaviours.DISAPPEAR)            // Despawn
            DisappearBehaviour();

        if (stateAction == Behaviours.SLEEP)                // Only lowering its transparency when light opens (because it is not hidden from hero's sight)
            SleepBehaviour();

        if (state == Visibility.VisibilityStates.CHANGE)
                UpdateVisibilty();
    }
    
    // Counting down poltergeist observation lifetime and checking if it is not standed
    private void CountDownLifetime () {
        // While the observation window runs, the hero's horizontal travel is summed. Afterwards,
        // zero travel means the hero stood still and the poltergeist fades.
        if (time > 0f) {
            time -= Time.deltaTime;
            heroTravel += Mathf.Abs(currentCoordX - World.hero.XPos);                   // Count distance hero has walked since last update
            currentCoordX = World.hero.XPos;
        }
        else if (heroTravel == 0f)
            DisappearModeOn(defaultFadeTime, false, true);                                  // If hero has not moved during observation time

        if (timeout > 0f) {
            timeout -= Time.deltaTime;
        } else
            DisappearModeOn(defaultFadeTime, false, true);                                  // Lifetime is over
    }
    
    // Check if hero arrived disappear poltergeist at hidden position (hero could be on level, in corridor, in insane level etc.)
    private void CheckHeroBump () {
        // In the house, bumps count only when the hero is on the same floor and the hero's
        // flags IsOnLocation and IsHiding allow it; in the forest only on the poltergeist's own level.
        if (World.gameState == World.States.CORRIDOR || (World.gameState == World.States.FOREST && Forest.ACTIVE_LAYER == level || World.gameState == World.States.HOUSE
            && World.hero.IsOnLocation && !World.hero.IsHiding && House.Rooms[World.hero.CurrentLocationID].floor == House.Rooms[CurrentLocationID].floor)) {
            float dist = Mathf.Abs(XPos - World.hero.XPos);
            // A margin of 0.1 below the spawn distance keeps a hero standing at the spawn spacing
            // from triggering a bump.
            if (dist < radius - 0.1f) {                                   // Hero is close
                // Play disappear sound (in house only when light is not on)
                if (World.gameState != World.States.HOUSE || World.gameState == World.States.HOUSE && House.Rooms[CurrentLocationID].LightState != Room.LightStates.ON)
                    Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("poltergeist_disappear"), -1f, true);

                if (World.gameState == World.States.HOUSE) {		            // Timeout with dialog text
                    DisappearStaticByFlashLight();                                              // Interact with poltergeist by hero
                    World.logger.WriteLine("Hero bumped into " + gameObject.name.ToUpper() + " in room " + CurrentLocationID.ToString(World.invariantCultureInfo) + ".");
                } else if (World.gameState == World.States.FOREST) {		    // Timeout with side loss message and far teleport
                    World.hero.UpdateSanity(sanityDamage, Forest.HUD_CONTROLLER, true);
                    World.logger.WriteLine("Hero bumped into " + gameObject.name.ToUpper() + " on level " + level.ToString(World.invariantCultureInfo) + ".");
                } else if (World.gameState == World.States.CORRIDOR) {
                    World.hero.UpdateSanity(sanityDamage, Corridor.hud, true);
                    World.logger.WriteLine("Hero bumped into " + gameObject.name.ToUpper() + ".");
                }
                    
                // Achievement
                forceCount += 1;
                // Achievements fire exactly at the 1st and 10th bump; the counter forceCount keeps
                // increasing past that.
                if (forceCount == 1)
                    Achievements.UnlockAchievement("POYAVLYASHKA");
                else if (forceCount == 10)
                    Achievements.UnlockAchievement("POYAVLYASHKA_10");
                
                DisappearModeOn(disappearTimeMax, true, true);            // Despawn poltergeist
            }
        }
    }
}
