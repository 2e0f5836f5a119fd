/*
 * Replaces a character with a separately spawned hero model and cross-fades between them.
 * CreateHero instantiates the door-opening model or the repair model at this object's position,
 * turned 180 degrees about Y, and copies scale and layer onto it. It gives the new object its own
 * Visibility, which drives the model's renderer. The new model's AI-layer value is set to speed,
 * clamped to 0..1, while this object's AI-layer value drops to 0, which hides it through
 * AlwaysInvisible.
 */
using UnityEngine;

public class Personage : Visibility
{
    protected const float _openDoorsSpeed = 0.25f;
    protected Visibility heroChromatic;
    public GameObject heroObject;
    public int CurrentLocationID = -1;
    public int level = -1;

    protected void CreateHero(string mode, string name, GameObject refer, float speed = 1.0f)
    {
        GameObject heroVis;
        if (mode == "hero_open_door")
        {
            // The door-opening figure is nudged 0.05 toward Direction.
            heroObject = Instantiate(House.Models["hero_open_door"], new Vector3(XPos - 0.05f * Direction, YPos, ZPos), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            heroVis = heroObject.transform.Find("hero_open_door").gameObject;
        }
        else
        {
            heroObject = Instantiate(House.Models["hero_repair_light"], new Vector3(XPos, YPos, ZPos), Quaternion.AngleAxis(180, new Vector3(0, 1, 0))) as GameObject;
            heroVis = heroObject.transform.Find("hero_repair").gameObject;
        }
        Transform t = heroObject.transform;
        // The model is parented under House.tEnvironment only in the HOUSE state; otherwise it
        // stays at the scene root.
        if (World.gameState == World.States.HOUSE)
        {
            t.parent = House.tEnvironment;
        }
        t.localScale = transformBase.localScale;
        heroObject.name = name;
        heroVis.layer = refer.layer;
        heroChromatic = heroObject.AddComponent<Visibility>();
        heroChromatic.Renderer = heroVis.renderer;
        heroChromatic.SetVisibility(Visibility.Layers.LAYER_AI, speed);
        SetVisibility(Visibility.Layers.LAYER_AI, 0.0f);
    }
}
