/*
 * Holds a JSON tree in memory. Each node has a Type tag plus either a bool, a float (with an
 * optional digit string for large integers), a string, or a string-keyed dictionary of children.
 * Arrays use the same dictionary, keyed "0", "1", ... from the count at insertion. Values come in
 * through the typed constructors, through Add for arrays and AddField or SetField for objects, or
 * from text via the string constructor, where Decode walks the characters recursively and passes
 * bare tokens to Parse. The GetField variants read values back with defaults, and Print calls
 * Encode to write JSON text.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class sysJson {
	private const string INFINITY = "\"INFINITY\"";

	private const string NEGINFINITY = "\"NEGINFINITY\"";

	private const string NaN = "\"NaN\"";

	/// <summary>
	/// Decode sets this on each nested object or array it creates under a node that is already a
	/// container. The root and nodes built by constructors, Add or AddField keep it null.
	/// </summary>
	public sysJson parent;

	/// <summary>
	/// Selects which value field is meaningful. The typed setters write only when the type already
	/// matches, so Add and AddField change the kind of a NULL node by assigning this directly.
	/// </summary>
	public Type type;

	/// <summary>
	/// Holds the children of objects and arrays; it is null for scalars. Array keys are dict.Count
	/// turned to text when each element is added, so the third element gets "2".
	/// </summary>
	public Dictionary<string, sysJson> dict;

	/// <summary>
	/// Holds the text of STRING nodes. On a FLOAT node a non-null value keeps the exact digits of
	/// an integer too large to trust to float; see isLong and l.
	/// </summary>
	private string s_value;

	private bool b_value;

	/// <summary>
	/// Every number, ints and longs included, is kept here as a float; the int and long getters
	/// cast it back.
	/// </summary>
	private float f_value;

	/// <summary>
	/// Parse and Decode trim these from both ends, and Decode's scan loop skips the same four
	/// characters.
	/// </summary>
	public static char[] TRIMSPACE = new char[4]
	{
		' ',
		'\r',
		'\n',
		'\t'
	};

	/// <summary>
	/// This is the nesting limit used by the Print overloads that take no maxDepth. Encode returns
	/// an empty string for any node deeper than the limit.
	/// </summary>
	public static int MAX_DEPTH = 1000;

	public int count => (dict != null) ? dict.Count : 0;

	public bool isNull => type == Type.NULL;

	public bool isBool => type == Type.BOOL;

	/// <summary>
	/// Ints are stored as FLOAT, so this is true for every number node.
	/// </summary>
	public bool isInt => type == Type.FLOAT;

	public bool isFloat => type == Type.FLOAT;

	/// <summary>
	/// Parse keeps digits for integers above 16777215 (2^24 - 1). The long constructor and the l
	/// setter always keep them.
	/// </summary>
	public bool isLong => type == Type.FLOAT && s_value != null;

	public bool isString => type == Type.STRING;

	public bool isContainer => isObject || isArray;

	public bool isObject => type == Type.OBJECT;

	public bool isArray => type == Type.ARRAY;

	/// <summary>
	/// The getter returns b_value whatever the type, so a non-bool node reads as false. The setter
	/// is ignored unless the node is BOOL.
	/// </summary>
	public bool b
	{
		get
		{
			return b_value;
		}
		set
		{
			if (isBool)
			{
				b_value = value;
			}
		}
	}

	/// <summary>
	/// The getter truncates toward zero, so 2.9 gives 2. The setter clears s_value, so the node
	/// stops counting as long.
	/// </summary>
	public int i
	{
		get
		{
			return (int)f_value;
		}
		set
		{
			if (isInt)
			{
				f_value = (float)value;
				s_value = null;
			}
		}
	}

	/// <summary>
	/// When digits are stored, the value is parsed from them, so 9007199254740993 comes back
	/// exactly even though f_value holds only a float near it. The setter writes only on a node
	/// that already counts as long.
	/// </summary>
	public long l
	{
		get
		{
			if (s_value == null)
			{
				return (long)f_value;
			}
			long.TryParse(s_value, out long result);
			return result;
		}
		set
		{
			if (isLong)
			{
				f_value = (float)value;
				s_value = value.ToString();
			}
		}
	}

	/// <summary>
	/// The setter clears s_value, so a node that held long digits becomes a plain float.
	/// </summary>
	public float f
	{
		get
		{
			return f_value;
		}
		set
		{
			if (isFloat)
			{
				f_value = value;
				s_value = null;
			}
		}
	}

	/// <summary>
	/// Returns s_value for any type, so a long FLOAT node yields its digit text.
	/// </summary>
	public string str
	{
		get
		{
			return s_value;
		}
		set
		{
			if (isString)
			{
				s_value = value;
			}
		}
	}

	/// <summary>
	/// The getter reads elements "0" and "1". A missing key throws inside the try, so a short array
	/// reads as Vector2.zero. Extra elements are ignored.
	/// </summary>
	public Vector2 vct2
	{
		get
		{
			if (isArray)
			{
				try
				{
					return new Vector2(dict["0"].f, dict["1"].f);
				}
				catch
				{
				}
			}
			return Vector2.zero;
		}
		set
		{
			// Existing element nodes are updated in place through their f setter, which skips
			// elements that are not FLOAT. Only a missing key throws and sends control to the
			// rebuild.
			if (isArray)
			{
				try
				{
					dict["0"].f = value.x;
					dict["1"].f = value.y;
				}
				catch
				{
					dict.Clear();
					dict["0"] = new sysJson(value.x);
					dict["1"] = new sysJson(value.y);
				}
			}
		}
	}

	public Vector3 vct3
	{
		get
		{
			if (isArray)
			{
				try
				{
					return new Vector3(dict["0"].f, dict["1"].f, dict["2"].f);
				}
				catch
				{
				}
			}
			return Vector2.zero;
		}
		set
		{
			if (isArray)
			{
				try
				{
					dict["0"].f = value.x;
					dict["1"].f = value.y;
					dict["2"].f = value.z;
				}
				catch
				{
					// A 2-element array written with a Vector3 sets "0" and "1", throws on "2",
					// then is cleared and rebuilt with all three elements.
					dict.Clear();
					dict["0"] = new sysJson(value.x);
					dict["1"] = new sysJson(value.y);
					dict["2"] = new sysJson(value.z);
				}
			}
		}
	}

	public Vector4 vct4
	{
		get
		{
			if (isArray)
			{
				try
				{
					return new Vector4(dict["0"].f, dict["1"].f, dict["2"].f, dict["3"].f);
				}
				catch
				{
				}
			}
			return Vector4.zero;
		}
		set
		{
			if (isArray)
			{
				try
				{
					dict["0"].f = value.x;
					dict["1"].f = value.y;
					dict["2"].f = value.z;
					dict["3"].f = value.w;
				}
				catch
				{
					dict.Clear();
					dict["0"] = new sysJson(value.x);
					dict["1"] = new sysJson(value.y);
					dict["2"] = new sysJson(value.z);
					dict["3"] = new sysJson(value.w);
				}
			}
		}
	}

	public Color color
	{
		get
		{
			// Checks the keys explicitly instead of catching, so an array with fewer than four
			// elements gives a colour with every channel zero.
			if (isArray && dict.ContainsKey("0") && dict.ContainsKey("1") && dict.ContainsKey("2") && dict.ContainsKey("3"))
			{
				return new Color(dict["0"].f, dict["1"].f, dict["2"].f, dict["3"].f);
			}
			return Vector4.zero;
		}
		set
		{
			if (isArray)
			{
				try
				{
					dict["0"].f = value.r;
					dict["1"].f = value.g;
					dict["2"].f = value.b;
					dict["3"].f = value.a;
				}
				catch
				{
					dict.Clear();
					dict["0"] = new sysJson(value.r);
					dict["1"] = new sysJson(value.g);
					dict["2"] = new sysJson(value.b);
					dict["3"] = new sysJson(value.a);
				}
			}
		}
	}

	/// <summary>
	/// Builds a one-level summary for logging, not JSON. Nested containers show as placeholders,
	/// strings appear unquoted, and a comma stays before the closing bracket. Use Print for real
	/// JSON.
	/// </summary>
	public string debugString
	{
		get
		{
			string text = string.Empty;
			if (isObject)
			{
				text += "{";
				foreach (KeyValuePair<string, sysJson> item in dict)
				{
					text = text + item.Key + ":";
					if (item.Value.isBool)
					{
						text += (item.Value.b ? "true" : "false");
					}
					else if (item.Value.isString)
					{
						text += item.Value.str;
					}
					else if (item.Value.isArray)
					{
						text += "array..";
					}
					else if (item.Value.isObject)
					{
						text += "objects..";
					}
					else
					{
						// Concatenating a float uses the current culture's formatting, unlike
						// Encode, which uses the invariant culture.
						text += item.Value.f_value;
					}
					text += ",";
				}
				text += "}";
			}
			else if (isArray)
			{
				text += "[";
				foreach (KeyValuePair<string, sysJson> item2 in dict)
				{
					if (item2.Value.isBool)
					{
						text += (item2.Value.b ? "true" : "false");
					}
					else if (item2.Value.isString)
					{
						text += item2.Value.str;
					}
					else if (item2.Value.isArray)
					{
						text += "array..";
					}
					else if (item2.Value.isObject)
					{
						text += "objects..";
					}
					else
					{
						text += item2.Value.f_value;
					}
					text += ",";
				}
				text += "]";
			}
			else if (isBool)
			{
				text += (b ? "true" : "false");
			}
			else if (isString)
			{
				text += str;
			}
			else if (isArray)
			{
				text += "array..";
			}
			else if (isObject)
			{
				text += "objects..";
			}
			else
			{
				text += f_value;
			}
			return text;
		}
	}

	/// <summary>
	/// The getter works on arrays too, through keys like "0", and returns null for a scalar or a
	/// missing key. The setter acts only on objects and stores a null value as given; Encode skips
	/// null children.
	/// </summary>
	public sysJson this[string key]
	{
		get
		{
			if (dict != null && dict.TryGetValue(key, out var value))
			{
				return value;
			}
			return null;
		}
		set
		{
			if (isObject)
			{
				dict[key] = value;
			}
		}
	}

	public sysJson()
	{
		type = Type.NULL;
	}

	/// <summary>
	/// Only OBJECT and ARRAY get a dictionary. A STRING made here has a null s_value until str is
	/// set.
	/// </summary>
	public sysJson(Type _type)
	{
		type = _type;
		if (type == Type.OBJECT || type == Type.ARRAY)
		{
			dict = new Dictionary<string, sysJson>();
		}
	}

	public sysJson(bool value)
	{
		// The type is assigned before the setter because every typed setter writes only when the
		// type already matches.
		type = Type.BOOL;
		b = value;
	}

	public sysJson(int value)
	{
		type = Type.FLOAT;
		i = value;
	}

	public sysJson(long value)
	{
		// Fields are written directly because the l setter needs isLong, which needs s_value
		// already set. Every node built from a long, even 5, therefore counts as long and encodes
		// through l.
		type = Type.FLOAT;
		f_value = value;
		s_value = value.ToString();
	}

	public sysJson(float value)
	{
		type = Type.FLOAT;
		f = value;
	}

	public sysJson(Vector2 value)
	{
		// The dictionary starts empty, so the vct2 setter's lookups throw and its rebuild branch
		// creates the element nodes.
		type = Type.ARRAY;
		dict = new Dictionary<string, sysJson>();
		vct2 = value;
	}

	public sysJson(Vector3 value)
	{
		type = Type.ARRAY;
		dict = new Dictionary<string, sysJson>();
		vct3 = value;
	}

	public sysJson(Vector4 value)
	{
		type = Type.ARRAY;
		dict = new Dictionary<string, sysJson>();
		vct4 = value;
	}

	public sysJson(Color value)
	{
		type = Type.ARRAY;
		dict = new Dictionary<string, sysJson>();
		color = value;
	}

	public sysJson(string text)
	{
		// Decode pre-increments the offset before reading, so -1 starts it at the first character.
		// Text that sets no type leaves the node NULL.
		Decode(-1, text);
	}

	public void Clear()
	{
		// Keeps the type and, for containers, the same dictionary object, so a cleared array can
		// be refilled with Add.
		if (isContainer)
		{
			dict.Clear();
		}
		b_value = false;
		f_value = 0f;
		s_value = null;
	}

	public sysJson First()
	{
		// LINQ First throws InvalidOperationException on an empty container. Scalars return null.
		if (isContainer)
		{
			return (from p in dict.Values
			select p).First();
		}
		return null;
	}

	public List<sysJson> ToList()
	{
		// Returns a new list, so changing the list leaves dict alone. The element nodes are
		// shared, not copied.
		if (isContainer)
		{
			return (from p in dict.Values
			select p).ToList();
		}
		return null;
	}

	public sysJson[] ToArray()
	{
		if (isContainer)
		{
			return (from p in dict.Values
			select p).ToArray();
		}
		return null;
	}

	public string[] ToKeyArray()
	{
		if (isContainer)
		{
			return (from p in dict.Keys
			select p).ToArray();
		}
		return null;
	}

	public Dictionary<string, sysJson>.Enumerator GetEnumerator()
	{
		// Lets foreach run over the key/value pairs of the node directly.
		if (isContainer)
		{
			return dict.GetEnumerator();
		}
		return default(Dictionary<string, sysJson>.Enumerator);
	}

	public void Add(bool value)
	{
		Add(new sysJson(value));
	}

	public void Add(int value)
	{
		Add(new sysJson(value));
	}

	public void Add(long value)
	{
		Add(new sysJson(value));
	}

	public void Add(float value)
	{
		Add(new sysJson(value));
	}

	public void Add(string value)
	{
		Add(sysJsonUtil.CreateString(value));
	}

	public void Add(Vector2 value)
	{
		Add(new sysJson(value));
	}

	public void Add(Vector3 value)
	{
		Add(new sysJson(value));
	}

	public void Add(Vector4 value)
	{
		Add(new sysJson(value));
	}

	public void Add(Color value)
	{
		Add(new sysJson(value));
	}

	public void Add(sysJson obj)
	{
		// A null obj is ignored. A NULL node turns into an empty array on its first Add. An object
		// or scalar only logs an error and stays unchanged.
		if (obj != null)
		{
			if (type == Type.NULL)
			{
				type = Type.ARRAY;
				dict = new Dictionary<string, sysJson>();
			}
			if (type == Type.ARRAY)
			{
				dict.Add(dict.Count.ToString(), obj);
			}
			else
			{
				Debug.LogError("配列ではない sysJson へ値を追加しようとしています");
			}
		}
	}

	public void AddField(string key, bool value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, int value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, long value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, float value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, string value)
	{
		AddField(key, sysJsonUtil.CreateString(value));
	}

	public void AddField(string key, Vector2 value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, Vector3 value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, Vector4 value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, Color value)
	{
		AddField(key, new sysJson(value));
	}

	public void AddField(string key, sysJson obj)
	{
		// A null obj is ignored, and a NULL node becomes an object. On a duplicate key,
		// Dictionary.Add throws ArgumentException, which is logged as a warning, and the existing
		// value stays.
		if (obj != null)
		{
			if (type == Type.NULL)
			{
				type = Type.OBJECT;
				dict = new Dictionary<string, sysJson>();
			}
			if (type == Type.OBJECT)
			{
				try
				{
					dict.Add(key, obj);
				}
				catch (System.Exception ex)
				{
					Debug.LogWarning(ex);
				}
			}
			else
			{
				Debug.LogError("オブジェクトではない sysJson へフィールドを追加しようとしています");
			}
		}
	}

	public void SetField(string key, bool value)
	{
		// An existing field is updated through its typed setter, which writes only if the field
		// already has the matching type; setting a bool on a string field leaves it unchanged. A
		// missing field is added through AddField.
		sysJson field = GetField(key);
		if (field != null)
		{
			field.b = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, int value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.i = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, long value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.l = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, float value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.f = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, string value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.str = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, Vector2 value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.vct2 = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, Vector3 value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.vct3 = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, Vector4 value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.vct4 = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, Color value)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			field.color = value;
		}
		else
		{
			AddField(key, value);
		}
	}

	public void SetField(string key, sysJson obj)
	{
		// Unlike the typed overloads, this does nothing unless the node is already an object, so a
		// NULL node is not converted. An existing key gets the whole node replaced, even with
		// null; a null for a missing key adds nothing, since AddField ignores null.
		if (isObject)
		{
			if (HasField(key))
			{
				dict[key] = obj;
			}
			else
			{
				AddField(key, obj);
			}
		}
	}

	public sysJson GetField(string key)
	{
		// Only objects are searched, so on an array this returns null even where the indexer would
		// find "0".
		if (isObject && dict.TryGetValue(key, out var value))
		{
			return value;
		}
		return null;
	}

	public void GetField(string name, ref bool value)
	{
		// The ref value is always overwritten. A missing key stores the default (false here), not
		// the caller's prior value.
		value = GetFieldBool(name);
	}

	public bool GetFieldBool(string key)
	{
		return GetFieldBool(key, false);
	}

	public bool GetFieldBool(string key, bool defaultValue)
	{
		// A field of another type is not converted. Its raw stored value is returned, such as
		// false for a string field.
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.b;
		}
		return defaultValue;
	}

	public void GetField(string name, ref int value)
	{
		value = GetFieldInt(name);
	}

	public int GetFieldInt(string key)
	{
		return GetFieldInt(key, 0);
	}

	public int GetFieldInt(string key, int defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.i;
		}
		return defaultValue;
	}

	public void GetField(string name, ref long value)
	{
		value = GetFieldLong(name);
	}

	public long GetFieldLong(string key)
	{
		return GetFieldLong(key, 0L);
	}

	public long GetFieldLong(string key, long defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.l;
		}
		return defaultValue;
	}

	public void GetField(string name, ref float value)
	{
		value = GetFieldFloat(name);
	}

	public float GetFieldFloat(string key)
	{
		return GetFieldFloat(key, 0f);
	}

	public float GetFieldFloat(string key, float defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.f;
		}
		return defaultValue;
	}

	public void GetField(string name, ref string value)
	{
		value = GetFieldString(name);
	}

	public string GetFieldString(string key)
	{
		// The empty default applies only to a missing key. A present non-string field returns str,
		// which is null unless it holds long digits.
		return GetFieldString(key, string.Empty);
	}

	public string GetFieldString(string key, string defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.str;
		}
		return defaultValue;
	}

	public void GetField(string name, ref Vector2 value)
	{
		value = GetFieldVector2(name);
	}

	public Vector2 GetFieldVector2(string key)
	{
		return GetFieldVector2(key, Vector2.zero);
	}

	public Vector2 GetFieldVector2(string key, Vector2 defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.vct2;
		}
		return defaultValue;
	}

	public void GetField(string name, ref Vector3 value)
	{
		value = GetFieldVector3(name);
	}

	public Vector3 GetFieldVector3(string key)
	{
		return GetFieldVector3(key, Vector3.zero);
	}

	public Vector3 GetFieldVector3(string key, Vector3 defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.vct3;
		}
		return defaultValue;
	}

	public void GetField(string name, ref Vector4 value)
	{
		value = GetFieldVector4(name);
	}

	public Vector4 GetFieldVector4(string key)
	{
		return GetFieldVector4(key, Vector3.zero);
	}

	public Vector4 GetFieldVector4(string key, Vector4 defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.vct4;
		}
		return defaultValue;
	}

	public void GetField(string name, ref Color value)
	{
		value = GetFieldColor(name);
	}

	public Color GetFieldColor(string key)
	{
		// A missing key gives white, but a present array with fewer than four elements gives zero
		// through the color getter.
		return GetFieldColor(key, Color.white);
	}

	public Color GetFieldColor(string key, Color defaultValue)
	{
		sysJson field = GetField(key);
		if (field != null)
		{
			return field.color;
		}
		return defaultValue;
	}

	public bool HasField(string key)
	{
		// Returns false for arrays and scalars, whatever keys they hold.
		if (isObject)
		{
			return dict.ContainsKey(key);
		}
		return false;
	}

	public void Merge(sysJson obj)
	{
		// obj must not be null. Objects take keys they lack and keep their own value on a clash,
		// logging a warning. Child nodes are shared, not copied.
		if (isObject && obj.isObject)
		{
			Dictionary<string, sysJson>.Enumerator enumerator = obj.dict.GetEnumerator();
			while (enumerator.MoveNext())
			{
				if (!dict.ContainsKey(enumerator.Current.Key))
				{
					dict.Add(enumerator.Current.Key, enumerator.Current.Value);
				}
				else
				{
					Debug.LogWarning("既に同名のキーを含んでいます > " + enumerator.Current.Key);
				}
			}
		}
		else if (isArray && obj.isArray)
		{
			Dictionary<string, sysJson>.Enumerator enumerator2 = obj.dict.GetEnumerator();
			while (enumerator2.MoveNext())
			{
				// Array elements are appended after the current count, so [a,b] merged with [c]
				// puts c under "2".
				dict.Add(dict.Count.ToString(), enumerator2.Current.Value);
			}
		}
		else
		{
			Debug.LogWarning("同一タイプ&コンテナの sysJson でなければマージできません");
		}
	}

	public string Print(bool autoIndent)
	{
		// Encoding starts at depth 0 and pre-increments, so the root is depth 1.
		return Encode(0, MAX_DEPTH, autoIndent);
	}

	public string Print()
	{
		return Encode(0, MAX_DEPTH, autoIndent: false);
	}

	public string Print(int maxDepth, bool autoIndent)
	{
		return Encode(0, maxDepth, autoIndent);
	}

	public string Print(int maxDepth)
	{
		return Encode(0, maxDepth, autoIndent: false);
	}

	private void Parse(string text)
	{
		text = text.Trim(TRIMSPACE);
		// The comparison ignores case, so "NULL" also counts. It is checked before bool and
		// numbers.
		if (string.Compare(text, "null", ignoreCase: true) == 0)
		{
			type = Type.NULL;
		}
		else if (bool.TryParse(text, out b_value))
		{
			// bool.TryParse ignores case, so "TRUE" is accepted.
			type = Type.BOOL;
		}
		else if (long.TryParse(text, out var result))
		{
			// Integers are tried as long before float, so "42" is not routed through float
			// parsing.
			type = Type.FLOAT;
			f_value = result;
			// 20000000 exceeds the limit, so its digits are kept and isLong becomes true; 100
			// keeps only f_value.
			if (result > 16777215)
			{
				s_value = text;
			}
		}
		else if (text == "\"INFINITY\"")
		{
			// These are the quoted words that Encode writes for the infinities.
			type = Type.FLOAT;
			f_value = float.PositiveInfinity;
		}
		else if (text == "\"NEGINFINITY\"")
		{
			type = Type.FLOAT;
			f_value = float.NegativeInfinity;
		}
		else if (str == "\"NaN\"")
		{
			type = Type.FLOAT;
			f_value = float.NaN;
		}
		else if (float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f_value))
		{
			// The invariant culture means "1.5" is read with a dot as the separator on any device
			// locale.
			type = Type.FLOAT;
		}
		else
		{
			// Unparseable text leaves the node NULL and logs a warning.
			type = Type.NULL;
			Debug.LogWarning("パースできませんでした > " + text);
		}
	}

	public string Encode(int depth, int maxDepth, bool autoIndent)
	{
		// Nodes past maxDepth become empty text. With maxDepth 1, the root {"a":{}} encodes as
		// {"a":}.
		if (++depth > maxDepth)
		{
			return string.Empty;
		}
		string text = string.Empty;
		switch (type)
		{
		case Type.OBJECT:
		{
			text = "{";
			// An empty object skips the newline and trimming and gives "{}".
			if (dict.Count > 0)
			{
				if (autoIndent)
				{
					text += "\n";
				}
				foreach (KeyValuePair<string, sysJson> item in dict)
				{
					sysJson value = item.Value;
					// A null child is left out together with its key.
					if (value == null)
					{
						continue;
					}
					if (autoIndent)
					{
						// Indentation is one tab per depth level, so children of the root get one
						// tab.
						for (int i = 0; i < depth; i++)
						{
							text += "\t";
						}
					}
					text = text + "\"" + item.Key + "\":" + value.Encode(depth, maxDepth, autoIndent) + ",";
					if (autoIndent)
					{
						text += "\n";
					}
				}
				// With autoIndent each entry ends in ",\n", so the newline is cut first, then the
				// comma after it.
				if (autoIndent)
				{
					text = text.Substring(0, text.Length - 1);
				}
				text = text.Substring(0, text.Length - 1);
				if (autoIndent && dict.Count > 0)
				{
					text += "\n";
					// The closing brace is indented one level less than the children.
					for (int j = 0; j < depth - 1; j++)
					{
						text += "\t";
					}
				}
			}
			text += "}";
			break;
		}
		case Type.ARRAY:
		{
			text = "[";
			if (dict.Count > 0)
			{
				// Arrays break lines only when their first element is a container. [1,2,3] stays
				// on one line with autoIndent, while an array of objects puts one per line.
				bool flag = dict.Values.First().isContainer;
				if (flag && autoIndent)
				{
					text += "\n";
				}
				foreach (KeyValuePair<string, sysJson> item2 in dict)
				{
					sysJson value2 = item2.Value;
					if (value2 == null)
					{
						continue;
					}
					if (flag && autoIndent)
					{
						for (int k = 0; k < depth; k++)
						{
							text += "\t";
						}
					}
					text = text + value2.Encode(depth, maxDepth, autoIndent) + ",";
					if (flag && autoIndent)
					{
						text += "\n";
					}
				}
				if (flag && autoIndent)
				{
					text = text.Substring(0, text.Length - 1);
				}
				text = text.Substring(0, text.Length - 1);
				if (autoIndent && dict.Count > 0 && flag)
				{
					text += "\n";
					for (int l = 0; l < depth - 1; l++)
					{
						text += "\t";
					}
				}
			}
			text += "]";
			break;
		}
		case Type.BOOL:
			if (b_value)
			{
				text = "true";
			}
			else
			{
				text = "false";
			}
			break;
		case Type.STRING:
			// The stored text is written between quotes with its quotes and backslashes escaped;
			// Decode reads them back.
			text = "\"" + s_value?.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			break;
		case Type.FLOAT:
			// Long nodes print their exact digits. Infinities and NaN become quoted words because
			// JSON has no literal for them. Other floats use the invariant culture.
			if (isLong)
			{
				text = l.ToString();
			}
			else if (float.IsPositiveInfinity(f_value))
			{
				text = "\"INFINITY\"";
			}
			else if (float.IsNegativeInfinity(f_value))
			{
				text = "\"NEGINFINITY\"";
			}
			else if (float.IsNaN(f_value))
			{
				text = "\"NaN\"";
			}
			else
			{
				text = f_value.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			break;
		case Type.NULL:
			text = "null";
			break;
		}
		depth--;
		return text;
	}

	public int Decode(int offset, string text)
	{
		if (text != null)
		{
			// Reads one value, or for a container all of its members, beginning after offset, and
			// returns the index where it stopped so the caller can go on from there. flag means
			// inside quotes, text2 is the last quoted text before a colon (a key or a string
			// value), num and num2 mark the first and last characters of the current token, and
			// flag2 means a colon was seen.
			bool flag = false;
			string text2 = null;
			int num = -1;
			int num2 = -1;
			bool flag2 = false;
			// Recursive calls trim the same already-trimmed text, which leaves it unchanged, so
			// offsets passed down stay valid.
			text = text.Trim(TRIMSPACE);
			char c = '"';
			while (++offset < text.Length)
			{
				char c2 = text[offset];
				// Whitespace is skipped even inside quotes, but string content is cut out by
				// position with Substring, so its spaces are kept.
				if (c2 == ' ' || c2 == '\r' || c2 == '\n' || c2 == '\t')
				{
					continue;
				}
				if (num == -1)
				{
					num = offset;
				}
				// Inside quotes a backslash escapes the next character, so an escaped quote does
				// not end the text.
				if (flag && c2 == '\\')
				{
					// The escaped character is skipped and marked as token content; Unescape later
					// removes the backslash.
					num2 = ++offset;
					continue;
				}
				// Before a colon, a closing quote saves the quoted text in text2. After a colon,
				// quotes only toggle flag, and the value is later cut out using num and num2.
				if (!flag2)
				{
					if (c2 == c)
					{
						if (flag)
						{
							// For "name" with num at the opening quote and offset at the closing
							// one, text2 becomes name.
							text2 = text.Substring(num + 1, offset - num - 1);
							flag = false;
							continue;
						}
						flag = true;
					}
					if (flag)
					{
						num2 = offset;
						continue;
					}
				}
				else
				{
					if (c2 == c)
					{
						if (flag)
						{
							flag = false;
							continue;
						}
						flag = true;
					}
					if (flag)
					{
						num2 = offset;
						continue;
					}
				}
				if (c2 == '{')
				{
					flag2 = false;
					sysJson sysJson2 = null;
					// A node that is already a container gets a child object added under key text2
					// or the next array index. A NULL node becomes the object itself.
					if (type != Type.NULL)
					{
						sysJson2 = new sysJson(Type.OBJECT);
						sysJson2.parent = this;
						try
						{
							if (type == Type.OBJECT)
							{
								dict.Add(text2, sysJson2);
							}
							else if (type == Type.ARRAY)
							{
								dict.Add(dict.Count.ToString(), sysJson2);
							}
						}
						catch
						{
							Debug.LogWarning("同名のキーフィールドが存在します > " + text2);
						}
					}
					else
					{
						type = Type.OBJECT;
						dict = new Dictionary<string, sysJson>();
						sysJson2 = this;
					}
					while (++offset < text.Length)
					{
						c2 = text[offset];
						if (c2 != ' ' && c2 != '\r' && c2 != '\n' && c2 != '\t')
						{
							// Starts from offset - 1 because Decode pre-increments. Each call
							// reads one member and returns at its delimiter; the loop's increment
							// steps past a comma.
							offset = sysJson2.Decode(offset - 1, text);
							if (offset >= text.Length || text[offset] == '}')
							{
								// Moves past the closing brace, so the caller resumes after this
								// object.
								offset++;
								break;
							}
						}
					}
					return offset;
				}
				if (c2 == '[')
				{
					flag2 = false;
					sysJson sysJson3 = null;
					if (type != Type.NULL)
					{
						sysJson3 = new sysJson(Type.ARRAY);
						sysJson3.parent = this;
						try
						{
							if (type == Type.OBJECT)
							{
								dict.Add(text2, sysJson3);
							}
							else if (type == Type.ARRAY)
							{
								dict.Add(dict.Count.ToString(), sysJson3);
							}
						}
						catch
						{
							Debug.LogWarning("同名のキーフィールドが存在します > " + text2);
						}
					}
					else
					{
						type = Type.ARRAY;
						dict = new Dictionary<string, sysJson>();
						sysJson3 = this;
					}
					while (++offset < text.Length)
					{
						c2 = text[offset];
						if (c2 != ' ' && c2 != '\r' && c2 != '\n' && c2 != '\t')
						{
							offset = sysJson3.Decode(offset - 1, text);
							if (offset >= text.Length || text[offset] == ']')
							{
								offset++;
								break;
							}
						}
					}
					return offset;
				}
				if (c2 == ':')
				{
					// Resets the token start so the value after the colon starts fresh, while
					// text2 keeps the key.
					num = -1;
					num2 = -1;
					flag2 = true;
					continue;
				}
				if (c2 == ',' || c2 == '}' || c2 == ']')
				{
					// No token precedes the delimiter, as in [] or {}, so nothing is added.
					if (num == offset)
					{
						return offset;
					}
					sysJson sysJson4 = new sysJson();
					if (!flag2)
					{
						// Without a colon this is an array element or a top-level value. A
						// completed quoted text becomes a string.
						if (text2 != null)
						{
							sysJson4.type = Type.STRING;
							sysJson4.s_value = Unescape(text2);
						}
						else if (text[num] != '"')
						{
							if (num2 == -1)
							{
								num2 = offset - 1;
							}
							// Takes the token from num through num2 inclusive, so in "12," with
							// num at 1 and num2 at 2 it gives "12".
							string text3 = text.Substring(num, num2 - num + 1);
							sysJson4.Parse(text3);
						}
						else
						{
							sysJson4.type = Type.STRING;
							// num2 rests on the last character before the closing quote, so for
							// "ab" at index 0, num2 is 2 and Substring(1, 2) gives ab.
							sysJson4.s_value = Unescape(text.Substring(num + 1, num2 - num));
						}
					}
					else if (text[num] != '"')
					{
						if (num2 == -1)
						{
							num2 = offset - 1;
						}
						string text4 = text.Substring(num, num2 - num + 1);
						sysJson4.Parse(text4);
					}
					else
					{
						sysJson4.type = Type.STRING;
						sysJson4.s_value = Unescape(text.Substring(num + 1, num2 - num));
					}
					// Scalars are added to this node, which is the container whose loop called
					// Decode. Object members are keyed by text2.
					if (type == Type.OBJECT)
					{
						dict.Add(text2, sysJson4);
					}
					else if (type == Type.ARRAY)
					{
						dict.Add(dict.Count.ToString(), sysJson4);
					}
					// Returns at the delimiter itself, so the calling loop can see whether it was
					// the closing bracket.
					return offset;
				}
				// Any other character extends the current token.
				num2 = offset;
			}
			return offset;
		}
		return offset;
	}

	/// <summary>
	/// Reads back the quotes and backslashes that Encode escapes in a string.
	/// </summary>
	private static string Unescape(string text)
	{
		return text.Replace("\\\"", "\"").Replace("\\\\", "\\");
	}

	public enum Type
	{
		NULL = 0,
		BOOL = 1,
		FLOAT = 2,
		STRING = 3,
		OBJECT = 4,
		ARRAY = 5
	}
}
