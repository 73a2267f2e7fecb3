using UnityEngine;

/// <summary>
/// Language ids and their keys ("ja", "en"), as used in folder names ("Common1_ja") and settings.
/// </summary>
public static class sysLanguage
{
	public const int NONE = -1;
	public const int JAPANESE = 0;
	public const int ENGLISH = 1;

	private static readonly string[] m_Keys = { "ja", "en" };

	/// <summary>
	/// The id of a system language, NONE for one the game has not.
	/// </summary>
	public static int GetId(SystemLanguage language)
	{
		switch(language)
		{
		case SystemLanguage.Japanese:	return JAPANESE;
		case SystemLanguage.English:	return ENGLISH;
		}
		return NONE;
	}

	/// <summary>
	/// The key of an id, empty for NONE or an unknown id.
	/// </summary>
	public static string GetKey(int id)
	{
		return (id >= 0 && id < m_Keys.Length) ? m_Keys[id] : string.Empty;
	}

	public static string GetKey(SystemLanguage language)
	{
		return GetKey(GetId(language));
	}

	/// <summary>
	/// The id whose key appears in text after an underscore ("_en", "Common1_ja"), else NONE.
	/// </summary>
	public static int FindKeyToId(string text)
	{
		for(int i = 0; i < m_Keys.Length; i++)
		{
			if(text != null && text.IndexOf("_" + m_Keys[i]) != -1)
			{
				return i;
			}
		}
		return NONE;
	}
}
