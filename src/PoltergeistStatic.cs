using UnityEngine;


public class PoltergeistStatic : PoltergeistBase {
    public static float ale;
    public static float alf;
    public static float alg;
    public float ࢲ;
    private bool isStaySoundPlayed;
    public static float ald = 0.05f;                            // Static objects position offset from floor
    
    
    void Awake () {
        akc();

        // Total lifetime starts from the shared alg value; the observation countdown ࡨ is seeded
        // in Start.
        ࣄ = alg;
        isStaySoundPlayed = false;
    }

	void Start () {
		if (World.rx == World.States.HOUSE)
            gameObject.layer = House.Rooms[CurrentLocationID].ࢱ;
            
        if (World.gameState == World.States.HOUSE && House.Rooms[CurrentLocationID].aqb == Room.LightStates.ON) {
			aij(Visibility.Layers.LAYER_AI, 0f);
            ࡤ();
        }
        else
            akd(alf);                                               // Light is off - sneak away
            
        ࡨ = ࡿ;
    }

    void Update () {
        if (ajt == Behaviours.SPAWN)
            ake();

		if (ajt == Behaviours.WATCH) {              // Stand and watch (only when light is on)
            CountDownLifetime();
            CheckHeroBump();

            // The "too long stay" sound plays once per poltergeist, only while the hero shares its
            // room and the light there is not on.
            if (!isStaySoundPlayed && World.gameState == World.States.HOUSE && House.Rooms[CurrentLocationID].aqb != Room.LightStates.ON && CurrentLocationID == World.hero.CurrentLocationID)
                Sounds.checkViolin(this, ref isStaySoundPlayed, "ghost_to_long_stay");
		}

        if (ajt == Behaviours.DISAPPEAR)            // Despawn
            akg();

        if (ajt == Behaviours.SLEEP)                // Only lowering its transparency when light opens (because it is not hidden from hero's sight)
            ࡄ();

        if (state == Visibility.VisibilityStates.CHANGE)
                UpdateVisibilty();
    }
    
    // Counting down poltergeist observation lifetime and checking if it is not standed
    private void CountDownLifetime () {
        // While the observation window runs, the hero's horizontal travel is summed. Afterwards,
        // zero travel means the hero stood still and the poltergeist fades.
        if (ࡨ > 0f) {
            ࡨ -= Time.deltaTime;
            ajy += Mathf.Abs(ajx - World.hero.XPos);                   // Count distance hero has walked since last update
            ajx = World.hero.XPos;
        }
        else if (ajy == 0f)
            akf(alf, false, true);                                  // If hero has not moved during observation time

        if (ࣄ > 0f) {
            ࣄ -= Time.deltaTime;
        } else
            akf(alf, false, true);                                  // Lifetime is over
    }
    
    // Check if hero arrived disappear poltergeist at hidden position (hero could be on level, in corridor, in insane level etc.)
    private void CheckHeroBump () {
        // In the house, bumps count only when the hero is on the same floor (ࣆ) and the hero's
        // flags we and xk allow it; in the forest only on the poltergeist's own level.
        if (World.rx == World.States.CORRIDOR || (World.rx == World.States.FOREST && Forest.ࡷ == ࡓ || World.rx == World.States.HOUSE
            && World.hero.IsOnLocation && !World.hero.IsHiding && House.Rooms[World.hero.CurrentLocationID].ࣆ == House.Rooms[CurrentLocationID].ࣆ)) {
            float dist = Mathf.Abs(XPos - World.hero.XPos);
            // A margin of 0.1 below the spawn distance keeps a hero standing at the spawn spacing
            // from triggering a bump.
            if (dist < ࢲ - 0.1f) {                                   // Hero is close
                // Play disappear sound (in house only when light is not on)
                if (World.gameState != World.States.HOUSE || World.gameState == World.States.HOUSE && House.Rooms[CurrentLocationID].aqb != Room.LightStates.ON)
                    Sounds.play(Sounds.audioSource2, Sounds.getRandomSound("poltergeist_disappear"), -1f, true);

                if (World.rx == World.States.HOUSE) {		            // Timeout with dialog text
                    aki();                                              // Interact with poltergeist by hero
                    World.logger.WriteLine("Hero bumped into " + gameObject.name.ToUpper() + " in room " + CurrentLocationID.ToString(World.invariantCultureInfo) + ".");
                } else if (World.rx == World.States.FOREST) {		    // Timeout with side loss message and far teleport
                    World.sn.zl(ajz, Forest.axi, true);
                    World.logger.WriteLine("Hero bumped into " + gameObject.name.ToUpper() + " on level " + ࡓ.ToString(World.ࢰ) + ".");
                } else if (World.rx == World.States.CORRIDOR) {
                    World.sn.zl(ajz, Corridor.atb, true);
                    World.logger.WriteLine("Hero bumped into " + gameObject.name.ToUpper() + ".");
                }
                    
                // Achievement
                ࣆ += 1;
                // Achievements fire exactly at the 1st and 10th bump; the counter ࣆ keeps
                // increasing past that.
                if (ࣆ == 1)
                    Achievements.ࢬ("POYAVLYASHKA");
                else if (ࣆ == 10)
                    Achievements.ࢬ("POYAVLYASHKA_10");
                
                akf(ajv, true, true);            // Despawn poltergeist
            }
        }
    }
}
