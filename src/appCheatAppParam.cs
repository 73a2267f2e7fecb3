/*
 * Builds a table of cheat app names from JSON and serves it to callers by platform. Decode fills
 * the table and clears the reload flag, while SetReload marks the table stale. Every lookup is
 * gated by isValid, so reads return null from SetReload until the next successful Decode.
 */
using UnityEngine;
using System.Collections.Generic;

// デバッグ起動チートアプリパラメータ
public static class appCheatAppParam
{
	//=========================================================================
	// 公開ゲッター関数
	//=========================================================================

	public static bool isValid{
		// True only when a table has been built and no reload is pending.
		get {
			if (m_IsReload == true) return false;
			if (m_CheatAppDataList != null) return true;
			return false;
		}
	}

	//=========================================================================
	// プログラム
	//=========================================================================
	public static void Initialize()
	{
	}

	// json文字列をデコードする
	public static bool Decode(string json)
	{
		if(string.IsNullOrEmpty(json)){
			return false;
		}

		// root maps each top-level key to an array of entries; each entry's category becomes a
		// table key and its names become the value, so "android" and "ios" are looked up as
		// categories.
		Dictionary<string, CheatAppData[]> root = LitJsonWrapper.ToObject<Dictionary<string, CheatAppData[]>>(json);
		if(root != null){
			foreach(string lang in root.Keys){
				m_CheatAppDataList = new Dictionary<string, string[]>();
				for(int i=0; i<root[lang].Length; i++){
					int size = root[lang][i].array.Length;
					string[] list = new string[size];
					for(int j=0; j<size; j++){
						list[j] = root[lang][i].array[j].name;
					}
					// Dictionary.Add throws if the same category appears twice.
					m_CheatAppDataList.Add(root[lang][i].category, list);
				}
			}
		}

		// Reached even when root is null, so a parse that yields nothing still clears the flag and
		// returns true.
		m_IsReload = false;

		return true;
	}

	public static void SetReload()
	{
		m_IsReload = true;
	}

	public static string[] GetCheatAppArrayForAndroid()
	{
		return GetCheatAppArray("android");
	}
	public static string[] GetCheatAppArrayForiOS()
	{
		return GetCheatAppArray("ios");
	}
	private static string[] GetCheatAppArray(string platform)
	{
		if(!isValid) return null;
		// Returns the stored array itself, or null for an unknown platform or an empty list.
		if (string.IsNullOrEmpty(platform) || !m_CheatAppDataList.ContainsKey(platform)) return null;
		if (m_CheatAppDataList[platform].Length <= 0) return null;

		return m_CheatAppDataList[platform];
	}

	//=========================================================================
	// 内部定義
	//=========================================================================

	//---------------------------------------------------
	// パラメータコンテナ
	//---------------------------------------------------
	public class CheatAppInfo
	{
		public string name = string.Empty;
	}

	public class CheatAppData
	{
		public string id = string.Empty;
		public string category = string.Empty;
		public CheatAppInfo[] array;
	}

	//=========================================================================
	// 読み込み設定別テーブル管理
	//=========================================================================
	private static bool m_IsReload = false;
	private static Dictionary<string, string[]> m_CheatAppDataList = null;
}
