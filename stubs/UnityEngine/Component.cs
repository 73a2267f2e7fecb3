// Stand-in for Unity's engine: Component and Behaviour (access to the owning GameObject and its components).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Gives a component its owning GameObject and finds components on that object, on its children
	/// (depth first, this object first, skipping inactive objects unless asked) or on its parents.
	/// GetComponent and GetComponents pass over components marked destroyed. Behaviour's enabled
	/// setter notifies a MonoBehaviour only when the flag actually changes.
	/// </summary>
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject => m_gameObject;
		public Transform transform => m_gameObject?.transform;
		public override string name { get => m_gameObject?.name; set { if (m_gameObject != null) m_gameObject.name = value; } }
		public Collider collider => GetComponent<Collider>();
		public Rigidbody rigidbody => GetComponent<Rigidbody>();
		public Camera camera => GetComponent<Camera>();

		internal virtual void ResetEngineState(GameObject owner) { m_gameObject = owner; }

		static bool Alive(Component c) => !c.m_destroyed;

		public T GetComponent<T>()
		{
			foreach (Component c in m_gameObject.m_components)
				if (c is T t && Alive(c)) return t;
			return default;
		}
		public Component GetComponent(Type type) =>
			m_gameObject.m_components.FirstOrDefault(c => type.IsInstanceOfType(c) && Alive(c));
		public T[] GetComponents<T>() => m_gameObject.m_components.Where(Alive).OfType<T>().ToArray();

		// Depth first, this object first; inactive objects only when asked.
		internal IEnumerable<GameObject> Descendants(bool includeInactive)
		{
			var stack = new Stack<Transform>();
			stack.Push(transform);
			while (stack.Count > 0)
			{
				Transform t = stack.Pop();
				if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
				yield return t.m_gameObject;
				for (int i = t.m_children.Count - 1; i >= 0; i--) stack.Push(t.m_children[i]);
			}
		}
		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			foreach (GameObject go in Descendants(includeInactive))
			{
				T c = go.transform.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive) =>
			Descendants(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.m_parent)
			{
				if (!t.m_gameObject.activeInHierarchy) continue;
				T c = t.GetComponent<T>();
				if (c != null) return c;
			}
			return default;
		}

		public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);
	}

	public class Behaviour : Component
	{
		internal bool m_enabled = true;
		public virtual bool enabled
		{
			get => m_enabled;
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb) mb.OnEnabledChanged();
			}
		}
	}
}
