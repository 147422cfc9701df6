// Headless stand-in for the Unity engine API: the host loop (Host), MonoBehaviour, coroutines, Time, Application, Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class Host
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> toDestroy = new List<Object>();
		internal static readonly List<AsyncOperation> pending = new List<AsyncOperation>();
		internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Func<GameObject>> prefabs = new Dictionary<string, Func<GameObject>>();
		internal static readonly Dictionary<string, GameObject> prefabCache = new Dictionary<string, GameObject>();
		internal static readonly List<SceneData> loaded = new List<SceneData>();
		internal static SceneData active, ddol, building;
		internal static bool quiet, prefabMode, booted;
		internal static double now;

		public static void RegisterScene(string name, Action build) => scenes[name] = build;
		public static void RegisterPrefab(string path, Func<GameObject> build) => prefabs[path] = build;
		public static bool QuitRequested { get; internal set; }
		public static event Action<Component, string> TextChanged;
		internal static void RaiseText(Component c, string text) { if (!c.gameObject.prefab) TextChanged?.Invoke(c, text); }
		public static int RunningCoroutines => coroutines.Count;
		public static int PendingSceneOperations => pending.Count;
		public static void HoldKeys(IEnumerable<KeyCode> keys) => Input.next = new HashSet<KeyCode>(keys);
		public static void TypeText(string s) => Input.typed = s;
		public static KeyCode KeyCodeOf(string name) => Input.ToKeyCode(name);

		public static void Boot(string firstScene)
		{
			if (!booted) RunInit(true);
			LoadNow(firstScene, LoadSceneMode.Single);
			if (!booted) RunInit(false);
			booted = true;
		}

		static void RunInit(bool before)
		{
			try { Assembly.Load("Assembly-CSharp"); } catch { }
			foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(n => n.Name == "UnityEngine")))
			{
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
				foreach (var t in types.Where(t => !t.ContainsGenericParameters))
					foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() is RuntimeInitializeOnLoadMethodAttribute r && (r.loadType == RuntimeInitializeLoadType.BeforeSceneLoad) == before)
							try { m.Invoke(null, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			}
		}

		public static void Frame()
		{
			Time.frameCount++;
			now += 1.0 / 60;
			Time.time = (float)now;
			Input.NextFrame();
			var snap = behaviours.ToArray();
			foreach (var b in snap) if (!b.awoken) Wake(b);
			foreach (var b in snap) if (Ready(b) && !b.started) { b.started = true; Send(b, "Start"); }
			foreach (var b in snap) if (Ready(b) && b.started) Send(b, "Update");
			foreach (var c in coroutines.ToArray()) if (!c.done && c.Ready) c.Step();
			Animator.TickAll();
			foreach (var b in snap) if (Ready(b) && b.started) Send(b, "LateUpdate");
			for (int i = 0; i < 10 && toDestroy.Count > 0; i++)
			{
				var list = toDestroy.ToArray();
				toDestroy.Clear();
				foreach (var o in list) DestroyNow(o);
			}
			foreach (var op in pending.ToArray())
			{
				pending.Remove(op);
				op.run();
				op.isDone = true;
				foreach (var c in coroutines.ToArray()) if (!c.done && c.wait == op) c.Step();
			}
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		static bool Ready(MonoBehaviour b) => b.awoken && !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

		static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
		internal static void Send(MonoBehaviour b, string name)
		{
			var type = b.GetType();
			if (!methods.TryGetValue((type, name), out var m))
			{
				for (var t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[(type, name)] = m;
			}
			if (m == null) return;
			try { if (m.Invoke(b, null) is IEnumerator e && name == "Start") b.StartCoroutine(e); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
		}

		static void Wake(MonoBehaviour b)
		{
			if (quiet || b.destroyed || b.gameObject.prefab || !b.gameObject.activeInHierarchy) return;
			if (!b.awoken) { b.awoken = true; Send(b, "Awake"); }
			if (b.enabled && !b.onEnabled && !b.destroyed && b.gameObject.activeInHierarchy) { b.onEnabled = true; Send(b, "OnEnable"); }
		}

		internal static void Activate(GameObject go, MonoBehaviour only)
		{
			if (quiet || go.prefab) return;
			if (only != null) { Wake(only); return; }
			if (!go.activeInHierarchy) return;
			foreach (var c in go.comps.ToArray()) if (c is MonoBehaviour b) Wake(b);
			foreach (var ch in go.transform.m_Children.ToArray()) if (ch.gameObject.m_Active) Activate(ch.gameObject, null);
		}

		static void Deactivate(GameObject go)
		{
			foreach (var c in go.comps.ToArray()) if (c is MonoBehaviour b) Disable(b);
			foreach (var ch in go.transform.m_Children.ToArray()) if (ch.gameObject.m_Active) Deactivate(ch.gameObject);
		}

		static void Disable(MonoBehaviour b)
		{
			StopAll(b);
			if (b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
		}

		internal static void ActiveChanged(GameObject go, bool was)
		{
			bool on = go.activeInHierarchy;
			if (was == on || quiet || go.prefab) return;
			if (on) Activate(go, null); else Deactivate(go);
		}

		internal static void EnabledChanged(MonoBehaviour b)
		{
			if (quiet || b.gameObject.prefab || !b.awoken || b.destroyed || !b.gameObject.activeInHierarchy) return;
			if (b.enabled && !b.onEnabled) { b.onEnabled = true; Send(b, "OnEnable"); }
			else if (!b.enabled && b.onEnabled) { b.onEnabled = false; Send(b, "OnDisable"); }
		}

		internal static void StopAll(MonoBehaviour b)
		{
			foreach (var c in coroutines.ToArray()) if (c.owner == b) Stop(c);
		}

		internal static void Stop(Coroutine c) { c.done = true; coroutines.Remove(c); }

		internal static void Finish(Coroutine c)
		{
			Stop(c);
			foreach (var w in coroutines.ToArray()) if (!w.done && w.wait == c) w.Step();
		}

		internal static void DestroyNow(Object o)
		{
			if (o == null) return;
			if (o is GameObject go)
			{
				Kill(go, true);
				go.transform.m_Parent?.m_Children.Remove(go.transform);
				Kill(go, false);
			}
			else if (o is Component c && !(c is Transform))
			{
				if (c is MonoBehaviour b) { Disable(b); if (b.awoken) Send(b, "OnDestroy"); }
				c.gameObject.comps.Remove(c);
				c.destroyed = true;
			}
			else o.destroyed = true;
		}

		static void Kill(GameObject go, bool disable)
		{
			foreach (var c in go.comps.ToArray())
				if (c is MonoBehaviour b) { if (disable) Disable(b); else if (b.awoken) Send(b, "OnDestroy"); }
			foreach (var ch in go.transform.m_Children.ToArray()) Kill(ch.gameObject, disable);
			if (disable) return;
			foreach (var c in go.comps) { c.destroyed = true; if (c is MonoBehaviour b) StopAll(b); }
			go.destroyed = true;
		}

		internal static SceneData DdolScene => ddol ?? (ddol = new SceneData("DontDestroyOnLoad"));
		internal static SceneData ActiveOrDefault
		{
			get { if (active == null) loaded.Add(active = new SceneData("")); return active; }
		}

		internal static void LoadNow(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) foreach (var s in loaded.ToArray()) UnloadNow(s);
			var sd = new SceneData(name);
			loaded.Add(sd);
			var prev = building;
			bool wasQuiet = quiet;
			building = sd;
			quiet = true;
			try { scenes[name](); }
			finally { building = prev; quiet = wasQuiet; }
			if (mode == LoadSceneMode.Single || active == null) active = sd;
			foreach (var b in behaviours.ToArray()) if (b.gameObject.SceneData == sd) Wake(b);
		}

		internal static void UnloadNow(SceneData s)
		{
			s.loaded = false;
			loaded.Remove(s);
			foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.m_Parent == null && g.m_Scene == s) DestroyNow(g);
			if (active == s) active = loaded.FirstOrDefault();
		}

		public static void Reset()
		{
			quiet = prefabMode = false;
			building = null;
			foreach (var g in objects.ToArray()) if (!g.destroyed && g.transform.m_Parent == null) DestroyNow(g);
			objects.Clear(); behaviours.Clear(); coroutines.Clear(); toDestroy.Clear(); pending.Clear();
			scenes.Clear(); prefabs.Clear(); prefabCache.Clear(); Resources.cache.Clear(); loaded.Clear();
			active = ddol = null;
			now = 0; Time.time = 0; Time.frameCount = 0;
			Input.Reset();
			QuitRequested = booted = false;
			TextChanged = null;
			EventSystem.systems.Clear();
			Selectable.all.Clear();
			Screen.Reset();
			Animator.all.Clear();
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken, onEnabled, started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
				return null;
			}
			var c = new Coroutine { owner = this, root = routine };
			c.stack.Push(routine);
			Host.coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.owner == this) Host.Stop(routine); }
		public void StopCoroutine(IEnumerator routine)
		{
			foreach (var c in Host.coroutines.ToArray()) if (c.owner == this && c.root == routine) Host.Stop(c);
		}
		public void StopAllCoroutines() => Host.StopAll(this);
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal double until;
		internal int frame;
		internal bool done;

		internal bool Ready => wait switch
		{
			Coroutine c => c.done,
			AsyncOperation op => op.isDone,
			WaitForSeconds _ => Time.frameCount > frame && Host.now >= until - 1e-6,
			_ => Time.frameCount > frame,
		};

		internal void Step()
		{
			while (!done)
			{
				if (stack.Count == 0) { Host.Finish(this); return; }
				var top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); Host.Stop(this); return; }
				if (done) return;
				if (!more) { stack.Pop(); continue; }
				var y = wait = top.Current;
				frame = Time.frameCount;
				if (y is IEnumerator e2) { stack.Push(e2); continue; }
				if (y is Coroutine c && c.done || y is AsyncOperation op && op.isDone) continue;
				if (y is WaitForSeconds w) until = Host.now + w.seconds;
				return;
			}
		}
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current => null;
		public bool MoveNext() => keepWaiting;
		public virtual void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting => !predicate();
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Action run = () => { };
		public bool isDone { get; internal set; }
		internal static AsyncOperation Queue(AsyncOperation op, Action run)
		{
			op.run = run;
			Host.pending.Add(op);
			return op;
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime => 1f / 60;
		public static float unscaledTime => time;
		public static int frameCount { get; internal set; }
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				var p = Environment.GetEnvironmentVariable("FRIENDS_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "friends-dungeon");
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static void Quit() => Host.QuitRequested = true;
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
	}
}
