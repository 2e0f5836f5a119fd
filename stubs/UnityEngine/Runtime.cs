// Stand-in for the game engine's API (UnityEngine): the simulated clock (Time), Input fed by the host, Screen,
// PlayerPrefs kept in one file, Application, Debug, SystemInfo, LayerMask, touches, attributes and enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	// One simulated clock: each frame is 1/30 s of real time; nothing reads the wall clock.
	public sealed class Time
	{
		internal const float frameStep = 1f / 30f;
		static float s_time, s_deltaTime, s_realtime, s_timeScale = 1f;
		static int s_captureFramerate;

		internal static void Reset() { s_time = 0f; s_deltaTime = 0f; s_realtime = 0f; s_timeScale = 1f; s_captureFramerate = 0; }

		internal static void Step()
		{
			s_realtime += frameStep;
			s_deltaTime = (s_captureFramerate > 0 ? 1f / s_captureFramerate : frameStep) * s_timeScale;
			s_time += s_deltaTime;
		}

		public static float time { get { return s_time; } }
		public static float deltaTime { get { return s_deltaTime; } }
		public static float realtimeSinceStartup { get { return s_realtime; } }
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = value; } }
		public static int captureFramerate { get { return s_captureFramerate; } set { s_captureFramerate = value; } }
	}

	public enum KeyCode
	{
		Tab = 9, Escape = 27, Space = 32, BackQuote = 96, C = 99, F = 102,
		UpArrow = 273, DownArrow = 274, PageUp = 280, PageDown = 281
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId { get; internal set; }
		public Vector2 position { get; internal set; }
		public TouchPhase phase { get; internal set; }
	}

	// Buttons, axes and keys are fed by the host (Host.Press, Hold, Axis, Key, Type): a control is
	// held from its first frame to its last; GetXxxDown is true on the first frame, GetXxxUp on the frame after the last.
	public sealed class Input
	{
		internal sealed class Feed { public string name; public float value; public int first, end; }
		internal static List<Feed> feeds = new List<Feed>();
		internal static string pendingText = "";
		static string s_inputString = "";
		static bool s_reset;

		internal static void Reset() { feeds = new List<Feed>(); pendingText = ""; s_inputString = ""; s_reset = false; }

		internal static void BeginFrame()
		{
			s_reset = false;
			s_inputString = pendingText;
			pendingText = "";
		}

		internal static void EndFrame()
		{
			feeds.RemoveAll(f => f.end < Host.frame);
		}

		static bool Held(string name)
		{
			if (s_reset) return false;
			foreach (Feed f in feeds) if (f.name == name && f.first <= Host.frame && Host.frame < f.end) return true;
			return false;
		}

		static bool Down(string name)
		{
			if (s_reset) return false;
			foreach (Feed f in feeds) if (f.name == name && f.first == Host.frame) return true;
			return false;
		}

		static bool Up(string name)
		{
			if (s_reset) return false;
			foreach (Feed f in feeds) if (f.name == name && f.end == Host.frame) return true;
			return false;
		}

		public static float GetAxis(string axisName)
		{
			if (s_reset) return 0f;
			foreach (Feed f in feeds) if (f.name == axisName && f.first <= Host.frame && Host.frame < f.end) return f.value;
			return 0f;
		}

		public static bool GetButton(string buttonName) { return Held(buttonName); }
		public static bool GetButtonDown(string buttonName) { return Down(buttonName); }
		public static bool GetButtonUp(string buttonName) { return Up(buttonName); }
		public static bool GetKey(KeyCode key) { return Held(KeyName(key)); }
		public static bool GetKeyDown(KeyCode key) { return Down(KeyName(key)); }
		public static bool GetKeyUp(KeyCode key) { return Up(KeyName(key)); }

		internal static string KeyName(KeyCode key) { return "key:" + key; }

		public static bool anyKey
		{
			get {
				if (s_reset) return false;
				foreach (Feed f in feeds) if (f.value != 0f && f.first <= Host.frame && Host.frame < f.end) return true;
				return false;
			}
		}

		public static bool anyKeyDown
		{
			get {
				if (s_reset) return false;
				foreach (Feed f in feeds) if (f.value != 0f && f.first == Host.frame) return true;
				return false;
			}
		}

		public static string inputString { get { return s_reset ? "" : s_inputString; } }

		// Everything reads as released for the rest of this frame.
		public static void ResetInputAxes() { s_reset = true; }

		public static int touchCount { get { return 0; } }

		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
	}

	public sealed class Screen
	{
		internal static int s_width = 1600, s_height = 900;

		public static int width { get { return s_width; } }
		public static int height { get { return s_height; } }
		/// <summary>
		/// Always 96 in this stub, whereas Unity reports the device's own dpi, which can be 0 when
		/// it is not known.
		/// </summary>
		public static float dpi { get { return 96f; } }
	}

	// A string dictionary kept in memory and written by Save to "PlayerPrefs.txt" in the host's folder:
	// one "key<TAB>value" line each, with backslash, tab and newline escaped as \\, \t and \n.
	public sealed class PlayerPrefs
	{
		static Dictionary<string, string> prefs;

		internal static void Reset() { prefs = null; }

		static string FilePath { get { return Host.PrefsFolder == null ? null : Path.Combine(Host.PrefsFolder, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Prefs
		{
			get {
				if (prefs != null) return prefs;
				prefs = new Dictionary<string, string>();
				string path = FilePath;
				if (path != null && File.Exists(path))
					foreach (string line in File.ReadAllLines(path, Encoding.UTF8)) {
						int tab = line.IndexOf('\t');
						if (tab > 0) prefs[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
					}
				return prefs;
			}
		}

		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '\\' && i + 1 < s.Length) {
					char c = s[++i];
					sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
				} else sb.Append(s[i]);
			}
			return sb.ToString();
		}

		public static void SetString(string key, string value) { Prefs[key] = value ?? ""; }
		public static string GetString(string key) { return Prefs.TryGetValue(key, out string v) ? v : ""; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }

		public static void Save()
		{
			string path = FilePath;
			if (path == null) return;
			Directory.CreateDirectory(Host.PrefsFolder);
			var sb = new StringBuilder();
			var keys = new List<string>(Prefs.Keys);
			keys.Sort(StringComparer.Ordinal);
			foreach (string k in keys) sb.Append(Escape(k)).Append('\t').Append(Escape(prefs[k])).Append('\n');
			File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public sealed class Application
	{
		/// <summary>
		/// Both values are fixed in this stub, unlike Unity, which reports the platform actually
		/// running and true inside the editor.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static bool isEditor { get { return false; } }
		public static string dataPath { get { return Host.DataFolder; } }
		public static string streamingAssetsPath { get { return Host.DataFolder + "/StreamingAssets"; } }

		// The host stops its loop after the current frame (OnApplicationQuit, then OnDestroy everywhere).
		public static void Quit() { Engine.quitRequested = true; }
	}

	public sealed class Debug
	{
		/// <summary>
		/// Writes to standard output in this stub, where Unity writes to its player log and
		/// console, so tests can capture it by redirecting Console.Out.
		/// </summary>
		public static void Log(object message) { Console.WriteLine(message); }
	}

	public sealed class SystemInfo
	{
		/// <summary>
		/// These device values are fixed strings in this stub, while Unity reads them from the
		/// actual device.
		/// </summary>
		public static string deviceModel { get { return "Stand-in PC"; } }
		public static string deviceUniqueIdentifier { get { return "0123456789abcdef0123456789abcdef01234567"; } }
		public static string operatingSystem { get { return "Linux"; } }
	}

	// Layer names come from ProjectSettings/layers.txt beside the Resources folder: one "index name" line each
	// ("#" starts a comment line).
	public struct LayerMask
	{
		static Dictionary<string, int> layers;

		internal static void Reset() { layers = null; }

		public static int NameToLayer(string layerName)
		{
			if (layers == null) {
				layers = new Dictionary<string, int>();
				string path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(Host.ResourcesFolder).TrimEnd('/', '\\')), "ProjectSettings", "layers.txt");
				if (File.Exists(path))
					foreach (string raw in File.ReadAllLines(path)) {
						string line = raw.Trim();
						if (line.Length == 0 || line[0] == '#') continue;
						int sp = line.IndexOf(' ');
						layers[line.Substring(sp + 1).Trim()] = int.Parse(line.Substring(0, sp));
					}
			}
			return layerName != null && layers.TryGetValue(layerName, out int l) ? l : -1;
		}
	}

	/// <summary>
	/// An empty class in this stub, unlike Unity's AsyncOperation, which exposes progress, isDone
	/// and completion.
	/// </summary>
	public sealed class AsyncOperation { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }
}
