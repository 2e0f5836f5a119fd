// Stand-in for the game engine's API (UnityEngine): the built-in components (Renderer, MeshRenderer, MeshFilter,
// Mesh, Light, Camera, AudioSource, Animation/AnimationState), RenderSettings and Graphics. Nothing is rendered or
// heard: they store what is set; audio, animation and the camera's projection work on the simulated clock and
// the transforms.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		internal Material[] mats = new Material[0];
		bool[] own = new bool[0];

		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;

		internal Material[] sharedMaterials
		{
			get { return mats; }
			set { mats = value ?? new Material[0]; own = new bool[mats.Length]; }
		}

		// As in the engine, reading material(s) gives this renderer its own copies of the shared materials.
		Material Own(int i)
		{
			if (!own[i] && mats[i] != null) {
				Material copy = (Material)mats[i].CloneAsset();
				copy.name = mats[i].name + " (Instance)";
				mats[i] = copy;
			}
			own[i] = true;
			return mats[i];
		}

		public Material material
		{
			get { return mats.Length == 0 ? null : Own(0); }
			set {
				if (mats.Length == 0) sharedMaterials = new Material[1];
				mats[0] = value;
				own[0] = true;
			}
		}

		public Material[] materials
		{
			get {
				for (int i = 0; i < mats.Length; i++) Own(i);
				return (Material[])mats.Clone();
			}
			set {
				sharedMaterials = value == null ? null : (Material[])value.Clone();
				for (int i = 0; i < own.Length; i++) own[i] = true;
			}
		}

		internal override void CopyTo(Component clone, Func<Object, Object> remap)
		{
			Renderer r = (Renderer)clone;
			r.enabled = enabled;
			r.castShadows = castShadows;
			r.receiveShadows = receiveShadows;
			r.sharedMaterials = (Material[])mats.Clone();
		}
	}

	public sealed class MeshRenderer : Renderer { }

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv1 { get; set; } = new Vector2[0];
		public int[] triangles { get; set; } = new int[0];
		/// <summary>
		/// RecalculateNormals, RecalculateBounds and Optimize do nothing in this stub; in Unity
		/// they recompute the mesh's normals and bounds and reorder its data.
		/// </summary>
		public void RecalculateNormals() { }
		public void RecalculateBounds() { }
		public void Optimize() { }
	}

	public sealed class MeshFilter : Component
	{
		/// <summary>
		/// Reading mesh gives back the stored mesh itself in this stub; in Unity the first read
		/// makes this filter its own copy of the shared mesh.
		/// </summary>
		public Mesh mesh { get; set; }

		internal override void CopyTo(Component clone, Func<Object, Object> remap) { ((MeshFilter)clone).mesh = mesh; }
	}

	public enum LightType { Directional = 1, Point = 2 }
	public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
	public enum LightRenderMode { ForcePixel = 1 }

	public sealed class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public LightRenderMode renderMode { get; set; }
		public int cullingMask { get; set; } = -1;

		internal override void CopyTo(Component clone, Func<Object, Object> remap)
		{
			base.CopyTo(clone, remap);
			Light l = (Light)clone;
			l.type = type; l.color = color; l.intensity = intensity; l.range = range; l.shadows = shadows;
			l.shadowStrength = shadowStrength; l.renderMode = renderMode; l.cullingMask = cullingMask;
		}
	}

	public enum TransparencySortMode { Orthographic = 2 }

	public sealed class Camera : Behaviour
	{
		float m_aspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public TransparencySortMode transparencySortMode { get; set; }

		// Width over height of the target (the screen unless set).
		public float aspect
		{
			get { return m_aspect > 0f ? m_aspect : PixelWidth / PixelHeight; }
			set { m_aspect = value; }
		}

		float PixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		float PixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		// The first enabled camera whose object is tagged "MainCamera".
		public static Camera main
		{
			get {
				foreach (GameObject go in Engine.objects)
					if (Object.Alive(go) && go.tag == "MainCamera" && go.activeInHierarchy) {
						Camera c = go.GetComponent<Camera>();
						if (c != null && c.enabled) return c;
					}
				return null;
			}
		}

		// x, y from 0 to 1 across the view (y up), z = distance in front of the camera along its forward axis.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * Vector3.Sub(position, transform.position);
			float halfH, halfW;
			if (orthographic) {
				halfH = orthographicSize;
				halfW = halfH * aspect;
			} else {
				halfH = p.z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
				halfW = halfH * aspect;
				if (p.z == 0f) return new Vector3(0.5f, 0.5f, 0f);
			}
			return new Vector3(0.5f + p.x / (2f * halfW), 0.5f + p.y / (2f * halfH), p.z);
		}

		// In pixels from the bottom left corner of the screen (or target texture).
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(v.x * PixelWidth, v.y * PixelHeight, v.z);
		}

		internal override void CopyTo(Component clone, Func<Object, Object> remap)
		{
			base.CopyTo(clone, remap);
			Camera c = (Camera)clone;
			c.m_aspect = m_aspect; c.fieldOfView = fieldOfView; c.orthographic = orthographic; c.orthographicSize = orthographicSize;
			c.backgroundColor = backgroundColor; c.depth = depth; c.targetTexture = targetTexture; c.transparencySortMode = transparencySortMode;
		}
	}

	// Plays on the simulated clock (unscaled, as sound is): isPlaying until time reaches the clip's length.
	public sealed class AudioSource : Behaviour
	{
		float m_time;
		bool playing;
		readonly List<float> oneShots = new List<float>();

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }

		public bool isPlaying { get { return playing || oneShots.Count > 0; } }

		public float time { get { return m_time; } set { m_time = value; } }

		public void Play()
		{
			if (!Object.Alive(clip)) return;
			m_time = 0f;
			playing = true;
		}

		public void Stop()
		{
			playing = false;
			m_time = 0f;
			oneShots.Clear();
		}

		public void Pause() { playing = false; }

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (Object.Alive(clip) && clip.length > 0f) oneShots.Add(clip.length);
		}

		internal void Advance(float dt)
		{
			for (int i = oneShots.Count - 1; i >= 0; i--) {
				oneShots[i] -= dt;
				if (oneShots[i] <= 0f) oneShots.RemoveAt(i);
			}
			if (!playing) return;
			if (!Object.Alive(clip)) { Stop(); return; }
			m_time += dt;
			if (m_time >= clip.length) {
				if (loop && clip.length > 0f) m_time %= clip.length;
				else Stop();
			}
		}

		internal override void CopyTo(Component clone, Func<Object, Object> remap)
		{
			base.CopyTo(clone, remap);
			AudioSource a = (AudioSource)clone;
			a.clip = clip; a.volume = volume; a.loop = loop;
		}
	}

	public enum WrapMode { Default = 0, Once = 1, Loop = 2 }
	public enum AnimationBlendMode { Blend = 0 }

	public sealed class AnimationState
	{
		internal readonly float length;
		internal readonly WrapMode clipWrap;

		internal AnimationState(float length, WrapMode wrap) { this.length = length; clipWrap = wrap; }

		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }
		public AnimationBlendMode blendMode { get; set; }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal void Advance(float dt)
		{
			if (!enabled) return;
			time += dt * speed;
			WrapMode w = wrapMode == WrapMode.Default ? clipWrap : wrapMode;
			if (w != WrapMode.Loop && time >= length) {
				enabled = false;
				time = 0f;
			}
		}
	}

	// Clips come from the prefab; the states advance with the scaled clock.
	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		internal void AddClip(string name, float length, WrapMode wrap) { states[name] = new AnimationState(length, wrap); }

		public AnimationState this[string name] { get { return states.TryGetValue(name, out AnimationState s) ? s : null; } }

		public bool Play(string animation)
		{
			if (!states.TryGetValue(animation, out AnimationState target)) return false;
			foreach (AnimationState s in states.Values)
				if (s != target) { s.enabled = false; s.weight = 0f; s.time = 0f; }
			if (!target.enabled) target.time = 0f;
			target.enabled = true;
			target.weight = 1f;
			return true;
		}

		// No blending is simulated: the target state plays at once.
		public void CrossFade(string animation) { Play(animation); }
		public void CrossFade(string animation, float fadeLength) { Play(animation); }

		internal void Advance(float dt)
		{
			if (!enabled) return;
			foreach (AnimationState s in states.Values) s.Advance(dt);
		}

		internal override void CopyTo(Component clone, Func<Object, Object> remap)
		{
			base.CopyTo(clone, remap);
			Animation a = (Animation)clone;
			foreach (var pair in states) {
				AnimationState s = pair.Value, n = new AnimationState(s.length, s.clipWrap);
				n.time = s.time; n.speed = s.speed; n.weight = s.weight; n.enabled = s.enabled; n.wrapMode = s.wrapMode; n.blendMode = s.blendMode;
				a.states[pair.Key] = n;
			}
		}
	}

	public enum FogMode { Linear = 1 }

	public sealed class RenderSettings : Object
	{
		public static bool fog { get; set; }
		public static Color ambientLight { get; set; }
		public static Color fogColor { get; set; }
		public static FogMode fogMode { get; set; }
		public static float fogDensity { get; set; }
		public static float fogStartDistance { get; set; }
		public static float fogEndDistance { get; set; }

		static RenderSettings() { Reset(); }

		internal static void Reset()
		{
			fog = false;
			ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
			fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
			fogMode = 0;
			fogDensity = 0.01f;
			fogStartDistance = 0f;
			fogEndDistance = 300f;
		}
	}

	public sealed class Graphics
	{
		/// <summary>
		/// Both DrawTexture overloads draw nothing in this stub; in Unity they draw the texture
		/// into the given screen rectangle.
		/// </summary>
		public static void DrawTexture(Rect screenRect, Texture texture) { }
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
	}
}

// The standard-assets grayscale image effect on the camera; only "enabled" is used, nothing is drawn.
public class GrayscaleEffect : UnityEngine.MonoBehaviour { }
