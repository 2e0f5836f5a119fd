// Stand-in for the game engine's API (UnityEngine): Resources.Load from the Resources folder, and the asset
// types it returns (TextAsset, Texture2D, AudioClip, MovieTexture, Material, prefab GameObjects), plus
// Shader, RenderTexture and the texture enums. Nothing is decoded or drawn: only the sizes and lengths
// the game reads are taken from the files' headers.
//
// Resources.Load("a/b") looks for a file named b.<ext> in the folder a/ of the Resources folder (names compared
// without regard to case) and types the result by the extension:
//   .txt .xml  TextAsset (text read as UTF-8)
//   .png       Texture2D, width and height from the IHDR header
//   .wav       AudioClip, length = data chunk size / byte rate of the fmt chunk
//   .ogv       MovieTexture: picture size and frame rate from the Theora identification header, duration from
//              the last granule position of the Theora stream; its audioClip has the same length
//   .mat       Material, described below
//   .prefab    GameObject (a prefab asset: never updated, found or destroyed; Instantiate it), described below
// The same path gives the same object until Host.Reset; a missing file gives null.
//
// .mat: plain UTF-8 text, one statement a line; blank lines and lines starting with '#' are ignored; words are
// separated by spaces and the last word may hold spaces where it is a name or path.
//   shader <name>                 the shader (Shader.Find(name)); default "Diffuse"
//   color <property> <r> <g> <b> <a>
//   float <property> <value>
//   vector <property> <x> <y> <z> <w>
//   texture <property> <path>     the texture at that Resources path (its .png)
// Every material has the properties _Color (1 1 1 1) and _MainTex (none) to start with; numbers use '.' for decimals.
//
// .prefab: plain UTF-8 text, same line rules. The root object is named like the file (no extension) and is the
// current object at the start; each statement applies to the current object.
//   object <path>             makes the object at <path> below the root the current object, creating it and any
//                             missing object on the way: names separated by '/', spaces allowed inside a name
//                             ("object" alone goes back to the root). Children keep the order of first mention.
//   position <x> <y> <z>      local position of the current object (default 0 0 0)
//   layer <number|name>       its layer (a name is looked up in ProjectSettings/layers.txt); default 0
//   renderer <count>          adds a MeshRenderer with <count> materials, each a new material as above (shader "Diffuse")
//   material <index> <path>   puts the .mat at that Resources path into slot <index> (from 0) of the current object's renderer
//   light <type>              adds a Light of type Point or Directional
//   clip <seconds> <Loop|Once> <name>   adds a clip of that length and wrap mode to the current object's Animation
//                             (the Animation is added with the first clip); e.g. "clip 2.5 Once Take 001"
//   component <TypeName>      adds a component by class name: an engine type (AudioSource, MeshFilter, Camera...) or
//                             one of the game's MonoBehaviour classes (its Awake runs when the prefab is instantiated)
// Example (Resources/Portals/BreachPrefab.prefab):
//   renderer 3
//   object 1
//   position -1 1 0
//   object particle1
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class Resources
	{
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();

		internal static void Reset() { cache = new Dictionary<string, Object>(); }

		static readonly string[] extensions = { ".prefab", ".png", ".wav", ".ogv", ".mat", ".txt", ".xml" };

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		internal static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			foreach (string file in Candidates(path)) {
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (!systemTypeInstance.IsAssignableFrom(TypeOf(ext))) continue;
				if (cache.TryGetValue(file, out Object cached)) return cached;
				Object asset = Read(file, ext);
				asset.name = Path.GetFileNameWithoutExtension(file);
				cache[file] = asset;
				return asset;
			}
			return null;
		}

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		public static void UnloadAsset(Object assetToUnload) { }

		static Type TypeOf(string ext)
		{
			switch (ext) {
			case ".prefab": return typeof(GameObject);
			case ".png": return typeof(Texture2D);
			case ".wav": return typeof(AudioClip);
			case ".ogv": return typeof(MovieTexture);
			case ".mat": return typeof(Material);
			default: return typeof(TextAsset);
			}
		}

		// Files for the path, in the order of the extensions above.
		static List<string> Candidates(string path)
		{
			var found = new List<string>();
			string dir = Host.ResourcesFolder;
			string[] parts = path.Replace('\\', '/').Split('/');
			for (int i = 0; i < parts.Length - 1; i++) {
				if (parts[i].Length == 0) continue;
				dir = Entry(dir, parts[i], true);
				if (dir == null) return found;
			}
			foreach (string ext in extensions) {
				string f = Entry(dir, parts[parts.Length - 1] + ext, false);
				if (f != null) found.Add(f);
			}
			return found;
		}

		static string Entry(string dir, string name, bool directory)
		{
			if (!Directory.Exists(dir)) return null;
			string exact = Path.Combine(dir, name);
			if (directory ? Directory.Exists(exact) : File.Exists(exact)) return exact;
			foreach (string e in directory ? Directory.GetDirectories(dir) : Directory.GetFiles(dir))
				if (string.Equals(Path.GetFileName(e), name, StringComparison.OrdinalIgnoreCase)) return e;
			return null;
		}

		static Object Read(string file, string ext)
		{
			switch (ext) {
			case ".prefab": return ReadPrefab(file);
			case ".png": return ReadPng(file);
			case ".wav": return ReadWav(file);
			case ".ogv": return ReadOgv(file);
			case ".mat": return ReadMaterial(file);
			default: return new TextAsset(File.ReadAllText(file, Encoding.UTF8));
			}
		}

		static Texture2D ReadPng(string file)
		{
			byte[] h = new byte[24];
			using (FileStream s = File.OpenRead(file)) s.ReadExactly(h, 0, 24);
			if (h[1] != 'P' || h[2] != 'N' || h[3] != 'G' || h[12] != 'I' || h[13] != 'H' || h[14] != 'D' || h[15] != 'R')
				throw new InvalidDataException(file + ": not a PNG file");
			return new Texture2D(BigEndian(h, 16, 4), BigEndian(h, 20, 4));
		}

		static int BigEndian(byte[] b, int at, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++) v = (v << 8) | b[at + i];
			return v;
		}

		static AudioClip ReadWav(string file)
		{
			byte[] b = File.ReadAllBytes(file);
			if (b.Length < 12 || Encoding.ASCII.GetString(b, 0, 4) != "RIFF" || Encoding.ASCII.GetString(b, 8, 4) != "WAVE")
				throw new InvalidDataException(file + ": not a WAV file");
			long byteRate = 0, dataSize = -1;
			for (int at = 12; at + 8 <= b.Length;) {
				string id = Encoding.ASCII.GetString(b, at, 4);
				long size = BitConverter.ToUInt32(b, at + 4);
				if (id == "fmt ") byteRate = BitConverter.ToUInt32(b, at + 16);
				else if (id == "data") dataSize = Math.Min(size, b.Length - at - 8);
				at += 8 + (int)size + (int)(size & 1);
			}
			if (byteRate <= 0 || dataSize < 0) throw new InvalidDataException(file + ": WAV file without fmt or data chunk");
			return new AudioClip((float)((double)dataSize / byteRate));
		}

		// Walks the Ogg pages; no packet is decoded beyond the Theora identification header.
		static MovieTexture ReadOgv(string file)
		{
			byte[] b = File.ReadAllBytes(file);
			int serial = 0, width = 0, height = 0, shift = 0;
			bool found = false, oneBased = true;
			long frn = 0, frd = 0, lastGranule = -1;
			for (int at = 0; at + 27 <= b.Length;) {
				if (b[at] != 'O' || b[at + 1] != 'g' || b[at + 2] != 'g' || b[at + 3] != 'S')
					throw new InvalidDataException(file + ": not an Ogg stream");
				long granule = BitConverter.ToInt64(b, at + 6);
				int pageSerial = BitConverter.ToInt32(b, at + 14);
				int segments = b[at + 26];
				int body = at + 27 + segments, size = 0;
				for (int i = 0; i < segments; i++) size += b[at + 27 + i];
				if (!found && size >= 42 && b[body] == 0x80 && Encoding.ASCII.GetString(b, body + 1, 6) == "theora") {
					found = true;
					serial = pageSerial;
					int vmaj = b[body + 7], vmin = b[body + 8], vrev = b[body + 9];
					oneBased = vmaj > 3 || (vmaj == 3 && (vmin > 2 || (vmin == 2 && vrev >= 1)));
					width = BigEndian(b, body + 14, 3);
					height = BigEndian(b, body + 17, 3);
					frn = (uint)BigEndian(b, body + 22, 4);
					frd = (uint)BigEndian(b, body + 26, 4);
					shift = ((b[body + 40] & 0x03) << 3) | (b[body + 41] >> 5);
				} else if (found && pageSerial == serial && granule != -1) {
					lastGranule = granule;
				}
				at = body + size;
			}
			if (!found || frn == 0) throw new InvalidDataException(file + ": no Theora stream");
			long frames = 0;
			if (lastGranule >= 0) {
				frames = (lastGranule >> shift) + (lastGranule & ((1L << shift) - 1));
				if (!oneBased) frames++;
			}
			return new MovieTexture(width, height, (float)(frames * (double)frd / frn));
		}

		static List<(int, string, string)> Statements(string file)
		{
			var list = new List<(int, string, string)>();
			string[] lines = File.ReadAllLines(file, Encoding.UTF8);
			for (int i = 0; i < lines.Length; i++) {
				string line = lines[i].Trim();
				if (line.Length == 0 || line[0] == '#') continue;
				int sp = line.IndexOf(' ');
				list.Add((i + 1, sp < 0 ? line : line.Substring(0, sp), sp < 0 ? "" : line.Substring(sp + 1).Trim()));
			}
			return list;
		}

		static float F(string s) { return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }

		static float[] Floats(string s, int count, string file, int line)
		{
			string[] w = s.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length != count) throw new InvalidDataException(file + ":" + line + ": expected " + count + " numbers");
			float[] v = new float[count];
			for (int i = 0; i < count; i++) v[i] = F(w[i]);
			return v;
		}

		static (string, string) Split2(string s)
		{
			int sp = s.IndexOf(' ');
			return sp < 0 ? (s, "") : (s.Substring(0, sp), s.Substring(sp + 1).Trim());
		}

		static Material ReadMaterial(string file)
		{
			var m = new Material(Shader.Find("Diffuse"));
			foreach (var (line, word, rest) in Statements(file)) {
				var (prop, args) = Split2(rest);
				switch (word) {
				case "shader": m.shader = Shader.Find(rest); break;
				case "color": { float[] v = Floats(args, 4, file, line); m.SetColor(prop, new Color(v[0], v[1], v[2], v[3])); break; }
				case "float": m.SetFloat(prop, Floats(args, 1, file, line)[0]); break;
				case "vector": { float[] v = Floats(args, 4, file, line); m.SetVector(prop, new Vector4(v[0], v[1], v[2], v[3])); break; }
				case "texture": m.SetTexture(prop, Load(args, typeof(Texture2D)) as Texture); break;
				default: throw new InvalidDataException(file + ":" + line + ": unknown statement " + word);
				}
			}
			return m;
		}

		static GameObject ReadPrefab(string file)
		{
			bool was = Engine.buildingAsset;
			Engine.buildingAsset = true;
			try {
				GameObject root = new GameObject(Path.GetFileNameWithoutExtension(file));
				GameObject cur = root;
				foreach (var (line, word, rest) in Statements(file)) {
					switch (word) {
					case "object":
						cur = root;
						if (rest.Length > 0)
							foreach (string part in rest.Split('/')) {
								Transform child = cur.transform.Find(part);
								if (child == null) {
									GameObject go = new GameObject(part);
									go.transform.parent = cur.transform;
									child = go.transform;
								}
								cur = child.gameObject;
							}
						break;
					case "position": { float[] v = Floats(rest, 3, file, line); cur.transform.localPosition = new Vector3(v[0], v[1], v[2]); break; }
					case "layer":
						cur.layer = int.TryParse(rest, NumberStyles.Integer, CultureInfo.InvariantCulture, out int l) ? l : LayerMask.NameToLayer(rest);
						break;
					case "renderer": {
						Material[] mats = new Material[int.Parse(rest, CultureInfo.InvariantCulture)];
						for (int i = 0; i < mats.Length; i++) mats[i] = new Material(Shader.Find("Diffuse"));
						cur.AddComponent<MeshRenderer>().sharedMaterials = mats;
						break;
					}
					case "material": {
						var (index, path) = Split2(rest);
						Renderer r = cur.renderer;
						Material mat = Load(path, typeof(Material)) as Material;
						if (r == null || mat == null) throw new InvalidDataException(file + ":" + line + ": no renderer, or no material " + path);
						r.sharedMaterials[int.Parse(index, CultureInfo.InvariantCulture)] = mat;
						break;
					}
					case "light":
						cur.AddComponent<Light>().type = (LightType)Enum.Parse(typeof(LightType), rest);
						break;
					case "clip": {
						var (len, more) = Split2(rest);
						var (wrap, clipName) = Split2(more);
						Animation a = cur.animation ?? cur.AddComponent<Animation>();
						a.AddClip(clipName, F(len), (WrapMode)Enum.Parse(typeof(WrapMode), wrap));
						break;
					}
					case "component":
						cur.AddComponent(ComponentType(rest) ?? throw new InvalidDataException(file + ":" + line + ": no component type " + rest));
						break;
					default:
						throw new InvalidDataException(file + ":" + line + ": unknown statement " + word);
					}
				}
				return root;
			} finally {
				Engine.buildingAsset = was;
			}
		}

		static Type ComponentType(string name)
		{
			Type t = typeof(Component).Assembly.GetType("UnityEngine." + name);
			if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
			foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				foreach (Type c in asm.GetTypes())
					if (c.Name == name && c.Namespace == null && typeof(Component).IsAssignableFrom(c)) return c;
			return null;
		}
	}

	public class TextAsset : Object
	{
		readonly string m_text;
		internal TextAsset(string text) { m_text = text; }
		public string text { get { return m_text; } }
	}

	public enum TextureFormat { RGBA32 = 4 }
	public enum TextureWrapMode { Clamp = 1 }

	public class Texture : Object
	{
		internal int m_width, m_height;
		public virtual int width { get { return m_width; } }
		public virtual int height { get { return m_height; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public sealed class Texture2D : Texture
	{
		Color32[] pixels;

		public Texture2D(int width, int height) { m_width = width; m_height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }

		Color32[] Pixels { get { return pixels ??= new Color32[m_width * m_height]; } }

		public void SetPixel(int x, int y, Color color)
		{
			Pixels[y * m_width + x] = new Color32(Byte(color.r), Byte(color.g), Byte(color.b), Byte(color.a));
		}

		static byte Byte(float f) { return (byte)Math.Round(Math.Max(0f, Math.Min(1f, f)) * 255f); }

		public Color32[] GetPixels32(int miplevel) { return (Color32[])Pixels.Clone(); }
		public void SetPixels32(Color32[] colors, int miplevel) { Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		internal override Object CloneAsset()
		{
			Texture2D t = (Texture2D)base.CloneAsset();
			if (pixels != null) t.pixels = (Color32[])pixels.Clone();
			return t;
		}
	}

	public sealed class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { m_width = width; m_height = height; }
		public bool isPowerOfTwo { get; set; }
	}

	public sealed class AudioClip : Object
	{
		readonly float m_length;
		internal AudioClip(float length) { m_length = length; }
		public float length { get { return m_length; } }
	}

	// Plays on the simulated clock for the duration read from the stream.
	public sealed class MovieTexture : Texture
	{
		readonly float duration;
		float elapsed;
		bool playing;
		readonly AudioClip m_audioClip;

		internal MovieTexture(int width, int height, float duration)
		{
			m_width = width;
			m_height = height;
			this.duration = duration;
			m_audioClip = new AudioClip(duration);
		}

		internal override void SetName(string value)
		{
			base.SetName(value);
			if (m_audioClip != null) m_audioClip.name = value;
		}

		public AudioClip audioClip { get { return m_audioClip; } }
		public bool isPlaying { get { return playing; } }

		public void Play()
		{
			if (playing) return;
			playing = true;
			if (!Engine.movies.Contains(this)) Engine.movies.Add(this);
		}

		public void Stop()
		{
			playing = false;
			elapsed = 0f;
			Engine.movies.Remove(this);
		}

		internal void Advance(float dt)
		{
			elapsed += dt;
			if (elapsed >= duration) Stop();
		}
	}

	public sealed class Shader : Object
	{
		static Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		internal static void Reset() { shaders = new Dictionary<string, Shader>(); }

		// Never null: any name gives a shader object of that name.
		public static Shader Find(string name)
		{
			if (!shaders.TryGetValue(name, out Shader s)) {
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}
	}

	// A bag of shader properties; HasProperty tells whether the property was set (or declared in the .mat).
	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Material(Shader shader)
		{
			this.shader = shader;
			props["_Color"] = Color.white;
			props["_MainTex"] = null;
		}

		public Shader shader { get; set; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return props.TryGetValue("_MainTex", out object t) ? t as Texture : null; } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return scales.TryGetValue("_MainTex", out Vector2 v) ? v : new Vector2(1f, 1f); } set { SetTextureScale("_MainTex", value); } }

		public bool HasProperty(string propertyName) { return props.ContainsKey(propertyName); }

		internal Color GetColor(string propertyName) { return props.TryGetValue(propertyName, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f); }
		internal void SetColor(string propertyName, Color color) { props[propertyName] = color; }
		public void SetFloat(string propertyName, float value) { props[propertyName] = value; }
		public float GetFloat(string propertyName) { return props.TryGetValue(propertyName, out object v) && v is float f ? f : 0f; }
		public void SetVector(string propertyName, Vector4 vector) { props[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { return props.TryGetValue(propertyName, out object v) && v is Vector4 f ? f : new Vector4(0f, 0f, 0f, 0f); }
		public void SetTexture(string propertyName, Texture texture) { props[propertyName] = texture; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; if (!props.ContainsKey(propertyName)) props[propertyName] = null; }
		public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; if (!props.ContainsKey(propertyName)) props[propertyName] = null; }
		internal Vector2 GetTextureOffset(string propertyName) { return offsets.TryGetValue(propertyName, out Vector2 v) ? v : Vector2.zero; }

		internal override Object CloneAsset()
		{
			Material m = (Material)base.CloneAsset();
			m.props = new Dictionary<string, object>(props);
			m.offsets = new Dictionary<string, Vector2>(offsets);
			m.scales = new Dictionary<string, Vector2>(scales);
			return m;
		}
	}
}
