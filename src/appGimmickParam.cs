/*
 * Reads the "gimmick" array of a decoded JSON object into a static list of GimmickData and serves
 * lookups by index or id, with names and descriptions taken from the GIMMICK message category.
 * SetReload makes isValid false until Decode runs again.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// ギミックパラメータ.
/// </summary>
public static class appGimmickParam
{
	/// <summary>
	/// Set by SetReload; any Decode call given non-empty json clears it.
	/// </summary>
	private static bool m_IsReload = false;

	public static bool isValid
	{
		get
		{
			if(m_IsReload)
			{
				return false;
			}
			if(m_GimmickDataList != null)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public static void Initialize()
	{

	}


#region 外部にデータを公開する処理
	
	public static bool Decode(LitJsonWrapper json)
	{
		if (json == null || json.Count == 0) return (false);

		// If "gimmick" is not an array, the previous list (or null) is kept, yet Decode still
		// returns true and clears the reload flag.
		LitJsonWrapper gimmickDataList = json.GetField("gimmick");
		if (gimmickDataList.isArray == true)
		{
			m_GimmickDataList = new List<GimmickData>();
			
			for (int i = 0; i < gimmickDataList.Count; i++)
			{
				// idパラメータの取得.
				string key = gimmickDataList[i].GetFieldString("id");
				// ギミック用データ作成
				GimmickData map = new GimmickData(key);
				map.Decode(gimmickDataList[i]);
				m_GimmickDataList.Add(map);
			}
		}
		
		m_IsReload = false;
		
		return (true);
	}

	public static void SetReload()
	{
		m_IsReload = true;
	}

	/// <summary>
	/// ギミックデータの数を取得.
	/// </summary>
	public static int GetGimmickDataNum()
	{
		if (m_GimmickDataList != null && m_GimmickDataList.Count > 0)
		{
			return (m_GimmickDataList.Count);
		}
		
		return (0);
	}
	/// <summary>
	/// ギミックデータを取得.
	/// </summary>
	public static GimmickData GetGimmickData(int index)
	{
		if (m_GimmickDataList != null && m_GimmickDataList.Count > 0)
		{
			// index is not range-checked, so an out-of-range value makes the List indexer throw.
			return (m_GimmickDataList[index]);
		}
		
		return (null);
	}
	
	/// <summary>
	/// ギミックデータを取得.
	/// </summary>
	public static GimmickData GetGimmickData(string key)
	{
		if (m_GimmickDataList != null && m_GimmickDataList.Count > 0)
		{
			for (int i = 0; i < m_GimmickDataList.Count; i++)
			{
				// The first entry with a matching id wins.
				if (m_GimmickDataList[i].GetId() == key)
				{
					return (m_GimmickDataList[i]);
				}
			}
		}
		
		return (null);
	}
	
#endregion

#region パラメータクラス
	
	/// <summary>
	/// ギミック用パラメータクラス
	/// </summary>
	public class GimmickData : appParamData
	{
		/// <summary>
		/// カテゴリ名
		/// </summary>
		private string m_Category;
		
		public GimmickData(string key)
			: base(key)
		{
			
		}
		public string GetName()
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.GIMMICK,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("base", "name");
			}
			return string.Empty;
		}
		public string GetDesc()
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.GIMMICK,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("base", "desc");
			}
			return string.Empty;
		}
		
		/// <summary>
		/// カテゴリ名
		/// </summary>
		public string Category
		{
			get { return (m_Category); }
		}

		/// <summary>
		/// デコード処理
		/// </summary>
		public override bool Decode(LitJsonWrapper json)
		{
			if (base.Decode(json) == false) return (false);
			
			// The reflective decode result is not checked, so Decode succeeds whenever base.Decode
			// does.
			DecodeReflection(json);

			return (true);
		}
	}
#endregion
	//// Value Members ////
	private static List<GimmickData> m_GimmickDataList = null;
}
