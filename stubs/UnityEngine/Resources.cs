// Stand-in for Unity's engine: Resources, AssetBundle and the plain prefab form they both read.
//
// Resources.Load(path) reads EngineHost.ResourcesPath/<path> plus an extension tried in order:
//   .json  -> a prefab: a GameObject template that is not in the scene (no messages until Instantiate'd),
//             or the root component of that type when a Component type is asked for; when a TextAsset is
//             asked for (or the JSON is not an object), the file's text instead
//   .txt / .bytes -> TextAsset
//   .png / .jpg   -> a blank placeholder Texture2D (its size read from a PNG header)
// A missing file gives null. Loaded assets are cached until Resources.UnloadUnusedAssets.
//
// Prefab JSON (one object per GameObject):
//   {"name":"Panel_X","tag":"MainAnchor","layer":5,"active":true,"position":[0,0,0],"rotation":[0,0,0],"scale":[1,1,1],
//    "components":[{"type":"UILabel","text":"abc"},{"type":"BoxCollider"}],
//    "children":[ ...same form... ]}
// A component's "type" is a class name (simple or full) from any loaded assembly; every other key sets the
// public or private instance field or property of that name: strings, numbers, bools, enums by name,
// arrays / lists of those, Vector2/3/4 and Color from arrays, and references to a GameObject or Component
// inside the same prefab written "@relative/path/from/root" ("@" alone = the root; a Component reference
// takes the first component of the field's type on that object), and serialized plain classes as JSON
// objects of their fields (e.g. a UIButton's "onClick":[{"target":"@","methodName":"OnClickNext"}]).
//
// AssetBundle packed form: one UTF-8 JSON object, asset name -> entry:
//   {"Panel_A": {prefab JSON as above}, "readme": "some text", "icon_01": "texture"}
// Load(name, type): a GameObject from a prefab entry, a TextAsset from a string entry, a blank Texture2D
// for any entry when a Texture is asked for; a missing name gives null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static Object Load(string path, Type type)
		{
			type ??= typeof(Object);
			string key = path + "|" + type.FullName;
			if (s_cache.TryGetValue(key, out Object cached) && !Object.IsNull(cached)) return cached;
			Object asset = LoadFile(Path.Combine(EngineHost.ResourcesPath, path), type);
			if (asset != null)
			{
				asset.name = Path.GetFileName(path);
				s_cache[key] = asset;
			}
			return asset;
		}
		public static ResourceRequest LoadAsync(string path, Type type) => new ResourceRequest { asset = Load(path, type), m_isDone = true };
		public static AsyncOperation UnloadUnusedAssets()
		{
			s_cache.Clear();
			return new AsyncOperation { m_isDone = true };
		}

		static Object LoadFile(string basePath, Type type)
		{
			bool wantText = typeof(TextAsset).IsAssignableFrom(type);
			bool wantTexture = typeof(Texture).IsAssignableFrom(type);
			if (!wantTexture && File.Exists(basePath + ".json"))
			{
				byte[] bytes = File.ReadAllBytes(basePath + ".json");
				JsonElement root = JsonDocument.Parse(bytes).RootElement;
				if (wantText || root.ValueKind != JsonValueKind.Object)
					return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset { m_bytes = bytes } : null;
				GameObject prefab = Prefab.Build(root);
				if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
				return type.IsInstanceOfType(prefab) ? prefab : null;
			}
			foreach (string ext in new[] { ".txt", ".bytes" })
				if (!wantTexture && File.Exists(basePath + ext) && type.IsAssignableFrom(typeof(TextAsset)))
					return new TextAsset { m_bytes = File.ReadAllBytes(basePath + ext) };
			foreach (string ext in new[] { ".png", ".jpg" })
				if (File.Exists(basePath + ext) && type.IsAssignableFrom(typeof(Texture2D)))
					return Prefab.BlankTexture(File.ReadAllBytes(basePath + ext));
			return null;
		}

		// A component class by simple or full name from the loaded assemblies (and, failing that, the
		// assemblies they reference, e.g. Game and Plugins before any of their code has run).
		static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
		internal static Type FindType(string name)
		{
			if (s_types.TryGetValue(name, out Type t)) return t;
			t = Search(name);
			if (t == null)
			{
				foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
					foreach (AssemblyName r in a.GetReferencedAssemblies())
						try { Assembly.Load(r); } catch (Exception) { }
				t = Search(name);
			}
			if (t != null) s_types[name] = t;
			return t;
		}
		static Type Search(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a != typeof(Component).Assembly && !a.GetReferencedAssemblies().Any(r => r.Name == "UnityEngine")) continue;
				Type[] types;
				try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				Type t = types.FirstOrDefault(x => typeof(Component).IsAssignableFrom(x) && (x.FullName == name || x.Name == name));
				if (t != null) return t;
			}
			return null;
		}
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public class AssetBundle : Object
	{
		Dictionary<string, JsonElement> m_entries;
		readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();

		public static AssetBundle CreateFromMemoryImmediate(byte[] binary)
		{
			try
			{
				var doc = JsonDocument.Parse(binary);
				if (doc.RootElement.ValueKind != JsonValueKind.Object) return null;
				return new AssetBundle { m_entries = doc.RootElement.EnumerateObject().ToDictionary(p => p.Name, p => p.Value) };
			}
			catch (JsonException) { return null; }
		}
		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary) =>
			new AssetBundleCreateRequest { assetBundle = CreateFromMemoryImmediate(binary), m_isDone = true };

		public Object Load(string name, Type type)
		{
			if (m_destroyed || !m_entries.TryGetValue(name, out JsonElement e)) return null;
			string key = name + "|" + type.FullName;
			if (m_loaded.TryGetValue(key, out Object o)) return o;
			if (typeof(Texture).IsAssignableFrom(type)) o = Prefab.BlankTexture(null);
			else if (e.ValueKind == JsonValueKind.String && type.IsAssignableFrom(typeof(TextAsset)))
				o = new TextAsset { m_bytes = Encoding.UTF8.GetBytes(e.GetString()) };
			else if (e.ValueKind == JsonValueKind.Object) o = Prefab.Build(e);
			if (o == null || !type.IsInstanceOfType(o)) return null;
			o.name = name;
			return m_loaded[key] = o;
		}
		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects) foreach (Object o in m_loaded.Values) EngineHost.DestroyNow(o);
			m_loaded.Clear();
			m_destroyed = true;
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	// Builds GameObject templates from the plain prefab JSON.
	static class Prefab
	{
		public static Texture2D BlankTexture(byte[] file)
		{
			int w = 1, h = 1;
			if (file != null && file.Length >= 24 && file[1] == 'P' && file[2] == 'N' && file[3] == 'G')
			{
				w = (file[16] << 24) | (file[17] << 16) | (file[18] << 8) | file[19];
				h = (file[20] << 24) | (file[21] << 16) | (file[22] << 8) | file[23];
			}
			return new Texture2D(w, h, TextureFormat.RGBA32, false);
		}

		public static GameObject Build(JsonElement json)
		{
			var fields = new List<(Component comp, JsonElement json)>();
			GameObject root = BuildObject(json, null, fields);
			foreach (var (comp, cj) in fields)
				foreach (JsonProperty p in cj.EnumerateObject())
					if (p.Name != "type") SetMember(comp, p.Name, p.Value, root);
			return root;
		}

		static GameObject BuildObject(JsonElement j, Transform parent, List<(Component, JsonElement)> fields)
		{
			var go = new GameObject(Str(j, "name") ?? "GameObject", false);
			if (Str(j, "tag") is string tag) go.tag = tag;
			if (j.TryGetProperty("layer", out var layer)) go.layer = layer.GetInt32();
			if (j.TryGetProperty("active", out var active)) go.m_activeSelf = active.GetBoolean();
			Transform t = go.transform;
			if (parent != null) t.SetParentRaw(parent);
			if (j.TryGetProperty("position", out var pos)) t.m_localPosition = (Vector3)Convert(pos, typeof(Vector3), null);
			if (j.TryGetProperty("rotation", out var rot)) t.m_localRotation = Quaternion.Euler((Vector3)Convert(rot, typeof(Vector3), null));
			if (j.TryGetProperty("scale", out var scale)) t.m_localScale = (Vector3)Convert(scale, typeof(Vector3), null);
			if (j.TryGetProperty("components", out var comps))
				foreach (JsonElement cj in comps.EnumerateArray())
				{
					string typeName = Str(cj, "type");
					Type type = Resources.FindType(typeName);
					if (type == null) { Debug.LogError("Prefab: unknown component type " + typeName); continue; }
					// Transform is always there; one added already by a RequireComponent is used for this entry
					Component c = type == typeof(Transform) ? t
						: go.m_components.FirstOrDefault(x => x.GetType() == type && !fields.Any(f => f.Item1 == x)) ?? go.AddComponent(type);
					fields.Add((c, cj));
				}
			if (j.TryGetProperty("children", out var children))
				foreach (JsonElement cj in children.EnumerateArray()) BuildObject(cj, t, fields);
			return go;
		}

		static string Str(JsonElement j, string name) =>
			j.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;

		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		// A value that cannot be set is logged and skipped.
		static void SetMember(object c, string name, JsonElement value, GameObject root)
		{
			try
			{
				for (Type t = c.GetType(); t != null; t = t.BaseType)
				{
					FieldInfo f = t.GetField(name, Flags | BindingFlags.DeclaredOnly);
					if (f != null) { f.SetValue(c, Convert(value, f.FieldType, root)); return; }
					PropertyInfo p = t.GetProperty(name, Flags | BindingFlags.DeclaredOnly);
					if (p != null && p.CanWrite) { p.SetValue(c, Convert(value, p.PropertyType, root)); return; }
				}
				Debug.LogError("Prefab: " + c.GetType().Name + " has no field or property " + name);
			}
			catch (Exception e)
			{
				Debug.LogError("Prefab: cannot set " + c.GetType().Name + "." + name + ": " + (e.InnerException ?? e).Message);
			}
		}

		static object Convert(JsonElement v, Type type, GameObject root)
		{
			if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (type == typeof(bool)) return v.GetBoolean();
			if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt32());
			if (type.IsPrimitive || type == typeof(decimal)) return System.Convert.ChangeType(v.GetDouble(), type);
			if (type == typeof(Vector2) || type == typeof(Vector3) || type == typeof(Vector4) || type == typeof(Color))
			{
				float[] a = v.EnumerateArray().Select(e => e.GetSingle()).ToArray();
				float At(int i, float d) => i < a.Length ? a[i] : d;
				if (type == typeof(Vector2)) return new Vector2(At(0, 0), At(1, 0));
				if (type == typeof(Vector3)) return new Vector3(At(0, 0), At(1, 0), At(2, 0));
				if (type == typeof(Vector4)) return new Vector4(At(0, 0), At(1, 0), At(2, 0), At(3, 0));
				return new Color(At(0, 0), At(1, 0), At(2, 0), At(3, 1));
			}
			if (typeof(Object).IsAssignableFrom(type)) return Reference(v.GetString(), type, root);
			if (type.IsArray)
			{
				Type et = type.GetElementType();
				JsonElement[] items = v.EnumerateArray().ToArray();
				Array arr = Array.CreateInstance(et, items.Length);
				for (int i = 0; i < items.Length; i++) arr.SetValue(Convert(items[i], et, root), i);
				return arr;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				var list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement e in v.EnumerateArray()) list.Add(Convert(e, et, root));
				return list;
			}
			if (v.ValueKind == JsonValueKind.Object && type.IsClass)
			{
				// a serialized plain class (e.g. NGUI's EventDelegate): its fields from the JSON object; one with no
				// parameterless constructor is made without a constructor, as Unity's serializer does
				object o = type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
				foreach (JsonProperty p in v.EnumerateObject()) SetMember(o, p.Name, p.Value, root);
				return o;
			}
			throw new NotSupportedException("Prefab: cannot set a " + type.Name + " from JSON");
		}

		// "@a/b" -> the object at that path below the prefab root ("@" = the root).
		static Object Reference(string r, Type type, GameObject root)
		{
			if (r == null || !r.StartsWith("@")) throw new NotSupportedException("Prefab: a reference must start with @: " + r);
			Transform t = r.Length == 1 ? root.transform : root.transform.Find(r.Substring(1));
			if (t == null) { Debug.LogError("Prefab: no object at " + r); return null; }
			if (type == typeof(GameObject) || type == typeof(Object)) return t.gameObject;
			return t.GetComponent(type);
		}
	}
}
