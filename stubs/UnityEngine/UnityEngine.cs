// A plain stand-in for the Unity engine, which no registry serves: only what the game's scripts,
// the start and the tests call. The scene is its list of root objects; Engine.Frame runs one frame.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		public string name;
		internal bool destroyed;
		internal static HashSet<Object> kept = new HashSet<Object> ();

		// A destroyed object compares equal to null, as in the engine.
		public static bool operator == (Object a, Object b) {
			bool noA = (object)a == null || a.destroyed, noB = (object)b == null || b.destroyed;
			return noA || noB ? noA && noB : ReferenceEquals (a, b);
		}
		public static bool operator != (Object a, Object b) { return !(a == b); }
		public static implicit operator bool (Object o) { return o != null; }

		/// <summary>
		/// Only a GameObject can be copied here, and only the public fields of its components are
		/// carried over; Unity clones any Object with its serialized fields.
		/// </summary>
		public static Object Instantiate (Object original) { return ((GameObject)original).Copy (); }
		/// <summary>
		/// Destruction happens at once here; Unity delays it to the end of the frame and also
		/// accepts a component.
		/// </summary>
		public static void Destroy (Object obj) { ((GameObject)obj).Kill (); }
		public static void DontDestroyOnLoad (Object target) { kept.Add (target); }
		public static T[] FindObjectsOfType<T> () { return Find<T> ().ToArray (); }
		internal static IEnumerable<T> Find<T> () {
			return GameObject.roots.SelectMany (GameObject.Live).SelectMany (g => g.components).OfType<T> ();
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> roots = new List<GameObject> ();
		internal List<Component> components = new List<Component> ();
		public Transform transform;
		public bool activeSelf = true;

		public GameObject (string name) {
			this.name = name;
			transform = AddComponent<Transform> ();
			roots.Add (this);
		}
		public void SetActive (bool value) { activeSelf = value; }
		public T GetComponent<T> () { return components.OfType<T> ().FirstOrDefault (); }
		public T AddComponent<T> () where T : Component, new () { return (T)Add (new T ()); }
		Component Add (Component c) {
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		// An inactive object and its children are neither updated nor found.
		internal static IEnumerable<GameObject> Live (GameObject g) {
			return g.activeSelf ? g.transform.children.SelectMany (c => Live (c.gameObject)).Prepend (g) : new GameObject[0];
		}
		// A deep copy: children, and every component with its public fields.
		internal GameObject Copy () {
			var copy = new GameObject (name) { activeSelf = activeSelf };
			foreach (var c in components) {
				var n = c is Transform ? copy.transform : copy.Add ((Component)Activator.CreateInstance (c.GetType ()));
				foreach (var f in c.GetType ().GetFields (BindingFlags.Public | BindingFlags.Instance))
					f.SetValue (n, f.GetValue (c));
			}
			foreach (var child in transform.children)
				child.gameObject.Copy ().transform.SetParent (copy.transform);
			return copy;
		}
		internal void Kill () {
			destroyed = true;
			roots.Remove (this);
			foreach (var c in components)
				c.destroyed = true;
			foreach (var child in transform.children)
				child.gameObject.Kill ();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T> () { return gameObject.GetComponent<T> (); }
	}

	public class MonoBehaviour : Component {
		internal bool started;
	}

	public class Transform : Component {
		/// <summary>
		/// A plain field: a child does not move with its parent, unlike Unity's world position.
		/// </summary>
		public Vector3 position;
		public Vector3 localScale = new Vector3 (1, 1, 1);
		internal List<Transform> children = new List<Transform> ();
		public void SetParent (Transform parent) {
			GameObject.roots.Remove (gameObject);
			parent.children.Add (this);
		}
		public Transform FindChild (string name) { return children.FirstOrDefault (c => c.gameObject.name == name); }
	}

	public class Renderer : Component {
		public bool enabled = true;
		public Material material;
	}
	public class SpriteRenderer : Renderer {
		public Sprite sprite;
	}
	public class Material : Object { }
	public class Sprite : Object { }
	public class Rigidbody2D : Component {
		public bool simulated = true;
	}
	// There is no sound device: Play only records that it played.
	public class AudioSource : Component {
		public bool isPlaying;
		public void Play () { isPlaying = true; }
	}
	public class Camera : Component {
		/// <summary>
		/// The first Camera found, with no check of the MainCamera tag that Unity uses.
		/// </summary>
		public static Camera main { get { return Find<Camera> ().FirstOrDefault (); } }
		// Screen units are world units.
		public Vector3 ScreenToWorldPoint (Vector3 position) { return position; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3 (float x, float y) : this (x, y, 0) { }
		public Vector3 (float x, float y, float z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}
		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return a + -1 * b; }
		public static Vector3 operator * (Vector3 a, float d) { return new Vector3 (a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator * (float d, Vector3 a) { return a * d; }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public static Vector3 Lerp (Vector3 a, Vector3 b, float t) { return a + (b - a) * Math.Clamp (t, 0, 1); }
	}

	public static class Mathf {
		public static float Floor (float f) { return MathF.Floor (f); }
	}

	public static class Random {
		static System.Random random = new System.Random ();
		public static void InitState (int seed) { random = new System.Random (seed); }
		public static float value { get { return (float)random.NextDouble (); } }
		// The max is left out.
		public static int Range (int min, int max) { return random.Next (min, max); }
		public static Vector3 insideUnitSphere {
			get {
				Vector3 v;
				do {
					v = new Vector3 (2 * value - 1, 2 * value - 1, 2 * value - 1);
				} while (v.sqrMagnitude > 1);
				return v;
			}
		}
	}

	public static class Time {
		internal static int frames;
		/// <summary>
		/// Fixed here; in Unity, deltaTime varies from frame to frame.
		/// </summary>
		public static float deltaTime { get { return 0.02f; } }
		public static float timeSinceLevelLoad { get { return frames * deltaTime; } }
	}

	// Keys and buttons pressed for one frame; mouse button 0 is the key "mouse 0".
	public static class Input {
		internal static HashSet<string> pressed = new HashSet<string> ();
		public static Vector3 mousePosition;
		public static void Press (string key) { pressed.Add (key); }
		public static bool GetKeyDown (string name) { return pressed.Contains (name); }
		public static bool GetMouseButtonDown (int button) { return pressed.Contains ("mouse " + button); }
	}

	public static class Resources {
		static Dictionary<string, Object> assets = new Dictionary<string, Object> ();
		// An asset is kept out of the scene.
		public static void Add (string path, Object asset) {
			GameObject.roots.Remove (asset as GameObject);
			assets[path] = asset;
		}
		public static Object Load (string path) { return assets.GetValueOrDefault (path); }
		/// <summary>
		/// The type is ignored; Unity returns only an asset of that type.
		/// </summary>
		public static Object Load (string path, Type type) { return Load (path); }
	}

	public static class Engine {
		// One frame of 0.02 s: Awake and Start for new behaviours, then FixedUpdate, then Update.
		public static void Frame () {
			var fresh = Object.Find<MonoBehaviour> ().Where (b => !b.started).ToList ();
			fresh.ForEach (b => b.started = true);
			Call (fresh, "Awake");
			Call (fresh, "Start");
			// FixedUpdate runs exactly once each frame here; Unity may run it zero or several
			// times in one frame.
			Call (Object.Find<MonoBehaviour> ().ToList (), "FixedUpdate");
			Call (Object.Find<MonoBehaviour> ().ToList (), "Update");
			Input.pressed.Clear ();
			Time.frames++;
		}
		static void Call (List<MonoBehaviour> behaviours, string method) {
			foreach (var b in behaviours)
				if (b && b.gameObject.activeSelf)
					b.GetType ().GetMethod (method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke (b, null);
		}
	}
}

namespace UnityEngine.UI {
	public class Text : Component {
		public string text;
	}
}

namespace UnityEngine.SceneManagement {
	public static class SceneManager {
		static Dictionary<string, Action> scenes = new Dictionary<string, Action> ();
		public static void Add (string name, Action build) { scenes[name] = build; }
		/// <summary>
		/// The load happens at once here; Unity completes a LoadScene call in the next frame.
		/// </summary>
		public static void LoadScene (string name) {
			foreach (var g in GameObject.roots.ToList ())
				if (!Object.kept.Contains (g))
					g.Kill ();
			Time.frames = 0;
			scenes[name] ();
		}
	}
}
