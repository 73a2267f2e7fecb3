// Stand-in for Unity's engine: UnityEngine.Object (names, instance ids, "fake null" for destroyed objects,
// Instantiate as a deep copy of a hierarchy, Destroy at the end of the frame, Find* over the live scene).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextId;
		int m_id = ++s_nextId;
		string m_name = "";
		internal bool m_destroyed;

		public virtual string name { get => m_name; set => m_name = value; }
		public int GetInstanceID() => m_id;
		public override string ToString() => name + " (" + GetType().Name + ")";
		public override int GetHashCode() => m_id;
		public override bool Equals(object o) => o is Object other ? this == other : o == null && IsNull(this);

		internal static bool IsNull(Object o) => o is null || o.m_destroyed;
		public static implicit operator bool(Object o) => !IsNull(o);
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) => !(a == b);

		// --- creation ---
		public static Object Instantiate(Object original) => Cloner.Clone(original, null, null);

		// --- destruction ---
		public static void Destroy(Object obj) => Destroy(obj, 0);
		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj)) return;
			EngineHost.QueueDestroy(obj, t);
		}
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}

		// --- finding (live, active objects in the scene) ---
		public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object[] FindObjectsOfType(Type type)
		{
			var res = new List<Object>();
			foreach (GameObject go in EngineHost.AllObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) res.Add(go);
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c)) res.Add(c);
			}
			return res.ToArray();
		}
		public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();

		internal object CloneShallow() => MemberwiseClone();
		internal void NewIdentity() { m_id = ++s_nextId; m_destroyed = false; }
	}

	// Deep copy of a GameObject hierarchy: new GameObjects/Transforms, components copied field by field
	// (MemberwiseClone); arrays, lists, dictionaries and [Serializable] classes in their fields are copied too,
	// references into the copied hierarchy are remapped to the copies, and delegates are left null.
	static class Cloner
	{
		public static Object Clone(Object original, Vector3? pos, Quaternion? rot)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
			if (srcRoot == null)
			{
				var copy = (Object)original.CloneShallow();
				copy.NewIdentity();
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyObjects(srcRoot, null, map);
			root.name = srcRoot.name + "(Clone)";
			foreach (var kv in map)
				if (kv.Value is Component c && !(c is Transform))
					RemapFields(c, c.GetType(), map, 0);
			if (pos.HasValue) root.transform.position = pos.Value;
			if (rot.HasValue) root.transform.rotation = rot.Value;
			EngineHost.Register(root);
			root.ActivateHierarchy();
			return (Object)map[original];
		}

		static GameObject CopyObjects(GameObject src, Transform parent, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name, false);
			go.tag = src.tag;
			go.layer = src.layer;
			go.m_activeSelf = src.m_activeSelf;
			map[src] = go;
			Transform st = src.transform, t = go.transform;
			map[st] = t;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			if (parent != null) t.SetParentRaw(parent);
			foreach (Component c in src.m_components)
			{
				if (c is Transform) continue;
				// MemberwiseClone carries over every instance field, private and non-serialized
				// ones included, and Remap copies dictionaries too. Unity's Instantiate instead
				// copies only what its serializer keeps, so fields it does not serialize,
				// dictionaries among them, do not reach the clone.
				var copy = (Component)c.CloneShallow();
				copy.NewIdentity();
				copy.ResetEngineState(go);
				go.m_components.Add(copy);
				map[c] = copy;
			}
			foreach (Transform child in st.m_children.ToArray())
				CopyObjects(child.gameObject, t, map);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();
		static FieldInfo[] FieldsOf(Type type)
		{
			if (s_fields.TryGetValue(type, out var fs)) return fs;
			var list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
			return s_fields[type] = list.ToArray();
		}

		static void RemapFields(object obj, Type type, Dictionary<object, object> map, int depth)
		{
			foreach (FieldInfo f in FieldsOf(type))
			{
				object v = f.GetValue(obj);
				if (v == null) continue;
				if (v is Delegate) { f.SetValue(obj, null); continue; }     // not serialized, so not copied
				object nv = Remap(v, map, depth);
				if (!ReferenceEquals(nv, v)) f.SetValue(obj, nv);
			}
		}

		static object Remap(object v, Dictionary<object, object> map, int depth)
		{
			if (v is Object)
				return map.TryGetValue(v, out var m) ? m : v;
			if (depth > 4 || v is string) return v;
			Type t = v.GetType();
			if (v is Array arr && arr.Rank == 1)
			{
				var copy = (Array)arr.Clone();
				if (t.GetElementType().IsValueType) return copy;
				for (int i = 0; i < copy.Length; i++)
				{
					object e = copy.GetValue(i);
					if (e != null) copy.SetValue(Remap(e, map, depth + 1), i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var src = (IList)v;
				var copy = (IList)Activator.CreateInstance(t, src.Count);
				foreach (object e in src) copy.Add(e == null ? null : Remap(e, map, depth + 1));
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				var src = (IDictionary)v;
				var copy = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in src) copy[Remap(e.Key, map, depth + 1)] = e.Value == null ? null : Remap(e.Value, map, depth + 1);
				return copy;
			}
			if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System")))
			{
				object copy = s_memberwise.Invoke(v, null);
				RemapFields(copy, t, map, depth + 1);
				return copy;
			}
			return v;
		}
		static readonly MethodInfo s_memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
	}
}
