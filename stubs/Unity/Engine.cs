// Stand-in for the Unity engine (not Unity): objects, components, script messages, coroutines,
// scenes and the frame loop, driven by a host through the class Engine. Only what the scripts call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed, dying;
		public string name;

		static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
		public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => base.Equals(o);
		public override int GetHashCode() => base.GetHashCode();

		public static void Destroy(Object o) => Engine.Destroy(o);
		public static void DontDestroyOnLoad(Object o) => ((o as Component)?.gameObject ?? (GameObject)o).keep = true;
		public static T FindObjectOfType<T>() where T : Object => Engine.All<T>().FirstOrDefault();
		/// <summary>
		/// Only a GameObject original works here: a component original fails the cast, while Unity
		/// clones that component's whole object and returns the copied component.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)(Object)Engine.Clone((GameObject)(Object)original, parent);
	}

	public class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		internal bool keep, active = true, prefab;
		public Transform transform { get; }

		public GameObject(string name)
		{
			this.name = name;
			// Every object gets a RectTransform here, where Unity gives a plain object an ordinary
			// Transform.
			transform = new RectTransform { gameObject = this, name = name };
			Engine.Objects.Add(this);
		}

		public bool activeSelf => active;
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			Engine.Activated(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			var c = (Component)Activator.CreateInstance(type);
			c.gameObject = this;
			c.name = name;
			components.Add(c);
			Engine.Added(c);
			return c;
		}

		public T GetComponent<T>() => transform is T t ? t : components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
		public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
		/// <summary>
		/// Unlike the generic overload and Unity, this skips the transform, so asking for
		/// typeof(Transform) gives null.
		/// </summary>
		public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
		internal Component Copy() => (Component)MemberwiseClone();
	}

	public class Transform : Component
	{
		internal List<Transform> children = new List<Transform>();
		/// <summary>
		/// A plain field: moving a parent leaves its children where they are, unlike Unity's world
		/// position.
		/// </summary>
		public Vector3 position;
		public Vector3 eulerAngles;
		public Transform parent { get; private set; }

		public void SetParent(Transform p)
		{
			parent?.children.Remove(this);
			parent = p;
			p?.children.Add(this);
		}

		/// <summary>
		/// Adds the angles componentwise, where Unity composes a rotation about the local axes.
		/// </summary>
		public void Rotate(Vector3 euler) => eulerAngles = eulerAngles + euler;

		public void LookAt(Vector3 target)
		{
			var d = target - position;
			eulerAngles = new Vector3(-Mathf.Atan2(d.y, Mathf.Sqrt(d.x * d.x + d.z * d.z)) * Mathf.Rad2Deg, Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg, 0f);
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// Setting this sends no OnEnable or OnDisable, which Unity would send.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
	}

	public class Coroutine
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal Func<bool> wait;
		internal bool stopped;

		internal bool Step()
		{
			while (true)
			{
				if (stopped || owner.destroyed || owner.dying || !owner.gameObject.activeInHierarchy) return false;
				if (wait != null && !wait()) return true;
				wait = null;
				var top = stack.Peek();
				if (!top.MoveNext())
				{
					stack.Pop();
					if (stack.Count == 0) return false;
					continue;
				}
				switch (top.Current)
				{
					case IEnumerator nested: stack.Push(nested); continue;
					case WaitForSeconds w: var until = Time.time + w.seconds; wait = () => Time.time >= until; return true;
					case AsyncOperation op: wait = () => op.isDone; return true;
					// Any other yielded value, a Coroutine included, resumes on the next frame;
					// Unity waits for a yielded Coroutine to finish.
					default: return true;
				}
			}
		}
	}

	public class WaitForSeconds
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class AsyncOperation
	{
		volatile bool done;
		public bool isDone { get => done; internal set => done = value; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class RequireComponent : Attribute
	{
		internal Type type;
		public RequireComponent(Type type) { this.type = type; }
	}
	public class SerializeField : Attribute { }
	public class MultilineAttribute : Attribute { }
	public class ExecuteInEditMode : Attribute { }

	public static class Time
	{
		public static float time => Engine.time;
		public static float smoothDeltaTime => Engine.smoothDelta;
	}

	public static class Debug
	{
		public static void Log(object message) => Engine.Log(message?.ToString());
		public static void LogError(object message) => Engine.Log("Error: " + message);
	}

	public enum SystemLanguage { English = 10, Russian = 30 }
	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer }

	public static class Application
	{
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static bool isPlaying => true;
		/// <summary>
		/// Only logs and sets a flag for the host, where Unity ends the player.
		/// </summary>
		public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }
		/// <summary>
		/// Logs the address instead of opening it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed, where Unity reports the current screen width in pixels.
		/// </summary>
		public static int width => 1920;
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public struct Touch
	{
		public Vector2 position;
		public int fingerId;
	}

	public static class Input
	{
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static HashSet<string> buttons = new HashSet<string>();
		internal static HashSet<KeyCode> pressed = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
		public static Touch[] touches { get; internal set; } = new Touch[0];

		public static float GetAxis(string axis) => axes.TryGetValue(axis, out var v) ? v : 0f;
		public static bool GetButton(string button) => buttons.Contains(button);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, string> values;
		static string FilePath => Environment.GetEnvironmentVariable("PLAYER_PREFS") ?? "playerprefs.txt";

		static Dictionary<string, string> Values => values ??= File.Exists(FilePath)
			? File.ReadAllLines(FilePath).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
			: new Dictionary<string, string>();

		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) ? v : defaultValue;
		public static int GetInt(string key, int defaultValue) => int.Parse(GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
		public static float GetFloat(string key, float defaultValue) => float.Parse(GetString(key, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
		public static void SetInt(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));
		public static void SetFloat(string key, float value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

		/// <summary>
		/// Writes the whole file on every set, where Unity keeps changes in memory until
		/// PlayerPrefs.Save or quit.
		/// </summary>
		public static void SetString(string key, string value)
		{
			Values[key] = value;
			File.WriteAllLines(FilePath, Values.Select(p => p.Key + "=" + p.Value));
		}
	}

	/// <summary>The host's side of the engine stand-in: scenes, frames, input and the log.</summary>
	public static class Engine
	{
		internal static List<GameObject> Objects = new List<GameObject>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static List<Object> toDestroy = new List<Object>();
		static List<Component> toWake;
		static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static float time, smoothDelta = 0.016f;
		internal static string sceneToLoad;

		public static bool QuitRequested;
		public static readonly List<string> Exceptions = new List<string>();
		public static event Action<string> Logged;

		public static void Log(string message) => Logged?.Invoke(message);
		public static void RegisterScene(string name, Action build) => scenes[name] = build;
		public static IEnumerable<T> All<T>() => Objects.Where(g => !g.destroyed && !g.prefab && g.activeInHierarchy).SelectMany(g => g.components)
			.Where(c => !c.destroyed && !c.dying).OfType<T>().ToList();
		/// <summary>The object of that name; while a scene is built, of that scene or a prefab.</summary>
		public static GameObject Find(string name) => Objects.LastOrDefault(g => !g.destroyed && g.name == name && (toWake == null || !Kept(g)));

		public static void PressKey(KeyCode key) => Input.pressed.Add(key);
		public static void SetAxis(string axis, float value) => Input.axes[axis] = value;
		public static void SetButton(string button, bool down) { if (down) Input.buttons.Add(button); else Input.buttons.Remove(button); }
		public static void SetTouches(params Touch[] touches) => Input.touches = touches;

		/// <summary>Takes a built object out of the scene, as a prefab asset that Instantiate copies.</summary>
		public static void MakePrefab(GameObject prefab)
		{
			prefab.prefab = true;
			foreach (var child in prefab.transform.children) MakePrefab(child.gameObject);
		}

		/// <summary>Destroys every object, kept ones too, and loads the named scene.</summary>
		public static void LoadScene(string name, bool keepNothing = true)
		{
			foreach (var g in Objects.ToList()) if (keepNothing || !Kept(g)) Kill(g);
			sceneToLoad = null;
			toWake = new List<Component>();
			scenes[name]();
			var woken = toWake;
			toWake = null;
			foreach (var c in woken) if (!c.gameObject.prefab && c.gameObject.activeInHierarchy) Wake(c);
		}

		public static void Frame()
		{
			var now = (float)clock.Elapsed.TotalSeconds;
			smoothDelta += (Mathf.Min(now - time, 0.333f) - smoothDelta) * 0.5f;
			time = now;
			Input.down = Input.pressed;
			Input.pressed = new HashSet<KeyCode>();

			foreach (var m in All<MonoBehaviour>())
				if (m.awoken && !m.started && m.enabled && !m.dying) { m.started = true; Call(m, "Start"); }
			foreach (var m in All<MonoBehaviour>())
				if (m.started && m.enabled && !m.dying && !m.destroyed && m.gameObject.activeInHierarchy) Call(m, "Update");
			foreach (var c in coroutines.ToList()) if (!Run(c)) coroutines.Remove(c);

			foreach (var o in toDestroy.ToList()) Kill(o);
			toDestroy.Clear();
			if (sceneToLoad != null) LoadScene(sceneToLoad, false);
		}

		public static void Quit()
		{
			foreach (var m in All<MonoBehaviour>()) Call(m, "OnApplicationQuit");
		}

		internal static void Destroy(Object o)
		{
			if (o == null) return;
			o.dying = true;
			if (o is GameObject g) foreach (var c in g.components) c.dying = true;
			toDestroy.Add(o);
		}

		static bool Kept(GameObject g) => g.keep || (g.transform.parent != null && Kept(g.transform.parent.gameObject));

		/// <summary>
		/// Sends no OnDisable or OnDestroy, which Unity sends to destroyed behaviours that were
		/// active.
		/// </summary>
		static void Kill(Object o)
		{
			o.destroyed = true;
			if (o is GameObject g)
			{
				Objects.Remove(g);
				foreach (var c in g.components) c.destroyed = true;
				foreach (var child in g.transform.children.ToList()) Kill(child.gameObject);
			}
			else if (o is Component c) c.gameObject.components.Remove(c);
		}

		internal static void Added(Component c)
		{
			if (toWake != null) toWake.Add(c);
			else if (!c.gameObject.prefab && c.gameObject.activeInHierarchy) Wake(c);
		}

		internal static void Activated(GameObject g)
		{
			if (toWake != null || g.prefab) return;
			// Deactivation sends no OnDisable, unlike Unity, and only drops the coroutines of
			// inactive owners.
			if (!g.activeInHierarchy)
			{
				coroutines.RemoveAll(c => !c.owner.gameObject.activeInHierarchy);
				return;
			}
			foreach (var c in g.components.ToList())
			{
				if (c is MonoBehaviour m && m.awoken) { if (m.enabled) Call(m, "OnEnable"); }
				else Wake(c);
			}
			foreach (var child in g.transform.children.ToList()) if (child.gameObject.active) Activated(child.gameObject);
		}

		static void Wake(Component c)
		{
			if (!(c is MonoBehaviour m) || m.awoken) return;
			m.awoken = true;
			Call(m, "Awake");
			if (m.enabled && !m.dying) Call(m, "OnEnable");
		}

		static void Call(MonoBehaviour m, string message)
		{
			var key = (m.GetType(), message);
			if (!messages.TryGetValue(key, out var method))
				messages[key] = method = m.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			if (method == null) return;
			try
			{
				if (method.Invoke(m, null) is IEnumerator routine) StartCoroutine(m, routine);
			}
			catch (TargetInvocationException e) { Fail(e.InnerException); }
		}

		static bool Run(Coroutine c)
		{
			try { return c.Step(); }
			catch (Exception e) { Fail(e); return false; }
		}

		static void Fail(Exception e)
		{
			Exceptions.Add(e.ToString());
			Log("Exception: " + e);
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			if (Run(c)) coroutines.Add(c);
			return c;
		}

		internal static GameObject Clone(GameObject original, Transform parent)
		{
			var map = new Dictionary<object, object>();
			var root = Copy(original, parent, map);
			var clones = map.Values.OfType<Component>().Where(c => !(c is Transform)).ToList();
			foreach (var c in clones)
				for (var t = c.GetType(); t != typeof(Component); t = t.BaseType)
					foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						var v = f.GetValue(c);
						if (v != null && map.TryGetValue(v, out var mapped)) f.SetValue(c, mapped);
						else if (v is Object[] array)
						{
							var copy = (Object[])array.Clone();
							for (int i = 0; i < copy.Length; i++) if (copy[i] != null && map.TryGetValue(copy[i], out var m)) copy[i] = (Object)m;
							f.SetValue(c, copy);
						}
					}
			foreach (var c in clones) Added(c);
			return root;
		}

		static GameObject Copy(GameObject original, Transform parent, Dictionary<object, object> map)
		{
			var g = new GameObject(original.name) { active = original.active };
			g.transform.SetParent(parent);
			// Only position is copied, so the clone starts with zero eulerAngles and default
			// anchoredPosition and sizeDelta, while Unity copies the whole transform.
			g.transform.position = original.transform.position;
			map[original] = g;
			map[original.transform] = g.transform;
			foreach (var c in original.components)
			{
				// A shallow copy: apart from Object arrays that Clone replaces, lists and arrays
				// stay shared with the original, while Unity gives the clone its own copies of
				// serialized ones.
				var copy = c.Copy();
				copy.gameObject = g;
				if (copy is MonoBehaviour m) m.awoken = m.started = false;
				g.components.Add(copy);
				map[c] = copy;
			}
			foreach (var child in original.transform.children) Copy(child.gameObject, g.transform, map);
			return g;
		}
	}
}
