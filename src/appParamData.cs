/*
 * A base for parameter records that carry a string id, an optional index and a cached hash of the
 * id. Static GetData finds a record in an array either by id or by index. DecodeReflection fills
 * fields from a JSON object: each key becomes an m_-prefixed field name, and its string value is
 * parsed to that field's type.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

/// <summary>
/// デフォルトデータパラメータのベースクラス.
/// </summary>
public class appParamData
{
    private int m_IdHash = 0;
    private int m_Index = -1;
    private string m_Id = string.Empty;

    public appParamData(string key)
    {
        this.m_Index = -1;
        this.m_Id = key;
        // The cached hash lets GetData compare integers before strings; a null key throws here.
        this.m_IdHash = key.GetHashCode();
    }

    public appParamData(int index, string key)
    {
        this.m_Index = index;
        this.m_Id = key;
        this.m_IdHash = key.GetHashCode();
    }

    public int GetIndex()
    {
        return this.m_Index;
    }

    public string GetId()
    {
        return this.m_Id;
    }

    /// <summary>
    /// Hides object.GetHashCode rather than overriding it, so the cached hash is returned only
    /// through an appParamData-typed or constrained generic call, as in GetData.
    /// </summary>
    new public int GetHashCode()
    {
        return this.m_IdHash;
    }

    public static T GetData<T>(T[] list, string id) where T : appParamData
    {
        if (list != null)
        {
            // Matching hashes first skips most string comparisons, and the id check settles
            // collisions. The result is null when nothing matches or the list is null.
            int hashCode = id.GetHashCode();

            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].GetHashCode() == hashCode && list[i].GetId() == id)
                {
                    return list[i];
                }
            }
        }

        return null;
    }

    public static T GetData<T>(T[] list, int index) where T : appParamData
    {
        // A negative or out-of-range index returns null instead of throwing.
        if (list != null && index >= 0 && index < list.Length)
        {
            return list[index];
        }

        return null;
    }

    public void SetField(string key, string data)
    {
        // For example, key "price" becomes "Price" and looks up m_Price; an empty key throws here.
        key = char.ToUpper(key[0]) + key.Substring(1);

        // Only non-public instance fields are searched, and private fields declared on a base of
        // the runtime type are not returned; unknown keys are ignored.
        FieldInfo field = this.GetType().GetField("m_" + key, BindingFlags.NonPublic | BindingFlags.Instance);
        if (field == null)
        {
            return;
        }

        if (field.FieldType == typeof(int))
        {
            int value;
            // A value that fails to parse leaves the field unchanged.
            if (int.TryParse(data, out value)) field.SetValue(this, value);
        }
        else if (field.FieldType == typeof(long))
        {
            long value;
            if (long.TryParse(data, out value)) field.SetValue(this, value);
        }
        else if (field.FieldType == typeof(float))
        {
            float value;
            // The invariant culture is tried first, so "1.5" parses everywhere; the current
            // culture is the fallback, for example "1,5" where comma is the decimal mark.
            if (float.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || float.TryParse(data, out value)) field.SetValue(this, value);
        }
        else if (field.FieldType == typeof(double))
        {
            double value;
            if (double.TryParse(data, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || double.TryParse(data, out value)) field.SetValue(this, value);
        }
        else if (field.FieldType == typeof(string))
        {
            field.SetValue(this, data);
        }
        else if (field.FieldType == typeof(bool))
        {
            bool value;
            if (bool.TryParse(data, out value)) field.SetValue(this, value);
        }
    }

    public virtual bool Decode(LitJsonWrapper json)
    {
        // Null or empty JSON returns false.
        if (json == null || json.Count == 0) return false;

        return true;
    }

    protected bool DecodeReflection(LitJsonWrapper json)
    {
        // Each string pair from ToDictionary goes through SetField, so keys without a matching
        // field are skipped.
        if (json.Data == null) return false;

        Dictionary<string, string> list = json.ToDictionary();

        foreach (string key in list.Keys)
        {
            SetField(key, list[key]);
        }

        return true;
    }
}
