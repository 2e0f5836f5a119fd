/*
 * Shows a centred serial-number panel. Init switches the game to the auth state and creates the
 * component, whose Awake loads the localized texts. OnGUI draws a text field and an OK button that
 * passes the typed serial to Encryption.Check, and PushSerialButton sets the message line drawn
 * under the field. Update clears that message once the typed text differs from the last submitted
 * one.
 */
using UnityEngine;
using System.Collections.Generic;

public class AuthForm : GUIBase
{
    private static Vector2 panelSize = new Vector2(360.0f, 190.0f);
    private static Vector2 btnSize = new Vector2(50.0f, 25.0f);
    /// <summary>
    /// The field fills the row to the left of the button. 360 - 40 - 50 - 10 gives 260, so a field
    /// starting at x 20 ends at 280, and the button at x 290 leaves a 10-pixel gap.
    /// </summary>
    private static Vector2 textSize = new Vector2(panelSize.x - 40.0f - btnSize.x - 10.0f, 25.0f);
    public static GameObject gameObject;
    private static string textSerial;
    private static string textContacts;
    public static string invalidSerialNumber;
    public static string disabledSerialNumber;
    public static string errorSerialNumber;
    private Vector2 TL;
    private string cur;
    private string current;
    private string btn;

    private static void LocalizeText()
    {
        var options = new Dictionary<string, string>();
        World.ReadFile("authform", options);

        // Each localized string is read by suffixing the key with World.LanguageToUse. A missing key
        // for that language throws.
        textSerial = options["enterSerialNumber_" + World.LanguageToUse];
        invalidSerialNumber = options["invalid_" + World.LanguageToUse];
        disabledSerialNumber = options["disabled_" + World.LanguageToUse];
        errorSerialNumber = options["error_" + World.LanguageToUse];
        textContacts = options["contacts_" + World.LanguageToUse];
    }

    private void Awake()
    {
        LocalizeText();

        current = cur = string.Empty;
        btn = string.Empty;

        AdjustToCurrentResolution();
    }

    /// <summary>
    /// Re-centres the panel on halfScreenWidth, halfScreenHeight whenever the layout is refitted.
    /// With halfScreenWidth 640, TL.x is 640 - 180 = 460.
    /// </summary>
    override protected void Initialize()
    {
        var halfWidth = panelSize.x / 2;
        TL.x = halfScreenWidth - halfWidth;
        TL.y = halfScreenHeight - panelSize.y / 2;
    }

    private void Update()
    {
        AdjustToCurrentResolution();

        // current holds the serial as it was when OK was pressed, so editing the field after a
        // submit blanks the stale result message.
        if (cur != current)
        {
            btn = string.Empty;
        }
    }

    private void OnGUI()
    {
        GUI.BeginGroup(new Rect(TL.x, TL.y, Screen.width, Screen.height));
        GUI.Box(new Rect(0, 0, panelSize.x, panelSize.y), string.Empty, World.styles[World.Styles.CONSOLE_BOX].style);

        GUI.Label(new Rect(20, 10, 320, 50), textSerial, World.styles[World.Styles.CONSOLE_TEXT].style);
        cur = GUI.TextField(new Rect(20, 70, textSize.x, textSize.y), cur);
        if (GUI.Button(new Rect(290, 70, btnSize.x, btnSize.y), "OK"))
        {
            current = cur;
            Encryption.Check(cur);
        }

        GUI.Label(new Rect(20, 110, 320, 70), btn, World.styles[World.Styles.CONSOLE_TEXT].style);
        GUI.EndGroup();
    }

    public void PushSerialButton(string str)
    {
        btn = str;

        // Only the three failure messages gain the contact line; any other string is shown as
        // given.
        if (str == invalidSerialNumber || str == disabledSerialNumber || str == errorSerialNumber)
        {
            btn += "\n" + textContacts;
        }
    }

    public static AuthForm Init()
    {
        World.gameState = World.States.AUTH_FORM;
        World.logger.WriteLine("Show AUTH_FORM.");
        World.gameCamera.AssignForBlackBackground(false);

        // AddComponent runs Awake at once, so the localized texts are loaded before the returned
        // form is used.
        gameObject = new GameObject("AuthForm");
        var af = gameObject.AddComponent<AuthForm>();
        return af;
    }
}
