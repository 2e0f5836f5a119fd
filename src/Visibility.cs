/*
 * Controls how visible an object's renderer is, as the product of two 0..1 factors: alpha, set
 * through the AI layer, and darkMultiplier, set through the world layer. SetVisibility applies the
 * product at once. FadeTo starts a timed linear change that Update advances each frame through
 * UpdateVisibilty until it reaches the target. At exactly 1, AlwaysVisible uses the cutout shader
 * and turns on lights, doors and room events; at exactly 0, AlwaysInvisible hides, deactivates or
 * destroys the object; values in between use the transparent shader with the product as material
 * alpha. Renderer must be assigned before any of these run.
 */
using UnityEngine;
using System.Collections.Generic;

public class Visibility : TransformBase
{
    /// <summary>
    /// LAYER_AI writes alpha and LAYER_WORLD writes darkMultiplier; the two multiply into
    /// visibility.
    /// </summary>
    public enum Layers
    {
        LAYER_AI = 0,
        LAYER_WORLD = 1
    }
    /// <summary>
    /// CHANGE holds only while a fade runs; in STABLE, Update does nothing.
    /// </summary>
    public enum VisibilityStates { STABLE = 0, CHANGE = 1 };
    /// <summary>
    /// Cutout shader for fully visible, transparent shader while fading. Looked up on first use,
    /// since the engine allows no lookup while the component is constructed.
    /// </summary>
    public Shader find { get { if (_find == null) _find = Shader.Find("Transparent/Cutout/Diffuse"); return _find; } set { _find = value; } }
    public Shader lost { get { if (_lost == null) _lost = Shader.Find("Transparent/Diffuse"); return _lost; } set { _lost = value; } }
    private Shader _find, _lost;
    public float visibility = 1.0f;
    public float alpha = 1.0f;
    public float darkMultiplier = 1.0f;
    /// <summary>
    /// Fade duration in seconds: progress is elapsed real time divided by this value.
    /// </summary>
    public float velocityFinal = 1.0f;
    public VisibilityStates state = VisibilityStates.STABLE;
    /// <summary>
    /// lastVisibility is the fade's start value, changeLength its target and delta the real time
    /// elapsed so far.
    /// </summary>
    public float lastVisibility;
    public float delta;
    public float changeLength;
    /// <summary>
    /// startVisibility and endVisibility are indices into House.Rooms, -1 for none, and are used
    /// when this object becomes fully visible.
    /// </summary>
    public int startVisibility = -1;
    /// <summary>
    /// Real time of the previous fade step.
    /// </summary>
    private float EvalDelta;
    public Renderer Renderer;
    /// <summary>
    /// At zero visibility, deactivation takes precedence over destruction; with neither set, the
    /// renderer is only disabled.
    /// </summary>
    public bool enableDeactivation = false;
    public bool destructionRenderer = false;
    public int endVisibility = -1;
    /// <summary>
    /// With doorsDependence, every object in doors follows this object's visibility.
    /// triangelDependence ties only doors[0] to it, and only while the hero holds a candle.
    /// </summary>
    protected bool doorsDependence = false;
    protected List<GameObject> doors = new List<GameObject>();
    protected bool triangelDependence = false;
    protected Light Light = null;

    void Update()
    {
        if (state == VisibilityStates.CHANGE)
        {
            UpdateVisibilty();
        }
    }

    /// <summary>
    /// Clamps to 0..1 before storing; for example, 1.3 becomes 1 and -0.2 becomes 0.
    /// </summary>
    private void SetMultiplier(Layers layer, float value)
    {
        if (value < 0.0f)
        {
            value = 0.0f;
        }
        else if (value > 1.0f)
        {
            value = 1.0f;
        }
        if (layer == Layers.LAYER_AI)
        {
            alpha = value;
        }
        else if (layer == Layers.LAYER_WORLD)
        {
            darkMultiplier = value;
        }
    }

