/*
 * Base for immediate-mode GUI panels laid out against a 1600 by 900 reference screen.
 * AdjustToCurrentResolution refreshes static scale factors shared by every subclass, then calls
 * the subclass's Initialize so it can rebuild its layout from them.
 */
using UnityEngine;

public abstract class GUIBase : MonoBehaviour
{
    protected const float baseScreenWidth = 1600.0f;
    protected const float baseScreenHeight = 900.0f;
    protected static float halfScreenWidth;
    protected static float halfScreenHeight;
    protected static float screenScaleW;
    protected static float screenScaleH;

    protected abstract void Initialize();

    /// <summary>
    /// Example: 1920 by 1080 gives both scales 1.2 and half sizes 960 and 540. The fields are
    /// static, so the last call applies to all panels.
    /// </summary>
    protected void AdjustToCurrentResolution()
    {
        halfScreenWidth = Screen.width / 2.0f;
        halfScreenHeight = Screen.height / 2.0f;
        screenScaleW = Screen.width / baseScreenWidth;
        screenScaleH = Screen.height / baseScreenHeight;
        Initialize();
    }

    /// <summary>
    /// Draws the text four times in the shaded style, each shifted one pixel in a different
    /// direction, then draws the plain style on top, which gives an outline.
    /// </summary>
    protected void DrawLabel(Rect frame, string text, World.Styles style)
    {
        GUI.Label(new Rect(frame.x - 1.0f, frame.y, frame.width, frame.height), text, World.styles[style].shaded);
        GUI.Label(new Rect(frame.x + 1.0f, frame.y, frame.width, frame.height), text, World.styles[style].shaded);
        GUI.Label(new Rect(frame.x, frame.y - 1.0f, frame.width, frame.height), text, World.styles[style].shaded);
        GUI.Label(new Rect(frame.x, frame.y + 1.0f, frame.width, frame.height), text, World.styles[style].shaded);
        GUI.Label(frame, text, World.styles[style].style);
    }

    /// <summary>
    /// Flips the rect from top-down rows to bottom-up rows: on a 900-high screen, y 100 with height
    /// 50 accepts p.y from 750 to 800.
    /// </summary>
    public static bool ContainMouseDown(Rect area, Vector3 p)
    {
        if (area.x <= p.x && p.x <= area.x + area.width && Screen.height - area.y - area.height <= p.y && p.y <= Screen.height - area.y)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// No flip here: area.y is the top edge in the point's own space, so p.y must lie between
    /// area.y minus height and area.y.
    /// </summary>
    public static bool ContainMouseUp(Rect area, Vector3 p)
    {
        if (area.x <= p.x && p.x <= area.x + area.width && area.y - area.height <= p.y && p.y <= area.y)
        {
            return true;
        }
        return false;
    }
}
