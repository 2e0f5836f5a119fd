/*
 * Runs the credits scene in one of two modes, chosen by Forest.pledgers_last_text_id. With no id,
 * the lines read by InitStatic become a column of text and texture items stacked below the screen.
 * They scroll upward each frame and fade in once the hero has stood still for three seconds. With
 * an id, a paper card with a tree picture and three text fields from Forest.PLEDGERS_TREES fades
 * in after two seconds. InitStatic must run before Awake, which builds the items from the static
 * lines list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Credits : GUIBase
{
    private const float Width = 600f;
    private float columnWidth;
    /// <summary>
    /// The scaled column width and its centred left edge.
    /// </summary>
    private float columnLeft;
    /// <summary>
    /// Scroll speeds in pixels per second; holding Space switches to the one that is six times
    /// faster.
    /// </summary>
    private static float speed = 20.0f * 3f;
    private static float speedDbl = 20.0f * 18f;
    /// <summary>
    /// -1 matches no non-negative textIndex % 32, so the first tree card with such an index loads
    /// its texture.
    /// </summary>
    private int current = -1;
    /// <summary>
    /// Seconds spent in list mode; it times the [press space] hint.
    /// </summary>
    private float listTime;
    private float lastHeroX;
    private float standStillTime;
    private struct CreditsItem
    {
        public string name;
        public float pos;
        public float top;
        public Texture2D tex;
        public float x;
        public float width;
        public float height;

        private float prevScreenHeight;
        private float prevPos;

        public CreditsItem(string _name, float _pos, string tag = "")
        {
            name = _name;
            prevPos = pos = _pos;
            prevScreenHeight = Screen.height;

            if (tag == string.Empty)
            {
                height = World.styles[World.Styles.CREDITS].style.CalcSize(new GUIContent(name)).y;
                width = 0;
                tex = null;
                x = 0;
            }
            else
            {
                // A tag such as "[[logo]]" loses two characters at each end and becomes "logo",
                // which is loaded from Resources/Credits.
                tag = tag.Substring(2);
                tag = tag.Substring(0, tag.Length - 2);
                tex = Resources.Load("Credits/" + tag) as Texture2D;
                if (tex != null)
                {
                    width = tex.width * GUIBase.screenScaleH;
                    x = GUIBase.halfScreenWidth - width / 2.0f;
                    height = tex.height * GUIBase.screenScaleH;
                }
                else
                {
                    x = height = width = 0;
                }

                // Texture items get a 10-pixel gap below them, scaled like the texture.
                height += 10 * GUIBase.screenScaleH;
            }

            // top is the bottom edge of the item, which Awake uses as the next item's pos.
            top = pos + height;
        }

        public void Update()
        {
            // pos is rescaled by the change in screen height before moving, so items keep their
            // relative place. With prevPos 450 at height 900 and a new height of 1080, pos becomes
            // 540.
            pos = Screen.height * prevPos / prevScreenHeight;
            if (Input.GetKey(KeyCode.Space))
            {
                pos -= speedDbl * Time.deltaTime;
            }
            else
            {
                pos -= speed * Time.deltaTime;
            }

            if (tex == null)
            {
                height = World.styles[World.Styles.CREDITS].style.CalcSize(new GUIContent(name)).y;
            }
            else
            {
                width = tex.width * GUIBase.screenScaleH;
                x = GUIBase.halfScreenWidth - width / 2.0f;
                height = tex.height * GUIBase.screenScaleH;
            }

            top = pos + height;

            // Saved so the next frame can detect a resize.
            prevPos = pos;
            prevScreenHeight = Screen.height;
        }
    }

    private List<CreditsItem> items;
    private Texture2D paper_texture;
    private Texture2D tree_texture;
    private static List<string> lines;

    public static void InitStatic()
    {
        lines = Parsing.SplitString(Forest.PLEDGERS_STRINGS["list"]);
        World.styles[World.Styles.CREDITS].SetStyleStates();
    }

    void Awake()
    {
        AdjustToCurrentResolution();

        // The speeds are static and set here on every Awake from their values at a 900-pixel
        // reference height.
        speed = 20.0f * 3f * Screen.height / baseScreenHeight; // relative height
        speedDbl = 20.0f * 18f * Screen.height / baseScreenHeight;

        paper_texture = Resources.Load("Credits/paper_texture") as Texture2D;

        items = new List<CreditsItem>();

        // Items chain downward. The first starts at Screen.height, just below the visible area,
        // and each later one starts at the previous item's top. A texture that fails to load is
        // logged and skipped, so the next item takes its place without a gap.
        for (int i = 0; i < lines.Count; i++)
        {
            float pos;
            if (items.Count == 0) pos = Screen.height;
            else pos = items[items.Count - 1].top;

            CreditsItem citem;
            if (lines[i].StartsWith("[["))
            {
                // tex
                citem = new CreditsItem(string.Empty, pos, lines[i]);
                if (citem.tex != null)
                {
                    items.Add(citem);
                }
                else
                {
                    Debug.Log("EXCEPTION: texture '" + lines[i] + " doesn't exist.");
                }
            }
            else
            {
                // text
                citem = new CreditsItem(lines[i], pos);
                items.Add(citem);
            }
        }
    }

    void Update()
    {
        int l;
        CreditsItem item;

        if (Forest.pledgers_last_text_id == null)
        {
            this.listTime += Time.deltaTime;
        }

        if (items.Count != 0)
        {
            AdjustToCurrentResolution();

            for (l = 0; l < items.Count; l++)
            {
                // items holds structs, so the indexer returns a copy; the copy must be written
                // back or the Update would be lost.
                item = items[l];
                item.Update();

                items[l] = item;
            }
        }

        // standStillTime counts how long the player has stood still. The fades and the sprite frame change
        // depend on it.
        if (World.hero.XPos == lastHeroX)
        {
            this.standStillTime += Time.deltaTime;
        }
        else
        {
            this.standStillTime = 0.0f;
        }

        // After a second without horizontal movement, the hero's second material shifts its
        // texture offset to 0.75; moving resets it to 0.
        if (this.standStillTime > 1)
        {
            World.hero.Renderer.materials[1].mainTextureOffset = new Vector2(0.75f, 0);
        }
        else
        {
            World.hero.Renderer.materials[1].mainTextureOffset = new Vector2(0, 0);
        }

        this.lastHeroX = World.hero.XPos;
    }

    override protected void Initialize()
    {
        World.styles[World.Styles.CREDITS].SetStyleStates();

        this.columnWidth = GUIBase.screenScaleH * Credits.Width;
        this.columnLeft = GUIBase.halfScreenWidth - columnWidth / 2.0f;
    }

    void OnGUI()
    {
        if (Forest.pledgers_last_text_id == null)
        {
            var alpha = 0.0f;
            // The credits fade in over half a second after three seconds of standing still. At standStillTime
            // 3.25 the alpha is 0.5.
            if (standStillTime > 3.0f)
            {
                alpha = (standStillTime - 3.0f) / 0.5f;
                if (alpha > 1.0f) alpha = 1.0f;
            }
            else return;

            GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha);

            for (var i = 0; i < items.Count; i++)
            {
                var item = this.items[i];
                if (item.tex == null)
                {
                    // Text items start at 1/40 of the screen width and textures at 1/80; on a
                    // 1600-pixel screen that is x 40 and x 20.
                    GUI.Label(new Rect(Screen.width / 40, this.items[i].pos, this.columnWidth, Screen.height), this.items[i].name, World.styles[World.Styles.CREDITS].style);
                }
                else
                {
                    GUI.DrawTexture(new Rect(Screen.width / 80, this.items[i].pos, this.items[i].width, this.items[i].height), this.items[i].tex);
                }
            }

            // The hint shows only while listTime is between 20 and 35 seconds.
            if (this.listTime > 20.0f && this.listTime < 35.0f)
            {
                DrawLabel(new Rect(0, Screen.height - World.styles[World.Styles.TUTORIAL].style.fontSize * 2, Screen.width, Screen.height), "[press space]", World.Styles.TUTORIAL);
            }
        }

        if (Forest.pledgers_last_text_id == null) return;

        var alpha2 = 0.0f;
        // The tree card fades in after two seconds of standing still; at standStillTime 2.25 the
        // alpha is 0.5.
        if (standStillTime > 2.0f)
        {
            alpha2 = (standStillTime - 2.0f) / 0.5f;
            if (alpha2 > 1.0f) alpha2 = 1.0f;
        }
        else return;

        GUI.color = new Color(1.0f, 1.0f, 1.0f, alpha2);

        var textIndex = Forest.pledgers_last_text_id.Value;
        // A PLEDGERS_TREES entry must hold at least three parts separated by "###". The first is
        // drawn as the name, and the other two as one label joined by a newline.
        var props = Forest.PLEDGERS_TREES[textIndex].Split(new string[] { "###" }, StringSplitOptions.None);
        var prop1 = props[0];
        prop1 = prop1.Trim();
        var prop2 = props[1];
        prop2 = prop2.Trim();
        var prop3 = props[2];
        prop3 = prop3.Trim();

        // The texture is reloaded only when the index maps to a different one of 32 pictures,
        // tree1 to tree32; index 40 gives current 8 and loads tree9.
        if (this.current != textIndex % 32)
        {
            this.current = textIndex % 32;
            this.tree_texture = Resources.Load("Credits/tree" + (this.current + 1)) as Texture2D;
        }

        // The positions below are reference pixels multiplied by k. The paper is 640 by 900 of
        // them, which at k 1 spans the full height.
        var k = Screen.height / baseScreenHeight;

        var left = Screen.width / 2 - 319 * k;
        var top = 0 * k;
        var width = 640 * k;
        var height = 900 * k;
        GUI.DrawTexture(new Rect(left, top, width, height), this.paper_texture);

        left = (Screen.width / 2 - 195 * k);
        top = 34 * k;
        width = 410 * k;
        height = 410 * k;
        GUI.DrawTexture(new Rect(left, top, width, height), this.tree_texture);

        left = (Screen.width / 2 - 295 * k);
        top = 434 * k;
        width = 610 * k;
        height = 200 * k;
        GUI.Label(new Rect(left, top, width, height), prop1, World.styles[World.Styles.CREDITS_TREE_NAME].style);

        left = Screen.width / 2 - 185 * k;
        top = 534 * k;
        width = 410 * k;
        height = 410 * k;
        var text = prop2 + "\n" + prop3;
        GUI.Label(new Rect(left, top, width, height), text, World.styles[World.Styles.CREDITS_TREE].style);

        // GUI.color is restored to opaque so that later GUI drawing is not faded.
        GUI.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    }
}