    /// <summary>
    /// Applies at once. The comparisons are exact, so the end handlers run only for a product of
    /// exactly 1 or 0, such as two factors of 1 or any factor of 0.
    /// </summary>
    public void SetVisibility(Layers layer, float value)
    {
        SetMultiplier(layer, value);
        if (visibility != alpha * darkMultiplier)
        {
            visibility = alpha * darkMultiplier;
        }
        if (visibility == 1.0f)
        {
            AlwaysVisible();
        }
        else
        {
            if (visibility == 0.0f)
            {
                AlwaysInvisible();
            }
            else
            {
                NormalVisible();
            }
        }
    }

    /// <summary>
    /// Starts a fade from the current visibility to the new product, timed with
    /// realtimeSinceStartup so the time scale does not affect it. If the product is unchanged, no
    /// fade starts, and an object already at 0 is deactivated or destroyed as in AlwaysInvisible.
    /// </summary>
    public void FadeTo(Layers layer, float value, float velocity = 1.0f)
    {
        SetMultiplier(layer, value);
        if (visibility != alpha * darkMultiplier)
        {
            delta = 0.0f;
            velocityFinal = velocity;
            lastVisibility = visibility;
            changeLength = alpha * darkMultiplier;
            // Switches to the transparent shader first so the fade's alpha changes show.
            NormalVisible();
            EvalDelta = Time.realtimeSinceStartup;
            state = VisibilityStates.CHANGE;
        }
        else
        {
            if (visibility == 0.0f && gameObject != null)
            {
                if (enableDeactivation)
                {
                    if (gameObject.activeSelf)
                    {
                        gameObject.SetActive(false);
                    }
                }
                else
                {
                    if (destructionRenderer)
                    {
                        Destroy(gameObject);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Example: start 0.2, target 1 and duration 2, with 1 second elapsed, give partition 0.5 and
    /// visibility 0.6. Once partition reaches 1, the target is applied, and the end handlers run
    /// only for a target of exactly 0 or 1. Interpolated values are clamped to 0..1 and written to
    /// each material's _Color alpha.
    /// </summary>
    protected void UpdateVisibilty()
    {
        // Time since the previous step, added to delta so the frame rate does not change the fade
        // length.
        float now = Time.realtimeSinceStartup - EvalDelta;
        EvalDelta = Time.realtimeSinceStartup;
        delta = delta + now;
        float partition = delta / velocityFinal;
        if (partition >= 1.0f)
        {
            visibility = changeLength;
            if (visibility == 0.0f)
            {
                AlwaysInvisible();
            }
            else
            {
                if (visibility == 1.0f)
                {
                    AlwaysVisible();
                }
            }
            state = VisibilityStates.STABLE;
        }
        else
        {
            float visibilityCost = lastVisibility + (changeLength - lastVisibility) * partition;
            if (visibilityCost < 0.0f)
            {
                visibilityCost = 0.0f;
            }
            else
            {
                if (visibilityCost > 1.0f)
                {
                    visibilityCost = 1.0f;
                }
            }
            visibility = visibilityCost;
            foreach (Material m in Renderer.materials)
            {
                if (m.HasProperty("_Color"))
                {
                    m.color = new Color(m.color.r, m.color.g, m.color.b, visibility);
                }
            }
        }
    }

    /// <summary>
    /// Switches every material to the cutout shader with full alpha, then runs the room and scene
    /// side effects below.
    /// </summary>
    protected virtual void AlwaysVisible()
    {
        if (!Renderer.enabled)
        {
            Renderer.enabled = true;
        }
        for (int i = 0; i < Renderer.materials.Length; i++)
        {
            if (Renderer.materials[i].shader != find)
            {
                Renderer.materials[i].shader = find;
            }
            if (Renderer.materials[i].HasProperty("_Color"))
            {
                Renderer.materials[i].color = new Color(Renderer.materials[i].color.r, Renderer.materials[i].color.g, Renderer.materials[i].color.b, 1.0f);
            }
        }
        // For the room at startVisibility, a stage of FULL or above shows only the FULL variant.
        // The listed interiors play the diary phrase with probability
        // House.diaryInteriorProbability and the appeared phrase otherwise; every other interior
        // plays the appeared phrase.
        if (startVisibility != -1)
        {
            if (House.Rooms[startVisibility].stage >= RoomCommon.Stages.FULL)
            {
                House.Rooms[startVisibility].stage_objects.object_variations[RoomCommon.Stages.MEDIUM].SetActive(false);
                House.Rooms[startVisibility].stage_objects.object_variations[RoomCommon.Stages.HIGH].SetActive(false);
                House.Rooms[startVisibility].stage_objects.object_variations[RoomCommon.Stages.FULL].SetActive(true);
            }
            if (House.Rooms[startVisibility].interior_name == "s2" ||
            House.Rooms[startVisibility].interior_name == "s4" ||
            House.Rooms[startVisibility].interior_name == "s5" ||
            House.Rooms[startVisibility].interior_name == "s6" ||
            House.Rooms[startVisibility].interior_name == "b2" ||
            House.Rooms[startVisibility].interior_name == "b4" ||
            House.Rooms[startVisibility].interior_name == "ub1" ||
            House.Rooms[startVisibility].interior_name == "ub3")
            {
                if (Random.value <= House.diaryInteriorProbability)
                {
                    TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "room_diary");
                }
                else TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "interior_appeared");
            }
            else TimeEvent.Start(TimeEvent.EventTypes.PHRASE, "interior_appeared");
        }
        // When this clock becomes fully visible, the clock of the room at endVisibility becomes selectable.
        if (endVisibility != -1)
        {
            House.Rooms[endVisibility].AddClockSelection();
            TimeEvent.lastRoomID = endVisibility;
        }
        int j;
        if (doorsDependence)
        {
            for (j = 0; j < doors.Count; j++)
            {
                doors[j].SetActive(true);
            }
        }
        // doors[0] must exist whenever triangelDependence is set.
        if (triangelDependence && World.hero.HandLight == Hero.HandLights.CANDLE)
        {
            doors[0].SetActive(true);
        }
        if (Light != null)
        {
            Light.enabled = true;
        }
    }

    /// <summary>
    /// Hides the object by deactivation, destruction or disabling the renderer, in that order of
    /// preference. Destroy takes effect after the current frame, so the material, door and light
    /// steps below still run.
    /// </summary>
    protected virtual void AlwaysInvisible()
    {
        if (gameObject != null)
        {
            if (enableDeactivation)
            {
                if (gameObject.activeSelf)
                {
                    gameObject.SetActive(false);
                }
            }
            else
            {
                if (destructionRenderer)
                {
                    Destroy(gameObject);
                }
                else
                {
                    if (Renderer.enabled)
                    {
                        Renderer.enabled = false;
                    }
                }
            }
        }
        for (int i = 0; i < Renderer.materials.Length; i++)
        {
            if (Renderer.materials[i].HasProperty("_Color"))
            {
                Renderer.materials[i].color = new Color(Renderer.materials[i].color.r, Renderer.materials[i].color.g, Renderer.materials[i].color.b, 0.0f);
            }
        }
        int j;
        if (doorsDependence)
        {
            for (j = 0; j < doors.Count; j++)
            {
                doors[j].SetActive(false);
            }
        }
        if (triangelDependence && World.hero.HandLight == Hero.HandLights.CANDLE)
        {
            doors[0].SetActive(false);
        }
        if (Light != null)
        {
            Light.enabled = false;
        }
    }

    /// <summary>
    /// In-between state: transparent shader with the current visibility as alpha. Every door is
    /// deactivated whatever doorsDependence says, and the light is turned off.
    /// </summary>
    protected virtual void NormalVisible()
    {
        if (!Renderer.enabled)
        {
            Renderer.enabled = true;
        }
        for (int i = 0; i < Renderer.materials.Length; i++)
        {
            if (Renderer.materials[i].shader != lost)
            {
                Renderer.materials[i].shader = lost;
            }
            if (Renderer.materials[i].HasProperty("_Color"))
            {
                Renderer.materials[i].color = new Color(Renderer.materials[i].color.r, Renderer.materials[i].color.g, Renderer.materials[i].color.b, visibility);
            }
        }
        for (int i = 0; i < doors.Count; i++)
        {
            doors[i].SetActive(false);
        }
        if (Light != null)
        {
            Light.enabled = false;
        }
    }
}
