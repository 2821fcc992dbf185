// Stand-in for Unity's engine: the player loop, driven by a host (example/ or a test), plus Time and Input.
//
// Host API (all static, main thread only):
//   EngineLoop.Step(float dt)                   one frame of dt seconds (unscaled): Time advances (deltaTime = dt * timeScale),
//                                              Start of new behaviours, Update, coroutines resume, destroys happen
//   EngineLoop.SetMouse(float x, float y, bool pressed)   mouse for the next frames (screen pixels, 720x1280, origin bottom-left);
//                                              GetMouseButtonDown/Up(0) are true in the frame where pressed changes
//   EngineLoop.PressKey(KeyCode key)            Input.GetKeyDown(key) is true in the next frame only
//   EngineLoop.SendApplicationPause(bool paused) OnApplicationPause(paused) to every behaviour of the scene
//   EngineLoop.Roots                            the live scene root GameObjects (a copy)
//   EngineLoop.PathOf(GameObject go)            "root/child/grandchild"
//   EngineLoop.Log, EngineLoop.ErrorLog         where Debug.Log/LogWarning and LogError/LogException go (null: nowhere)
//   EngineLoop.ErrorCount                       errors and exceptions logged so far (exceptions in callbacks are logged, as Unity does)
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static TextWriter Log = Console.Out;
		public static TextWriter ErrorLog = Console.Error;
		public static int ErrorCount;

		internal static readonly List<GameObject> s_Roots = new List<GameObject>();
		static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
		static readonly List<Object> s_PendingDestroy = new List<Object>();

		public static GameObject[] Roots { get { return s_Roots.ToArray(); } }

		public static string PathOf(GameObject go)
		{
			string path = go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent) path = t.name + "/" + path;
			return path;
		}

		public static void SetMouse(float x, float y, bool pressed)
		{
			Input.s_MousePosition = new Vector3(x, y, 0f);
			Input.s_NextPressed = pressed;
		}

		public static void PressKey(KeyCode key) { Input.s_NextKeys.Add(key); }

		public static void Step(float dt)
		{
			Time.frameCount++;
			Time.unscaledDeltaTime = dt;
			Time.deltaTime = dt * Time.timeScale;
			Time.s_Time += Time.deltaTime;
			Time.s_Unscaled += dt;
			Input.BeginFrame();

			Behaviour[] list = s_Behaviours.ToArray();
			foreach (Behaviour b in list) StartIfNeeded(b);
			foreach (Behaviour b in list)
			{
				if (!StartIfNeeded(b)) continue;
				Call(b, "Update");
			}
			Coroutine.ResumeAll();
			ProcessDestroys();
			Input.EndFrame();
			s_Behaviours.RemoveAll(b => b.m_Destroyed);
		}

		static bool StartIfNeeded(Behaviour b)
		{
			if (b.m_Destroyed || !b.m_OnEnableCalled) return false;
			if (!b.m_Started)
			{
				b.m_Started = true;
				object result = Call(b, "Start");
				if (result is System.Collections.IEnumerator e && b is MonoBehaviour mb && !mb.m_Destroyed) mb.StartCoroutine(e);
			}
			return !b.m_Destroyed && b.m_OnEnableCalled;
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (Behaviour b in s_Behaviours.ToArray())
			{
				if (b.m_Destroyed || !b.m_Awoken || !b.m_GameObject.IsLive) continue;
				MethodInfo m = FindMethod(b.GetType(), "OnApplicationPause", 1);
				if (m != null) Invoke(b, m, paused);
			}
		}

		// ---- lifecycle (internal) ----

		internal static void Register(Component c)
		{
			if (c is Behaviour b) s_Behaviours.Add(b);
		}

		// brings the callbacks of a GameObject and its children in line with their active state
		internal static void Refresh(GameObject go)
		{
			if (go.m_Asset || go.m_Destroyed) return;
			foreach (Component c in go.m_Components.ToArray())
				if (c is Behaviour b) Sync(b);
			foreach (Transform child in go.transform.m_Children.ToArray())
				Refresh(child.gameObject);
		}

		// Awake once active; OnEnable/OnDisable as (active and enabled) changes; deactivation stops coroutines
		internal static void Sync(Behaviour b)
		{
			if (b.m_Destroyed) return;
			GameObject go = b.m_GameObject;
			if (go.IsLive && !b.m_Awoken)
			{
				b.m_Awoken = true;
				Call(b, "Awake");
			}
			bool on = go.IsLive && b.m_Enabled && !b.m_Destroyed;
			if (on && !b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = true;
				Call(b, "OnEnable");
			}
			else if (!on && b.m_OnEnableCalled)
			{
				b.m_OnEnableCalled = false;
				Call(b, "OnDisable");
			}
			if (!go.IsLive && b is MonoBehaviour mb) mb.StopAllCoroutines();
		}

		internal static void ScheduleDestroy(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed || s_PendingDestroy.Contains(obj)) return;
			s_PendingDestroy.Add(obj);
		}

		static void ProcessDestroys()
		{
			while (s_PendingDestroy.Count > 0)
			{
				Object obj = s_PendingDestroy[0];
				s_PendingDestroy.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.m_Destroyed) return;
			GameObject go = obj as GameObject;
			if (go != null && go.m_Asset) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
			if (obj is Transform) { Debug.LogError("Destroying the transform component is not permitted."); return; }
			var comps = new List<Component>();
			var gos = new List<GameObject>();
			if (go != null) Collect(go, gos, comps);
			else if (obj is Component comp) comps.Add(comp);
			foreach (Component c in comps)
			{
				if (c is MonoBehaviour mb) mb.StopAllCoroutines();
				if (c is Behaviour b && b.m_OnEnableCalled) { b.m_OnEnableCalled = false; Call(b, "OnDisable"); }
			}
			if (go != null)
			{
				if (go.transform.m_Parent != null) go.transform.m_Parent.m_Children.Remove(go.transform);
				s_Roots.Remove(go);
				foreach (GameObject g in gos) g.m_Destroyed = true;
			}
			else if (obj is Component comp2) comp2.m_GameObject.m_Components.Remove(comp2);
			foreach (Component c in comps) c.m_Destroyed = true;
			obj.m_Destroyed = true;
		}

		static void Collect(GameObject go, List<GameObject> gos, List<Component> comps)
		{
			gos.Add(go);
			comps.AddRange(go.m_Components);
			foreach (Transform child in go.transform.m_Children) Collect(child.gameObject, gos, comps);
		}

		// ---- messages by reflection ----

		static readonly Dictionary<(Type, string, int), MethodInfo> s_Methods = new Dictionary<(Type, string, int), MethodInfo>();

		// a method of that name with argCount (0 or 1) parameters, else with the other count; any visibility, base classes too
		internal static MethodInfo FindMethod(Type type, string name, int argCount)
		{
			var key = (type, name, argCount);
			if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
			MethodInfo other = null;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					int n = m.GetParameters().Length;
					if (n == argCount) { found = m; break; }
					if (n <= 1 && other == null) other = m;
				}
			return s_Methods[key] = found ?? other;
		}

		internal static object Call(Behaviour b, string name)
		{
			MethodInfo m = FindMethod(b.GetType(), name, 0);
			return m == null || m.GetParameters().Length != 0 ? null : Invoke(b, m, null);
		}

		internal static object Invoke(object target, MethodInfo m, object arg)
		{
			try
			{
				if (m.GetParameters().Length == 0) return m.Invoke(target, null);
				Type p = m.GetParameters()[0].ParameterType;
				if (arg == null && p.IsValueType) arg = Activator.CreateInstance(p);
				return m.Invoke(target, new[] { arg });
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return null;
		}
	}

	public static class Time
	{
		internal static double s_Time, s_Unscaled;
		static float s_TimeScale = 1f;

		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get { return (float)s_Time; } }
		public static float unscaledTime { get { return (float)s_Unscaled; } }
		public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
		public static int frameCount { get; internal set; }
		public static float timeScale
		{
			get { return s_TimeScale; }
			set
			{
				if (value < 0f || value > 100f) Debug.LogError("Time.timeScale is out of range. Needs to be between 0 and 100.");
				else s_TimeScale = value;
			}
		}
	}

	public static class Input
	{
		internal static Vector3 s_MousePosition;
		internal static bool s_NextPressed;
		static bool s_Pressed, s_Down, s_Up;
		internal static readonly HashSet<KeyCode> s_NextKeys = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

		internal static void BeginFrame()
		{
			s_Down = s_NextPressed && !s_Pressed;
			s_Up = !s_NextPressed && s_Pressed;
			s_Pressed = s_NextPressed;
			s_Keys.UnionWith(s_NextKeys);
			s_NextKeys.Clear();
		}

		internal static void EndFrame()
		{
			s_Down = s_Up = false;
			s_Keys.Clear();
		}

		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static bool GetMouseButton(int button) { return button == 0 && s_Pressed; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_Down; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_Up; }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }

		// no touch screen here (Application.isEditor is true, the game reads the mouse)
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
	}

	public struct Touch
	{
		public Vector2 position;
		public TouchPhase phase;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { Escape = 27, F10 = 291, F11 = 292 }
}
