// Stand-in for the Unity engine, which can't run here: objects and components, the player loop
// (messages, invokes, coroutines), scenes, the device's side and the UI. It renders nothing; the
// host (example/, tests/) registers scene builders, delivers input and calls Engine.Frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {

	public class Object {
		static int lastID;
		readonly int id = ++lastID;
		public string name;

		public int GetInstanceID () { return id; }

		public static void DontDestroyOnLoad (Object target) {
			(target as GameObject ?? ((Component)target).gameObject).keep = true;
		}
	}

	public class GameObject : Object {
		public Transform transform { get; private set; }
		public bool activeSelf { get; private set; }
		internal bool keep, destroyed;
		readonly List<Component> components = new List<Component>();

		public GameObject (string name, params Type[] types) {
			this.name = name;
			activeSelf = true;
			transform = Array.IndexOf(types, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform();
			transform.gameObject = this;
			components.Add(transform);
			foreach (Type type in types) {
				if (type != typeof(RectTransform)) AddComponent(type);
			}
			Engine.objects.Add(this);
		}

		public bool activeInHierarchy {
			get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public Component AddComponent (Type type) {
			Component c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			components.Add(c);
			if (c is UI.Graphic && GetComponent<CanvasRenderer>() == null) AddComponent(typeof(CanvasRenderer));
			if (c is MonoBehaviour && activeInHierarchy) Engine.Wake((MonoBehaviour)c);
			return c;
		}

		public void SetActive (bool value) {
			if (value == activeSelf) return;
			bool wasActive = activeInHierarchy;
			activeSelf = value;
			if (wasActive) {
				// Deactivating stops coroutines but sends no OnDisable here, unlike Unity, which
				// calls OnDisable on every enabled behaviour that goes inactive.
				foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>()) Engine.StopCoroutines(b);
			} else if (activeInHierarchy) {
				Engine.Activate(this);
			}
		}

		public T GetComponent<T> () {
			T[] found = GetComponents<T>();
			return found.Length > 0 ? found[0] : default(T);
		}

		public T[] GetComponents<T> () {
			List<T> found = new List<T>();
			foreach (Component c in components) {
				if (c is T t) found.Add(t);
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T> () {
			T[] found = GetComponentsInChildren<T>();
			return found.Length > 0 ? found[0] : default(T);
		}

		// Depth first; this object counts even while inactive, children on inactive objects don't.
		public T[] GetComponentsInChildren<T> () {
			List<T> found = new List<T>(GetComponents<T>());
			foreach (Transform child in transform) {
				if (child.gameObject.activeSelf) found.AddRange(child.gameObject.GetComponentsInChildren<T>());
			}
			return found.ToArray();
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }

		public T GetComponent<T> () { return gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T> () { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T> () { return gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component {
		/// <summary>
		/// enabled is a plain field, so changing it sends no OnEnable or OnDisable, unlike Unity's
		/// enabled property.
		/// </summary>
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public Coroutine StartCoroutine (IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopAllCoroutines () { Engine.StopCoroutines(this); }
		public void Invoke (string methodName, float time) { Engine.invokes.Add((this, methodName, Time.time + time)); }
		public void CancelInvoke () { Engine.invokes.RemoveAll(i => i.owner == this); }
	}

	public class Transform : Component, IEnumerable {
		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;
		public Transform parent { get; private set; }
		readonly List<Transform> children = new List<Transform>();

		public int childCount { get { return children.Count; } }
		public IEnumerator GetEnumerator () { return children.GetEnumerator(); }

		public void SetParent (Transform newParent, bool worldPositionStays) {
			Vector3 p = position;
			Quaternion r = rotation;
			if (parent != null) parent.children.Remove(this);
			parent = newParent;
			if (parent != null) parent.children.Add(this);
			if (worldPositionStays) {
				position = p;
				rotation = r;
			}
		}

		public Vector3 position {
			// Parent scale is ignored here, unlike Unity, where a child's world position is also
			// scaled by its parents' localScale.
			get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
			set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
		}

		public Quaternion rotation {
			get { return parent == null ? localRotation : parent.rotation * localRotation; }
			set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
		}

		public Vector3 eulerAngles {
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up { get { return rotation * Vector3.up; } }

		public void LookAt (Vector3 worldPosition) { rotation = Quaternion.LookRotation(worldPosition - position); }
		public void LookAt (Transform target) { LookAt(target.position); }

		public void Rotate (float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }

		public void RotateAround (Vector3 point, Vector3 axis, float angle) {
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
	}

	public class RectTransform : Transform { }

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal object wait;
		internal int frame;
		internal bool done;
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds (float seconds) { this.seconds = seconds; }
	}

	// The player loop.
	public static class Engine {
		public static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
		static bool building;

		public static void Run (float seconds) {
			for (int i = (int)Math.Round(seconds / Time.deltaTime); i > 0; i--) Frame();
		}

		public static void Frame () {
			Time.frameCount++;
			Time.time += Time.deltaTime;
			List<MonoBehaviour> live = new List<MonoBehaviour>();
			foreach (GameObject go in objects.ToArray()) {
				if (go.activeInHierarchy) live.AddRange(go.GetComponents<MonoBehaviour>());
			}
			foreach (MonoBehaviour b in live) {
				if (Running(b) && !b.started) {
					b.started = true;
					Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in live) {
				if (Running(b)) Send(b, "Update");
			}
			foreach (var i in invokes.ToArray()) {
				if (Time.time >= i.time && invokes.Remove(i)) Send(i.owner, i.method);
			}
			foreach (Coroutine c in coroutines.ToArray()) {
				if (!c.done && c.frame < Time.frameCount && Ready(c)) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
			Input.mousePressed = false;
			Input.pressedKey = KeyCode.None;
			if (SceneManager.pending != null) Load();
		}

		static bool Running (MonoBehaviour b) { return b.enabled && b.gameObject.activeInHierarchy; }

		// Only what the new scene's builder creates gets Awake and OnEnable, once it is all wired.
		static void Load () {
			string name = SceneManager.pending;
			SceneManager.pending = null;
			foreach (GameObject go in objects) {
				Transform root = go.transform;
				while (root.parent != null) root = root.parent;
				go.destroyed = !root.gameObject.keep;
			}
			objects.RemoveAll(go => go.destroyed);
			coroutines.RemoveAll(c => c.owner.gameObject.destroyed);
			invokes.RemoveAll(i => i.owner.gameObject.destroyed);
			int first = objects.Count;
			building = true;
			SceneManager.builders[name]();
			building = false;
			SceneManager.activeScene = name;
			Console.WriteLine("Loaded scene " + name);
			foreach (GameObject go in objects.GetRange(first, objects.Count - first)) {
				if (go.transform.parent == null && go.activeSelf) Activate(go);
			}
		}

		internal static void Activate (GameObject go) {
			foreach (MonoBehaviour b in go.GetComponents<MonoBehaviour>()) Wake(b);
			foreach (Transform child in go.transform) {
				if (child.gameObject.activeSelf) Activate(child.gameObject);
			}
		}

		internal static void Wake (MonoBehaviour b) {
			if (building) return;
			if (!b.awoken) {
				b.awoken = true;
				Send(b, "Awake");
			}
			if (b.enabled) Send(b, "OnEnable");
		}

		static void Send (MonoBehaviour b, string method) {
			MethodInfo m = b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			try {
				if (m != null) m.Invoke(b, null);
			} catch (TargetInvocationException e) {
				Report(e.InnerException);
			}
		}

		static void Report (Exception e) { Console.WriteLine(e.GetType().Name + ": " + e.Message); }

		internal static Coroutine StartCoroutine (MonoBehaviour owner, IEnumerator routine) {
			if (!owner.gameObject.activeInHierarchy) {
				Debug.Log("Coroutine couldn't be started because the game object '" + owner.gameObject.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines (MonoBehaviour owner) {
			foreach (Coroutine c in coroutines) {
				if (c.owner == owner) c.done = true;
			}
		}

		static bool Ready (Coroutine c) {
			if (c.wait is float until) return Time.time >= until;
			if (c.wait is Coroutine other) return other.done;
			return true;
		}

		static void Step (Coroutine c) {
			c.frame = Time.frameCount;
			try {
				if (!c.routine.MoveNext()) {
					c.done = true;
					return;
				}
			} catch (Exception e) {
				c.done = true;
				Report(e);
				return;
			}
			WaitForSeconds w = c.routine.Current as WaitForSeconds;
			c.wait = w != null ? Time.time + w.seconds : c.routine.Current;
		}
	}

	public static class Time {
		/// <summary>
		/// This is a fixed 1/64 s, unlike Unity, where deltaTime is the measured length of the last
		/// frame.
		/// </summary>
		public static float deltaTime { get { return 1f / 64; } }
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}

	public enum KeyCode { None, Escape }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public enum ScreenOrientation { Portrait, LandscapeLeft }

	// The host sets these; a press lasts one frame.
	public static class Input {
		public static DeviceOrientation deviceOrientation;
		public static bool mousePressed;
		public static KeyCode pressedKey;

		public static bool GetMouseButtonDown (int button) { return button == 0 && mousePressed; }
		public static bool GetKeyDown (KeyCode key) { return key == pressedKey; }
	}

	public static class Screen {
		public static ScreenOrientation orientation;
	}

	public static class Application {
		public static bool hasQuit;

		/// <summary>
		/// This only prints the URL; Unity opens it with the system's handler.
		/// </summary>
		public static void OpenURL (string url) { Console.WriteLine("Open URL " + url); }

		public static void Quit () {
			Console.WriteLine("Application quit");
			hasQuit = true;
		}
	}

	public static class PlayerPrefs {
		static readonly Dictionary<string, string> prefs = new Dictionary<string, string>();

		public static string GetString (string key) { return prefs.TryGetValue(key, out string value) ? value : ""; }
		public static void SetString (string key, string value) { prefs[key] = value; }
		public static void DeleteKey (string key) { prefs.Remove(key); }
		/// <summary>
		/// Nothing is written, so preferences last only as long as the process, unlike Unity, whose
		/// Save stores them on disk.
		/// </summary>
		public static void Save () { }
	}

	public static class Debug {
		public static void Log (object message) { Console.WriteLine(message); }
		public static void LogFormat (string format, params object[] args) { Console.WriteLine(format, args); }
	}

	public class Camera : Behaviour {
		public static Camera main {
			get {
				// This returns the first enabled camera on an active object, in creation order,
				// unlike Unity, which picks a camera tagged MainCamera.
				foreach (GameObject go in Engine.objects) {
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled && go.activeInHierarchy) return c;
				}
				return null;
			}
		}
	}

	public class CanvasRenderer : Component {
		float alpha = 1;

		public void SetAlpha (float a) { alpha = a; }
		public float GetAlpha () { return alpha; }
	}

	public class Animator : Behaviour {
		public string state;

		/// <summary>
		/// This only records the state's name; Unity's Animator would also play the state's
		/// animation.
		/// </summary>
		public void Play (string stateName) { state = stateName; }
	}

	public class MeshRenderer : Component {
		public Material material = new Material();
	}

	public class Material : Object {
		public Color color = Color.white;
		public Texture mainTexture;
	}

	public class Texture : Object { }

	public class MovieTexture : Texture {
		public bool isPlaying { get; private set; }

		public void Play () { isPlaying = true; }
		public void Stop () { isPlaying = false; }
	}

	// A named blank placeholder.
	public class Sprite : Object { }
}

namespace UnityEngine.UI {

	public class Graphic : MonoBehaviour {
		public Color color = Color.white;
	}

	public class Image : Graphic {
		public Sprite sprite;
		float fill = 1;

		public float fillAmount {
			get { return fill; }
			set { fill = Mathf.Clamp01(value); }
		}
	}

	public class Text : Graphic {
		public string text = "";
	}

	public class Button : MonoBehaviour { }
}

namespace UnityEngine.SceneManagement {

	public static class SceneManager {
		public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		public static string activeScene;
		internal static string pending;

		public static void LoadScene (string sceneName) { pending = sceneName; }
	}
}
