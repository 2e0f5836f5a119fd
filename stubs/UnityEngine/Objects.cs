// Stand-in for the game engine's API (UnityEngine): the object model (Object with fake null, GameObject,
// Component, Behaviour, MonoBehaviour, Transform), Instantiate as a deep clone, deferred Destroy, and the
// lifecycle messages (Awake, Start, Update, OnGUI, OnDestroy, OnApplicationQuit) found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_name = "";
		internal bool destroyed;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		internal static bool Alive(Object o) { return (object)o != null && !o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			bool xa = Alive(x), ya = Alive(y);
			if (!xa || !ya) return xa == ya;
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object exists) { return Alive(exists); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static Object Instantiate(Object original)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Engine.Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			return Engine.Instantiate(original, position, rotation);
		}

		// Removed at the end of the frame; OnDestroy is called then.
		public static void Destroy(Object obj) { Engine.Destroy(obj); }

		/// <summary>
		/// DontDestroyOnLoad does nothing in this stub; in Unity it keeps the object alive when a
		/// new scene is loaded.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		public static Object[] FindObjectsOfType(Type type) { return Engine.FindObjectsOfType(type); }

		// A copy of an asset-like object (Material, Texture...): fields copied, the clone not destroyed.
		internal virtual Object CloneAsset()
		{
			Object o = (Object)MemberwiseClone();
			o.destroyed = false;
			return o;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isAsset;
		internal bool activeSelfField = true;
		readonly Transform m_transform;

		public GameObject(string name)
		{
			isAsset = Engine.buildingAsset;
			base.SetName(name);
			m_transform = new Transform();
			m_transform.Attach(this);
			components.Add(m_transform);
			if (!isAsset) Engine.objects.Add(this);
		}

		public Transform transform { get { return m_transform; } }

		public int layer { get; set; }

		/// <summary>
		/// Any string is accepted as a tag in this stub; Unity throws when the tag is not defined
		/// in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool activeSelf { get { return activeSelfField; } }

		internal bool activeInHierarchy
		{
			get {
				for (Transform t = m_transform; t != null; t = t.parentField)
					if (!t.gameObject.activeSelfField) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfField == value) return;
			activeSelfField = value;
			if (value && activeInHierarchy) Engine.AwakeHierarchy(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			Component c = Engine.CreateComponent(componentType);
			c.Attach(this);
			components.Add(c);
			Engine.Register(c);
			if (!isAsset && activeInHierarchy) Engine.SendAwake(c);
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		internal Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		internal Light light { get { return GetComponent<Light>(); } }

		// The first active object in the scene with that name.
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.objects.ToArray())
				if (Alive(go) && go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}

	public class Component : Object
	{
		GameObject m_gameObject;
		internal bool awoken;
		internal bool started;

		internal void Attach(GameObject go) { m_gameObject = go; }

		internal override string GetName() { return m_gameObject != null ? m_gameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_gameObject != null) m_gameObject.name = value; else base.SetName(value); }

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.transform; } }
		public Renderer renderer { get { return m_gameObject.renderer; } }
		public Light light { get { return m_gameObject.light; } }
		public Animation animation { get { return m_gameObject.animation; } }

		public T GetComponent<T>() where T : Component { return m_gameObject.GetComponent<T>(); }

		// Copies the state of an engine component into its clone; remap maps objects inside the cloned hierarchy.
		internal virtual void CopyTo(Component clone, Func<Object, Object> remap) { }
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;

		internal override void CopyTo(Component clone, Func<Object, Object> remap) { ((Behaviour)clone).enabled = enabled; }
	}

	public class MonoBehaviour : Behaviour
	{
		public static void print(object message) { Debug.Log(message); }

		internal override void CopyTo(Component clone, Func<Object, Object> remap)
		{
			base.CopyTo(clone, remap);
			Engine.CopySerializedFields(this, (MonoBehaviour)clone, remap);
		}
	}

	public sealed class Transform : Component, IEnumerable
	{
		internal Transform parentField;
		internal readonly List<Transform> children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = new Vector3(1f, 1f, 1f);

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		internal Vector3 lossyScale
		{
			get { return parentField == null ? m_localScale : Vector3.Mul(parentField.lossyScale, m_localScale); }
		}

		public Vector3 position
		{
			get { return parentField == null ? m_localPosition : parentField.TransformPoint(m_localPosition); }
			set { m_localPosition = parentField == null ? value : parentField.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentField == null ? m_localRotation : parentField.rotation * m_localRotation; }
			set { m_localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		// Turns by euler angles (degrees) about the object's own axes.
		public void Rotate(Vector3 eulerAngles) { m_localRotation = m_localRotation * Quaternion.Euler(eulerAngles); }

		internal Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Mul(lossyScale, p); }
		internal Vector3 InverseTransformPoint(Vector3 p) { return Vector3.Div(Quaternion.Inverse(rotation) * Vector3.Sub(p, position), lossyScale); }

		// Setting the parent keeps the world position, rotation and scale.
		public Transform parent
		{
			get { return parentField; }
			set {
				if ((object)value == (object)parentField) return;
				for (Transform t = value; t != null; t = t.parentField)
					if ((object)t == (object)this) throw new InvalidOperationException("Cannot make a transform its own ancestor");
				Vector3 p = position, s = lossyScale;
				Quaternion r = rotation;
				if (parentField != null) parentField.children.Remove(this);
				parentField = value;
				if (value != null) value.children.Add(this);
				position = p;
				rotation = r;
				m_localScale = value == null ? s : Vector3.Div(s, value.lossyScale);
				if (gameObject.activeInHierarchy) Engine.AwakeHierarchy(gameObject);
			}
		}

		// Direct children by name; "a/b/c" walks the path.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.children)
					if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}

		public Transform FindChild(string name) { return Find(name); }

		public Transform GetChild(int index) { return children[index]; }

		// Walks the children by index, as the engine does.
		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++) yield return children[i];
		}

		internal void CopyLocal(Transform src)
		{
			m_localPosition = src.m_localPosition;
			m_localRotation = src.m_localRotation;
			m_localScale = src.m_localScale;
		}
	}

	// The scheduler behind the object model: scene registries, messages, cloning, destroy queue, frame loop.
	internal static class Engine
	{
		internal static bool buildingAsset;
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Component> clocked = new List<Component>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static List<MovieTexture> movies = new List<MovieTexture>();
		internal static bool quitRequested;
		internal static bool quitDone;
		internal static List<Exception> errors = new List<Exception>();

		internal static void Reset()
		{
			// The scene of an earlier run is gone: what statics still hold of it reads as destroyed (null), as
			// in a fresh process.
			foreach (GameObject go in objects) {
				go.destroyed = true;
				foreach (Component c in go.components) c.destroyed = true;
			}
			objects = new List<GameObject>();
			behaviours = new List<MonoBehaviour>();
			clocked = new List<Component>();
			destroyQueue = new List<Object>();
			movies = new List<MovieTexture>();
			quitRequested = false;
			quitDone = false;
			errors = new List<Exception>();
			buildingAsset = false;
		}

		internal static Component CreateComponent(Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
				throw new ArgumentException("Cannot add a component of type " + type);
			return (Component)Activator.CreateInstance(type, true);
		}

		internal static void Register(Component c)
		{
			if (c.gameObject.isAsset) return;
			if (c is MonoBehaviour mb) behaviours.Add(mb);
			if (c is AudioSource || c is Animation) clocked.Add(c);
		}

		// --- messages ---
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo>();

		internal static MethodInfo FindMessage(Type type, string name)
		{
			var key = (type, name);
			if (methodCache.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null) break;
			}
			methodCache[key] = m;
			return m;
		}

		internal static void Send(Component c, string message)
		{
			MethodInfo m = FindMessage(c.GetType(), message);
			if (m == null) return;
			try {
				m.Invoke(c, null);
			} catch (TargetInvocationException e) {
				LogException(e.InnerException ?? e);
			}
		}

		internal static void LogException(Exception e)
		{
			errors.Add(e);
			Console.WriteLine(e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace);
		}

		internal static void SendAwake(Component c)
		{
			if (c.awoken || !(c is MonoBehaviour)) return;
			c.awoken = true;
			Send(c, "Awake");
		}

		internal static void AwakeHierarchy(GameObject go)
		{
			if (go.isAsset || !go.activeSelfField) return;
			foreach (Component c in go.components.ToArray()) SendAwake(c);
			foreach (Transform child in go.transform.children.ToArray()) AwakeHierarchy(child.gameObject);
		}

		static bool Runs(MonoBehaviour b) { return Object.Alive(b) && b.enabled && b.gameObject.activeInHierarchy && b.awoken; }

		// --- cloning ---
		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null) {
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			bool wasBuilding = buildingAsset;
			buildingAsset = false;
			GameObject root;
			try {
				root = CloneTree(srcRoot, map);
			} finally {
				buildingAsset = wasBuilding;
			}
			Func<Object, Object> remap = o => (object)o != null && map.TryGetValue(o, out Object n) ? n : o;
			foreach (var pair in map)
				if (pair.Key is Component sc && !(sc is Transform)) sc.CopyTo((Component)pair.Value, remap);
			root.name = srcRoot.name + "(Clone)";
			root.transform.localPosition = position ?? srcRoot.transform.position;
			root.transform.localRotation = rotation ?? srcRoot.transform.rotation;
			if (root.activeInHierarchy) AwakeHierarchy(root);
			return original is Component oc ? map[oc] : root;
		}

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject go = new GameObject(src.name);
			go.layer = src.layer;
			go.tag = src.tag;
			go.activeSelfField = src.activeSelfField;
			go.transform.CopyLocal(src.transform);
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (Component c in src.components) {
				if (c is Transform || c.destroyed) continue;
				Component nc = CreateComponent(c.GetType());
				nc.Attach(go);
				go.components.Add(nc);
				Register(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.transform.children) {
				if (child.gameObject.destroyed) continue;
				GameObject nchild = CloneTree(child.gameObject, map);
				nchild.transform.parentField = go.transform;
				go.transform.children.Add(nchild.transform);
			}
			return go;
		}

		// Copies the fields the engine would serialize: public or [SerializeField], of serializable types.
		internal static void CopySerializedFields(MonoBehaviour src, MonoBehaviour dst, Func<Object, Object> remap)
		{
			for (Type t = src.GetType(); t != typeof(MonoBehaviour); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!Serializable(f.FieldType)) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), remap));
				}
			}
		}

		static bool Serializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType) return t.Namespace == "UnityEngine";
			if (t.IsArray) return Serializable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0]);
			return (t.Attributes & TypeAttributes.Serializable) != 0 && (t.Namespace == null || !t.Namespace.StartsWith("System", StringComparison.Ordinal));
		}

		static object CopyValue(object v, Func<Object, Object> remap)
		{
			if (v is Object o) return remap(o);
			if (v is Array a) {
				Array na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(na.GetValue(i), remap), i);
				return na;
			}
			if (v is IList list && v.GetType().IsGenericType) {
				IList nl = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in list) nl.Add(CopyValue(e, remap));
				return nl;
			}
			return v;
		}

		// --- destroy ---
		internal static void Destroy(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject go && go.isAsset) return;
			if (obj is Component c && c.gameObject.isAsset) return;
			if (obj is Transform) { Debug.Log("Can't destroy the Transform component of '" + obj.name + "'; destroy the GameObject instead."); return; }
			if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj);
		}

		internal static void FlushDestroyed()
		{
			while (destroyQueue.Count > 0) {
				Object[] queue = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (Object o in queue) DestroyNow(o);
			}
		}

		static void DestroyNow(Object o)
		{
			if (!Object.Alive(o)) return;
			if (o is GameObject go) {
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				foreach (Component c in go.components.ToArray()) DestroyNow(c);
				Transform p = go.transform.parentField;
				if (p != null) p.children.Remove(go.transform);
				go.transform.parentField = null;
				go.destroyed = true;
				objects.Remove(go);
			} else if (o is Component c) {
				if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
				c.destroyed = true;
				if (c is Transform) return;
				c.gameObject.components.Remove(c);
				if (c is MonoBehaviour b) behaviours.Remove(b);
				clocked.Remove(c);
			} else {
				o.destroyed = true;
			}
		}

		// --- queries ---
		internal static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in objects) {
				if (!Object.Alive(go) || !go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.components)
					if (Object.Alive(c) && type.IsInstanceOfType(c)) found.Add(c);
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		// --- the frame ---
		internal static void Frame()
		{
			Time.Step();
			Input.BeginFrame();
			MonoBehaviour[] list = behaviours.ToArray();
			foreach (MonoBehaviour b in list)
				if (Runs(b) && !b.started) { b.started = true; Send(b, "Start"); }
			foreach (MonoBehaviour b in list)
				if (Runs(b) && b.started) Send(b, "Update");
			float dt = Time.deltaTime, rdt = Time.frameStep;
			foreach (Component c in clocked.ToArray()) {
				if (c is AudioSource a) a.Advance(rdt);
				else if (c is Animation an) an.Advance(dt);
			}
			foreach (MovieTexture m in movies.ToArray()) m.Advance(rdt);
			GUI.BeginFrame();
			// Each behaviour's OnGUI is sent once per frame in this stub, after audio and
			// animation have advanced; Unity may call OnGUI several times per frame, once for each
			// GUI event.
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Runs(b) && b.started && FindMessage(b.GetType(), "OnGUI") != null) {
					GUI.BeginBehaviour();
					Send(b, "OnGUI");
				}
			GUI.EndFrame();
			FlushDestroyed();
			if (quitRequested && !quitDone) {
				quitDone = true;
				foreach (MonoBehaviour b in behaviours.ToArray())
					if (Object.Alive(b) && b.gameObject.activeInHierarchy) Send(b, "OnApplicationQuit");
				foreach (GameObject go in objects.ToArray())
					if (go.transform.parentField == null) Destroy(go);
				FlushDestroyed();
			}
			Input.EndFrame();
		}
	}
}
