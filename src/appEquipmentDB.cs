/*
 * Builds equipment and skill-dress bonus tables from a decoded JSON object and answers lookups on
 * them. Decode fills two static lists, one from the "Equip_Default" array and one from the
 * "Equip_Bonus" array. Each entry reads its category and a list of levels, and each level holds
 * EquipEffect items whose effect names may carry a weight suffix. Callers find an entry by id,
 * then a level by number, level key or cumulative XP. SetReload makes isValid false until Decode
 * succeeds again. EquipEffectData separately sums effect values into an array indexed by
 * EffectType, reaching slots by name through EffectTypeTable.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 装備パラメータ.
/// </summary>
public static class appEquipmentDB
{
	/// <summary>
	/// 効果の種類.
	/// </summary>
	public enum EffectType
	{
		None = -1,
		NormalScoreMagAdd = 0,
		JumpPowerAdd,
		ScopeTimeAdd,
		CollectTimeAdd,
		EnemyScoreMagAdd,
		HoveringTimeAdd,
		TransTimeAdd,
		CoolTimeSub,
		/// <summary>
		/// AttackFRModeCT has the same value as CoolTimeSub, so both names reach the same Values
		/// slot, and MapSpeedUp continues numbering from CoolTimeSub + 1.
		/// </summary>
		AttackFRModeCT = CoolTimeSub,
		MapSpeedUp,
		TransAttackScoreMagAdd,
		WalkFirstDashAdd,
		HornSlidingDistanceAdd,
		KungfuCollectRadiusAdd,
		FirstDashSecond,
		LongAttackInvincible,
		BarrierCount,
		SafeFallingCount,
		FreeRunContinueLimitAdd,
		FinalScoreDownMag,
		CandyGainCountAdd,
		MaterialGainCountAdd,
		ClearItemGainCountAdd,
		JumpCountAdd,
		ZoomLevel,
		/// <summary>
		/// NUM equals the number of members from NormalScoreMagAdd onward and sizes
		/// EquipEffectData.Values, so any new effect must be declared before it.
		/// </summary>
		NUM
	}
	
	/// <summary>
	/// 効果反映先.
	/// </summary>
	public enum EquipEffectTarget
	{
		Normal = 0,
		/// <summary>
		/// KAKASI shares the value 0 with Normal, so looking it up in EquipEffectTargetTable yields
		/// "normal"; MAX has no table entry.
		/// </summary>
		KAKASI = Normal,
		Heavy,
		Walk,
		Guard,
		Horn,
		Kungfu,
		Monster,
		MAX,
	}
	
	/// <summary>
	/// CoolTimeの下限.
	/// </summary>
	public static readonly float CoolTimeSubMax = 20f;
	/// <summary>
	/// 追加効果の固定値KEY
	/// </summary>
	public static readonly string AdditionalEffKey = "additionalEffect";
	
	/// <summary>
	/// Json要素1とEffectのリスト.
	/// </summary>
	public static readonly Dictionary<string, EffectType> EffectTypeTable = new Dictionary<string, EffectType>()
	{
		{ "normalScoreMagAdd", EffectType.NormalScoreMagAdd },
		{ "JumpPowerAdd", EffectType.JumpPowerAdd },
		{ "ScopeTimeAdd", EffectType.ScopeTimeAdd },
		{ "CollectTimeAdd", EffectType.CollectTimeAdd },
		{ "EnemyScoreMagAdd", EffectType.EnemyScoreMagAdd },
		{ "HoveringTimeAdd", EffectType.HoveringTimeAdd },
		{ "TransTimeAdd", EffectType.TransTimeAdd },
		{ "CoolTimeSub", EffectType.CoolTimeSub },
		{ "MapSpeedUp", EffectType.MapSpeedUp },
		{ "TransAttackScoreMagAdd", EffectType.TransAttackScoreMagAdd },
		{ "WalkFirstDashAdd", EffectType.WalkFirstDashAdd },
		{ "HornSlidingDistanceAdd", EffectType.HornSlidingDistanceAdd },
		{ "KungfuCollectRadiusAdd", EffectType.KungfuCollectRadiusAdd },
		{ "FirstDashSecond", EffectType.FirstDashSecond },
		{ "LongAttackInvincible", EffectType.LongAttackInvincible },
		{ "BarrierCount", EffectType.BarrierCount },
		{ "SafeFallingCount", EffectType.SafeFallingCount },
		{ "FreeRunContinueLimitAdd", EffectType.FreeRunContinueLimitAdd },
		{ "FinalScoreDownMag", EffectType.FinalScoreDownMag },
		{ "CandyGainCountAdd", EffectType.CandyGainCountAdd },
		{ "MaterialGainCountAdd", EffectType.MaterialGainCountAdd },
		{ "ClearItemGainCountAdd", EffectType.ClearItemGainCountAdd },
		{ "JumpCountAdd",EffectType.JumpCountAdd },
		{ "ZoomLevel", EffectType.ZoomLevel },
	};

	/// <summary>
	/// Json要素2とEquipEffectTargetのリスト.
	/// </summary>
	public static readonly Dictionary<EquipEffectTarget, string> EquipEffectTargetTable = new Dictionary<EquipEffectTarget, string>()
	{
		{ EquipEffectTarget.Normal, "normal" },
		{ EquipEffectTarget.Heavy, "heavy" },
		{ EquipEffectTarget.Walk, "walk" },
		{ EquipEffectTarget.Guard, "guard" },
		{ EquipEffectTarget.Horn, "horn" },
		{ EquipEffectTarget.Kungfu, "kungfu" },
		{ EquipEffectTarget.Monster, "monster" },
	};

	/// <summary>
	/// 装備効果データクラス.
	/// </summary>
	public class EquipEffectData
	{
		/// <summary>
		/// Holds one slot per EffectType from 0 to NUM - 1. All slots start at zero, so AddValue
		/// accumulates from nothing.
		/// </summary>
		public float[] Values = new float[(int)EffectType.NUM];

		public EquipEffectData()
		{}
		
		/// <summary>
		/// Effectの値セット.
		/// </summary>
		public void SetValue(string typeName, float value)
		{
			// Names missing from EffectTypeTable are ignored without error. The Dictionary
			// compares keys case-sensitively, so "NormalScoreMagAdd" does not match the table's
			// "normalScoreMagAdd".
			if (appEquipmentDB.EffectTypeTable.ContainsKey(typeName) == true)
			{
				EffectType type = appEquipmentDB.EffectTypeTable[typeName];
				this.SetValue(type, value);
			}
		}
		/// <summary>
		/// Effectの値加算.
		/// </summary>
		public void AddValue(string typeName, float value)
		{
			if (appEquipmentDB.EffectTypeTable.ContainsKey(typeName) == true)
			{
				EffectType type = appEquipmentDB.EffectTypeTable[typeName];
				this.AddValue(type, value);
			}
		}

		public void SetValue(appEquipmentDB.EffectType type, float value)
		{
			// ジャンプ力.
			if (type == appEquipmentDB.EffectType.JumpPowerAdd)
			{
				// Jump power arrives as a percentage, so 150 is stored as 1.5.
				value *= 0.01f; // 100(%)で基準値.
			}

			// type must lie between NormalScoreMagAdd and the last member before NUM; None (-1) or
			// NUM falls outside the array and the indexer throws.
			this.Values[(int)type] = value;
		}

		public void AddValue(appEquipmentDB.EffectType type, float value)
		{
			// ジャンプ力.
			if (type == appEquipmentDB.EffectType.JumpPowerAdd)
			{
				// The same percentage scaling applies when adding, so adding 50 and then 30 stores
				// 0.8.
				value *= 0.01f; // 100(%)で基準値.
			}

			this.Values[(int)type] += value;
		}

		public float GetValue(appEquipmentDB.EffectType type)
		{
			// Returns the stored value, so JumpPowerAdd comes back as a fraction rather than a
			// percentage.
			return (this.Values[(int)type]);
		}
	}

	/// <summary>
	/// レベル毎の装備パラメータ.
	/// </summary>
	public class EquipLevelInfo
	{
		/// <summary>
		/// Stays null when the (level, xp) constructor is used, so string-key lookups never match
		/// those entries.
		/// </summary>
		private string m_levelkey = null;
		private long m_totalXP = 0;
		
		/// <summary>
		/// The -10 default remains when the key suffix does not parse as an int, so such entries
		/// never match an integer level lookup.
		/// </summary>
		private int m_level = -10;
		/// <summary>
		/// Filled directly by the Decode methods of EquipDefaultData and EquipDressingBonusTable.
		/// </summary>
		public List<appEquipmentDB.EquipEffect> m_EquipEffect = new List<appEquipmentDB.EquipEffect>();
		public EquipLevelInfo(string key)
		{
			m_levelkey = key;

			// Every "level_" occurrence is removed, so "level_3" parses to 3 and "lv3" fails to
			// parse.
			string strlv = key.Replace("level_",string.Empty);

			int lv = 0;
			if (int.TryParse(strlv, out lv) == true)
			{
				m_level = lv;
			}
		}
		/// <summary>
		/// Used for bonus tables, where the level number and cumulative XP threshold come straight
		/// from JSON numbers.
		/// </summary>
		public EquipLevelInfo(int level,long xp)
		{
			m_level = level;
			m_totalXP = xp;
		}
		public string LevelKey
		{
			get { return m_levelkey; }
		}
		public int Level
		{
			get { return m_level; }
		}
		public long TotalXP
		{
			get { return m_totalXP; }
		}
	}

	/// <summary>
	/// 装備効果.
	/// </summary>
	public class EquipEffect : appParamData
	{
		private string m_Effect;
		private string m_Target;
		private float m_EffectValue;
		/// <summary>
		/// The default of 1 keeps EffectShowValue equal to EffectValue unless the effect name
		/// carries a numeric suffix.
		/// </summary>
		private float m_Weight = 1f;

		public EquipEffect(int index, string key) :
		base(index, key)
		{
			
		}

		public string Effect
		{
			get { return (m_Effect); }
		}

		public string Target
		{
			get { return (m_Target); }
		}

		/// <summary>
		/// Effectの値取得.
		/// </summary>
		public float EffectValue
		{
			get { return (m_EffectValue); }
		}

		/// <summary>
		/// Effectの値取得.
		/// </summary>
		public float EffectShowValue
		{
			// Scales the raw value by the weight parsed in Decode; a value of 2 with weight 1.5
			// shows as 3.
			get { return (m_EffectValue * m_Weight); }
		}

		/// <summary>
		/// 効果のウェイト取得.
		/// </summary>
		public float Weight
		{
			get { return (m_Weight); }
		}
		
		/// <summary>
		/// 効果名セット.
		/// </summary>
		public void SetEffect(string effect)
		{
			m_Effect = effect;
		}
		/// <summary>
		/// 効果反映先セット.
		/// </summary>
		public void SetTarget(string target)
		{
			m_Target = target;
		}
		/// <summary>
		/// Effectの値セット.
		/// </summary>
		public void SetValue(float value)
		{
			m_EffectValue = value;
		}
		/// <summary>
		/// Effectの値加算.
		/// </summary>
		public void AddValue(float value)
		{
			m_EffectValue += value;
		}

		/// <summary>
		/// 効果のウェイト設定.
		/// </summary>
		public void SetWeight(float value)
		{
			m_Weight = value;
		}

		/// <summary>
		/// After the base and reflective decodes, splits the effect name at its first underscore.
		/// The part before it becomes the name, and the remaining digits, if they parse, become the
		/// weight.
		/// </summary>
		public override bool Decode(LitJsonWrapper json)
		{
			if (base.Decode(json) == false) return (false);
			if (DecodeReflection(json) == false) return (false);
			
			if (string.IsNullOrEmpty(m_Effect) == false)
			{
				// For "CoolTimeSub_1.5", idx is 11, tmp becomes "_1.5", the name becomes
				// "CoolTimeSub" and the weight 1.5.
				int idx = m_Effect.IndexOf("_");
				
				if (idx >= 0)
				{
					string tmp = m_Effect.Substring(idx);
					m_Effect = m_Effect.Remove(idx);
					if (string.IsNullOrEmpty(tmp) == false)
					{
						// Every underscore is stripped, so "A_B_2" yields "B2". That fails to
						// parse, so the weight stays 1 while the name is still cut to "A".
						tmp = tmp.Replace("_", string.Empty);
						float val = 0f;
						// float.TryParse uses the current culture, so the decimal separator
						// follows the device settings.
						if (float.TryParse(tmp, out val) == true)
						{
							m_Weight = val;
						}
					}
				}
			}
			return true;
		}
	}
		
	/// <summary>
	/// 装備初期パラメータクラス.
	/// </summary>
	public class EquipDefaultData : appParamData
	{
		private static Dictionary<string,int> m_EquipmentDataRefrectMemberNameTable;
		
		/// <summary>
		/// カテゴリー.
		/// </summary>
		private string m_Category = string.Empty;
		/// <summary>
		/// モデル名 1.
		/// </summary>
		private string m_Model1 = string.Empty;
		/// <summary>
		/// モデル名 2.
		/// </summary>
		private string m_Model2 = string.Empty;
		/// <summary>
		/// カテゴリー.
		/// </summary>
		private EquipCategory m_CategoryEnum = EquipCategory.NULL;

		//スロット解除したかどうか
		private bool m_SlotRelease = false;
		
		/// <summary>
		/// レベル毎の効果設定.
		/// </summary>
		private List<EquipLevelInfo> mLevelEffectData = new List<EquipLevelInfo>();

		public EquipDefaultData(string key)
		: base(key)
		{

		}

		/// <summary>
		/// モデル名.
		/// </summary>
		public string Model_1
		{
			get { return (m_Model1); }
		}
		/// <summary>
		/// モデル名.
		/// </summary>
		public string Model_2
		{
			get { return (m_Model2); }
		}

		public bool SlotRelease
		{
			get { return (m_SlotRelease); }
		}

		/// <summary>
		/// Text comes from the EQUIP message category under this entry's id. An empty string is
		/// returned when no message array exists for the id.
		/// </summary>
		public string GetName()
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("base", "name");
			}
			return string.Empty;
		}
		public string GetDesc()
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("base", "desc");
			}
			return string.Empty;
		}
		public string GetEffectName(int i)
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				// The section name is "eff" plus the index padded to two digits, e.g. 3 gives
				// "eff03" and 12 gives "eff12".
				return arrmsg.GetString ("eff"+i.ToString("00"), "name");
			}
			return string.Empty;
		}
		public string GetEffectUnit(int i)
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				string unit = arrmsg.GetString ("eff"+i.ToString("00"), "unit");
				// A unit stored as the literal text "null" means no unit and is returned as an
				// empty string.
				if (unit == "null") {
					unit = string.Empty;
				}
				return unit;
			}
			return string.Empty;
		}
		public string GetAdditonalEffectName(int i)
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				// Additional effects use sections such as "additional01", built with the same
				// two-digit padding.
				return arrmsg.GetString ("additional"+i.ToString("00"), "name");
			}
			return string.Empty;
		}
		public string GetAdditonalEffectUnit(int i)
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				string unit = arrmsg.GetString ("additional"+i.ToString("00"), "unit");
				if (unit == "null") {
					unit = string.Empty;
				}
				return unit;
			}
			return string.Empty;
		}

		/// <summary>
		/// カテゴリー.
		/// </summary>
		public EquipCategory Category
		{
			get { return (m_CategoryEnum); }
		}

		/// <summary>
		/// Counts level entries in the list; it does not read their level numbers.
		/// </summary>
		public int GetMaxRank()
		{
			return mLevelEffectData.Count;
		}

		/// <summary>
		/// Levelの効果リストを取得.
		/// </summary>
		public List<appEquipmentDB.EquipEffect> GetEffectList(int level)
		{
			foreach(EquipLevelInfo eli in mLevelEffectData)
			{
				// level is 1-based here, so level 1 matches the entry whose key parsed to 0 (e.g.
				// "level_0"). The first match in list order wins, and null is returned when
				// nothing matches.
				if(eli.Level == level-1)
				{
					return eli.m_EquipEffect;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Levelの効果リストを取得.
		/// </summary>
		public List<appEquipmentDB.EquipEffect> GetEffectList(string levelkey)
		{
			for(int i=0;i<mLevelEffectData.Count;i++)
			{
				// Compares the raw key exactly, e.g. "level_2", without parsing it.
				if(mLevelEffectData[i].LevelKey == levelkey)
				{
					return mLevelEffectData[i].m_EquipEffect;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Levelの情報を取得.
		/// </summary>
		public appEquipmentDB.EquipLevelInfo GetLevelInfo(int level)
		{
			foreach(EquipLevelInfo eli in mLevelEffectData)
			{
				// Uses the same 1-based offset as GetEffectList(int).
				if(eli.Level == level-1)
				{
					return eli;
				}
			}
			return null;
		}

		/// <summary>
		/// Levelの情報を取得.
		/// </summary>
		public appEquipmentDB.EquipLevelInfo GetLevelInfo(string levelkey)
		{
			foreach(EquipLevelInfo eli in mLevelEffectData)
			{
				if(eli.LevelKey == levelkey)
				{
					return eli;
				}
			}
			return null;
		}

#region デコード

		public override bool Decode(LitJsonWrapper json)
		{
			if (base.Decode(json) == false) return (false);
			if (DecodeReflection(json) == false) return (false);
			
			// Only "body", "hand" and "face" are mapped, case-sensitively; any other value leaves
			// Category as NULL.
			switch (m_Category)
			{
			case "body":
				m_CategoryEnum = EquipCategory.BODY;
				break;
				
			case "hand":
				m_CategoryEnum = EquipCategory.HAND;
				break;
				
			case "face":
				m_CategoryEnum = EquipCategory.FACE;
				break;
			}
			// Expects an "array" of level objects, each with a string "level" key and its own
			// "array" of effects. The returned wrapper is used without a null check.
			LitJsonWrapper jsonLevelParamAerryList = json.GetField("array");
			// レベルエフェクトデータ取得.
			for (int i = 0; i < jsonLevelParamAerryList.Count; i++)
			{
				LitJsonWrapper jsonParamList = jsonLevelParamAerryList[i];
				//レベルエフェクトデータ内のエフェクトリスト格納
				LitJsonWrapper jsonParamArray = jsonParamList.GetField("array");
				// Levels are appended in JSON order. Every lookup scans in that order, so the
				// first duplicate level wins.
				EquipLevelInfo levelinfo = new EquipLevelInfo(jsonParamList.GetFieldString("level"));
				
				for(int j=0;j<jsonParamArray.Count;j++)
				{
					// The effect's position in its level serves as both index and key.
					EquipEffect equipEffect = new EquipEffect(j,j.ToString());
					equipEffect.Decode(jsonParamArray[j]);
					// The result of Decode is not checked; an effect is kept only when it ended
					// with a non-null name, and an empty name still counts.
					if(equipEffect.Effect != null)
					{
						levelinfo.m_EquipEffect.Add(equipEffect);
					}
				}

				mLevelEffectData.Add(levelinfo);
			}
			
			return (true);
		}
#endregion
	}

	/// <summary>
	/// スキルドレス補正パラメータクラス.
	/// </summary>
	public class EquipDressingBonusTable : appParamData
	{
		private static Dictionary<string, int> m_EquipmentDataRefrectMemberNameTable;
		
		/// <summary>
		/// カテゴリー.
		/// </summary>
		private string m_Category = string.Empty;
		/// <summary>
		/// カテゴリー.
		/// </summary>
		private EquipCategory m_CategoryEnum = EquipCategory.NULL;
		
		/// <summary>
		/// レベル毎の効果設定.
		/// </summary>
		private List<EquipLevelInfo> m_LevelEffectData = new List<EquipLevelInfo>();

		public EquipDressingBonusTable(string key)
			: base(key)
		{
			
		}
		
		public string GetName()
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("base", "name");
			}
			return string.Empty;
		}
		public string GetDesc()
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("base", "desc");
			}
			return string.Empty;
		}
		public string GetEffectName(int i)
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("eff"+i.ToString("00"), "name");
			}
			return string.Empty;
		}
		public string GetEffectUnit(int i)
		{
			appMessageParam.MessageArray arrmsg = appMessageParam.GetMessageArray(appMessageParam.Category.EQUIP,this.GetId());
			if (arrmsg != null) {
				return arrmsg.GetString ("eff"+i.ToString("00"), "unit");
			}
			return string.Empty;
		}
		
		/// <summary>
		/// カテゴリー.
		/// </summary>
		public EquipCategory Category
		{
			get { return (m_CategoryEnum); }
		}
		
		/// <summary>
		/// スキルドレスの最大レベルを取得
		/// </summary>
		public int GetMaxDressingLevel()
		{
			// Assumes levels start at 0, so entries 0 to 5 give 5; an empty table gives -1.
			return m_LevelEffectData.Count - 1;
		}

		/// <summary>
		/// Levelの効果リストを取得.
		/// </summary>
		public List<appEquipmentDB.EquipEffect> GetEffectList(int level)
		{
			// Delegates to GetLevelInfo, so the same fallback rules apply and null appears only
			// for an empty table.
			EquipLevelInfo eli = this.GetLevelInfo(level);
			
			if(eli == null)
			{
				return null;
			}
			
			return eli.m_EquipEffect;
		}

		/// <summary>
		/// Levelの情報を取得.
		/// </summary>
		public appEquipmentDB.EquipLevelInfo GetLevelInfo(int level)
		{
			// Unlike EquipDefaultData, level here is matched as-is (0-based). Negative levels
			// return the first entry, and other misses fall back to the closest lower entry.
			if(m_LevelEffectData.Count == 0)
			{
				return null;
			}

			EquipLevelInfo eli = null;
			if (level < 0)
			{
				eli = m_LevelEffectData [0];
			}
			
			if(eli == null)
			{
				EquipLevelInfo eli_temp = null;
				// Tries the entry at index level first. If its Level differs, it scans for an
				// exact match. If it already matches, eli stays null and the scan below picks that
				// same entry.
				if (level < m_LevelEffectData.Count)
				{
					eli_temp = m_LevelEffectData[level];
					if (eli_temp.Level != level)
					{
						for (int i = 0; i < m_LevelEffectData.Count; ++i)
						{
							eli_temp = m_LevelEffectData[i];
							if (eli_temp.Level == level)
							{
								eli = eli_temp;
								break;
							}
						}
					}
				}
			}
			
			if (eli == null)
			{
				EquipLevelInfo eli_temp = null;
				// With levels 0, 2 and 5, asking for 3 keeps the entry with Level 2 and stops at
				// 5. Asking for 10 ends on the last entry.
				for (int i = 0; i < m_LevelEffectData.Count; ++i)
				{
					eli_temp = m_LevelEffectData [i];
					// The break needs eli set, so the first entry is always taken and levels below
					// the first entry's Level still return it.
					if((eli != null)&&(eli_temp != null)&&(eli_temp.Level > level))
					{
						break;
					}
					eli = eli_temp;
				}
			}
			
			if(eli == null)
			{
				return null;
			}
			return eli;
		}
		
		/// <summary>
		/// Levelの情報を取得.Total経験値から逆算。
		/// </summary>
		public appEquipmentDB.EquipLevelInfo GetLevelInfo_totalXP(long xp)
		{
			// TotalXP values are cumulative thresholds in ascending order. With thresholds 0, 100
			// and 300, xp 150 stops at i = 2 and returns the entry at index 1, while xp 300 or
			// more returns the last entry.
			if(m_LevelEffectData.Count == 0)
			{
				return null;
			}

			for(int i=0;i<m_LevelEffectData.Count;i++)
			{
				if(m_LevelEffectData[i].TotalXP > xp)
				{
					// Requires the first threshold to be at most xp (typically 0); otherwise i - 1
					// is -1 and the List indexer throws.
					return m_LevelEffectData[i-1];
				}
			}
			return m_LevelEffectData[m_LevelEffectData.Count-1];
		}
		
		/// <summary>
		/// Levelの情報を取得.Total経験値から逆算。最大レベルを強制的に変更する場合、指定する
		/// </summary>
		public appEquipmentDB.EquipLevelInfo GetLevelInfo_totalXP(long xp,int maxlevel)
		{
			// Caps the entry index that can be returned. With thresholds 0, 100 and 300 and a
			// maxlevel of 1, an xp of 500 returns the entry at maxlevel, since the cap also
			// applies when no higher threshold exists.
			if(maxlevel < 1)
			{
				// maxlevel is a list index, not a Level value; 0 or less acts as 1.
				maxlevel = 1;
			}

			if(m_LevelEffectData.Count == 0)
			{
				return null;
			}
			
			for(int i=0;i<m_LevelEffectData.Count;i++)
			{
				if(m_LevelEffectData[i].TotalXP > xp)
				{
					// When the matching entry lies past the cap, the entry at maxlevel is returned
					// instead of i - 1; for i = maxlevel + 1 both are the same entry.
					if(i > maxlevel)
					{
						return m_LevelEffectData[maxlevel];
					}
					else
					{
						return m_LevelEffectData[i-1];
					}
				}
			}
			// A cap at or beyond the last index leaves the last entry as the answer.
			if(m_LevelEffectData.Count-1 > maxlevel)
			{
				return m_LevelEffectData[maxlevel];
			}
			return m_LevelEffectData[m_LevelEffectData.Count-1];
		}
		
#region デコード
		
		public override bool Decode(LitJsonWrapper json)
		{
			if (base.Decode(json) == false) return (false);
			if (DecodeReflection(json) == false) return (false);
			
			switch (m_Category)
			{
				// Only "dressing" is mapped; any other category string leaves Category as NULL.
				case "dressing":
					m_CategoryEnum = EquipCategory.DRESSING_BONUS;
					break;
			}
			LitJsonWrapper jsonLevelParamAerryList = json.GetField("array");
			// レベルエフェクトデータ取得.
			for (int i = 0; i < jsonLevelParamAerryList.Count; i++)
			{
				LitJsonWrapper jsonParamList = jsonLevelParamAerryList[i];
				//レベルエフェクトデータ内のエフェクトリスト格納
				LitJsonWrapper jsonParamArray = jsonParamList.GetField("array");
				// Level and totalXP are read as JSON numbers. LevelKey stays null, so these tables
				// are looked up by number or XP only.
				EquipLevelInfo levelinfo = new EquipLevelInfo(jsonParamList.GetFieldInt("level"),jsonParamList.GetFieldLong("totalXP"));
				
				for(int j=0;j<jsonParamArray.Count;j++)
				{
					EquipEffect equipEffect = new EquipEffect(j,j.ToString());
					equipEffect.Decode(jsonParamArray[j]);
					// As in EquipDefaultData, effects are kept only when they ended with a
					// non-null name.
					if(equipEffect.Effect != null)
					{
						levelinfo.m_EquipEffect.Add(equipEffect);
					}
				}
				
				m_LevelEffectData.Add(levelinfo);
			}
			
			return (true);
		}
#endregion
	}
	
	/// <summary>
	/// 装備カテゴリーの列挙型.
	/// </summary>
	public enum EquipCategory
	{
		NULL = -1,
		BODY = 0,
		HAND,
		FACE,
		DRESSING_BONUS,		// スキルドレスボーナス.
		MAX
	}
	
	/// <summary>
	/// Both lists are null until the first Decode, and each Decode replaces them with new lists.
	/// </summary>
	private static List<EquipDefaultData> m_EquipDefaultDataList = null;
	private static List<EquipDressingBonusTable> m_EquipDressingBonusTableList = null;

	/// <summary>
	/// Set by SetReload and cleared only by a Decode where both tables parse.
	/// </summary>
	private static bool m_IsReload = false;

	/// <summary>
	/// Returns false before the first Decode and between SetReload and the next successful Decode.
	/// </summary>
	public static bool isValid
	{
		get
		{
			if(m_IsReload)
			{
				return false;
			}
			if(m_EquipDefaultDataList != null && m_EquipDressingBonusTableList != null)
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
		// A null or empty json returns false with lists and flags untouched.
		if (json == null || json.Count == 0) return (false);
		
		// Each helper replaces its list before parsing. If the bonus decode fails, the rebuilt
		// equipment list remains and m_IsReload keeps its previous value.
		if (_EquipDefaultDataDecode(json) == false) {
			return (false);
		}
		if (_EquipDressingBonusDataDecode (json) == false) {
			return (false);
		}
		
		// Cleared only after both lists were rebuilt with at least one entry each.
		m_IsReload = false;
		
		return (true);
	}

	public static void SetReload()
	{
		m_IsReload = true;
	}

	/// <summary>
	/// 装備データの数を取得.
	/// </summary>
	public static int GetEquipDataNum()
	{
		if (m_EquipDefaultDataList != null && m_EquipDefaultDataList.Count > 0)
		{
			return (m_EquipDefaultDataList.Count);
		}
		
		return (0);
	}
	/// <summary>
	/// 装備データを取得.
	/// </summary>
	public static EquipDefaultData GetEquipData(int index)
	{
		if (m_EquipDefaultDataList != null && m_EquipDefaultDataList.Count > 0)
		{
			// index is not range-checked, so an out-of-range value makes the List indexer throw.
			return (m_EquipDefaultDataList[index]);
		}
		
		return (null);
	}

	/// <summary>
	/// 装備データを取得.
	/// </summary>
	public static EquipDefaultData GetEquipData(string key)
	{
		// Linear scan by id; the first entry with a given id shadows any later duplicates.
		if (m_EquipDefaultDataList != null && m_EquipDefaultDataList.Count > 0)
		{
			for (int i = 0; i < m_EquipDefaultDataList.Count; i++)
			{
				if (m_EquipDefaultDataList[i].GetId() == key)
				{
					return (m_EquipDefaultDataList[i]);
				}
			}
		}
		
		return (null);
	}

	/// <summary>
	/// エフェクトリスト取得.
	/// </summary>
	public static List<appEquipmentDB.EquipEffect> GetEquipLevelEffectList(string key, int upgrage_level)
	{
		if (m_EquipDefaultDataList != null && m_EquipDefaultDataList.Count > 0)
		{
			for (int i = 0; i < m_EquipDefaultDataList.Count; i++)
			{
				if (m_EquipDefaultDataList[i].GetId() == key)
				{
					// upgrage_level is 1-based, following EquipDefaultData.GetEffectList(int).
					return m_EquipDefaultDataList[i].GetEffectList(upgrage_level);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// エフェクトリスト取得.
	/// </summary>
	public static List<appEquipmentDB.EquipEffect> GetEquipLevelEffectList(string key, string upgrage_levelkey)
	{
		if (m_EquipDefaultDataList != null && m_EquipDefaultDataList.Count > 0)
		{
			for (int i = 0; i < m_EquipDefaultDataList.Count; i++)
			{
				if (m_EquipDefaultDataList[i].GetId() == key)
				{
					return m_EquipDefaultDataList[i].GetEffectList(upgrage_levelkey);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// 情報取得.
	/// </summary>
	public static appEquipmentDB.EquipLevelInfo GetEquipLevelInfo(string key, int upgrage_level)
	{
		if (m_EquipDefaultDataList != null && m_EquipDefaultDataList.Count > 0)
		{
			for (int i = 0; i < m_EquipDefaultDataList.Count; i++)
			{
				if (m_EquipDefaultDataList[i].GetId() == key)
				{
					// Also 1-based, so level 1 finds the entry parsed from "level_0".
					return m_EquipDefaultDataList[i].GetLevelInfo(upgrage_level);
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// 情報取得.
	/// </summary>
	public static appEquipmentDB.EquipLevelInfo GetEquipLevelInfo(string key, string upgrage_levelkey)
	{
		if (m_EquipDefaultDataList != null && m_EquipDefaultDataList.Count > 0)
		{
			for (int i = 0; i < m_EquipDefaultDataList.Count; i++)
			{
				if (m_EquipDefaultDataList[i].GetId() == key)
				{
					return m_EquipDefaultDataList[i].GetLevelInfo(upgrage_levelkey);
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// スキルドレス補正テーブルの数を取得
	/// </summary>
	public static int GetEquipDressingBonusTableNum()
	{
		if (m_EquipDressingBonusTableList != null && m_EquipDressingBonusTableList.Count > 0)
		{
			return (m_EquipDressingBonusTableList.Count);
		}
		
		return (0);
	}
	/// <summary>
	/// スキルドレス補正テーブルを取得
	/// </summary>
	public static EquipDressingBonusTable GetEquipDressingBonusTable(int index)
	{
		if (m_EquipDressingBonusTableList != null && m_EquipDressingBonusTableList.Count > 0)
		{
			// As with GetEquipData(int), index is not range-checked.
			return (m_EquipDressingBonusTableList[index]);
		}
		
		return (null);
	}
	/// <summary>
	/// スキルドレス補正テーブルを取得
	/// </summary>
	public static EquipDressingBonusTable GetEquipDressingBonusTable(string key)
	{
		if (m_EquipDressingBonusTableList != null && m_EquipDressingBonusTableList.Count > 0)
		{
			for (int i = 0; i < m_EquipDressingBonusTableList.Count; i++)
			{
				if (m_EquipDressingBonusTableList[i].GetId() == key)
				{
					return (m_EquipDressingBonusTableList[i]);
				}
			}
		}
		
		return (null);
	}

	/// <summary>
	/// エフェクトリスト取得.
	/// </summary>
	public static List<appEquipmentDB.EquipEffect> GetEquipDressingBonusLevelEffectList(string key, int upgrage_level)
	{
		EquipDressingBonusTable table = GetEquipDressingBonusTable(key);
		
		if (table != null)
		{
			// Here the level is 0-based, with the closest-lower fallback of
			// EquipDressingBonusTable.GetLevelInfo.
			return table.GetEffectList(upgrage_level);
		}
		
		return null;
	}

	/// <summary>
	/// 情報取得.
	/// </summary>
	public static appEquipmentDB.EquipLevelInfo GetEquipDressingBonusLevelInfo(string key, int upgrage_level)
	{
		EquipDressingBonusTable table = GetEquipDressingBonusTable(key);
		
		if (table != null)
		{
			return table.GetLevelInfo(upgrage_level);
		}
		
		return null;
	}

	/// <summary>
	/// 情報取得.
	/// </summary>
	public static appEquipmentDB.EquipLevelInfo GetEquipDressingBonusLevelInfo_byXP(string key,long totalXP)
	{
		// Negative XP is rejected before the table search, so it never reaches the threshold scan.
		if(totalXP < 0)
		{
			return null;
		}
		EquipDressingBonusTable table = GetEquipDressingBonusTable(key);
		
		if (table != null)
		{
			return table.GetLevelInfo_totalXP(totalXP);
		}
		
		return null;
	}
	
	/// <summary>
	/// 情報取得.
	/// </summary>
	public static appEquipmentDB.EquipLevelInfo GetEquipDressingBonusLevelInfo_byXP(string key,long totalXP,int levelmax)
	{
		if(totalXP < 0)
		{
			return null;
		}
		EquipDressingBonusTable table = GetEquipDressingBonusTable(key);
		
		if (table != null)
		{
			// levelmax caps the returned list index as in GetLevelInfo_totalXP(long, int).
			return table.GetLevelInfo_totalXP(totalXP,levelmax);
		}
		
		return null;
	}
#endregion

#region デコードされたjsonから装備効果パラメータ情報を取得

	/// <summary>
	/// デコードjsonからのパーツ毎のレベル毎の効果値設定.
	/// </summary>
	private static bool _EquipDefaultDataDecode(LitJsonWrapper json)
	{
		// データリスト.
		m_EquipDefaultDataList = new List<EquipDefaultData>();

		// 装備初期値 パラメータリスト.
		string data = "Equip_Default";
		// The field is used without a null check. If it is not an array, the new list stays empty
		// and the method returns false.
		LitJsonWrapper db_data = json.GetField(data);
		if (db_data.isArray == true)
		{
			for (int i = 0; i < db_data.Count; i++)
			{
				// idパラメータの取得.
				string key = db_data[i].GetFieldString("id");
				// 装備データ作成
				EquipDefaultData el = new EquipDefaultData(key);
				// Each entry is added even when its own Decode returns false.
				el.Decode(db_data[i]);
				m_EquipDefaultDataList.Add(el);
			}
		}
		
		// An empty result counts as failure, which makes the public Decode return false.
		if (m_EquipDefaultDataList.Count == 0)
		{
			return (false);
		}
		
		return (true);
	}
	
	/// <summary>
	/// デコードjsonからの装備効果設定.
	/// </summary>
	private static bool _EquipDressingBonusDataDecode(LitJsonWrapper json)
	{
		// データリスト.
		m_EquipDressingBonusTableList = new List<EquipDressingBonusTable>();
		
		// スキルドレス補正 パラメータリスト.
		string data = "Equip_Bonus";
		// Same pattern as the equipment decode, reading the "Equip_Bonus" array instead.
		LitJsonWrapper db_data = json.GetField(data);
		if (db_data.isArray == true)
		{
			for (int i = 0; i < db_data.Count; i++)
			{
				// idパラメータの取得.
				string key = db_data[i].GetFieldString("id");
				// 装備データ作成
				EquipDressingBonusTable el = new EquipDressingBonusTable(key);
				// As above, entries are added whatever their Decode returns.
				el.Decode(db_data[i]);
				m_EquipDressingBonusTableList.Add(el);
			}
		}
		
		if (m_EquipDressingBonusTableList.Count == 0)
		{
			return (false);
		}
		
		return (true);
	}

#endregion
}
