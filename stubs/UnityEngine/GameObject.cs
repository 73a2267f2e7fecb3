// Stand-in for Unity's engine: GameObject (components, tag, layer, active state, messages, Find).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_inScene;        // false for prefab templates (Resources / AssetBundle): no messages
		internal bool m_dontDestroy;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (inScene) EngineHost.Register(this);
		}

		public Transform transform => m_transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any string is accepted here, whereas Unity throws when the tag is not defined.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf => m_activeSelf;
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				return !m_destroyed;
			}
		}
		public Collider collider => GetComponent<Collider>();
		public Renderer renderer => GetComponent<Renderer>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool wasActive = activeInHierarchy;
			if (wasActive && !value) DeactivateHierarchy();
			m_activeSelf = value;
			if (!wasActive && activeInHierarchy) ActivateHierarchy();
		}

		// Called when this hierarchy becomes active (or is created active): Awake / OnEnable, parents first.
		internal void ActivateHierarchy()
		{
			if (!m_inScene || !activeInHierarchy) return;
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_destroyed) mb.OnBecameActive();
			foreach (Transform child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf) child.m_gameObject.ActivateHierarchy();
		}
		// Called before this hierarchy stops being active: OnDisable, stop coroutines.
		internal void DeactivateHierarchy()
		{
			if (!m_inScene) return;
			foreach (Transform child in m_transform.m_children.ToArray())
				if (child.m_gameObject.m_activeSelf) child.m_gameObject.DeactivateHierarchy();
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb) mb.OnBecameInactive();
		}

		// --- components ---
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			// Only the first type of each RequireComponent is added here, whereas Unity also adds
			// its second and third types.
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null && !rc.m_Type0.IsAbstract) AddComponent(rc.m_Type0);
			if (m_inScene && activeInHierarchy && c is MonoBehaviour mb) mb.OnBecameActive();
			return c;
		}

		public T GetComponent<T>() => m_transform.GetComponent<T>();
		public Component GetComponent(Type type) => m_transform.GetComponent(type);
		public T[] GetComponents<T>() => m_transform.GetComponents<T>();
		public T GetComponentInChildren<T>() => m_transform.GetComponentInChildren<T>();
		public T[] GetComponentsInChildren<T>() => m_transform.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => m_transform.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => m_transform.GetComponentInParent<T>();

		// --- messages ---
		public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && !mb.m_destroyed)
					received |= Messages.Call(mb, methodName, value, true);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// --- finding ---
		// By name, or by path "a/b/c" from a root ("/a/b" = from a root only). Active objects only.
		public static GameObject Find(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			if (name.Contains('/'))
			{
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject go in EngineHost.AllObjects())
				{
					if (go.name != parts[parts.Length - 1] || !go.activeInHierarchy) continue;
					Transform t = go.transform;
					int i = parts.Length - 1;
					while (i > 0 && t.m_parent != null && t.m_parent.name == parts[i - 1]) { t = t.m_parent; i--; }
					if (i == 0 && (!name.StartsWith("/") || t.m_parent == null)) return go;
				}
				return null;
			}
			return EngineHost.AllObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
		}
		public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
		/// <summary>
		/// A tag that is not defined gives null in this stub, whereas Unity throws.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag) =>
			EngineHost.AllObjects().FirstOrDefault(go => go.tag == tag && go.activeInHierarchy);
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	// Finds and calls a MonoBehaviour's message method by name (any access level, base classes too).
	static class Messages
	{
		static readonly Dictionary<(Type, string, bool), MethodInfo> s_cache = new Dictionary<(Type, string, bool), MethodInfo>();
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// A method of that name with no parameter, or (withArg) one parameter.
		public static MethodInfo Find(Type type, string name, bool withArg = false)
		{
			if (s_cache.TryGetValue((type, name, withArg), out var m)) return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(Flags).Where(x => x.Name == name && x.GetParameters().Length <= (withArg ? 1 : 0))
					.OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
			return s_cache[(type, name, withArg)] = m;
		}

		// Returns whether a method was found. A method returning IEnumerator is started as a coroutine.
		// Exceptions are logged, as Unity does, and the caller goes on.
		public static bool Call(MonoBehaviour mb, string name, object value, bool withArg)
		{
			MethodInfo m = Find(mb.GetType(), name, withArg);
			if (m == null) return false;
			object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
			object ret;
			try { ret = m.Invoke(mb, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return true; }
			catch (ArgumentException e) { Debug.LogError(name + ": " + e.Message); return true; }
			if (ret is System.Collections.IEnumerator routine) mb.StartCoroutine(routine);
			return true;
		}
	}
}
