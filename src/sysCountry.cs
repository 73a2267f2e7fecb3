/*
 * Maps country ids 0 to 5 to SystemLanguage values and to keys from sysLanguage. LANGUAGES is
 * indexed by the id constants, so its order must follow them.
 */
using UnityEngine;

public static class sysCountry
{
	public static readonly int        JAPAN = 0;
	public static readonly int UNITED_STATES = 1;
	public static readonly int       CANADA = 2;
	public static readonly int    AUSTRALIA = 3;
	public static readonly int  NEW_ZEALAND = 4;
	public static readonly int UNITED_KINGDOM = 5;

	// 言語リスト
	public static readonly SystemLanguage[] LANGUAGES =
	{ 
		SystemLanguage.Japanese, 
		SystemLanguage.English, 
		SystemLanguage.English, 
		SystemLanguage.English, 
		SystemLanguage.English,
		SystemLanguage.English,
	};


	//-------- 言語リストから、国の番号を取得
	public static int GetId(SystemLanguage language)
	{
		switch(language)
		{
		case SystemLanguage.Japanese:  return JAPAN;
		// Every English language maps to UNITED_KINGDOM, so GetId(GetLanguage(1)) gives 5, not 1.
		case SystemLanguage.English:   return UNITED_KINGDOM;
		default: return JAPAN;
		}
		
	}

	//------- 国の番号に、言語を返す
	public static SystemLanguage GetLanguage(int id)
	{
		// An out-of-range id falls back to LANGUAGES[0].
		if((id >= 0) && (id < LANGUAGES.Length))  return LANGUAGES[id];
		return LANGUAGES[0];
	}


	//---------- 国の番号から、鍵を返す
	public static string GetKey(int id)
	{
		if((id >= 0) && (id < LANGUAGES.Length))
		{
			int nId = sysLanguage.GetId(LANGUAGES[id]);
			return sysLanguage.GetKey(nId);
		}

		// An out-of-range id uses sysLanguage id 0 directly, not the entry at LANGUAGES[0].
		return sysLanguage.GetKey(0);
	}

}
