// A plain stand-in for the Unity engine, not Unity itself: only the members that src/ and the example call,
// run by a frame loop that the host steps one frame of 1/60 s at a time (Engine.Step).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	// The player loop: the host registers how each level is built, starts one and steps the frames.
	public static class Engine {
		public static readonly List<GameObject> objects = new List<GameObject>();
		static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		internal static int frame;
		internal static double time;
		internal static string pendingLevel;

		public static void AddLevel(string name, Action build) {
			levels[name] = build;
		}

		// A fresh start of the player: no object is kept, no key is held.
		public static void Start(string level) {
			foreach (GameObject go in objects) {
				go.kept = false;
			}
			Input.Hold(null);
			Load(level);
		}

		static void Load(string level) {
			foreach (GameObject go in objects.Where(o => !o.kept).ToArray()) {
				go.Remove();
			}
			pendingLevel = null;
			Application.loadedLevelName = level;
			levels[level]();
		}

		// One frame with this key held (null: none).
		public static void Step(string key) {
			frame++;
			time = frame / 60.0;
			Input.Hold(key);
			GameObject[] scene = objects.ToArray();
			foreach (GameObject go in scene) {
				// Only velocity moves a body here. Unity's Rigidbody2D also applies gravity by
				// default and resolves collisions.
				Rigidbody2D body = go.GetComponent<Rigidbody2D>();
				if (body) {
					go.transform.position += (Vector3) body.velocity * Time.deltaTime;
				}
			}
			Collide(scene.Select(go => go.GetComponent<Collider2D>()).Where(c => c).ToArray());
			MonoBehaviour[] scripts = scene.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
			// OnEnable runs at the next Step after a script is added or enabled. Unity calls it at
			// once, and also calls Awake, which this stub never calls.
			foreach (MonoBehaviour script in scripts.Where(s => s.enabled && s.needsEnable)) {
				script.needsEnable = false;
				script.Call("OnEnable", null);
			}
			foreach (MonoBehaviour script in scripts.Where(s => s.enabled && !s.started)) {
				script.started = true;
				script.Call("Start", null);
			}
			foreach (MonoBehaviour script in scripts.Where(s => s.enabled && s.started)) {
				script.Call("Update", null);
			}
			foreach (MonoBehaviour script in scripts) {
				script.Resume();
			}
			foreach (GameObject go in objects.Where(o => o.destroyAt <= time + 1e-6).ToArray()) {
				go.Remove();
			}
			if (pendingLevel != null) {
				Load(pendingLevel);
			}
		}

		// Colliders are boxes 0.4 wide at their object's position: cars a cell apart, even at a turn, never touch.
		static void Collide(Collider2D[] colliders) {
			// No collider is solid here. Every new overlap sends OnTriggerEnter2D and never
			// OnCollisionEnter2D, and no exit or stay messages are sent, unlike Unity.
			for (int i = 0; i < colliders.Length; i++) {
				for (int j = i + 1; j < colliders.Length; j++) {
					Collider2D a = colliders[i], b = colliders[j];
					Vector3 d = a.transform.position - b.transform.position;
					bool touch = Math.Abs(d.x) < 0.4f && Math.Abs(d.y) < 0.4f;
					if (touch == a.touching.Contains(b)) {
						continue;
					}
					if (touch) {
						a.touching.Add(b);
						b.touching.Add(a);
						a.gameObject.Message("OnTriggerEnter2D", b, false);
						b.gameObject.Message("OnTriggerEnter2D", a, false);
					} else {
						a.touching.Remove(b);
						b.touching.Remove(a);
					}
				}
			}
		}
	}

	public class Object {
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object o) {
			return o != null && !o.destroyed;
		}

		/// <summary>
		/// The original must be a component here. Unity also accepts a GameObject, which this cast
		/// rejects.
		/// </summary>
		public static Object Instantiate(Object original) {
			return Instantiate(original, ((Component) original).transform.position, Quaternion.identity);
		}

		// Clones the original's whole object: each component's public fields and each script's enabled state are copied, the rest starts anew.
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			// The rotation argument is ignored, and private fields marked for serialization are
			// not copied, as they are in Unity.
			GameObject source = ((Component) original).gameObject;
			GameObject clone = new GameObject(source.name);
			clone.tag = source.tag;
			foreach (Component part in source.components) {
				Component copy = part is Transform ? clone.transform : (Component) Activator.CreateInstance(part.GetType());
				foreach (FieldInfo field in part.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
					field.SetValue(copy, field.GetValue(part));
				}
				if (part is MonoBehaviour) {
					((MonoBehaviour) copy).enabled = ((MonoBehaviour) part).enabled;
				}
				if (!(part is Transform)) {
					clone.Attach(copy);
				}
			}
			clone.transform.position = position;
			return clone.components[source.components.IndexOf((Component) original)];
		}

		/// <summary>
		/// Only a GameObject may be passed here. Unity also accepts a component and then removes
		/// just that component.
		/// </summary>
		public static void Destroy(Object obj, float t) {
			((GameObject) obj).destroyAt = Engine.time + t;
		}

		/// <summary>
		/// Only a component may be passed here. Unity also accepts the GameObject itself.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) {
			((Component) target).gameObject.kept = true;
		}
	}

	public class GameObject : Object {
		public string tag;
		internal readonly List<Component> components = new List<Component>();
		internal bool kept;
		internal double destroyAt = double.PositiveInfinity;

		public GameObject(string name) {
			this.name = name;
			Attach(new Transform());
			Engine.objects.Add(this);
		}

		public Transform transform {
			get { return (Transform) components[0]; }
		}

		public T AddComponent<T>() where T : Component, new() {
			T component = new T();
			Attach(component);
			return component;
		}

		internal void Attach(Component component) {
			component.gameObject = this;
			components.Add(component);
		}

		public T GetComponent<T>() where T : Component {
			return components.OfType<T>().FirstOrDefault();
		}

		// The newest object of that name.
		public static GameObject Find(string name) {
			return Engine.objects.LastOrDefault(o => o.name == name);
		}

		internal void Remove() {
			Message("OnDestroy", null, false);
			Engine.objects.Remove(this);
			destroyed = true;
			foreach (Component component in components) {
				component.destroyed = true;
			}
		}

		internal void Message(string method, object arg, bool requireReceiver) {
			bool received = false;
			foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToArray()) {
				received |= script.Call(method, arg);
			}
			if (requireReceiver && !received) {
				Console.Error.WriteLine("SendMessage " + method + " has no receiver!");
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }

		public Transform transform {
			get { return gameObject.transform; }
		}

		public string tag {
			get { return gameObject.tag; }
		}

		public Rigidbody2D rigidbody2D {
			get { return GetComponent<Rigidbody2D>(); }
		}

		public T GetComponent<T>() where T : Component {
			return gameObject.GetComponent<T>();
		}

		public void SendMessage(string methodName) {
			gameObject.Message(methodName, null, true);
		}

		public void SendMessage(string methodName, object value) {
			gameObject.Message(methodName, value, true);
		}

		public void SendMessage(string methodName, SendMessageOptions options) {
			gameObject.Message(methodName, null, false);
		}
	}

	public enum SendMessageOptions { DontRequireReceiver }

	public class MonoBehaviour : Component {
		const BindingFlags AnyMethod = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
		bool isEnabled = true;
		internal bool needsEnable = true;
		internal bool started;
		readonly List<Routine> routines = new List<Routine>();

		class Routine {
			public IEnumerator steps;
			public int frame;
			public double until;
		}

		public bool enabled {
			get { return isEnabled; }
			set {
				needsEnable |= value && !isEnabled;
				isEnabled = value;
			}
		}

		internal bool Call(string method, object arg) {
			MethodInfo info = GetType().GetMethod(method, AnyMethod);
			if (info == null) {
				return false;
			}
			try {
				info.Invoke(this, info.GetParameters().Length == 0 ? null : new[] { arg });
			} catch (TargetInvocationException e) {
				// As in Unity, a script's exception goes to the console and the frame goes on.
				Console.Error.WriteLine(e.InnerException);
			}
			return true;
		}

		public void StartCoroutine(string methodName) {
			Routine routine = new Routine { steps = (IEnumerator) GetType().GetMethod(methodName, AnyMethod).Invoke(this, null) };
			routines.Add(routine);
			Advance(routine);
		}

		public void StopAllCoroutines() {
			routines.Clear();
		}

		void Advance(Routine routine) {
			if (!routine.steps.MoveNext()) {
				routines.Remove(routine);
				return;
			}
			WaitForSeconds wait = routine.steps.Current as WaitForSeconds;
			routine.frame = Engine.frame;
			routine.until = wait == null ? 0 : Engine.time + wait.seconds;
		}

		internal void Resume() {
			foreach (Routine routine in routines.ToArray()) {
				if (routines.Contains(routine) && Engine.frame > routine.frame && Engine.time + 1e-6 >= routine.until) {
					Advance(routine);
				}
			}
		}
	}

	public class WaitForSeconds {
		internal readonly float seconds;

		public WaitForSeconds(float seconds) {
			this.seconds = seconds;
		}
	}

	public class Transform : Component {
		public Vector3 position;
		public Vector3 localScale = new Vector3(1, 1, 1);
	}

	public class Rigidbody2D : Component {
		public Vector2 velocity { get; set; }
	}

	public class Collider2D : Component {
		internal readonly HashSet<Collider2D> touching = new HashSet<Collider2D>();
	}

	public class BoxCollider2D : Collider2D {
	}

	public class Camera : Component {
		/// <summary>
		/// Returns the first camera found. Unity's Camera.main is the first enabled camera tagged
		/// MainCamera.
		/// </summary>
		public static Camera main {
			get { return Engine.objects.Select(o => o.GetComponent<Camera>()).FirstOrDefault(c => c); }
		}
	}

	// Keeps the last trigger, for the screen to draw.
	public class Animator : Component {
		public string trigger;

		public void SetTrigger(string name) {
			trigger = name;
		}
	}

	public class AudioClip : Object {
	}

	// The speakers' stand-in: a sound prints its clip's name.
	public class AudioSource : Component {
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) {
			Console.WriteLine("sound: " + clip.name);
		}
	}

	public static class Application {
		public static string loadedLevelName { get; internal set; }

		// Loads at the end of the frame.
		public static void LoadLevel(string name) {
			Engine.pendingLevel = name;
		}
	}

	public enum KeyCode { UpArrow, DownArrow, LeftArrow, RightArrow, Space }

	// The key held this frame, set by the host.
	public static class Input {
		static readonly string[] names = { "up", "down", "left", "right", "space" };
		static string held, before;

		internal static void Hold(string key) {
			before = held;
			held = key;
		}

		public static bool GetKey(string name) {
			return held == name;
		}

		public static bool GetKeyDown(string name) {
			return held == name && before != name;
		}

		public static bool GetKeyDown(KeyCode key) {
			return GetKeyDown(names[(int) key]);
		}
	}

	public static class Time {
		public static float deltaTime {
			get { return 1f / 60; }
		}
	}

	public static class Random {
		static readonly System.Random random = new System.Random();

		// Floats: max included.
		public static float Range(float min, float max) {
			return min + (max - min) * (float) (random.Next(int.MaxValue) / (double) (int.MaxValue - 1));
		}

		// Ints: max excluded.
		public static int Range(int min, int max) {
			return random.Next(min, max);
		}
	}

	public static class Mathf {
		public static float Round(float f) {
			return (float) Math.Round(f);
		}

		public static float Abs(float f) {
			return Math.Abs(f);
		}
	}

	// Unity's console is standard error.
	public static class Debug {
		public static void Log(object message) {
			Console.Error.WriteLine(message);
		}

		// Pauses only Unity's editor: nothing in a built player.
		public static void Break() {
		}
	}

	// Editor-only: draws nothing.
	public static class Gizmos {
		public static Color color;

		public static void DrawLine(Vector3 from, Vector3 to) {
		}
	}

	public struct Color {
		public static Color blue {
			// Returns a default value that holds no color, unlike Unity's opaque blue.
			get { return new Color(); }
		}
	}

	public struct Quaternion {
		public static Quaternion identity {
			get { return new Quaternion(); }
		}
	}

	public struct Vector2 {
		public float x, y;

		public Vector2(float x, float y) {
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero {
			get { return new Vector2(0, 0); }
		}

		public static implicit operator Vector3(Vector2 v) {
			return new Vector3(v.x, v.y, 0);
		}

		public static implicit operator Vector2(Vector3 v) {
			return new Vector2(v.x, v.y);
		}
	}

	public struct Vector3 {
		public float x, y, z;

		public Vector3(float x, float y, float z = 0) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3 normalized {
			get {
				float length = (float) Math.Sqrt(x * x + y * y + z * z);
				return length == 0 ? this : this * (1 / length);
			}
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) {
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b) {
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d) {
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}
	}
}

namespace UnityEngine.UI {

	public class Text : Component {
		public string text;
	}
}
