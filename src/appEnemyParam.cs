/*
 * Holds a list of enemy parameters decoded from a JSON wrapper and answers lookups by position or
 * by id. Decode builds one EnemyData per element of the "enemy" array, lets each entry decode its
 * own element, and clears the reload flag. SetReload makes isValid false until the next Decode.
 * Names and descriptions are not stored in the list but are fetched from appMessageParam by id
 * each time they are asked for.
 */
using UnityEngine;
using System.Collections.Generic;

// 敵パラメータ
public static class appEnemyParam
{
	//=========================================================================
	// 公開ゲッター関数
	//=========================================================================

	public static bool isValid{
		// True only when a list has been decoded and no reload is pending.
		get {
			if (m_IsReload == true) return false;
			if (m_EnemyDataList != null) return true;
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
	public static bool Decode(LitJsonWrapper json)
	{
		if (json == null || json.Count == 0){
			return false;
		}

		// If "enemy" is not an array, the previous list is kept as it was, yet the call still
		// clears the flag and returns true.
		LitJsonWrapper klist = json.GetField("enemy");
		if(klist.isArray){
			m_EnemyDataList = new List<EnemyData>();
			for(int i=0; i<klist.Count; i++){

				string key = klist[i].GetFieldString("id");
				EnemyData tmpData = new EnemyData(key);
				// The bool returned by the entry's Decode is not checked, so the entry is added
				// either way.
				tmpData.Decode(klist[i]);
				m_EnemyDataList.Add(tmpData);
			}
		}

		m_IsReload = false;

		return true;
	}

	public static void SetReload()
	{
		m_IsReload = true;
	}

	public static int GetEnemyDataNum()
	{
		// Returns 0 when no list has been decoded yet or the list is empty.
		if(m_EnemyDataList != null && m_EnemyDataList.Count > 0){
			return m_EnemyDataList.Count;
		}
		return 0;
	}

	public static EnemyData GetEnemyData(int index)
	{
		if(m_EnemyDataList != null && m_EnemyDataList.Count > 0){
			// index must lie in 0 to GetEnemyDataNum() minus 1; this method does not check the
			// range.
			return m_EnemyDataList[index];
		}
		return null;
	}

	public static EnemyData GetEnemyData(string key)
	{
		if(m_EnemyDataList != null && m_EnemyDataList.Count > 0){
			// Linear scan; if two entries share an id, the first in list order is returned.
			for(int i=0; i<m_EnemyDataList.Count; i++){
				if(m_EnemyDataList[i].GetId() == key){
					return m_EnemyDataList[i];
				}
			}
		}
		return null;
	}
	//=========================================================================
	// 内部定義
	//=========================================================================

	//---------------------------------------------------
	// パラメータコンテナ
	//---------------------------------------------------
	public class EnemyData : appParamData
	{
		private string m_Category;
		private float m_Speed;
		private float m_Jump;
		private float m_MoveWidth;
		private int m_Score;

		public EnemyData(string key) : base(key)
		{
		}

		public string GetName()
		{
			// Looks up the ENEMY message set for this id and reads key "name" from section "base".
			// It returns an empty string when no set exists.
			appMessageParam.MessageArray msg_array = appMessageParam.GetMessageArray(appMessageParam.Category.ENEMY, GetId());
			if(msg_array != null){
				return msg_array.GetString("base", "name");
			}
			return string.Empty;
		}
		public string GetDesc()
		{
			appMessageParam.MessageArray msg_array = appMessageParam.GetMessageArray(appMessageParam.Category.ENEMY, GetId());
			if(msg_array != null){
				return msg_array.GetString("base", "desc");
			}
			return string.Empty;
		}

		public string Category{ get{return m_Category;} }
		public float Speed{ get{return m_Speed;} }
		public float Jump{ get{return m_Jump;} }
		public float MoveWidth{ get{return m_MoveWidth;} }
		public int Score{ get{return m_Score;} }

		public override bool Decode(LitJsonWrapper json)
		{
			// DecodeReflection runs only after the base decode succeeds; otherwise false is
			// returned at once.
			if(!base.Decode(json)) return false;

			DecodeReflection(json);

			return true;
		}
	}

	//=========================================================================
	// 読み込み設定別テーブル管理
	//=========================================================================
	private static bool m_IsReload = false;
	private static List<EnemyData> m_EnemyDataList = null;
}
