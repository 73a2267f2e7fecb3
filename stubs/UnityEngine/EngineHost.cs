// Stand-in for Unity's engine: the player loop. EngineHost is the host API the start program (stubs/Player)
// and the tests use to run frames, load scenes, feed keys and reset; it also keeps the live scene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class EngineHost
	{
		/// <summary>
		/// Every frame here is exactly this long, whereas Unity's frame time follows real time.
		/// </summary>
		public const float FrameSeconds = 1f / 30f;

		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<(Object obj, float time)> s_destroyQueue = new List<(Object, float)>();
		static readonly HashSet<KeyCode> s_pressed = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_pressedThisFrame = new HashSet<KeyCode>();
		static string s_pendingLevel;
		static AsyncOperation s_pendingLevelOp;
		static float s_fixedAccum;
		internal static bool s_inFixed;

		/// <summary>Folder Resources.Load reads from.</summary>
		public static string ResourcesPath { get; set; } = "data/Resources";
		/// <summary>Application.persistentDataPath (PlayerPrefs are stored there too).</summary>
		public static string PersistentDataPath { get; set; } = Path.GetFullPath("save");
		/// <summary>Builds the named scene's objects; called by Application.LoadLevel(Async).</summary>
		public static Action<string> SceneLoader { get; set; }
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>The active scene's root GameObjects.</summary>
		public static GameObject[] Roots => AllObjects().Where(go => go.transform.parent == null).ToArray();

		/// <summary>Input.GetKeyDown / GetKey answer true for this key during the next frame.</summary>
		public static void PressKey(KeyCode key) => s_pressed.Add(key);

		/// <summary>The app goes to the background (true) or comes back (false): OnApplicationFocus / OnApplicationPause to every active behaviour.</summary>
		public static void SendApplicationPause(bool paused)
		{
			if (paused) { Broadcast("OnApplicationFocus", false); Broadcast("OnApplicationPause", true); }
			else { Broadcast("OnApplicationPause", false); Broadcast("OnApplicationFocus", true); }
		}

		/// <summary>Runs frames for the given simulated seconds.</summary>
		public static void Run(float seconds)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / FrameSeconds));
			for (int i = 0; i < frames && !QuitRequested; i++) Step();
		}

		/// <summary>Runs one frame: Start, FixedUpdate and the physics step, Update, coroutines, LateUpdate, then destroys and a requested level load.</summary>
		public static void Step()
		{
			WWW.WaitPending((int)(FrameSeconds * 1000));
			Time.Advance(FrameSeconds);
			s_pressedThisFrame.Clear();
			s_pressedThisFrame.UnionWith(s_pressed);
			s_pressed.Clear();

			RunStarts();
			s_fixedAccum += Time.deltaTime;
			while (s_fixedAccum >= Time.FixedDelta)
			{
				s_fixedAccum -= Time.FixedDelta;
				s_inFixed = true;
				CallAll("FixedUpdate");
				Physics.Simulate(Time.FixedDelta);
				s_inFixed = false;
			}
			RunStarts();
			CallAll("Update");
			RunCoroutines();
			CallAll("LateUpdate");
			RunDestroys();
			LoadPendingLevel();
		}

		/// <summary>Destroys everything (also DontDestroyOnLoad objects), clears the PlayerPrefs cache, resets time and input.</summary>
		public static void Reset()
		{
			// objects made while others are destroyed (OnDisable / OnDestroy code) go too
			for (int pass = 0; pass < 10 && Roots.Length > 0; pass++)
				foreach (GameObject go in Roots) DestroyNow(go);
			s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_destroyQueue.Clear();
			s_pressed.Clear(); s_pressedThisFrame.Clear();
			s_pendingLevel = null; s_pendingLevelOp = null; s_fixedAccum = 0;
			QuitRequested = false;
			Application.s_loadedLevelName = "";
			PlayerPrefs.ClearCache();
			Resources.UnloadUnusedAssets();
			Time.Reset();
		}

		// ---------- internals ----------
		internal static IEnumerable<GameObject> AllObjects() => s_objects.Where(go => !go.m_destroyed).ToArray();
		internal static bool KeyPressed(KeyCode k) => s_pressedThisFrame.Contains(k);

		internal static void Register(GameObject go)
		{
			if (!go.m_inScene) { go.m_inScene = true; s_objects.Add(go); }
			foreach (Transform c in go.transform.m_children) Register(c.gameObject);
		}
		internal static void AddBehaviour(MonoBehaviour mb) => s_behaviours.Add(mb);
		internal static void AddCoroutine(Coroutine c) => s_coroutines.Add(c);
		internal static void StopCoroutines(Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_coroutines.Where(c => match(c)).ToArray()) c.m_done = true;
			s_coroutines.RemoveAll(c => c.m_done);
		}

		static bool Live(MonoBehaviour mb) => !mb.m_destroyed && mb.m_onEnabled;

		static void RunStarts()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				var pending = s_behaviours.Where(mb => Live(mb) && !mb.m_started).ToArray();
				if (pending.Length == 0) return;
				foreach (MonoBehaviour mb in pending)
				{
					if (!Live(mb) || mb.m_started) continue;
					mb.m_started = true;
					Messages.Call(mb, "Start", null, false);
				}
			}
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Live(mb) && mb.m_started && Messages.Find(mb.GetType(), message) != null)
					Messages.Call(mb, message, null, false);
		}

		static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
				if (Live(mb)) Messages.Call(mb, message, arg, true);
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (c.m_done) continue;
				if (Object.IsNull(c.m_owner)) { c.m_done = true; continue; }
				if (c.IsReady()) c.Resume();
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (obj is GameObject go && !go.m_inScene || obj is Component c && !c.gameObject.m_inScene)
			{
				DestroyNow(obj);
				return;
			}
			s_destroyQueue.Add((obj, Time.time + delay));
		}

		static void RunDestroys()
		{
			var due = s_destroyQueue.Where(d => d.time <= Time.time).ToArray();
			s_destroyQueue.RemoveAll(d => d.time <= Time.time);
			foreach (var d in due)
				if (!Object.IsNull(d.obj)) DestroyNow(d.obj);
		}

		internal static void DestroyNow(Object obj)
		{
			switch (obj)
			{
				case GameObject go:
					if (go.activeInHierarchy) go.DeactivateHierarchy();
					var all = go.transform.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
					foreach (GameObject g in all)
						foreach (Component comp in g.m_components.ToArray())
							DestroyComponent(comp);
					go.transform.SetParentRaw(null);
					foreach (GameObject g in all) g.m_destroyed = true;
					s_objects.RemoveAll(g => g.m_destroyed);
					break;
				case Transform _:
					Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
					break;
				case Component comp:
					DestroyComponent(comp);
					comp.gameObject.m_components.Remove(comp);
					break;
				default:
					obj.m_destroyed = true;
					break;
			}
		}

		static void DestroyComponent(Component comp)
		{
			if (comp.m_destroyed) return;
			if (comp is MonoBehaviour mb)
			{
				if (mb.m_onEnabled) { mb.m_onEnabled = false; Messages.Call(mb, "OnDisable", null, false); }
				mb.StopAllCoroutines();
				if (mb.m_awoken) Messages.Call(mb, "OnDestroy", null, false);
				s_behaviours.Remove(mb);
			}
			comp.m_destroyed = true;
		}

		internal static AsyncOperation RequestLevel(string name)
		{
			s_pendingLevel = name;
			return s_pendingLevelOp = new AsyncOperation();
		}

		static void LoadPendingLevel()
		{
			if (s_pendingLevel == null) return;
			string name = s_pendingLevel;
			AsyncOperation op = s_pendingLevelOp;
			s_pendingLevel = null; s_pendingLevelOp = null;
			foreach (GameObject go in Roots)
				if (!go.m_dontDestroy) DestroyNow(go);
			s_destroyQueue.RemoveAll(d => Object.IsNull(d.obj));
			Application.s_loadedLevelName = name;
			SceneLoader?.Invoke(name);
			// OnLevelWasLoaded always gets 0 here, whereas Unity passes the build index of the
			// loaded level.
			Broadcast("OnLevelWasLoaded", 0);
			if (op != null) op.m_isDone = true;
		}
	}
}
