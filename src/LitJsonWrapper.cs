/*
 * Wraps a LitJson JsonData tree with a Type tag so callers can build, query and serialize JSON
 * through typed getters and setters. The constructors parse or adopt Data and set the tag,
 * AddField and SetField write into Data, and Add stores array elements as object fields keyed "0",
 * "1", … that ToStringArray later walks to print a bracketed list. Key lookups go through
 * JsonDataContainsKey, which caches Data as an IDictionary and rebinds that cache only when
 * WasChanged is set, so every path that replaces Data must set the flag. A nested wrapper is
 * stored as JSON text, and GetField parses such text back into a wrapper.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class LitJsonWrapper
{
    public static string[] WHITESPACE = new string[] { " ", "\r", "\n", "\t", "\\" };
    public JsonData Data;
    public LitJsonWrapper parent;

    /// <summary>
    /// Runs once before the class is first used. It registers float and long conversions, so
    /// ToObject&lt;T&gt; and ToJson can handle members of those types.
    /// </summary>
    static LitJsonWrapper()
    {
        // float型用Exporter/Importer
        {
			// Float values are widened to double before writing, because the writer is given a
			// double.
			JsonMapper.RegisterExporter<float>((float obj, JsonWriter writer) => {
				writer.Write(Convert.ToDouble(obj));
			});

			// JSON numbers with a fraction are read as double, so this importer narrows them into
			// float members.
			JsonMapper.RegisterImporter<double, float>((double input) => {
				return Convert.ToSingle(input);
			});
		}

        // long型用Importer
        {
            // Small integer literals are read as int, so this importer widens them into long
            // members.
            JsonMapper.RegisterImporter<int, long>((int input) => {
                return Convert.ToInt64(input);
            });
        }
    }

    /// <summary>
    /// These flags read the type tag, not Data, so they can disagree with what Data actually holds.
    /// </summary>
    public bool isContainer { get { return type == Type.ARRAY || type == Type.OBJECT; } }
    public bool isNull { get { return type == Type.NULL; } }
    public bool isArray { get { return type == Type.ARRAY; } }
    public bool isObject { get { return type == Type.OBJECT; } }
    
    public int Count
    {
        get
        {
            if (Data == null)
            {
                // Returns -1 when there is no Data, which keeps it apart from an empty container
                // (0). Add relies on this and maps -1 to index 0.
                return -1;
            }
            return Data.Count;
        }
    }

    public static T ToObject<T>(string json)
    {
        return JsonMapper.ToObject<T>(json);
    }

    public static string ToJson(object obj)
    {
        return JsonMapper.ToJson(obj);
    }

    /// <summary>
    /// Reports false when Data is null or is not a JSON object. Add builds arrays as objects keyed
    /// "0", "1", …, so their elements are still found here, but an array parsed from text has no
    /// keys to find.
    /// </summary>
    private bool JsonDataContainsKey(string key)
    {
        bool tResult = false;

        if (Data == null)
        {
            return tResult;
        }

        if (Data.IsObject == false)
        {
            return tResult;
        }

        // Rebinds the cached dictionary to the current Data after Absorb, or after a new key was
        // added.
        if (WasChanged)
        {
            this.m_CheckDictionary = Data;
            WasChanged = false;
        }

        if (this.m_CheckDictionary == null)
        {
            return tResult;
        }

        if (this.m_CheckDictionary.Contains(key))
        {
            tResult = true;
        }

        return tResult;
    }


    /// <summary>
    /// Starts true so that the first lookup binds m_CheckDictionary to Data.
    /// </summary>
    private bool WasChanged = true;
    IDictionary m_CheckDictionary;

    /// <summary>
    /// Any parsed value that is not an array is tagged OBJECT, scalars included. If parsing fails,
    /// a warning is logged with the input text, Data stays null and the tag stays NULL.
    /// </summary>
    public LitJsonWrapper(string jsonText)
    {
        try
        {
            this.Data = JsonMapper.ToObject(jsonText);
            if (this.Data.IsArray)
            {
                this.type = Type.ARRAY;
            }
            else
            {
                this.type = Type.OBJECT;
            }
		}
		catch (JsonException e)
		{

			Debug.LogWarning("LitJson の文字列が不正です 文字列中のエスケープ文字の表記を確認してください" + e.Message + "\n" + jsonText);
            this.Data = null;

        }
    }


    /// <summary>
    /// jsonData must not be null, because IsArray is read at once. The node is adopted by
    /// reference, not copied.
    /// </summary>
    public LitJsonWrapper (JsonData jsonData)
        {
        this.Data = jsonData;
        if (Data.IsArray) 
            {
            type = Type.ARRAY;
            } 
        else
            {
            type = Type.OBJECT;
        }
    }

    public LitJsonWrapper ()
        {
    }

    /// <summary>
    /// Sets only the tag. Data stays null until the first AddField or Add creates it.
    /// </summary>
    public LitJsonWrapper (Type t)
    {
        type = t;
    }

    /// <summary>
    /// Rebuilds the copy from serialized text, so it shares no JsonData with the source. An array
    /// built with Add comes back as a parsed JSON array, not as the keyed object it was.
    /// </summary>
    public LitJsonWrapper Copy()
    {
        LitJsonWrapper tCpy = new LitJsonWrapper(this.ToString());

        return tCpy;
    }

    /// <summary>
    /// Takes the other wrapper's Data by reference, so later writes through either wrapper show in
    /// both. WasChanged forces the key cache to rebind.
    /// </summary>
    public void Absorb (LitJsonWrapper obj)
        {
        type = obj.type;
        Data = obj.Data;
        WasChanged = true;
    }

    public void Clear () 
        {
        type = Type.NULL;
        Data = null;
    }

    /// <summary>
    /// Stores the child's serialized text, not its node, so serializing the parent quotes it:
    /// adding {"a":1} under "x" yields {"x":"{\"a\":1}"}. GetField parses that text back into a
    /// wrapper.
    /// </summary>
    public void AddField (string key, LitJsonWrapper json) 
        {
        if (Data == null)
            {
            // A fresh JsonData becomes an object once the first string key is assigned.
            Data = new JsonData ();
            }
        // A new key marks the cache for a refresh. An existing key is overwritten in place.
        if (JsonDataContainsKey(key) == false)
            {
            WasChanged = true;
            }

        Data [key] = json.ToString ();
    }

    public void AddField (string key, string value) 
        {
        if (Data == null)
            {
            Data = new JsonData ();
            }
        
        if (JsonDataContainsKey(key) == false)
            {
            WasChanged = true;
            }
        Data [key] = value;
    }

    public void AddField (string key, bool value) 
        {
        if (Data == null)
            {
            Data = new JsonData ();
            }

        if (JsonDataContainsKey(key) == false)
            {
            WasChanged = true;
            }
        Data [key] = value;
    }

    public void AddField (string key, int value) 
        {
        if (Data == null)
            {
            Data = new JsonData ();
            }

        if (JsonDataContainsKey(key) == false)
            {
            WasChanged = true;
            }
        Data [key] = value;
    }

    public void AddField (string key, long value) 
        {
        if (Data == null)
            {
            Data = new JsonData ();
            }

        if (JsonDataContainsKey(key) == false)
            {
            WasChanged = true;
            }
        Data [key] = value;
    }

    /// <summary>
    /// The float is widened to double on assignment, so GetFieldFloat and GetFieldDouble can both
    /// read it back.
    /// </summary>
    public void AddField (string key, float value) 
        {
        if (Data == null)
            {
            Data = new JsonData ();
            }

        if (JsonDataContainsKey(key) == false)
            {
            WasChanged = true;
            }
        Data [key] = value;
    }

    public void AddField (string key, double value) 
        {
        if (Data == null)
            {
            Data = new JsonData ();
            }

        if (JsonDataContainsKey(key) == false)
            {
            WasChanged = true;
            }
        Data [key] = value;
    }

    /// <summary>
    /// Never returns null. When the key is missing or there is no Data, the result is an empty
    /// NULL-tagged wrapper.
    /// </summary>
    public LitJsonWrapper GetField (string key)
    {
        if (Data == null)
        {
            return new LitJsonWrapper();
        }
        
        if (JsonDataContainsKey(key))
		{
            // A string value containing "[" or "{" is treated as JSON text, the form that
            // AddField(string, LitJsonWrapper) stores. If parsing fails, the parse warning is
            // logged and the raw node is wrapped instead.
            if (GetFieldString(key).IndexOf("[") >= 0 || GetFieldString(key).IndexOf("{") >= 0)
            {
                LitJsonWrapper jd = new LitJsonWrapper(GetFieldString(key));
                if (jd.Data == null)
                {
                    jd = new LitJsonWrapper(Data[key]);
                }
                
                // Any value that is not an array, including a scalar string, is tagged OBJECT.
                if (jd.Data.IsArray)
                {
                    jd.type = Type.ARRAY;
                }
                else
                {
                    jd.type = Type.OBJECT;
                }
                return jd;
            }
            else
            {
                LitJsonWrapper tData = new LitJsonWrapper(Data[key]);

                if (tData.Data.IsArray)
                {
                    tData.type = Type.ARRAY;
                }
                else
                {
                    tData.type = Type.OBJECT;
                }
                return tData;
            }
		}

        return new LitJsonWrapper();
    }

    /// <summary>
    /// 要素を取得する
    /// </summary>
	public LitJsonWrapper GetArrayItem(int index)
    {
        // Unlike GetField, this returns null when there is no Data or when the wrapper is not
        // tagged ARRAY.
        if (Data == null)
        {
            return null;
        }
        if (type != Type.ARRAY)
        {
            return null;
        }

		var item = Data[index];
		var ret = new LitJsonWrapper(item);
		if (item.IsArray)
		{
			ret.type = Type.ARRAY;
		}
		else
		{
			ret.type = Type.OBJECT;
		}
		return ret;
    }

    /// <summary>
    /// A missing key returns null here, while the typed getters below return a default value.
    /// </summary>
    public string GetFieldString(string key)
    {
        if (Data == null)
        {
            return null;
        }

        if (JsonDataContainsKey(key))
        {
			// Check if string value
			if (Data[key].IsString)
			{
				// Simply return
				return (string)Data[key];
			}
			else
			{
				// Not string; get JsonData string representation instead
				LitJsonWrapper jsonData = new LitJsonWrapper(Data[key]);
				return jsonData.Data.ToString();					
			}
        }

        return null;
    }

    public bool GetFieldBool(string key)
    {
        // Only a node held as a boolean is returned. Missing keys and other kinds both give false,
        // so the two cases can't be told apart.
        if (JsonDataContainsKey(key) && Data[key].IsBoolean)
        {
            return (bool)Data[key];
        }

        return false;
    }

    public int GetFieldInt(string key)
    {
        // Only an int-held node is returned. A number too large for int, or one with a fraction,
        // yields 0.
        if (JsonDataContainsKey(key) && Data[key].IsInt)
        {
            return (int)Data[key];
        }

        return 0;
    }

    /// <summary>
    /// Accepts a long, an int, or a string of decimal digits. "12345678901" gives 12345678901,
    /// "12x" gives 0, and a double gives 0.
    /// </summary>
    public long GetFieldLong(string key)
    {
        if (JsonDataContainsKey(key))
        {
            if (Data[key].IsLong == false)
            {
                if (Data[key].IsInt == true)
                {
                    int tInt = (int)Data[key];

                    return tInt;
                }
                else if (Data[key].IsString == true)
                {
                    long tLong;
                    if (long.TryParse(((string)Data[key]), out tLong))
                    {
                        return tLong;
                    }
                }
            }
            else
            {
                return (long)Data[key];
            }
        }


        return 0;
    }


    /// <summary>
    /// Converts int, long or double nodes. A long such as 16777217 comes back as 16777216f because
    /// of float precision. Strings give 0.
    /// </summary>
    public float GetFieldFloat(string key)
    {
        if (JsonDataContainsKey(key))
        {
            
            if (Data[key].IsInt == true)
            {
                int tInt = (int)Data[key];
                return tInt;
            }
            else if (Data[key].IsLong == true)
            {
                long tLong = (long)Data[key];
                return tLong;
            }
            else if (Data[key].IsDouble == true)
            {
                var retVal = (double)Data[key];

                return (float)retVal;
            }
        }

        return 0f;
    }

    public double GetFieldDouble(string key)
    {
        // Only a double-held node is returned, so an integer literal such as 5 gives 0.
        if (JsonDataContainsKey(key) && Data[key].IsDouble)
        {
            return (double)Data[key];
        }
        
        return 0;
    }

    public void Add (bool val)
    {
        // A wrong tag only logs a warning, and the element is still written.
        if (type != Type.ARRAY)
        {
            Debug.LogWarning("TypeがARRAYでありません");
        }

        // The next key is the current count. An empty wrapper (Count -1) writes "0", then "1", and
        // so on.
        int index = Count>0 ? Count : 0;
        AddField (index.ToString(), val);
    }

    public void Add (float val)
    {
        if (type != Type.ARRAY)
        {
            Debug.LogWarning("TypeがARRAYでありません");
        }

        int index = Count>0 ? Count : 0;
        AddField (index.ToString(), val);
    }

    public void Add (int val)
    {
        if (type != Type.ARRAY)
        {
            Debug.LogWarning("TypeがARRAYでありません");
        }

        int index = Count>0 ? Count : 0;
        AddField (index.ToString(), val);
    }

    /// <summary>
    /// Once set by Add(string), ToStringArray quotes and escapes every element, including any
    /// non-strings added before or after.
    /// </summary>
    private bool IsStrArray = false;
    public void Add (string str)
    {
        if (type != Type.ARRAY)
        {
            Debug.LogWarning("TypeがARRAYでありません");
        }

        int index = Count>0 ? Count : 0;
        IsStrArray = true;
        AddField (index.ToString(), str);
    }

    public void Add (LitJsonWrapper obj)
        {
        if (type != Type.ARRAY)
        {
            Debug.LogWarning("TypeがARRAYでありません");
        }

        int index = Count>0 ? Count : 0;
        AddField (index.ToString(), obj);
    }


    /// <summary>
    /// Passes the ToStringArray text directly. For an ARRAY-tagged wrapper this is the same text
    /// that the other overloads store through ToString.
    /// </summary>
    public void AddFieldArray (string name, bool[] val)
    {
        LitJsonWrapper arrayJson = new LitJsonWrapper (LitJsonWrapper.Type.ARRAY);
        for (int i = 0; i < val.Length; i++)
        {
            arrayJson.Add(val[i]);
        }
        AddField (name, arrayJson.ToStringArray());
    }

    /// <summary>
    /// Stores the array as text, so {1,2,3} gives the field the string "[1,2,3]". An empty array
    /// leaves Data null, so ToString stores "null".
    /// </summary>
    public void AddFieldArray (string name, int[] val)
    {
        LitJsonWrapper arrayJson = new LitJsonWrapper (LitJsonWrapper.Type.ARRAY);
        for (int i = 0; i < val.Length; i++)
        {
            arrayJson.Add(val[i]);
        }
        AddField (name, arrayJson);
    }

    public void AddFieldArray (string name, float[] val)
    {
        LitJsonWrapper arrayJson = new LitJsonWrapper(LitJsonWrapper.Type.ARRAY);
        for (int i = 0; i < val.Length; i++)
        {
            arrayJson.Add(val[i]);
        }
        AddField(name, arrayJson);
    }

    public void AddFieldArray (string name, string[] val)
    {
        LitJsonWrapper arrayJson = new LitJsonWrapper(LitJsonWrapper.Type.ARRAY);
        for (int i = 0; i < val.Length; i++)
        {
            arrayJson.Add(val[i]);
        }
        AddField(name, arrayJson);
    }



    /// <summary>
    /// The SetField overloads forward to AddField, so they add or overwrite with the same rules.
    /// </summary>
    public void SetField (string name, bool val) 
        {
        AddField (name, val);
    }
    
    public void SetField (string name, float val) 
        {
        AddField (name, val);
    }
    
    public void SetField(string name, int val) 
    {
        AddField (name, val);
    }
    
    public void SetField (string name, string val) 
        {
        AddField (name, val);
    }
    public void SetField (string name, LitJsonWrapper obj) 
    {
        AddField (name, obj);
    }
    
    public void RemoveField (string name) 
    {
        if (Data == null)
            {
                return;
            } 
		// Arrays are left unchanged. Only object keys can be removed, through the IDictionary view
		// of Data.
		if (type == Type.ARRAY)
		{
            return;
		}
		else
		{
			IDictionary dic = Data as IDictionary;
	        if (dic == null)
	        {
	            return;
	        }
	        dic.Remove(name);
	        Data = dic as JsonData;
    	}
    }
    
    public void GetField (string name, ref bool field) 
        {
        GetField (name, ref field, null);
    }
    
    /// <summary>
    /// Writes field only when the tag is OBJECT and the key exists. Otherwise field keeps the
    /// caller's value and fail, if given, receives the name. A key whose value has another kind
    /// still overwrites field with the getter's default.
    /// </summary>
    public void GetField (string name, ref bool field, FieldNotFound fail) 
    {
        if ((type == Type.OBJECT) && (HasField(name)))
        {
            field = GetFieldBool(name);
        }
        else if (fail != null)
            {
            fail(name);
        }
    }
    
    public void GetField (string name, ref float field) 
        {
        GetField (name, ref field, null);
    }
    
    public void GetField (string name, ref float field, FieldNotFound fail) 
        {
        if ((type == Type.OBJECT) && (HasField(name))) 
            {
            field = GetFieldFloat(name);
        }
        else if (fail != null)
            {
            fail(name);
        }
    }


    /// <summary>
    /// Reads through the ref string overload, so the field must hold a JSON string. A missing or
    /// empty string gives 0, and non-numeric text makes long.Parse throw.
    /// </summary>
    public long GetFieldLongFromString(string name) 
    {
        string buf = string.Empty;  

        GetField(name, ref buf);

        if ((buf == null) || (buf == string.Empty))
        {
            return 0;
        }

        return long.Parse(buf);
    }

    public void GetField(string name, ref long field)
    {
        GetField(name, ref field, null);
    }

    public void GetField(string name, ref long field, FieldNotFound fail)
    {
        if ((type == Type.OBJECT) && (HasField(name)))
        {
            field = GetFieldLong(name);
        }
        else if (fail != null)
        {
            fail(name);
        }
    }

    /// <summary>
    /// Parses as int before widening, so "3000000000" throws an OverflowException even though the
    /// return type is long.
    /// </summary>
    public long GetFieldIntFromString(string name)
    {
        string buf = string.Empty;

        GetField(name, ref buf);

        if ((buf == null) || (buf == string.Empty))
        {
            return 0;
        }

        return int.Parse(buf);
    }

    public void GetField(string name, ref int field)
    {
        GetField(name, ref field, null);
    }

    public void GetField(string name, ref int field, FieldNotFound fail)
    {
        if ((type == Type.OBJECT) && (HasField(name)))
        {
            field = GetFieldInt(name);
        }
        else if (fail != null)
        {
            fail(name);
        }
    }
    
    public uint GetFieldUInt(string name)
    {
        uint field = 0;
        GetField(name, ref field);

        return field;
    }
    
    public void GetField(string name, ref uint field)
    {
        GetField(name, ref field, null);
    }
    
    public void GetField(string name, ref uint field, FieldNotFound fail)
    {
        if ((type == Type.OBJECT) && (HasField(name)))
        {
            // The node must be held as long for this cast chain.
            field = (uint)((long)Data[name]);
        }
        else if (fail != null)
        {
            fail(name);
        }
    }
    
    public void GetField (string name, ref string field)
    {
        GetField (name, ref field, null);
    }
    
    public void GetField (string name, ref string field, FieldNotFound fail) 
        {
        if ((type == Type.OBJECT) && (HasField(name))) 
            {
            field = ((string)Data[name]);
        } 
        else if (fail != null)
            {
            fail (name);
        }
    }



    /// <summary>
    /// Deletes literal backslash-r pairs and turns literal backslash-n pairs into real newlines, so
    /// "a\r\nb" written out as text becomes "a", a newline, then "b". A missing key or non-OBJECT
    /// tag gives an empty string.
    /// </summary>
    public string GetFieldMessage(string name)
    {
        if ((type == Type.OBJECT) && (HasField(name)))
        {
            string buf = GetFieldString(name);

            buf = buf.Replace("\\r", string.Empty);
            buf = buf.Replace("\\n", "\n");
            
            return buf;
        }
        else
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Stops at the first missing name. An empty names array returns true.
    /// </summary>
    public bool HasFields (string[] names) 
        {
        foreach (string t_str in names)
        {
            if (JsonDataContainsKey(t_str) == false)
            {
                return false;
            }
        }
        return true;
    }
    
    public bool HasField (string name) 
        {
        return JsonDataContainsKey (name);
    }



    /// <summary>
    /// Does not check the tag. It returns null when there is no Data or when index is at or beyond
    /// Count.
    /// </summary>
    public LitJsonWrapper this[int index]
    {
        get
        {
            if (Data == null)
            {
                return null;
            }
            if (Data.Count > index)
            {
                return new LitJsonWrapper(Data[index]);
            }

            return null;
        }
    }

    /// <summary>
    /// The getter never returns null. The setter stores the value's serialized text, so value must
    /// be non-null.
    /// </summary>
    public LitJsonWrapper this[string index]
    {
        get
        {
            return GetField(index);
        }
        set
        {
            SetField(index, value);
        }
    }

    public override string ToString ()
    {
        if (Data == null)
        {
            return "null"; 
        }
        // Arrays are printed by ToStringArray from the keyed elements, not by Data.ToJson.
        if (type == Type.ARRAY)
        {

            return ToStringArray();
        }
        String json = Data.ToJson ();
        
        for (int i = 0; i < WHITESPACE.Length; i++) 
            {
            json.Replace(WHITESPACE[i], string.Empty);
        }
        return json;
    }

    /// <summary>
    /// pretty is ignored, so the output always matches ToString().
    /// </summary>
    public string ToString (bool pretty)
    {
        return ToString();
    }


    /// <summary>
    /// Builds the text by hand from keys "0" to Count-1. Add(1), Add(2) gives "[1,2]". It returns
    /// null when the wrapper is not tagged ARRAY or has no Data.
    /// </summary>
    public string ToStringArray ()
    {
        if (type != Type.ARRAY)
            {
                return null;
            }

        if (Data == null)
        {
            return null;
        }

        string str = "[";
        for (int i = 0; i < (this.Count); i++)
        {
            if (i != 0)
            {
                str += ",";
            }
            if (IsStrArray)
            {
                str += "\"";
            }
            // Non-string elements use their node text, so a nested wrapper's stored JSON appears
            // unquoted unless IsStrArray is set.
            string json = GetFieldString(i.ToString());
            if (IsStrArray && json != null)
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again. b"c becomes b\"c.
                json = json.Replace("\\", "\\\\").Replace("\"", "\\\"");
            }
            
            str += json;
            if (IsStrArray)
            {
                str += "\"";
            }
        }

        str += "]";

        return str;
    }

    /// <summary>
    /// Each value is rendered with JsonData.ToString, so nested objects and arrays become their
    /// ToString text rather than JSON.
    /// </summary>
    public Dictionary<string, string> ToDictionary ()
        {
        if (Data.IsObject) {
            var result = new Dictionary<string, string>();
            foreach(string e in Data.Keys) {
                JsonData val = Data[e];
                result.Add(e, val.ToString() + string.Empty);
            }
            return result;
        } else {
            Debug.LogWarning("Tried to turn non-Object JSONObject into a dictionary");
            return null;
        }
    }

    /// <summary>
    /// True for any non-null instance, even one with null Data, so if (w) does not test for
    /// content.
    /// </summary>
    public static implicit operator bool(LitJsonWrapper o) {
        return (o != null);
    }

    


    /// <summary>
    /// Only NULL, OBJECT and ARRAY are ever assigned here. Scalars read through GetField are tagged
    /// OBJECT.
    /// </summary>
    public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL };
    public Type type = Type.NULL;

    public delegate void AddJSONConents (LitJsonWrapper self);

    /// <summary>
    /// Callback that the ref GetField overloads invoke with the key name when a lookup does not
    /// succeed.
    /// </summary>
    public delegate void FieldNotFound (string name);
    public delegate void GetFieldResponse (LitJsonWrapper obj);
}
