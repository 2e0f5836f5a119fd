/*
 * Static holder for on-screen control textures and rectangles. InitIcons loads the house icon and
 * places it near the top right, 130 px from the right edge and 64 by 128 px. DrawIcon draws it
 * while World.house_is_open is true, and it has to be called from an OnGUI pass, as
 * GUI.DrawTexture requires.
 */
using UnityEngine;

public class UIControls
{
    public static Texture2D joystickBackgroundLeft;
    public static Texture2D joystickButton;
    public static Texture2D jumpBackground;
    public static Texture2D jumpButton;
    public static Texture2D backForModalsJump;
    public static Texture2D maskIcon;
    public static Texture2D houseIcon; 
    private static bool isDelaunchLock = false;

    public static Rect maskRect;
    public static Rect okRect;
    public static Rect houseRect;
    static Texture2D innerFrameHorTexture;
    static Texture2D innerFrameVertTexture;

    private static bool isControlsEnabled = true;

    public static void InitIcons()
    {
        houseIcon = Resources.Load("Interface/Controls/house") as Texture2D;
        houseRect = new Rect(Screen.width - 130, 10f, 64f, 128f);
    }

    public static void turnLockJumpShootOnScreenButtons(bool sw, int offset = 0)
    {
    }

    public static void turnLockJumpShootOnScreenButtonsWithBgrTexture(bool sw, Texture2D backgroundTexture = null)
    {
    }

    public static void DrawIcon()
    {
        if (World.house_is_open)
        {
            GUI.DrawTexture(houseRect, houseIcon);
        }
    }
}
