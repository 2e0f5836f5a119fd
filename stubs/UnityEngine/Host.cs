// Stand-in for the game engine's API (UnityEngine): the host's part, i.e. what the engine's player does around
// the game's scripts. Used by player/ and tests/; the game's own code never calls it.
//
//   Host.ResourcesFolder / DataFolder / PrefsFolder   where Resources.Load reads (ProjectSettings/ is its sibling),
//                                  Application.dataPath (streamingAssetsPath = dataPath + "/StreamingAssets"), and
//                                  the folder of PlayerPrefs.txt (null: prefs kept in memory only). Defaults: the
//                                  program's folder + "/Resources", the program's folder, null.
//   Host.Reset(seed = 0)           forgets every object, the clock, input, GUI, PlayerPrefs in memory (read again
//                                  from the file), the Resources cache, shaders, layers and render settings; seeds Random
//   Host.Seed(seed)                seeds Random anew
//   Host.Create<T>(name)           new GameObject(name).AddComponent<T>(): the scene's first object
//   Host.Frame() / Frames(n) / Run(seconds)   steps frames of 1/30 s (Run: as many as fit, stopping early on Quit);
//                                  a frame: Start where due, Update, clocks, OnGUI (once, as Repaint), Destroy queue
//   Host.Press(button)             button down on the next frame, up on the frame after
//   Host.Hold(button, seconds)     button held from the next frame for that long
//   Host.Axis(axis, value, seconds)   axis value from the next frame for that long
//   Host.Key(key) / HoldKey(key, seconds)   the same for a KeyCode
//   Host.Type(text)                Input.inputString on the next frame, and appended to the first GUI.TextField drawn then
//                                  ('\n' stands for Return and '\b' for Backspace, as in the engine's inputString)
//   Host.Click(label)              runs one frame in which the first GUI.Button with that label returns true;
//                                  returns whether such a button was drawn
//   Host.Texts / Host.Buttons      texts the GUI drew in the last frame (labels, buttons, boxes, fields), in order,
//                                  a text field's text in brackets ("[]" when empty); the labels of its buttons
//   Host.QuitCalled                Application.Quit was called (the frame loop has then stopped)
//   Host.Errors                    exceptions thrown by the game's messages (each is also printed), as the engine
//                                  catches and logs them
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Host
	{
		public static string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string DataFolder = AppContext.BaseDirectory.TrimEnd('/', '\\');
		public static string PrefsFolder;

		internal static int frame;

		public static void Reset(int seed = 0)
		{
			Engine.Reset();
			Time.Reset();
			Input.Reset();
			GUI.Reset();
			PlayerPrefs.Reset();
			Resources.Reset();
			Shader.Reset();
			LayerMask.Reset();
			RenderSettings.Reset();
			Random.Seed(seed);
			frame = 0;
		}

		public static void Seed(int seed) { Random.Seed(seed); }

		public static T Create<T>(string name) where T : Component
		{
			return new GameObject(name).AddComponent<T>();
		}

		public static void Frame()
		{
			if (Engine.quitDone) return;
			frame++;
			Engine.Frame();
		}

		public static void Frames(int count)
		{
			for (int i = 0; i < count && !Engine.quitDone; i++) Frame();
		}

		public static void Run(float seconds) { Frames((int)Math.Round(seconds / Time.frameStep)); }

		static int FramesFor(float seconds) { return Math.Max(1, (int)Math.Round(seconds / Time.frameStep)); }

		static void Feed(string name, float value, int frames)
		{
			Input.feeds.Add(new Input.Feed { name = name, value = value, first = frame + 1, end = frame + 1 + frames });
		}

		public static void Press(string button) { Feed(button, 1f, 1); }
		public static void Hold(string button, float seconds) { Feed(button, 1f, FramesFor(seconds)); }
		public static void Axis(string axis, float value, float seconds) { Feed(axis, value, FramesFor(seconds)); }
		public static void Key(KeyCode key) { Feed(Input.KeyName(key), 1f, 1); }
		public static void HoldKey(KeyCode key, float seconds) { Feed(Input.KeyName(key), 1f, FramesFor(seconds)); }

		public static void Type(string text) { Input.pendingText += text; }

		public static bool Click(string label)
		{
			GUI.pendingClick = label;
			GUI.clickTaken = false;
			Frame();
			return GUI.clickTaken;
		}

		public static IList<string> Texts { get { return GUI.lastDrawn.AsReadOnly(); } }
		public static IList<string> Buttons { get { return GUI.lastButtons.AsReadOnly(); } }

		public static bool QuitCalled { get { return Engine.quitRequested; } }

		public static IList<Exception> Errors { get { return Engine.errors.AsReadOnly(); } }
	}
}
