/*
 * Holds the player's state for the app in one shared UserData instance, created by Initialize and
 * exposed through current and isValid. UserData wraps the server's player response, which SetParam
 * installs and Update* methods then patch: they merge incoming dictionaries by key, clamp or drop
 * item counts, and re-sort area and recipe records. Before SetParam has run, Get* methods fall
 * back to 0, null or DateTime.MinValue. Alongside that response it keeps snapshots of the
 * character and equipment lists, gained recipes, presents, ticket bonuses, a filtered stamina
 * inbox, and two lists (checked-open stages and transform slots) loaded from OP13PlayerPrefs as
 * JSON when the instance is built and saved by the methods that change them. Index-based getters
 * copy a dictionary's keys into an array, so an index means a position in that dictionary's key
 * order, while TransformData turns one character entry into level-table stats.
 */
using UnityEngine;
using System;
using System.Security.Cryptography;
using System.Collections.Generic;

/// <summary>
/// アプリのユーザパラメータクラス.
/// </summary>
public static class appUserParam
{
	/// <summary>
	/// The one shared user data instance. It stays null until Initialize runs, so current returns
	/// null and Decode cannot work before that call.
	/// </summary>
	static UserData m_Current = null;

	/// <summary>
	/// True once Initialize has created the instance. It does not show whether server data has been
	/// installed through SetParam; the UserData getters handle that case themselves.
	/// </summary>
	public static bool isValid
	{
		get{ return m_Current != null; }
	}
	/// <summary>
	/// Upper bound that both UpdateItemList overloads apply to every stored item count, whether the
	/// entry already exists or is new. For example, a server count of 12000 is stored as 9999.
	/// </summary>
	public static readonly int HAVE_MAX_ITEM	= 9999;
	/// <summary>
	/// Table key passed to appEquipmentDB.GetEquipDressingBonusLevelEffectList together with a
	/// single equipment's dressing level, in the per-item dressing bonus lookups.
	/// </summary>
	public static readonly string DRESSING_TABLE_KEY = "Dressing_000";
	/// <summary>
	/// Table key looked up with the sum of all equipment dressing levels, in
	/// GetTotalDressingBonusEffectList and its backup counterpart.
	/// </summary>
	public static readonly string DRESSING_TOTAL_TABLE_KAY = "Dressing_001";

	/// <summary>
	/// Sentinel days-of-limit value; it is also the default for HaveMission.m_DaysOfLimit.
	/// </summary>
	public static readonly int MISSION_DONT_DESTROY = -1; // 期限を持たない

	/// <summary>
	/// Indexed directly by (int)TutotialStep in GetTutorialStepMessageSubId, so entry n belongs to
	/// enum value n. The 39 entries match the 39 steps before NUM. Empty entries sit at the first
	/// three steps and at DIALOG_EQUIP_PARAMETER. Adding or reordering a step requires the same
	/// change here and in TUTORIAL_TEXTURE_NAME.
	/// </summary>
	private static readonly String[] TUTORIAL_MESSAGE_SUBID = {
		String.Empty,
		String.Empty,
		String.Empty,
		"Dialog01",
		"Dialog09",
		"Dialog04",
		"Dialog10",
		"Dialog11",
		"Dialog12",
		"Dialog03",
		"Dialog14",
		"Dialog15",
		"Dialog16",
		"Dialog17",
		"Dialog18",
		"Dialog02",
		"Dialog19",
		"Dialog20",
		"Dialog21",
		"Dialog07",
		"Dialog06",
		"Dialog22",
		String.Empty,
		"Dialog23",
		"Dialog24",
		"Dialog08",
		"Dialog28",
		"Dialog26",
		"Dialog27",
		"Dialog05",
		"Dialog13",
		"Dialog25",
		"Dialog29",
		"Dialog30",
		"Dialog31",
		"Dialog32",
		"Dialog33",
		"Dialog34",
		"Dialog35"
	};
	/// <summary>
	/// Texture names indexed by (int)TutotialStep in GetTutorialStepTextureName. This table has the
	/// same 39-entry layout and empty positions as TUTORIAL_MESSAGE_SUBID. Some names appear under
	/// more than one step, so a name does not identify a step.
	/// </summary>
	private static readonly String[] TUTORIAL_TEXTURE_NAME = {
		String.Empty,
		String.Empty,
		String.Empty,
		"Tutorial_001",
		"Tutorial_010",
		"Tutorial_004",
		"Tutorial_011",
		"Tutorial_012",
		"Tutorial_013",
		"Tutorial_003",
		"Tutorial_015",
		"Tutorial_016",
		"Tutorial_icon_017",
		"Tutorial_018",
		"Tutorial_019",
		"Tutorial_002",
		"Tutorial_020",
		"Tutorial_021",
		"Tutorial_icon_022",
		"Tutorial_007",
		"Tutorial_006",
		"Tutorial_icon_023",
		String.Empty,
		"Tutorial_024",
		"Tutorial_025",
		"Tutorial_icon_008",
		"Tutorial_029",
		"Tutorial_027",
		"Tutorial_002",
		"Tutorial_005",
		"Tutorial_014",
		"Tutorial_026",
		"Tutorial_030",
		"Tutorial_031",
		"Tutorial_032",
		"Tutorial_033",
		"Tutorial_034",
		"Tutorial_035",
		"Tutorial_001"
	};

	// ユーザパラメータアクセサ.
	public static UserData current { get { return m_Current; } }

	/// <summary>
	/// 初期化.
	/// </summary>
	static public void Initialize()
	{
		// Replaces any earlier instance. The UserData constructor immediately reads the
		// checked-open-stage and transform-slot lists from OP13PlayerPrefs, so those lists are
		// usable before any server data arrives.
		m_Current = new UserData("player");
	}

	/// <summary>
	/// 展開.
	/// </summary>
	static public bool Decode( LitJsonWrapper json )
	{
		// ユーザーデータが不正な値の場合
		if(json == null || json.Count == 0){
			// A null or empty json is rejected with false before m_Current is touched. Any other
			// input returns true at the end, even when decoding threw.
			return false;
		}

		// Decode is called on m_Current, so Initialize must have run first. An exception is only
		// logged, and the instance is passed to Delete; it is not rebuilt.
		try{
			m_Current.Decode( json );
		} catch (Exception e) {
			Debug.LogWarning(e.ToString());
			Debug.LogWarning("ユーザパラメータのデコードに失敗した為、データを初期化します。");
			m_Current.Delete();
		}

		return true;
	}

	/// <summary>
	/// Result record built by GetStageRecord. Island stages get IsClear and IsOpenCheck, free-run
	/// areas get only Score from the free-run record, and Rank is not filled by that method.
	/// </summary>
	public class StageRecordData
	{
		public Md5int Score = new Md5int(0);
		public string Rank;
		public bool IsClear = false;
		public bool IsOpenCheck = false;
	}
	/// <summary>
	/// Mission state whose identity fields are fixed at construction. After that, only the clear
	/// flag, the reward flag (through ClearOn and GainRewardOn) and MissionValue can change.
	/// </summary>
	public class HaveMission
	{
		protected bool m_IsClear = false;
		protected bool m_IsGainReward = false;
		protected string m_DataId = null;
		protected appMissionParam.Type m_Type = appMissionParam.Type.NONE;
		/// <summary>
		/// Order time in Unix milliseconds. OrderDateTime converts it on each read through
		/// sysTimerManager.GetTimeFromUnixMilliSec.
		/// </summary>
		protected long m_OrderTime = 0;
		protected int m_DaysOfLimit = MISSION_DONT_DESTROY;
		protected float m_Value = 0.0f;

		public HaveMission( bool isClear, bool isGainReward, string dataId, appMissionParam.Type type, long orderTime, int daysOfLimit, float val )
		{
			m_IsClear = isClear;
			m_IsGainReward = isGainReward;
			m_DataId = dataId;
			m_Type = type;
			m_OrderTime = orderTime;
			m_DaysOfLimit = daysOfLimit;
			m_Value = val;
		}
		/// <summary>
		/// Copy constructor that copies each field value. It can read data.m_Value directly because
		/// protected members of another instance of the same class are accessible here.
		/// </summary>
		public HaveMission( HaveMission data )
		{
			m_IsClear = data.IsClear;
			m_IsGainReward = data.IsGainReward;
			m_DataId = data.Id;
			m_Type = data.Type;
			m_OrderTime = data.OrderTime;
			m_DaysOfLimit = data.DaysOfLimit;
			m_Value = data.m_Value;
		}

		public bool IsClear
		{
			get { return m_IsClear; }
		}
		public void ClearOn(){ m_IsClear = true; }

		public bool IsGainReward
		{
			get { return m_IsGainReward; }
		}
		public void GainRewardOn(){ m_IsGainReward = true; }

		public string Id
		{
			get { return m_DataId; }
		}

		public appMissionParam.Type Type
		{
			get { return m_Type; }
		}

		public long OrderTime
		{
			get { return m_OrderTime; }
		}
		public DateTime OrderDateTime
		{
			get { return sysTimerManager.GetTimeFromUnixMilliSec( m_OrderTime ); }
		}

		public int DaysOfLimit
		{
			get { return m_DaysOfLimit; }
		}

		public float MissionValue
		{
			get { return m_Value; }
			set { m_Value = value; }
		}
	}

	/// <summary>
	/// Snapshot built by the GetItem overloads from the item, recipe or equipment lists. The
	/// objects are created fresh on every call, so changing Num or Rank here does not change the
	/// stored user data.
	/// </summary>
	public class HaveItem
	{
		public string Id = null;
		public Md5int Rank = new Md5int(0);
		public Md5int Num = new Md5int(0);
	}

	/// <summary>
	/// Equipment variant of HaveItem. The EQUIP branches of GetItem fill Rank from lv,
	/// DressingLevel from dressing_lv and TotalXP from dressing_exp.
	/// </summary>
	public class HaveEquipItem : HaveItem
	{
		public Md5int DressingLevel = new Md5int(0);
		public long TotalXP = 0;

		/// <summary>
		/// Fills the Md5int fields through their Value setters. The parameterless constructor
		/// leaves them at 0, ready for the GetItem branches to set.
		/// </summary>
		public HaveEquipItem( string id, int rank, long xp, int level )
		{
			Id = id;
			Rank.Value = rank;
			TotalXP = xp;
			DressingLevel.Value = level;
		}
		public HaveEquipItem()
		{
		}
	}

	public class LineLogData
	{
		public String Date = null;
		public String Message = null;
	}
	/// <summary>
	/// ユーザパラメータクラスの定義
	/// </summary>
	public class UserData : appParamData
	{
		/// <summary>
		/// Chooses which list GetItemNum(ItemCategory) and GetItem(ItemCategory, ...) read. BOOST,
		/// SP and MAT read item_list filtered by catalog item type, the RECIPE_* values read
		/// recipes_list filtered by recipe category, and EQUIP reads equipment_list. NUM marks the
		/// count of values.
		/// </summary>
		public enum ItemCategory
		{
			BOOST = 0,
			SP,
			MAT,
			RECIPE_CLOTHES,
			RECIPE_HAND,
			RECIPE_FACE,
			RECIPE_BOOST,
			EQUIP,
			NUM
		};

        /// <summary>
        /// Server player response that holds most user state. It is null until SetParam. While it
        /// is null, most getters return 0, null or DateTime.MinValue, and most Update* methods
        /// return false without storing anything.
        /// </summary>
        private appNetElm_PlayerGet.Response m_DefaultParam;
		/// <summary>
		/// Copy of chara_list made by UpdateCharaList just before the live list is replaced.
		/// GetBackupChara* read it, so callers can compare old and new character data.
		/// </summary>
		private Dictionary<string, appNetworkElement.DataChara> m_BackupCharaList = new Dictionary<string, appNetworkElement.DataChara>();
		/// <summary>
		/// Snapshot of equipment_list made by UpdateEquipmentList before merging. It holds the same
		/// DataEquipment objects as the live list at that moment, so entries that are later
		/// replaced keep their old values here, but in-place lv or dressing_lv edits through the
		/// SetLevelUp/AddLevelUp methods also show here.
		/// </summary>
		private Dictionary<string, appNetworkElement.DataEquipment> m_BackupEquipList = new Dictionary<string, appNetworkElement.DataEquipment>();
        /// <summary>
        /// Area id to list of stage ids the player has seen opened. SaveCheckedOpenStage writes it
        /// as JSON to OP13PlayerPrefs after pruning it against the current progress.
        /// </summary>
        private Dictionary<string, List<string>> m_CheckedOpenStageList = new Dictionary<string, List<string>>();
		/// <summary>
		/// Transform slot contents, stored as JSON through OP13PlayerPrefs. AddUseTransform treats
		/// any slot at or below TransformType.NULL as free.
		/// </summary>
		private List<Player.TransformType> m_TransformSlotList = new List<Player.TransformType>();
		/// <summary>
		/// Recipe ids queued as newly gained. Duplicates are allowed, and RemoveGainRecipe removes
		/// one occurrence per call.
		/// </summary>
		private List<string> m_GainRecipeList = new List<string>();
		/// <summary>
		/// Presents appended by UpdatePresentList, including the list that comes with each SetParam
		/// response. They leave only through RemovePresentList, one index at a time.
		/// </summary>
		private List<appNetworkElement.DataPresent> m_PresentList = new List<appNetworkElement.DataPresent>();
		/// <summary>
		/// Ticket bonus packs keyed by id, merged by UpdateTicketBonus. Entries stay until one of
		/// the ClearTicketBonus methods removes them.
		/// </summary>
		private Dictionary<string, appNetworkElement.DataTicketBonus> m_TicketBonusList = new Dictionary<string, appNetworkElement.DataTicketBonus>();

		private appNetElm_PlayerGet.DataRankingResult m_RankingResult = null;
		private appNetElm_StaminaInbox.Response m_StaminaInbox = null;
		private bool m_FBInvitePopupStatus = false;

		private DateTime m_StaminaFlowTime = DateTime.MinValue;
		/// <summary>
		/// realtimeSinceStartup value at which sale_time_limit was received. GetShopSaleTimeLimit
		/// subtracts the seconds elapsed since this moment.
		/// </summary>
		private float m_SaleInfoUpdateTime = 0.0f;
		/// <summary>
		/// realtimeSinceStartup value at which stamina_info was received. next_recovery_time is
		/// counted down from this moment.
		/// </summary>
		private float m_StaminaUpdateTime = 0.0f;
		/// <summary>
		/// Stamina points counted as recovered locally since stamina_info arrived.
		/// GetNextRecoveryTime recomputes it and GetStamina adds it, so GetStamina shows recovery
		/// only as of the last GetNextRecoveryTime call.
		/// </summary>
		private int m_StaminaRecCount = 0;
		private float StaminaUpdateTime
		{
			get { return m_StaminaUpdateTime; }
			set { m_StaminaUpdateTime = value; }
		}
		/// <summary>
		/// Seconds since the last stamina info. It uses Time.realtimeSinceStartup, so the time
		/// scale has no effect on the countdown.
		/// </summary>
		private float StaminaElapsedSecond
		{
			get{ return Time.realtimeSinceStartup - StaminaUpdateTime; }
		}

		/// <summary>
		/// Loads both locally stored lists at construction. Each loader writes an empty list back
		/// when nothing is stored yet.
		/// </summary>
		public UserData( string key ) : base(key)
		{
			LoadCheckedOpenStage();
			LoadUseTransform();
		}

		/// <summary>
		/// Installs the response and resets both countdown baselines. It then drops items with zero
		/// or negative counts, re-sorts area records and marks every stage with an in_date as
		/// checked-open, which also saves that list. Returns false only for a null response.
		/// </summary>
		public bool SetParam( appNetElm_PlayerGet.Response response )
		{
			if( response == null ){ return false; }

			m_DefaultParam = response;
			// sale_time_limit and stamina next_recovery_time in the response count from this
			// moment, so both baselines must be reset together with the response.
			m_SaleInfoUpdateTime = Time.realtimeSinceStartup; 
			StaminaUpdateTime = Time.realtimeSinceStartup;
			RefreshItemList();
			SortStageRecord();
			// Runs after SortStageRecord because its save step prunes against IslandLastAreaId and
			// IslandLastStageId. Those take the last area and stage by index, so they depend on
			// the area order SortStageRecord produces.
			UpdateCheckedOpenStage();
			// プレゼント受け取り情報
			if(m_DefaultParam.present_list != null){
				// Presents are appended to those already held, not swapped in, so each call adds
				// the response's entries to the list.
				UpdatePresentList(m_DefaultParam.present_list);
			}
			// 招待ポップアップ表示ステータス
			UpdateInvitationPopupStatus(m_DefaultParam.invitation_popup_status);
			// ランキング報酬受け取り可能リスト情報
			if(m_DefaultParam.ranking_result_info != null){
				// UpdateRankingResult keeps the result only when at least one of the two weekly
				// ranks is non-zero.
				UpdateRankingResult( m_DefaultParam.ranking_result_info );
			}
			// チケット・ボーナスパック
			if( m_DefaultParam.ticket_bonus != null )
			{
				UpdateTicketBonus( m_DefaultParam.ticket_bonus );
			}
			return true;
		}
		/// <summary>
		/// UpdateCandy and the simple status setters below write one field of the response. Each
		/// returns false without storing when SetParam has not run.
		/// </summary>
		public bool UpdateCandy( int candy )
		{
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.candy = candy;
			return true;
		}
		public bool UpdateStar( int star )
		{
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.star = star;
			return true;
		}
		public bool UpdateStaminaInfo( appNetworkElement.DataStamina staminaInfo )
		{
			if( staminaInfo == null || m_DefaultParam == null ){ return false; }
			m_DefaultParam.stamina_info = staminaInfo;
			// Restarts the recovery countdown baseline, because the new next_recovery_time is
			// measured from the moment this info is received.
			StaminaUpdateTime = Time.realtimeSinceStartup;
			return true;
		}
		public bool UpdateStaminaStatus( int staminastatus )
		{
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.stamina_status = staminastatus;
			return true;
		}
		public bool UpdateStaminaSendStatus( int staminasendstatus )
		{
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.stamina_send_status = staminasendstatus;
			return true;
		}
		public bool UpdateStaminaBeggingStatus( int staminabeggingstatus )
		{
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.stamina_begging_status = staminabeggingstatus;
			return true;
		}
		/// <summary>
		/// The popup flag acts as a latch. A non-zero status sets it, a zero status returns false
		/// and leaves it as it was, and only ResetInvitationPopupStatus clears it.
		/// </summary>
		public bool UpdateInvitationPopupStatus( int invitationpopupstatus )
		{
			if( m_DefaultParam == null ){ return false; }
			if( invitationpopupstatus == 0 ){ return false; }
			m_FBInvitePopupStatus = true;
			return true;
		}
		public bool ResetInvitationPopupStatus()
		{
			if( m_DefaultParam == null ){ return false; }
			m_FBInvitePopupStatus = false;
			return true;
		}
		public bool UpdateInvitationStatus( int invitationstatus )
		{
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.invitation_status = invitationstatus;
			return true;
		}
		/// <summary>
		/// Merges area records by area id. For a known area it overwrites total_mileage and
		/// replaces or adds each incoming stage, keeping stages that are absent from the input. A
		/// new area is added only when it brings a stage list. The list is re-sorted at the end.
		/// </summary>
		public bool UpdateStageRecord( Dictionary<string, appNetworkElement.DataIslandAreaRecord> list )
		{
			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null || m_DefaultParam.island_record_list == null ){ return false; }

			// Snapshot of the existing area ids taken before the loop. Areas added during the loop
			// are not in it, which is harmless because the keys of list are unique.
			string[] areaIdList = null;
			if( m_DefaultParam.island_record_list.Keys.Count > 0 ){
				areaIdList = new string[ m_DefaultParam.island_record_list.Keys.Count ];
				m_DefaultParam.island_record_list.Keys.CopyTo( areaIdList, 0 );
			}

			foreach( string areakey in list.Keys ){
				if( areaIdList != null && System.Array.IndexOf(areaIdList, areakey) > -1) {
					m_DefaultParam.island_record_list[areakey].total_mileage = list[areakey].total_mileage;
					if( list[areakey].stage_record_list != null ){
						string[] list_keys = new string[ list[areakey].stage_record_list.Keys.Count ];
						list[areakey].stage_record_list.Keys.CopyTo( list_keys, 0 );

						string[] stageIdList = null;
						// For an area that already exists, its stage_record_list is dereferenced
						// here, so that area must already hold a non-null stage list.
						if( m_DefaultParam.island_record_list[areakey].stage_record_list.Keys.Count > 0 ){
							stageIdList = new string[ m_DefaultParam.island_record_list[areakey].stage_record_list.Keys.Count ];
							m_DefaultParam.island_record_list[areakey].stage_record_list.Keys.CopyTo( stageIdList, 0 );
						}

						for( int i = 0; i < list_keys.Length; ++i ){
							if( stageIdList != null && System.Array.IndexOf(stageIdList, list_keys[i]) > -1 ){
								m_DefaultParam.island_record_list[areakey].stage_record_list[ list_keys[i] ] = list[areakey].stage_record_list[ list_keys[i] ];
							}else{
								appNetworkElement.DataIslandStageRecord record = list[areakey].stage_record_list[ list_keys[i] ];
								m_DefaultParam.island_record_list[areakey].stage_record_list.Add( list_keys[i], record );
							}
						}
					}
				}else{
					// An incoming area without a stage list is skipped completely, including its
					// total_mileage.
					if( list[areakey].stage_record_list != null ){
						appNetworkElement.DataIslandAreaRecord record = new appNetworkElement.DataIslandAreaRecord();
						string[] list_keys = new string[ list[areakey].stage_record_list.Keys.Count ];
						list[areakey].stage_record_list.Keys.CopyTo( list_keys, 0 );
						record.total_mileage = list[areakey].total_mileage;
						record.stage_record_list = new Dictionary<string, appNetworkElement.DataIslandStageRecord>();
						for( int i = 0; i < list_keys.Length; ++i ){
							appNetworkElement.DataIslandStageRecord cellrecord = new appNetworkElement.DataIslandStageRecord();
							// The record stored is the caller's own DataIslandStageRecord object,
							// so stage records are shared with the input dictionary, not copied.
							cellrecord = list[ areakey ].stage_record_list[ list_keys[i] ];
							record.stage_record_list.Add( list_keys[i], cellrecord );
						}
						m_DefaultParam.island_record_list.Add( areakey, record );
					}
				}
			}
			// Re-sorting puts newly added areas into their place in the ascending id order that
			// the index-based getters and IslandLastAreaId depend on.
			SortStageRecord();
			return true;
		}
		public bool UpdateStageRecord( appNetworkElement.DataFreeRunRecord data )
		{
			if( data == null ){ return false; }
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.free_record = data;
			return true;
		}
		/// <summary>
		/// First rebuilds m_BackupCharaList from the current chara_list, keyed by chara_id, and
		/// then replaces chara_list with the input by reference. The backup step needs SetParam to
		/// have run with a non-null chara_list. An empty input still refreshes the backup but
		/// returns false without replacing.
		/// </summary>
		public bool UpdateCharaList( Dictionary<string, appNetworkElement.DataChara> list )
		{
			if( m_BackupCharaList == null ){
				m_BackupCharaList = new Dictionary<string, appNetworkElement.DataChara>();
			}
			m_BackupCharaList.Clear();
			foreach( string key in m_DefaultParam.chara_list.Keys ){
				// Copies each field into a new object, so later edits to the live list, such as
				// TransformRelease setting chara_unlock, do not reach the backup.
				appNetworkElement.DataChara backup = new appNetworkElement.DataChara();
				backup.chara_id = m_DefaultParam.chara_list[ key ].chara_id;
				backup.chara_unlock = m_DefaultParam.chara_list[ key ].chara_unlock;
				backup.exp = m_DefaultParam.chara_list[ key ].exp;
				backup.lv = m_DefaultParam.chara_list[ key ].lv;
				m_BackupCharaList.Add( backup.chara_id, backup );
			}

			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.chara_list = list;
			return true;
		}
		/// <summary>
		/// Merges item counts. Existing keys take the new count, clamped to HAVE_MAX_ITEM, and a
		/// new key is added only with a positive count. RefreshItemList then removes entries at
		/// zero or below, so sending 0 for an owned item removes it, and sending 10000 stores 9999.
		/// </summary>
		public bool UpdateItemList( Dictionary<string, appNetworkElement.DataItemCount> list )
		{
			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null || m_DefaultParam.item_list == null ){ return false; }
			foreach( string key in list.Keys ){
				if( m_DefaultParam.item_list.ContainsKey( key ) ){
					m_DefaultParam.item_list[ key ].num = list[ key ].num;
					if( m_DefaultParam.item_list[key].num > HAVE_MAX_ITEM ){
						m_DefaultParam.item_list[key].num = HAVE_MAX_ITEM;
					}
				}else{
					if( list[key].num > 0 ){
						appNetworkElement.DataItemCount num = new appNetworkElement.DataItemCount();
						num.num = list[ key ].num;
						if( num.num > HAVE_MAX_ITEM ){
							num.num = HAVE_MAX_ITEM;
						}
						m_DefaultParam.item_list.Add( key, num );
					}
				}
			}
			RefreshItemList();
			return true;
		}
        /// <summary>
        /// Same merge as the overload above, for the item dictionary of the free-run start
        /// response: clamp to HAVE_MAX_ITEM, skip non-positive new entries, then drop entries at
        /// zero or below.
        /// </summary>
        public bool UpdateItemList(Dictionary<string, appNetElm_FreeRunStart.DataItem> list)
        {
            if (list == null || list.Count <= 0) { return false; }
            if (m_DefaultParam == null || m_DefaultParam.item_list == null) { return false; }
            foreach (string key in list.Keys)
            {
                if (m_DefaultParam.item_list.ContainsKey(key))
                {
                    m_DefaultParam.item_list[key].num = list[key].num;
                    if (m_DefaultParam.item_list[key].num > HAVE_MAX_ITEM)
                    {
                        m_DefaultParam.item_list[key].num = HAVE_MAX_ITEM;
                    }
                }
                else
                {
                    if (list[key].num > 0)
                    {
                        appNetworkElement.DataItemCount num = new appNetworkElement.DataItemCount();
                        num.num = list[key].num;
                        if (num.num > HAVE_MAX_ITEM)
                        {
                            num.num = HAVE_MAX_ITEM;
                        }
                        m_DefaultParam.item_list.Add(key, num);
                    }
                }
            }
            RefreshItemList();
            return true;
        }
		/// <summary>
		/// Removes item entries whose count is zero or negative. The item getters and the category
		/// counts therefore only see owned items.
		/// </summary>
		public void RefreshItemList()
		{
			if( m_DefaultParam == null || m_DefaultParam.item_list == null ){ return; }
			// Keys are collected first and removed afterwards, because a Dictionary cannot be
			// changed while its keys are being enumerated.
			List<string> removeList = new List<string>();
            foreach (string key in m_DefaultParam.item_list.Keys)
            {
				if( m_DefaultParam.item_list[key].num <= 0 ){
					removeList.Add( key );
				}
			}
			for( int i = 0; i < removeList.Count; ++i ){
				m_DefaultParam.item_list.Remove( removeList[i] );
			}
		}

		public bool UpdateEquipment( appNetworkElement.DataEquipped equipment )
		{
			if( equipment == null ){ return false; }
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.equipment = equipment;
			return true;
		}
		/// <summary>
		/// Sets lv on every equipment entry, with values below 1 raised to 1. dressing_lv is not
		/// touched, so it can end up above the new lv.
		/// </summary>
		public void SetLevelUpEquipment( int level )
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.equipment_list == null ){ return; }
			if( level <= 0 ){ level =1; }
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				m_DefaultParam.equipment_list[key].lv = level;
			}
		}
		/// <summary>
		/// Adds level to every equipment's lv and caps each at the max rank of the catalog entry
		/// for one fixed equipment id. If that entry is missing, maxlevel stays 0 and every lv ends
		/// at 0. For example, lv 3 plus 2 gives 5, which is above 0, so it becomes 0.
		/// </summary>
		public void AddLevelUpEquipment( int level )
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.equipment_list == null ){ return; }
			int maxlevel = 0;
			appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData( "Equip_000" );
			if( data != null ){
				maxlevel = data.GetMaxRank();
			}
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				m_DefaultParam.equipment_list[key].lv += level;
				if( m_DefaultParam.equipment_list[key].lv > maxlevel){
					m_DefaultParam.equipment_list[key].lv = maxlevel;
				}
			}
		}
		/// <summary>
		/// Sets dressing_lv on every equipment entry, with negatives raised to 0 and the result
		/// capped at that equipment's own lv. For example, level 6 on an lv 4 item stores 4.
		/// </summary>
		public void SetLevelUpEquipmentDressing( int level )
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.equipment_list == null ){ return; }
			if( level < 0 ){ level =0; }
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				m_DefaultParam.equipment_list[key].dressing_lv = level;
				if( m_DefaultParam.equipment_list[key].dressing_lv > m_DefaultParam.equipment_list[key].lv){
					m_DefaultParam.equipment_list[key].dressing_lv = m_DefaultParam.equipment_list[key].lv;
				}
			}
		}
		/// <summary>
		/// Adds to dressing_lv and caps the result at lv. A negative argument lowers dressing_lv
		/// with no floor.
		/// </summary>
		public void AddLevelUpEquipmentDressing( int level )
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.equipment_list == null ){ return; }
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				m_DefaultParam.equipment_list[key].dressing_lv += level;
				if( m_DefaultParam.equipment_list[key].dressing_lv > m_DefaultParam.equipment_list[key].lv){
					m_DefaultParam.equipment_list[key].dressing_lv = m_DefaultParam.equipment_list[key].lv;
				}
			}
		}

		/// <summary>
		/// Snapshots equipment_list into m_BackupEquipList and then merges the input. Existing keys
		/// are replaced by the incoming object, and new keys are added only when lv is above 0. The
		/// snapshot step needs SetParam to have run with a non-null equipment_list.
		/// </summary>
		public bool UpdateEquipmentList( Dictionary<string, appNetworkElement.DataEquipment> list )
		{
			if( m_BackupEquipList == null ){
				m_BackupEquipList = new Dictionary<string, appNetworkElement.DataEquipment>();
			}
			m_BackupEquipList.Clear();
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				appNetworkElement.DataEquipment backup = new appNetworkElement.DataEquipment();
				// The backup holds the same object as the live list, not a copy. The new
				// DataEquipment created on the line before is discarded.
				backup = m_DefaultParam.equipment_list[ key ];
				m_BackupEquipList.Add( key, backup );
			}
			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null || m_DefaultParam.equipment_list == null ){ return false; }
			foreach( string key in list.Keys ){
				if( m_DefaultParam.equipment_list.ContainsKey( key ) ){
					m_DefaultParam.equipment_list[key] = list[key];
				}else{
					if( list[key].lv > 0 ){
						appNetworkElement.DataEquipment equip = new appNetworkElement.DataEquipment();
						equip = list[key];
						m_DefaultParam.equipment_list.Add( key, equip );
					}
				}
			}
			return true;
		}
		/// <summary>
		/// Merges recipes by key. A known key has its id overwritten, and a new key is added only
		/// with a non-empty id. SortRecipeList then reorders the whole list by the number in its
		/// keys.
		/// </summary>
		public bool UpdateRecipeList( Dictionary<string, appNetworkElement.DataRecipes> list )
		{
			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null || m_DefaultParam.recipes_list == null ){ return false; }
			foreach( string key in list.Keys ){
				if( m_DefaultParam.recipes_list.ContainsKey( key ) ){
					m_DefaultParam.recipes_list[key].id = list[key].id;
				}else{
					if( !String.IsNullOrEmpty(list[key].id) ){
						appNetworkElement.DataRecipes recipes = new appNetworkElement.DataRecipes();
						recipes.id = list[key].id;
						m_DefaultParam.recipes_list.Add( key, recipes );
					}
				}
			}
			SortRecipeList();
			return true;
		}
		/// <summary>
		/// Shop-verify variant. A known key is matched by the input key, but a new recipe is stored
		/// under its id value, so the new key equals the recipe id whatever the input key was.
		/// </summary>
		public bool UpdateRecipeList( Dictionary<string, appNetElm_ShopVerify.DataRecipes> list )
		{
			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null || m_DefaultParam.recipes_list == null ){ return false; }
			foreach( string key in list.Keys ){
				if( m_DefaultParam.recipes_list.ContainsKey( key ) ){
					m_DefaultParam.recipes_list[ key ].id = list[key].id;
				}else{
					if( !String.IsNullOrEmpty(list[key].id) ){
						appNetworkElement.DataRecipes recipes = new appNetworkElement.DataRecipes();
						recipes.id = list[key].id;
						m_DefaultParam.recipes_list.Add( list[ key ].id, recipes );
					}
				}
			}
			SortRecipeList();
			return true;
		}
		/// <summary>
		/// Rebuilds recipes_list in ascending order of the number after the recipe prefix in each
		/// key. It works by repeated selection of the minimum, so it costs O(n²) key scans. The
		/// resulting order is the order in which entries are re-added to the emptied dictionary.
		/// </summary>
		private void SortRecipeList()
		{
			if( m_DefaultParam == null || m_DefaultParam.recipes_list == null ){ return; }
			Dictionary<string,appNetworkElement.DataRecipes> list = new Dictionary<string, appNetworkElement.DataRecipes>( m_DefaultParam.recipes_list );
			m_DefaultParam.recipes_list.Clear();
			while( list.Count > 0 ){
				int minNum = 0;
				string minId = null;
				foreach( string key in list.Keys ){
					int num = 0;
					// Parses the text after the fixed prefix length as a number. Keys shorter than
					// the prefix throw from Substring, and non-numeric suffixes parse as 0 and
					// sort first. For example, Recipe_00012 and Recipe_00003 are re-added as 00003
					// and then 00012.
					Int32.TryParse( key.Substring( ("Recipe_").Length ), out num );
					// The first key seen becomes the starting minimum. Only a strictly smaller
					// number replaces it, so keys with equal numbers keep their enumeration order.
					if( String.IsNullOrEmpty( minId ) ){
						minNum = num;
						minId = key;
					}else if( num < minNum ){
						minNum = num;
						minId = key;
					}
				}
				if( !String.IsNullOrEmpty( minId ) ){
					m_DefaultParam.recipes_list.Add( minId, list[minId] );
					list.Remove( minId );
				}
			}
		}
		/// <summary>
		/// Validity is checked against the dictionary key, but the id stored in the queue comes
		/// from the entry's id value.
		/// </summary>
		public void UpdateGainRecipeList( Dictionary<string, appNetworkElement.DataRecipes> list )
		{
			if( list == null || list.Count <= 0 ){ return; }
			if( m_GainRecipeList == null ){ m_GainRecipeList = new List<string>(); }
			foreach( string key in list.Keys ){
				 if( IsValidRecipe( key ) ){
					m_GainRecipeList.Add( list[key].id );
				}
			}
		}
		/// <summary>
		/// Queues each id in the array that passes IsValidRecipe. Repeated ids are queued again.
		/// </summary>
		public void UpdateGainRecipeList( string[] list )
		{
			if( list == null || list.Length <= 0 ){ return; }
			if( m_GainRecipeList == null ){ m_GainRecipeList = new List<string>(); }
			for( int i = 0; i < list.Length; ++i ){
				if( IsValidRecipe( list[ i ] ) ){
					m_GainRecipeList.Add( list[ i ] );
				}
			}
		}

		public int GetGainRecipeNum()
		{
			if( m_GainRecipeList == null ){ return 0; }
			return m_GainRecipeList.Count;
		}
		public string GetGainRecipe( int index )
		{
			// A negative index passes this check and throws from the list indexer.
			if( m_GainRecipeList == null || index >= m_GainRecipeList.Count ){ return null; }
			return m_GainRecipeList[ index ];
		}
		/// <summary>
		/// List.Remove takes only the first matching occurrence, so a recipe queued twice needs two
		/// calls.
		/// </summary>
		public void RemoveGainRecipe( string str )
		{
			if( String.IsNullOrEmpty( str ) ){ return; }
			if( m_GainRecipeList == null || m_GainRecipeList.Contains( str ) == false ){ return; }
			m_GainRecipeList.Remove( str );
		}

		/// <summary>
		/// Replaces mission_list by reference. An empty input returns false and keeps the old list.
		/// </summary>
		public bool UpdateMissionList( Dictionary<string, appNetworkElement.DataMission> list )
		{
			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null ){ return false; }
			m_DefaultParam.mission_list = list;
			return true;
		}

		/// <summary>
		/// Merges tutorial steps by key. A known key gets only a new in_date, and a new key is
		/// added only when its in_date is set. Every incoming step, stored or not, is also marked
		/// done in OP13PlayerPrefs, which is saved once after the loop.
		/// </summary>
		public bool UpdateTutorialList( Dictionary<string, appNetElm_PlayerGet.DataTutorial> list )
		{
			if( list == null || list.Count <= 0 ){ return false; }
			if( m_DefaultParam == null ){ return false; }
			if( m_DefaultParam == null || m_DefaultParam.tutorial_list == null ){ return false; }
			foreach( string key in list.Keys ){
				if( m_DefaultParam.tutorial_list.ContainsKey( key ) ){
					m_DefaultParam.tutorial_list[key].in_date = list[key].in_date;
				}else{
					if( list[key].in_date != DateTime.MinValue )
					{
						appNetElm_PlayerGet.DataTutorial num = new appNetElm_PlayerGet.DataTutorial();
						num.step = list[key].step;
						num.in_date = list[key].in_date;
						m_DefaultParam.tutorial_list.Add( key, num );
					}
				}

				// OP13互換
				OP13PlayerPrefs.Instance.SetDoneTutorial(list[key].step);
			}

			// OP13互換
			OP13PlayerPrefs.Instance.Save();
			return true;
		}

		/// <summary>
		/// Appends the whole array. A null or empty array returns false without a change.
		/// </summary>
		public bool UpdatePresentList( appNetworkElement.DataPresent[] list )
		{
			if( list == null || list.Length <= 0 ){ return false; }
			if( m_PresentList == null ){ return false; }
			m_PresentList.AddRange( list );
			return true;
		}

		/// <summary>
		/// result and both nested ranking entries must be non-null. When both weekly ranks are 0,
		/// the previously stored result is kept and false is returned.
		/// </summary>
		public bool UpdateRankingResult( appNetElm_PlayerGet.DataRankingResult result )
		{
			if( result.ranking_weekly_high_score.rank == 0 && result.ranking_weekly_total_mileage.rank == 0 )
			{
				return false;
			}
			m_RankingResult = result;
			return true;
		}

		/// <summary>
		/// Adds one stage id to an area's list, creating the list if needed. There is no duplicate
		/// check, so repeated calls add the id again. The save that follows also prunes entries
		/// beyond the current progress.
		/// </summary>
		public void UpdateCheckedOpenStage( string areaId, string stageId )
		{
			if( m_CheckedOpenStageList == null ){ return; }
			if( m_CheckedOpenStageList.ContainsKey( areaId ) == false ){
				List<string> stageList = new List<string>();
				stageList.Add( stageId );
				m_CheckedOpenStageList.Add( areaId, stageList );
			}else{
				// A null list stored under an existing area key, as JSON loading can produce, is
				// left as it is and this stage is not recorded.
				if( m_CheckedOpenStageList[areaId] != null ){
					m_CheckedOpenStageList[areaId].Add( stageId );
				}
			}
			SaveCheckedOpenStage();
		}
		/// <summary>
		/// Marks every recorded stage that has an in_date as checked-open, skipping ids already
		/// present. Every area with a stage list gets an entry, possibly an empty one, and the
		/// result is saved.
		/// </summary>
		public void UpdateCheckedOpenStage()
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.island_record_list == null ){ return; }
			if( m_CheckedOpenStageList == null ){
				m_CheckedOpenStageList = new Dictionary<string, List<string>>();
			}
			foreach( string areaKey in m_DefaultParam.island_record_list.Keys ){
				if( m_DefaultParam.island_record_list[areaKey].stage_record_list == null ){ continue; }
				if( m_CheckedOpenStageList.ContainsKey( areaKey ) == false ){
					m_CheckedOpenStageList.Add( areaKey, new List<string>() );
				}
				foreach( string stageKey in m_DefaultParam.island_record_list[areaKey].stage_record_list.Keys ){
					if( m_CheckedOpenStageList[areaKey].Contains( stageKey ) == false &&
					    m_DefaultParam.island_record_list[areaKey].stage_record_list[stageKey].in_date != DateTime.MinValue ){
						m_CheckedOpenStageList[areaKey].Add( stageKey );
					}
				}
			}
            SaveCheckedOpenStage();
		}
		/// <summary>
		/// Reads the stored JSON. With nothing stored, it starts an empty dictionary and writes it
		/// back at once, so later loads find a value.
		/// </summary>
		public void LoadCheckedOpenStage()
		{
			string jsonString = string.Empty;
			jsonString = OP13PlayerPrefs.Instance.GetStageOpenCheckList();

			if( String.IsNullOrEmpty( jsonString ) ){
				m_CheckedOpenStageList = new Dictionary<string, List<string>>();
				SaveCheckedOpenStage();
			}else{
				m_CheckedOpenStageList = LitJson.JsonMapper.ToObject<Dictionary<string, List<string>>>( jsonString );
			}
		}
		/// <summary>
		/// Prunes before serializing, so the stored JSON holds only stages up to one past the
		/// current last stage.
		/// </summary>
		public void SaveCheckedOpenStage()
		{
			RefreshCheckedOpenStage();
			string jsonString = LitJson.JsonMapper.ToJson( m_CheckedOpenStageList );
			OP13PlayerPrefs.Instance.SetStageOpenCheckList( jsonString );
		}

		/// <summary>
		/// Removes areas whose number is above the current last area, and, inside that last area
		/// only, stages numbered more than one past the last stage. Non-numeric area ids count as
		/// 100000, and stage ids have st removed, with 1 used when they do not parse. Example: last
		/// area 200000, last stage st03; area 300000 is removed, and in area 200000 st05 is removed
		/// while st04 stays.
		/// </summary>
		private void RefreshCheckedOpenStage()
		{
			if( m_CheckedOpenStageList == null ){ return; }
			int playingLastAreaNum = 0;
			// IslandLastAreaId yields the fallback 100000 when there are no records, so with no
			// data only areas numbered 100000 or below survive.
			if(int.TryParse( IslandLastAreaId, out playingLastAreaNum ) == false ){
				playingLastAreaNum = 100000;
			}
			int playingLastStageNum = 0;
			// IslandLastStageId falls back to st01, which parses as 1 after removing st.
			if(int.TryParse( IslandLastStageId.Replace("st",string.Empty), out playingLastStageNum ) == false ){
				playingLastStageNum = 1;
			}
			List<string> removeAreaKeyList = new List<string>();
			foreach( string areakey in m_CheckedOpenStageList.Keys ){
				int areaNum = 0;
				if(int.TryParse( areakey, out areaNum ) == false ){
					areaNum = 100000;
				}
				if( areaNum > playingLastAreaNum ){
					removeAreaKeyList.Add( areakey );
					continue;
				}
				List<string> removeStageKeyList = new List<string>();
				foreach( string stagekey in m_CheckedOpenStageList[ areakey ] ){
					int stageNum = 0;
					if(int.TryParse( stagekey.Replace("st",string.Empty), out stageNum ) == false ){
						stageNum = 1;
					}
					// Stages are pruned only in the last area. Areas before it keep all their
					// checked stages.
					if( areaNum == playingLastAreaNum && stageNum > playingLastStageNum + 1 ){
						removeStageKeyList.Add( stagekey );
					}
				}
				foreach( string stagekey in removeStageKeyList ){
					m_CheckedOpenStageList[ areakey ].Remove( stagekey );
				}
			}
			foreach( string areakey in removeAreaKeyList ){
				m_CheckedOpenStageList.Remove( areakey );
			}
		}
		/// <summary>
		/// False when the area has no entry or the stage is not listed in it.
		/// </summary>
		public bool GetCheckedOpenStage( string areaId, string stageId )
		{
			if( m_CheckedOpenStageList == null ){ return false; }
			if( m_CheckedOpenStageList.ContainsKey( areaId ) &&
			    m_CheckedOpenStageList[areaId].Contains( stageId ) ){
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes by position. A negative index passes the guard and throws from RemoveAt.
		/// </summary>
		public bool RemovePresentList( int index )
		{
			if( m_PresentList == null || m_PresentList.Count <= 0 || index >= m_PresentList.Count ){ return false; }
			m_PresentList.RemoveAt( index );
			return true;
		}
		public bool RemoveRankingResult()
		{
			m_RankingResult = null;
			return true;
		}
		/// <summary>
		/// Merges tickets by key, replacing or adding. Tickets missing from the input stay in the
		/// list.
		/// </summary>
		public void UpdateTicket( Dictionary<string, appNetworkElement.DataTicket> ticket_list )
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.ticket_list == null ){ return; }
			if( ticket_list == null ){ return; }

			foreach( string key in ticket_list.Keys )
			{
				if( m_DefaultParam.ticket_list.ContainsKey( key ) )
				{
					m_DefaultParam.ticket_list[ key ] = ticket_list[ key ];
				}else{
					m_DefaultParam.ticket_list.Add( key, ticket_list[ key ] );
				}
			}
		}
		public int GetTicketNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.ticket_list == null ){ return 0; }
			return m_DefaultParam.ticket_list.Count;
		}
		/// <summary>
		/// The index is a position in ticket_list's key enumeration order. Each call copies all
		/// keys, so a loop over indices costs O(n²).
		/// </summary>
		public string GetTicketId( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.ticket_list == null || index >= m_DefaultParam.ticket_list.Count ){ return null; }
			string[] keys = new string[ m_DefaultParam.ticket_list.Keys.Count ];
			m_DefaultParam.ticket_list.Keys.CopyTo( keys, 0 );
			return keys[ index ];
		}
		/// <summary>
		/// Whole days from the latest server date to the ticket's valid date, with the time of day
		/// dropped from both. Valid on the 10th with the server at 23:59 on the 8th gives 2. The
		/// value is negative once the date has passed.
		/// </summary>
		public int GetTicketDays( int index )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.ticket_list == null || index >= m_DefaultParam.ticket_list.Count ){ return 0; }
			string[] keys = new string[ m_DefaultParam.ticket_list.Count ];
			m_DefaultParam.ticket_list.Keys.CopyTo( keys, 0 );
			// Truncating both values to midnight counts calendar days, not 24-hour spans.
			DateTime serverTime = appNetworkElement.LatestServerDate;
			serverTime = new DateTime( serverTime.Year, serverTime.Month, serverTime.Day );
			DateTime validTime = m_DefaultParam.ticket_list[ keys[ index ] ].valid_date;
			validTime = new DateTime( validTime.Year, validTime.Month, validTime.Day );
			TimeSpan validSpan = validTime - serverTime;
			return validSpan.Days;
		}
		public int GetTicketDays( string id )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.ticket_list == null || m_DefaultParam.ticket_list.ContainsKey( id ) == false ){ return 0; }
			DateTime serverTime = appNetworkElement.LatestServerDate;
			serverTime = new DateTime( serverTime.Year, serverTime.Month, serverTime.Day );
			DateTime validTime = m_DefaultParam.ticket_list[ id ].valid_date;
			validTime = new DateTime( validTime.Year, validTime.Month, validTime.Day );
			TimeSpan validSpan = validTime - serverTime;
			return validSpan.Days;
		}
		public int GetTicketLoginDates( int index )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.ticket_list == null || index >= m_DefaultParam.ticket_list.Keys.Count ){ return 0; }
			string[] keys = new string[ m_DefaultParam.ticket_list.Keys.Count ];
			m_DefaultParam.ticket_list.Keys.CopyTo( keys, 0 );
			return m_DefaultParam.ticket_list[ keys[ index ] ].login_dates;
		}
		public int GetTicketLoginDates( string id )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.ticket_list == null || m_DefaultParam.ticket_list.ContainsKey( id ) == false ){ return 0; }
			return m_DefaultParam.ticket_list[ id ].login_dates;
		}
		/// <summary>
		/// Merges ticket info by key, replacing or adding. Entries missing from the input are kept.
		/// </summary>
		public void UpdateTicketInfo( Dictionary<string, appNetworkElement.DataTicketInfo> ticket_info )
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.ticket_info == null ){ return; }
			if( ticket_info == null ){ return; }

			foreach( string key in ticket_info.Keys )
			{
				if( m_DefaultParam.ticket_info.ContainsKey( key ) )
				{
					m_DefaultParam.ticket_info[ key ] = ticket_info[ key ];
				}else{
					m_DefaultParam.ticket_info.Add( key, ticket_info[ key ] );
				}
			}
		}
		public int GetTicketInfoNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.ticket_info == null ){ return 0; }
			return m_DefaultParam.ticket_info.Count;
		}
		public string GetTicketInfoId( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.ticket_info == null || index >= m_DefaultParam.ticket_info.Count ){ return null; }
			string[] keys = new string[ m_DefaultParam.ticket_info.Keys.Count ];
			m_DefaultParam.ticket_info.Keys.CopyTo( keys, 0 );
			return keys[ index ];
		}
		public appNetworkElement.DataTicketInfo GetTicketInfo( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.ticket_info == null || index >= m_DefaultParam.ticket_info.Count ){ return null; }
			string[] keys = new string[ m_DefaultParam.ticket_info.Keys.Count ];
			m_DefaultParam.ticket_info.Keys.CopyTo( keys, 0 );
			return m_DefaultParam.ticket_info[ keys[ index ] ];
		}
		/// <summary>
		/// A null or empty id returns null before the dictionary is touched.
		/// </summary>
		public appNetworkElement.DataTicketInfo GetTicketInfo( string id )
		{
			if( m_DefaultParam == null ){ return null; }
			if( String.IsNullOrEmpty( id ) ){ return null; }
			if( m_DefaultParam.ticket_info == null || m_DefaultParam.ticket_info.ContainsKey( id ) == false ){ return null; }
			return m_DefaultParam.ticket_info[ id ];
		}

		/// <summary>
		/// ticket_bonus must be non-null here. SetParam checks this before calling, and other
		/// callers must do the same.
		/// </summary>
		public void UpdateTicketBonus( Dictionary<string, appNetworkElement.DataTicketBonus> ticket_bonus )
		{
			if( m_TicketBonusList == null ){ return; }
			foreach( string key in ticket_bonus.Keys )
			{
				if( m_TicketBonusList.ContainsKey( key ) )
				{
					m_TicketBonusList[ key ] = ticket_bonus[ key ];
				}else{
					m_TicketBonusList.Add( key, ticket_bonus[ key ] );
				}
			}
		}
		/// <summary>
		/// The index is a position in the bonus dictionary's key order. A negative index passes the
		/// guard and throws from the array.
		/// </summary>
		public void ClearTicketBonus( int index )
		{
			if( m_TicketBonusList == null ){ return; }
			if( index >= m_TicketBonusList.Keys.Count ){ return; }
			string[] keys = new string[ m_TicketBonusList.Keys.Count ];
			m_TicketBonusList.Keys.CopyTo( keys, 0 );
			m_TicketBonusList.Remove( keys[ index ] );
		}
		public void ClearTicketBonus( string key )
		{
			if( m_TicketBonusList == null ){ return; }
			if( m_TicketBonusList.ContainsKey( key ) == false ){ return; }
			m_TicketBonusList.Remove( key );
		}
		public void ClearAllTicketBonus()
		{
			if( m_TicketBonusList == null ){ return; }
			m_TicketBonusList.Clear();
		}
		public int GetTicketBonusNum()
		{
			if( m_TicketBonusList == null ){ return 0; }
			return m_TicketBonusList.Count;
		}
		public string GetTicketBonusId( int index )
		{
			if( m_TicketBonusList == null ){ return null; }
			if( index >= m_TicketBonusList.Keys.Count ){ return null; }
			string[] keys = new string[ m_TicketBonusList.Keys.Count ];
			m_TicketBonusList.Keys.CopyTo( keys, 0 );
			return keys[ index ];
		}
		public int GetTicketBonusDays( int index )
		{
			if( m_TicketBonusList == null ){ return 0; }
			if( index >= m_TicketBonusList.Keys.Count ){ return 0; }
			string[] keys = new string[ m_TicketBonusList.Keys.Count ];
			m_TicketBonusList.Keys.CopyTo( keys, 0 );
			return m_TicketBonusList[ keys[ index ] ].days;
		}
		public int GetTicketBonusDays( string key )
		{
			if( m_TicketBonusList == null ){ return 0; }
			if( m_TicketBonusList.ContainsKey( key ) == false ){ return 0; }
			return m_TicketBonusList[ key ].days;
		}
		public appNetworkElement.DataTicketBonusInfo[] GetTicketBonusInfo( int index )
		{
			if( m_TicketBonusList == null ){ return null; }
			if( index >= m_TicketBonusList.Keys.Count ){ return null; }
			string[] keys = new string[ m_TicketBonusList.Keys.Count ];
			m_TicketBonusList.Keys.CopyTo( keys, 0 );
			return m_TicketBonusList[ keys[ index ] ].bonus_list;
		}
		public appNetworkElement.DataTicketBonusInfo[] GetTicketBonusInfo( string key )
		{
			if( m_TicketBonusList == null ){ return null; }
			if( m_TicketBonusList.ContainsKey( key ) == false ){ return null; }
			return m_TicketBonusList[ key ].bonus_list;
		}

		/// <summary>
		/// Builds a new inbox that keeps only requests whose facebook_id matches a friend known to
		/// FaceBookData. A list that is missing in the response stays null. response must be
		/// non-null. Without SetParam the inbox is cleared and false is returned.
		/// </summary>
		public bool UpdateStaminaInbox( appNetElm_StaminaInbox.Response response )
		{
			if( m_DefaultParam == null ){ m_StaminaInbox = null; return false; }
			// Only the three request lists are carried over into the new response. Its other
			// fields keep their defaults.
			appNetElm_StaminaInbox.Response newResponse = new appNetElm_StaminaInbox.Response();
			if( response.begging_list != null ){
				List<appNetworkElement.DataStaminaRequest> begging_list = new List<appNetworkElement.DataStaminaRequest>();
				foreach( appNetworkElement.DataStaminaRequest data in response.begging_list ){
					string facebookid = data.facebook_id;
					// Requests from users who are not in the friend data are dropped from the
					// stored inbox.
					FBStructures.User fData = sysMonoSingleton<FaceBookData>.instance.GetFriendData( facebookid );
					if( fData == null ){ continue; }
					begging_list.Add( data );
				}
				newResponse.begging_list = begging_list.ToArray();
			}
			if( response.request_list != null ){
				List<appNetworkElement.DataStaminaRequest> request_list = new List<appNetworkElement.DataStaminaRequest>();
				foreach( appNetworkElement.DataStaminaRequest data in response.request_list ){
					string facebookid = data.facebook_id;
					FBStructures.User fData = sysMonoSingleton<FaceBookData>.instance.GetFriendData( facebookid );
					if( fData == null ){ continue; }
					request_list.Add( data );
				}
				newResponse.request_list = request_list.ToArray();
			}
			if( response.return_list != null ){
				List<appNetworkElement.DataStaminaRequest> return_list = new List<appNetworkElement.DataStaminaRequest>();
				foreach( appNetworkElement.DataStaminaRequest data in response.return_list ){
					string facebookid = data.facebook_id;
					FBStructures.User fData = sysMonoSingleton<FaceBookData>.instance.GetFriendData( facebookid );
					if( fData == null ){ continue; }
					return_list.Add( data );
				}
				newResponse.return_list = return_list.ToArray();
			}

			m_StaminaInbox = newResponse;
			return true;
		}
		/// <summary>
		/// True when any of the three filtered lists holds at least one entry.
		/// </summary>
		public bool IsStaminaInbox()
		{
			if( m_StaminaInbox != null ){
				// UpdateStaminaInbox leaves a list null when the server omitted it, and a null
				// list counts as empty.
				if( ( m_StaminaInbox.begging_list != null && m_StaminaInbox.begging_list.Length > 0 ) ||
				    ( m_StaminaInbox.request_list != null && m_StaminaInbox.request_list.Length > 0 ) ||
				    ( m_StaminaInbox.return_list != null && m_StaminaInbox.return_list.Length > 0 ) ){
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Facebook連携中かどうかを返却.
		/// </summary>
		/// <returns><c>true</c>連携中、<c>false</c>連携なし</returns>
		public bool IsFacebookLinked()
		{
			// Only status 1 counts as linked. Any other value returns false, while
			// GetFacebookStatus exposes the raw number.
			if( m_DefaultParam == null ){ return false; }
			if( m_DefaultParam.facebook_status == 1 ){ return true; }
			return false;
		}
		/// <summary>
		/// Facebook連携をリセットする.
		/// </summary>
		public void ResetFacebookLink()
		{
			if( m_DefaultParam == null ){ return; }
			m_DefaultParam.facebook_status = 0;
		}
		/// <summary>
		/// Facebook連携中に更新.
		/// </summary>
		public void UpdateFacebookLinked()
		{
			if( m_DefaultParam == null ){ return; }
			m_DefaultParam.facebook_status = 1;
		}

		public int GetFacebookStatus()
		{
			if (m_DefaultParam == null) { return 0; } 
			return m_DefaultParam.facebook_status;
		}

		/// <summary>
		/// Stores the new remaining seconds and resets the baseline they count down from.
		/// </summary>
		public void UpdateShopSaleTimeLimit( int sale_time_limit ){
			if( m_DefaultParam == null ){ return; }
			m_DefaultParam.sale_time_limit = sale_time_limit;
			m_SaleInfoUpdateTime = Time.realtimeSinceStartup; 
		}
		/// <summary>
		/// Remaining sale seconds: the stored limit minus the real seconds elapsed since it was
		/// received, floored at 0 and truncated. A limit of 3600 read 100.7 s later gives 3499.
		/// </summary>
		public int GetShopSaleTimeLimit(){
			if( m_DefaultParam == null ){ return 0; }
			float now = Time.realtimeSinceStartup - m_SaleInfoUpdateTime;
			float restTime = m_DefaultParam.sale_time_limit - now;
			if( restTime < 0 ){ restTime = 0; }
			return (int)restTime;
		}
		/// <summary>
		/// Rebuilds island_record_list keeping only areas whose keys continue the series 100000,
		/// 200000, 300000 and so on, in that order. Non-numeric keys count as 100000. Keys 100000,
		/// 300000, 200000 come out in ascending order, but keys 100000 and 300000 keep only 100000,
		/// because no key matches 200000 and the series stops there.
		/// </summary>
		public void SortStageRecord()
		{
			if( m_DefaultParam == null || m_DefaultParam.island_record_list == null )
			{
				return;
			}
			int baseNum = 100000;
			Dictionary<string,appNetworkElement.DataIslandAreaRecord> record 
				= new Dictionary<string, appNetworkElement.DataIslandAreaRecord>();
			// Makes one pass per area. Each pass scans all keys for the next expected number and
			// then raises the target by 100000.
			for( int j = 0; j < m_DefaultParam.island_record_list.Count; ++j )
			{
				// A new area record that shares the original stage_record_list. Code holding an
				// old area record does not see later total_mileage updates.
				appNetworkElement.DataIslandAreaRecord datadata = new appNetworkElement.DataIslandAreaRecord();

				string areaKey = null;
				foreach( string key in m_DefaultParam.island_record_list.Keys )
				{
					int num = 0;
					if( !Int32.TryParse( key, out num ) )
					{
						num = 100000;
					}
					if( num == baseNum )
					{
						baseNum += 100000;
						areaKey = key;
						datadata.total_mileage = m_DefaultParam.island_record_list[key].total_mileage;
						datadata.stage_record_list = m_DefaultParam.island_record_list[key].stage_record_list;
						break;
					}
				}

				if( !String.IsNullOrEmpty( areaKey ) && record.ContainsKey( areaKey )){ 
					continue;
				}

				if( !String.IsNullOrEmpty( areaKey ) )
				{
					record.Add( areaKey, datadata );
				}
			}
			// The rebuilt dictionary receives areas in ascending key order. The index-based area
			// getters read that order.
			m_DefaultParam.island_record_list = record;
		}
		public string GetReturnHashIsland(){
			if( m_DefaultParam == null ){ return null; }
			return m_DefaultParam.return_hash_island;
		}
		public string GetReturnHashFree(){
			if( m_DefaultParam == null ){ return null; }
			return m_DefaultParam.return_hash_free;
		}
		public int GetInDates(){
			if( m_DefaultParam == null ){ return 0; }
			return m_DefaultParam.intin_dates;
		}
		public string GetNickname(){
			if( m_DefaultParam == null ){ return null; }
			return m_DefaultParam.nickname;
		}
		public long GetPublicId(){
			if( m_DefaultParam == null ){ return 0; }
			return m_DefaultParam.public_id;
		}
		public int GetCandy(){
			if( m_DefaultParam == null ){ return 0; }
			return m_DefaultParam.candy;
		}
		public int GetStar(){
			if( m_DefaultParam == null ){ return 0; }
			return m_DefaultParam.star;
		}
		/// <summary>
		/// Server stamina plus the points GetNextRecoveryTime counted as recovered, capped at the
		/// maximum. 2 + 2 with a maximum of 5 gives 4, and 4 + 2 gives 5.
		/// </summary>
		public int GetStamina(){
			if( m_DefaultParam == null || m_DefaultParam.stamina_info == null ){ return 0; }
			int stamina = m_DefaultParam.stamina_info.stamina + m_StaminaRecCount;
			if( stamina > GetStaminaMax() ){ stamina = GetStaminaMax(); }
			return stamina;
		}
		public int GetStaminaMax(){
			if( m_DefaultParam == null || m_DefaultParam.stamina_info == null ){ return 0; }
			return m_DefaultParam.stamina_info.stamina_max;
		}
		public bool CheckStaminaStatus(){
			if( m_DefaultParam == null ){ return false; } 
			if( m_DefaultParam.stamina_status == 1 ){ return true; } 
			return false;
		}
		public bool CheckStaminaSendStatus(){
			if( m_DefaultParam == null ){ return false; }
			if( m_DefaultParam.stamina_send_status == 1 ){ return true; } 
			return false;
		}
		/// <summary>
		/// True when the id is not in stamina_send_list. Without data or without a list it returns
		/// false.
		/// </summary>
		public bool CheckStaminaSendableUser( string facebookid ){
			if( m_DefaultParam == null ){ return false; }
			if( m_DefaultParam.stamina_send_list == null ){ return false; } 
			foreach( string str in m_DefaultParam.stamina_send_list ){
				if( str == facebookid ){
					return false;
				}
			}
			return true;
		}
		public bool CheckStaminaBeggingStatus(){
			if( m_DefaultParam == null ){ return false; }
			if( m_DefaultParam.stamina_begging_status == 1 ){ return true; } 
			return false;
		}
		public bool CheckInvitationPopupStatus(){
			if( m_DefaultParam == null ){ return false; }
			return m_FBInvitePopupStatus;
		}
		public bool CheckInvitationStatus(){
			if( m_DefaultParam == null ){ return false; }
			if( m_DefaultParam.invitation_status == 1 ){ return true; } 
			return false;
		}
		public bool CheckRankingStatus(){
			if( m_DefaultParam == null ){ return false; }
			if( m_DefaultParam.ranking_status == 1 ){ return true; } 
			return false;
		}

		/// <summary>
		/// Seconds until the next stamina point. It subtracts the seconds elapsed since stamina
		/// info arrived, and while the result is negative it counts one recovered point and adds
		/// 600. At full stamina it returns 0. It also recomputes m_StaminaRecCount, which
		/// GetStamina uses.
		/// </summary>
		public float GetNextRecoveryTime(){
			if( m_DefaultParam == null || m_DefaultParam.stamina_info == null ){ return 0; }
			if( m_DefaultParam.stamina_info.stamina >= m_DefaultParam.stamina_info.stamina_max ){
				return 0;
			}
			float nextTime = m_DefaultParam.stamina_info.next_recovery_time - StaminaElapsedSecond;
			m_StaminaRecCount = 0;
			// Example: next_recovery_time 120 and 1000 s elapsed gives -880, then -280 with 1
			// point, then 320 with 2 points, so 320 is returned. With stamina 3 of 5, the second
			// point reaches the maximum and 0 is returned.
			while( nextTime < 0 ){
				m_StaminaRecCount ++;
				nextTime += 600;
				if( m_DefaultParam.stamina_info.stamina + m_StaminaRecCount >= m_DefaultParam.stamina_info.stamina_max ){
					nextTime = 0;
					break;
				}
			}
			// Keeps the result below 600. A server value of 700 with nothing elapsed returns 100.
			nextTime %= 600;
			return nextTime;
		}

		/// <summary>
		/// Counts areas plus all their stages, so each area adds one. Two areas with 3 and 4 stages
		/// give 9.
		/// </summary>
		public int GetIslandRecordNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.island_record_list == null ){ return 0; }
			int stagenum = 0;
			stagenum += m_DefaultParam.island_record_list.Count;
			foreach( string areakey in m_DefaultParam.island_record_list.Keys ){
				if( m_DefaultParam.island_record_list[areakey].stage_record_list == null ){ continue; }
				stagenum += m_DefaultParam.island_record_list[areakey].stage_record_list.Count;
			}
			return stagenum;
		}
		public int GetIslandRecordAreaNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.island_record_list == null ){ return 0; }
			int areanum = 0;
			areanum += m_DefaultParam.island_record_list.Count;
			return areanum;
		}
		/// <summary>
		/// The index is a position in the area key order that SortStageRecord produces. It returns
		/// null for negative or too-large indices.
		/// </summary>
		public appNetworkElement.DataIslandAreaRecord GetIslandRecordArea( int index )
		{
			if( index < 0 ){ return null; }
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.island_record_list == null ){ return null; }

			string[] list = new string[ m_DefaultParam.island_record_list.Keys.Count ];
			m_DefaultParam.island_record_list.Keys.CopyTo( list, 0 );

			if( index >= list.Length ){ return null; }

			return m_DefaultParam.island_record_list[list[index]];
		}
		public appNetworkElement.DataIslandAreaRecord GetIslandRecordArea( string id )
		{
			if( string.IsNullOrEmpty( id ) ){ return null; }
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.island_record_list == null || !m_DefaultParam.island_record_list.ContainsKey(id) ){ return null; }
			return m_DefaultParam.island_record_list[id];
		}
		public string GetIslandRecordAreaId( int index )
		{
			if( index < 0 ){ return null; }
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.island_record_list == null ){ return null; }
			string[] list = new string[ m_DefaultParam.island_record_list.Keys.Count ];
			m_DefaultParam.island_record_list.Keys.CopyTo( list, 0 );
			if( index >= list.Length ){ return null; }
			return list[index];
		}
		public int GetIslandRecordStageNum( string areaId )
		{
			if( string.IsNullOrEmpty( areaId ) ){ return 0; }
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.island_record_list == null || !m_DefaultParam.island_record_list.ContainsKey(areaId) ){ return 0; }
			if( m_DefaultParam.island_record_list[areaId].stage_record_list == null ){ return 0; }
			int stagenum = 0;
			stagenum += m_DefaultParam.island_record_list[areaId].stage_record_list.Count;
			return stagenum;
		}
		public int GetIslandRecordStageNum( int index )
		{
			if( index < 0 ){ return 0; }
			if( m_DefaultParam == null ){ return 0; }

			if( m_DefaultParam.island_record_list == null ){ return 0; }
			string[] list = new string[ m_DefaultParam.island_record_list.Keys.Count ];
			m_DefaultParam.island_record_list.Keys.CopyTo( list, 0 );
			if( index >= list.Length ){ return 0; }
			if( m_DefaultParam.island_record_list[list[index]].stage_record_list == null ){ return 0; }
			return m_DefaultParam.island_record_list[list[index]].stage_record_list.Count;
		}
		public int GetIslandRecordAreaTotalMileage( string areaId )
		{
			if( string.IsNullOrEmpty( areaId ) ){ return 0; }
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.island_record_list == null || !m_DefaultParam.island_record_list.ContainsKey(areaId) ){ return 0; }
			return m_DefaultParam.island_record_list[areaId].total_mileage;
		}
		public appNetworkElement.DataIslandStageRecord GetIslandRecordStage( string areaId, string stageId )
		{
			if( string.IsNullOrEmpty( areaId ) ){ return null; }
			if( string.IsNullOrEmpty( stageId ) ){ return null; }
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.island_record_list == null || !m_DefaultParam.island_record_list.ContainsKey(areaId) ){ return null; }
			if( m_DefaultParam.island_record_list[areaId].stage_record_list == null || !m_DefaultParam.island_record_list[areaId].stage_record_list.ContainsKey(stageId) ){ return null; }
			return m_DefaultParam.island_record_list[areaId].stage_record_list[stageId];
		}
		/// <summary>
		/// The stage index follows the enumeration order of the area's stage dictionary, which is
		/// not re-sorted here.
		/// </summary>
		public appNetworkElement.DataIslandStageRecord GetIslandRecordStage( int areaIndex, int stageIndex )
		{
			if( areaIndex < 0 ){ return null; }
			if( stageIndex < 0 ){ return null; }
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.island_record_list == null ){ return null; }
			string[] arealist = new string[ m_DefaultParam.island_record_list.Keys.Count ];
			m_DefaultParam.island_record_list.Keys.CopyTo( arealist, 0 );
			if( areaIndex >= arealist.Length ){ return null; }
			if( m_DefaultParam.island_record_list[arealist[areaIndex]].stage_record_list == null ){ return null; }
			string[] stagelist = new string[ m_DefaultParam.island_record_list[arealist[areaIndex]].stage_record_list.Keys.Count ];
			m_DefaultParam.island_record_list[arealist[areaIndex]].stage_record_list.Keys.CopyTo( stagelist, 0 );
			if( stageIndex >= stagelist.Length ){ return null; }
			return m_DefaultParam.island_record_list[arealist[areaIndex]].stage_record_list[stagelist[stageIndex]];
		}
		public string GetIslandRecordStageId( int areaIndex, int stageIndex )
		{
			if( areaIndex < 0 ){ return null; }
			if( stageIndex < 0 ){ return null; }
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.island_record_list == null ){ return null; }
			string[] arealist = new string[ m_DefaultParam.island_record_list.Keys.Count ];
			m_DefaultParam.island_record_list.Keys.CopyTo( arealist, 0 );
			if( areaIndex >= arealist.Length ){ return null; }
			if( m_DefaultParam.island_record_list[arealist[areaIndex]].stage_record_list == null ){ return null; }
			string[] stagelist = new string[ m_DefaultParam.island_record_list[arealist[areaIndex]].stage_record_list.Keys.Count ];
			m_DefaultParam.island_record_list[arealist[areaIndex]].stage_record_list.Keys.CopyTo( stagelist, 0 );
			if( stageIndex >= stagelist.Length ){ return null; }
			return stagelist[stageIndex];
		}
		public appNetworkElement.DataFreeRunRecord GetFreeRecord()
		{
			if( m_DefaultParam == null ){ return null; }
			return m_DefaultParam.free_record;
		}

		public int GetCharaNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.chara_list == null ){ return 0; }
			return m_DefaultParam.chara_list.Count;
		}
		/// <summary>
		/// Counts only characters whose chara_unlock is exactly 1. TransformData treats any
		/// non-zero value as unlocked.
		/// </summary>
		public int GetCharaUseNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.chara_list == null ){ return 0; }
			int num = 0;
			foreach( string charaKey in m_DefaultParam.chara_list.Keys ){
				if( m_DefaultParam.chara_list[charaKey].chara_unlock == 1 ){
					num++;
				}
			}
			return num;
		}
		/// <summary>
		/// Searches by the chara_id field, not by dictionary key, at O(n) per call.
		/// </summary>
		public appNetworkElement.DataChara GetChara( string charaId )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.chara_list == null ){ return null; }
			foreach( string charaKey in m_DefaultParam.chara_list.Keys ){
				if( m_DefaultParam.chara_list[charaKey].chara_id == charaId ){
					return m_DefaultParam.chara_list[charaKey];
				}
			}
			return null;
		}
		public int GetBackupCharaNum()
		{
			if( m_BackupCharaList == null ){ return 0; }
			return m_BackupCharaList.Count;
		}
		public int GetBackupCharaUseNum()
		{
			if( m_BackupCharaList == null ){ return 0; }
			int num = 0;
			foreach( string charaKey in m_BackupCharaList.Keys ){
				if( m_BackupCharaList[charaKey].chara_unlock == 1 ){
					num++;
				}
			}
			return num;
		}
		public appNetworkElement.DataChara GetBackupChara( string charaId )
		{
			if( m_BackupCharaList == null ){ return null; }
			foreach( string charaKey in m_BackupCharaList.Keys ){
				if( m_BackupCharaList[charaKey].chara_id == charaId ){
					return m_BackupCharaList[charaKey];
				}
			}
			return null;
		}

		public string GetCurrentEquipmentBody()
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment == null ){ return null; }
			return m_DefaultParam.equipment.body;
		}
		public string GetCurrentEquipmentHolding()
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment == null ){ return null; }
			return m_DefaultParam.equipment.holding;
		}
		public string GetCurrentEquipmentFace()
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment == null ){ return null; }
			return m_DefaultParam.equipment.face;
		}

		public int GetItemListNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.item_list == null ){ return 0; }
			return m_DefaultParam.item_list.Count;
		}
		/// <summary>
		/// Counts owned items whose catalog entry has the given type and skips ids missing from the
		/// catalog. GetType here is compared with an item Type value, so it is ItemData's own
		/// member, not object.GetType.
		/// </summary>
		public int GetItemListNum( appItemParam.ItemData.Type type )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.item_list == null || m_DefaultParam.item_list.Count <= 0 ){ return 0; }
			int num = 0;
			foreach( string key in m_DefaultParam.item_list.Keys ){
				appItemParam.ItemData data = appItemParam.GetItemData( key );
				if( data == null ){ continue; }
				if( data.GetType() == type ){
					num ++;
				}
			}
			return num;
		}
		public int GetItemNum( string itemId )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.item_list == null || m_DefaultParam.item_list.ContainsKey( itemId ) == false ){ return 0; }
			return m_DefaultParam.item_list[ itemId ].num;
		}
		/// <summary>
		/// The index is a position in item_list key order. A negative index passes the guard and
		/// throws from the array.
		/// </summary>
		public int GetItemNum( int index )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.item_list == null ){ return 0; }
			string[] srt = new string[ m_DefaultParam.item_list.Keys.Count ];
			m_DefaultParam.item_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return 0; }
			return m_DefaultParam.item_list[ srt[index] ].num;
		}
		/// <summary>
		/// The index counts only items of the given type, in key order. GetItem(type, index) walks
		/// the same order, so both calls resolve the same index to the same item.
		/// </summary>
		public int GetItemNum( appItemParam.ItemData.Type type, int index )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.item_list == null || m_DefaultParam.item_list.Count <= 0 ){ return 0; }
			int num = 0;
			foreach( string key in m_DefaultParam.item_list.Keys ){
				appItemParam.ItemData data = appItemParam.GetItemData( key );
				if( data == null ){ continue; }
				if( data.GetType() == type ){
					if( num == index ){
						return m_DefaultParam.item_list[ key ].num;
					}
					num ++;
				}
			}
			return 0;
		}
		public appItemParam.ItemData GetItem( string itemId )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.item_list == null || m_DefaultParam.item_list.ContainsKey( itemId ) == false ){ return null; }
			appItemParam.ItemData data = appItemParam.GetItemData( itemId );
			if( data != null ){
				return data;
			}
			return null;
		}
		public appItemParam.ItemData GetItem( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.item_list == null ){ return null; }
			string[] srt = new string[ m_DefaultParam.item_list.Keys.Count ];
			m_DefaultParam.item_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return null; }
			appItemParam.ItemData data = appItemParam.GetItemData( srt[index] );
			if( data != null ){
				return data;
			}
			return null;
		}
		public appItemParam.ItemData GetItem( appItemParam.ItemData.Type type, int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.item_list == null || m_DefaultParam.item_list.Count <= 0 ){ return null; }
			int num = 0;
			foreach( string key in m_DefaultParam.item_list.Keys ){
				appItemParam.ItemData data = appItemParam.GetItemData( key );
				if( data == null ){ continue; }
				if( data.GetType() == type ){
					if( num == index ){
						return data;
					}
					num ++;
				}
			}
			return null;
		}

		/// <summary>
		/// Counts valid recipes by asking GetRecipe(i) for each i, which rescans the list every
		/// time. GetRecipe(int) skips invalid entries, so with 5 recipes of which 3 are valid, i =
		/// 0..2 hit and i = 3..4 return null, giving 3.
		/// </summary>
		public int GetRecipeListNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.recipes_list == null ){ return 0; }
			int num = 0;
			for( int i = 0; i < m_DefaultParam.recipes_list.Count; ++i ){
				appRecipeParam.RecipeData data = GetRecipe( i );
				if( data == null ){ continue; }
				if( IsValidRecipe( data ) == false ){ continue; }
				num++;
			}
			return num;
		}
		public int GetRecipeListNum( appRecipeParam.Category category )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.recipes_list == null || m_DefaultParam.recipes_list.Count <= 0 ){ return 0; }
			int num = 0;
			foreach( string key in m_DefaultParam.recipes_list.Keys ){
				appRecipeParam.RecipeData data = appRecipeParam.GetRecipeData( m_DefaultParam.recipes_list[key].id );
				if( data == null ){ continue; }
				if( data.Category != category ){ continue; }
				if( IsValidRecipe( data ) == false ){ continue; }
				num ++;
			}
			return num;
		}
		/// <summary>
		/// Looks up by recipes_list key and then resolves the catalog entry through the stored id
		/// value.
		/// </summary>
		public appRecipeParam.RecipeData GetRecipe( string recipeId )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.recipes_list == null || m_DefaultParam.recipes_list.ContainsKey( recipeId ) == false ){ return null; }
			appRecipeParam.RecipeData data = appRecipeParam.GetRecipeData( m_DefaultParam.recipes_list[ recipeId ].id );
			if( data != null ){
				return data;
			}
			return null;
		}
		public appRecipeParam.RecipeData GetRecipe( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.recipes_list == null ){ return null; }
			int num = 0;
			foreach( string key in m_DefaultParam.recipes_list.Keys ){
				appRecipeParam.RecipeData data = appRecipeParam.GetRecipeData( m_DefaultParam.recipes_list[key].id );
				if( data == null ){ continue; }
				if( IsValidRecipe( data ) == false ){ continue; }
				if( index == num ){
					return data;
				}
				num ++;
			}
			return null;
		}
		public appRecipeParam.RecipeData GetRecipe( appRecipeParam.Category category, int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.recipes_list == null || m_DefaultParam.recipes_list.Count <= 0 ){ return null; }
			int num = 0;
			foreach( string key in m_DefaultParam.recipes_list.Keys ){
				appRecipeParam.RecipeData data = appRecipeParam.GetRecipeData( m_DefaultParam.recipes_list[key].id );
				if( data == null ){ continue; }
				if( data.Category != category ){ continue; }
				if( IsValidRecipe( data ) == false ){ continue; }
				if( num == index ){
					return data;
				}
				num ++;
			}
			return null;
		}
		/// <summary>
		/// The recipe's rank is the last two characters of its id, parsed as a number, or 0 when
		/// they are not digits; ids shorter than two characters throw. The recipe is valid when the
		/// player lacks its gain item and the rank is 0, or owns that equipment at lv equal to the
		/// rank. An id ending in 03 is valid at lv 3 and not at lv 2.
		/// </summary>
		public bool IsValidRecipe( appRecipeParam.RecipeData recipeData )
		{
			// ソートを跨ぐ場合、アセットがカオスになる可能性があるため、ここの前提条件は変更を禁ず。
			int myRank = 0;
			string myIdString = recipeData.GetId();

			if(false == int.TryParse(myIdString.Substring(myIdString.Length - 2), out myRank))
			{
				myRank = 0;
			}
			// The recipe's gain item is looked up as a key in the player's equipment_list.
			appNetworkElement.DataEquipment nowEquipment = GetEquipment( recipeData.GainItem );
			if( nowEquipment == null ) {
				if (myRank == 0)
				{
					return true;
				}
			}else if (nowEquipment.lv == myRank)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// False when the id is not in the recipe catalog.
		/// </summary>
		public bool IsValidRecipe( string recipeId )
		{
			appRecipeParam.RecipeData data = appRecipeParam.GetRecipeData( recipeId );
			if( data != null ){
				return IsValidRecipe( data );
			}
			return false;
		}

		public int GetEquipmentListNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.equipment_list == null ){ return 0; }
			return m_DefaultParam.equipment_list.Count;
		}
		/// <summary>
		/// Counts owned equipment whose catalog entry is in the category. Ids missing from the
		/// catalog are skipped.
		/// </summary>
		public int GetEquipmentListNum( appEquipmentDB.EquipCategory category )
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.equipment_list == null || m_DefaultParam.equipment_list.Count <= 0 ){ return 0; }
			int num = 0;
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData( key );
				if( data == null ){ continue; }
				if( data.Category != category ){ continue; }
				num ++;
			}
			return num;
		}
		public appNetworkElement.DataEquipment GetEquipment( string equipId )
		{
			if( string.IsNullOrEmpty( equipId ) ){ return null; }
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment_list == null || m_DefaultParam.equipment_list.ContainsKey( equipId ) == false ){ return null; }
			return m_DefaultParam.equipment_list[ equipId ];
		}
		/// <summary>
		/// The index is a position in equipment_list key order. GetEquipmentData(int) uses the same
		/// order, so the two agree for one index.
		/// </summary>
		public appNetworkElement.DataEquipment GetEquipment( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment_list == null ){ return null; }
			string[] srt = new string[ m_DefaultParam.equipment_list.Keys.Count ];
			m_DefaultParam.equipment_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return null; }
			return m_DefaultParam.equipment_list[ srt[index] ];
		}
		public appNetworkElement.DataEquipment GetEquipment( appEquipmentDB.EquipCategory category, int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment_list == null || m_DefaultParam.equipment_list.Count <= 0 ){ return null; }
			int num = 0;
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData( key );
				if( data == null ){ continue; }
				if( data.Category != category ){ continue; }
				if( num == index ){
					return m_DefaultParam.equipment_list[ key ];
				}
				num ++;
			}
			return null;
		}
		public appEquipmentDB.EquipDefaultData GetEquipmentData( string equipId )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment_list == null || m_DefaultParam.equipment_list.ContainsKey( equipId ) == false ){ return null; }
			appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData( equipId );
			if( data != null ){
				return data;
			}
			return null;
		}
		public appEquipmentDB.EquipDefaultData GetEquipmentData( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment_list == null ){ return null; }
			string[] srt = new string[ m_DefaultParam.equipment_list.Keys.Count ];
			m_DefaultParam.equipment_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return null; }
			appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData( srt[index] );
			if( data != null ){
				return data;
			}
			return null;
		}
		public appEquipmentDB.EquipDefaultData GetEquipmentData( appEquipmentDB.EquipCategory category, int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.equipment_list == null || m_DefaultParam.equipment_list.Count <= 0 ){ return null; }
			int num = 0;
			foreach( string key in m_DefaultParam.equipment_list.Keys ){
				appEquipmentDB.EquipDefaultData data = appEquipmentDB.GetEquipData( key );
				if( data == null ){ continue; }
				if( data.Category != category ){ continue; }
				if( num == index ){
					return data;
				}
				num ++;
			}
			return null;
		}
		public int GetBackupEquipNum()
		{
			if( m_BackupEquipList == null ){ return 0; }
			return m_BackupEquipList.Count;
		}
		/// <summary>
		/// Scans the backup keys for an exact match, which gives the same result as a key lookup.
		/// </summary>
		public appNetworkElement.DataEquipment GetBackupEquip( string equipId )
		{
			if( m_BackupEquipList == null ){ return null; }
			foreach( string key in m_BackupEquipList.Keys ){
				if( key == equipId ){
					return m_BackupEquipList[key];
				}
			}
			return null;
		}

		public int GetTutorialListNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.tutorial_list == null ){ return 0; }
			return m_DefaultParam.tutorial_list.Count;
		}
		/// <summary>
		/// The index follows tutorial_list key order. DateTime.MinValue is returned when there is
		/// no data or the index is out of range.
		/// </summary>
		public DateTime GetTutorialInDate( int index )
		{
			if( m_DefaultParam == null ){ return DateTime.MinValue; }
			if( m_DefaultParam.tutorial_list == null ){ return DateTime.MinValue; }
			string[] srt = new string[ m_DefaultParam.tutorial_list.Keys.Count ];
			m_DefaultParam.tutorial_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return DateTime.MinValue; }
			return m_DefaultParam.tutorial_list[ srt[index] ].in_date;
		}

		public int GetMissionListNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_DefaultParam.mission_list == null ){ return 0; }
			return m_DefaultParam.mission_list.Count;
		}
		/// <summary>
		/// GetMissionInDate, GetMissionClearDate, GetMissionProgress and GetMissionData share
		/// mission_list key order, so one index names the same mission in each.
		/// </summary>
		public DateTime GetMissionInDate( int index )
		{
			if( m_DefaultParam == null ){ return DateTime.MinValue; }
			if( m_DefaultParam.mission_list == null ){ return DateTime.MinValue; }
			string[] srt = new string[ m_DefaultParam.mission_list.Keys.Count ];
			m_DefaultParam.mission_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return DateTime.MinValue; }
			return m_DefaultParam.mission_list[ srt[index] ].in_date;
		}
		public DateTime GetMissionClearDate( int index )
		{
			if( m_DefaultParam == null ){ return DateTime.MinValue; }
			if( m_DefaultParam.mission_list == null ){ return DateTime.MinValue; }
			string[] srt = new string[ m_DefaultParam.mission_list.Keys.Count ];
			m_DefaultParam.mission_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return DateTime.MinValue; }
			return m_DefaultParam.mission_list[ srt[index] ].clear_date;
		}
		public float GetMissionProgress( int index )
		{
			if( m_DefaultParam == null ){ return 0f; }
			if( m_DefaultParam.mission_list == null ){ return 0f; }
			string[] srt = new string[ m_DefaultParam.mission_list.Keys.Count ];
			m_DefaultParam.mission_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return 0f; }
			return m_DefaultParam.mission_list[ srt[index] ].progress;
		}
		public appMissionParam.MissionData GetMissionData( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_DefaultParam.mission_list == null ){ return null; }
			string[] srt = new string[ m_DefaultParam.mission_list.Keys.Count ];
			m_DefaultParam.mission_list.Keys.CopyTo( srt, 0 );
			if( index >= srt.Length ){ return null; }
			appMissionParam.MissionData data = appMissionParam.GetMissionData( m_DefaultParam.mission_list[ srt[index] ].id );
			if( data != null ){
				return data;
			}
			return null;
		}

		public int GetPresentListNum()
		{
			if( m_DefaultParam == null ){ return 0; }
			if( m_PresentList == null ){ return 0; }
			return m_PresentList.Count;
		}
		public appNetworkElement.DataPresent GetPresent( int index )
		{
			if( m_DefaultParam == null ){ return null; }
			if( m_PresentList == null || m_PresentList.Count <= 0 || index >= m_PresentList.Count ){ return null; }
			return m_PresentList[ index ];
		}

		/// <summary>
		/// Returns null when nothing is stored or when both weekly ranks are 0.
		/// </summary>
		public appNetElm_PlayerGet.DataRankingResult GetRankingInfo()
		{
			if( m_RankingResult == null ){ return null; }
			if( m_RankingResult.ranking_weekly_high_score.rank == 0 && m_RankingResult.ranking_weekly_total_mileage.rank == 0 ){
				return null;
			}
			return m_RankingResult;
		}
		public appNetElm_StaminaInbox.Response GetInboxInfo(){
			if( m_DefaultParam == null ){ return null; }
			return m_StaminaInbox;
		}


		public string Name
		{
			get
			{
				return GetNickname();
			}
		}
		
		public int MoneyCandy
		{
			get
			{
				return GetCandy();
			}
		}
		
		public int Star
		{
			get
			{
				return GetStar();
			}
		}

		public int Stamina
		{
			get
			{
				return GetStamina();
			}
		}

		public int StaminaMax
		{
			get
			{
				return GetStaminaMax();
			}
		}

		/// <summary>
		/// Truncates the float seconds from GetNextRecoveryTime. Reading this property also
		/// refreshes the locally recovered stamina count.
		/// </summary>
		public int StaminaWaitTime
		{
			get
			{
				return (int)GetNextRecoveryTime();
			}
		}

		/// <summary>
		/// The selected area and stage are kept in OP13PlayerPrefs, not in the server response.
		/// </summary>
		public string IslandLastSelectAreaId
		{
			get
			{
				return OP13PlayerPrefs.Instance.GetSelectedAreaId();
			}
			set
			{
				OP13PlayerPrefs.Instance.SetSelectedAreaId(value);
			}
		}

		public string IslandLastSelectStageId
		{
			get
			{
				return OP13PlayerPrefs.Instance.GetSelectedStageId();
			}
			set
			{
				OP13PlayerPrefs.Instance.SetSelectedStageId(value);
			}
		}

		/// <summary>
		/// Computed on every read. When the last recorded stage of the last area has an in_date and
		/// is the final stage of its area according to appStageParam, this returns the next area's
		/// id. Otherwise it returns the last recorded area id, or 100000 when there are no records.
		/// </summary>
		public string IslandLastAreaId
		{
			get
			{
				int areaNum = GetIslandRecordAreaNum();
				// With no areas, areaNum - 1 is -1, so the index getters return 0 and null,
				// lastRecord is null and the fallback applies.
				int stageNum = GetIslandRecordStageNum( areaNum - 1 );
				string lastAreaId = GetIslandRecordAreaId( areaNum - 1 );
				string lastStageId = GetIslandRecordStageId( areaNum - 1, stageNum - 1 );
				appNetworkElement.DataIslandStageRecord lastRecord = GetIslandRecordStage( lastAreaId, lastStageId );
				if( lastRecord != null && lastRecord.in_date != System.DateTime.MinValue ){
					appStageParam.AreaData lastAreaData = appStageParam.GetAreaData( lastAreaId );
					if( lastAreaData != null ){
						appStageParam.StageData lastStageData = lastAreaData.GetStageData( lastStageId );
						if( lastStageData != null && lastStageData.GetIndex() == lastAreaData.GetStageNum() - 1 )
						{
							int nextIndex = lastAreaData.GetIndex() + 1;
							lastAreaData = appStageParam.GetAreaData( nextIndex );
							if( lastAreaData != null ){
								return lastAreaData.GetId();
							}
						}
					}
				}
				if( string.IsNullOrEmpty( lastAreaId ) )
				{
					lastAreaId = "100000";
				}
				return lastAreaId;
			}
		}

		/// <summary>
		/// Computed the same way as IslandLastAreaId. After a cleared final stage it returns the
		/// first stage of the next area. After any other cleared stage it returns the next stage in
		/// the same area. Otherwise it returns the last recorded stage id, or st01 when there is
		/// none.
		/// </summary>
		public string IslandLastStageId
		{
			get
			{
				int areaNum = GetIslandRecordAreaNum();
				int stageNum = GetIslandRecordStageNum( areaNum - 1 );
				string lastAreaId = GetIslandRecordAreaId( areaNum - 1 );
				string lastStageId = GetIslandRecordStageId( areaNum - 1, stageNum - 1 );
				appNetworkElement.DataIslandStageRecord lastRecord = GetIslandRecordStage( lastAreaId, lastStageId );
				if( lastRecord != null && lastRecord.in_date != System.DateTime.MinValue ){
					appStageParam.AreaData lastAreaData = appStageParam.GetAreaData( lastAreaId );
					if( lastAreaData != null ){
						appStageParam.StageData lastStageData = lastAreaData.GetStageData( lastStageId );
						if( lastStageData != null ){
							if( lastStageData.GetIndex() == lastAreaData.GetStageNum() - 1 )
							{
								int nextIndex = lastAreaData.GetIndex() + 1;
								lastAreaData = appStageParam.GetAreaData( nextIndex );
								if( lastAreaData != null ){
									lastStageData = lastAreaData.GetStageData( 0 );
									if( lastStageData != null ){
										return lastStageData.GetId();
									}
								}
							}else{
								int nextIndex = lastStageData.GetIndex() + 1;
								lastStageData = lastAreaData.GetStageData( nextIndex );
								if( lastStageData != null ){
									return lastStageData.GetId();
								}
							}
						}
					}
				}
				if( string.IsNullOrEmpty( lastStageId ) )
				{
					lastStageId = "st01";
				}
				return lastStageId;
			}
		}

		public string PublicId
		{
			get
			{
				return GetPublicId().ToString();
			}
		}

		/// <summary>
		/// Builds the JSON of a starting player: 100 candy, a level 1 character for each level
		/// table key with only two of them unlocked, two items with count 1, one recipe, stamina 5
		/// of 5, and empty lists elsewhere. It does not install this data; the caller receives only
		/// the JSON string.
		/// </summary>
		public string CreateUser()
		{
			appNetElm_PlayerGet.Response defaultData = new appNetElm_PlayerGet.Response();
			defaultData.candy = 100;
			defaultData.chara_list = new Dictionary<string, appNetworkElement.DataChara>();

			int length = appLevelTable.LevelTableLength();
			for( int i = 0; i < length; ++i )
			{
				appNetworkElement.DataChara data = new appNetworkElement.DataChara();
				data.chara_id = appLevelTable.LevelTableKey( i );
				// Only these two character ids start unlocked. Every other level table key gets
				// chara_unlock 0.
				if( data.chara_id == "chopperDefault" || 
				   data.chara_id == "chopperMonster" )
				{
					data.chara_unlock = 1;
				}else{
					data.chara_unlock = 0;
				}
				data.exp = 0;
				data.lv = 1;
				defaultData.chara_list.Add( data.chara_id, data );
			}
			defaultData.equipment = new appNetworkElement.DataEquipped();
			defaultData.equipment_list = new Dictionary<string, appNetworkElement.DataEquipment>();
			defaultData.free_record = new appNetworkElement.DataFreeRunRecord();
			defaultData.island_record_list = new Dictionary<string, appNetworkElement.DataIslandAreaRecord>();
			defaultData.item_list = new Dictionary<string, appNetworkElement.DataItemCount>();
			appNetworkElement.DataItemCount item = new appNetworkElement.DataItemCount();
			item.num = 1;
			defaultData.item_list.Add( "Item_100", item );
			item = new appNetworkElement.DataItemCount();
			item.num = 1;
			defaultData.item_list.Add( "Item_160", item );
			defaultData.mission_list = new Dictionary<string, appNetworkElement.DataMission>();
			defaultData.recipes_list = new Dictionary<string, appNetworkElement.DataRecipes>();
			appNetworkElement.DataRecipes recipe = new appNetworkElement.DataRecipes();
			recipe.id = "Recipe_00000";
			defaultData.recipes_list.Add( recipe.id, recipe );
			defaultData.stamina_info = new appNetworkElement.DataStamina();
			defaultData.stamina_info.stamina = 5;
			defaultData.stamina_info.stamina_max = 5;
			defaultData.tutorial_list = new Dictionary<string, appNetElm_PlayerGet.DataTutorial>();
			return LitJsonWrapper.ToJson( defaultData );
		}

		/// <summary>
		/// Records the step only in OP13PlayerPrefs. IsDoneTutorial reads prefs only while no
		/// server data has been installed.
		/// </summary>
		public void SetTutorialStep( TutotialStep step )
		{
			// OP13互換.
			OP13PlayerPrefs.Instance.SetDoneTutorial((int)step);
			OP13PlayerPrefs.Instance.Save();
		}

		public string GetTutorialStepMessageSubId( TutotialStep step )
		{
			// No range check is done. NUM or any cast value of 39 or more throws from the array
			// index.
			return TUTORIAL_MESSAGE_SUBID[(int)step];
		}

		public string GetTutorialStepTextureName( TutotialStep step )
		{
			return TUTORIAL_TEXTURE_NAME[(int)step];
		}

		/// <summary>
		/// With server data, a step is done when tutorial_list has the step number as a decimal
		/// string key with an in_date set. DIALOG_SHOP, for example, is looked up under 19.
		/// </summary>
		public bool IsDoneTutorial( TutotialStep step )
		{
			if( m_DefaultParam == null )
			{
				// OP13互換.
				return OP13PlayerPrefs.Instance.IsDoneTutorial((int)step);
			}

			if(m_DefaultParam.tutorial_list == null || !m_DefaultParam.tutorial_list.ContainsKey(((int)step).ToString()))
			{
				return false;
			}
			if( m_DefaultParam.tutorial_list[((int)step).ToString()].in_date == DateTime.MinValue)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// ユーザデータを保存.
		/// </summary>
		public void SaveUserData()
		{

		}

		/// <summary>
		/// ユーザパラメータ初期化とローカル記録データの削除.
		/// </summary>
		public void ResetUserData()
		{

		}

		protected bool DecodeUserData(string json)
		{
			if( String.IsNullOrEmpty(json) ){
				return false;
			}

			return true;
		}

		/// <summary>
		/// A stage counts as cleared when its island record exists and its in_date is set.
		/// </summary>
		public bool IsStageClear( string areaId, string stageId )
		{
			appNetworkElement.DataIslandStageRecord record = GetIslandRecordStage( areaId, stageId );
			if( record != null && record.in_date != System.DateTime.MinValue ){
				return true;
			}
			return false;
		}
		public bool IsStageOpenCheck( string areaId, string stageId )
		{
			return GetCheckedOpenStage( areaId, stageId );
		}
		public void StageClear( string areaId, string stageId )
		{
		}
		public void StageOpenCheck( string areaId, string stageId )
		{
			// loginParam
			UpdateCheckedOpenStage( areaId, stageId );
		}

		/// <summary>
		/// Stores nothing. It reports whether score beats the currentScore value from Common's
		/// valueList. Areas whose id contains free skip the isClear requirement, and other areas
		/// return false when not cleared.
		/// </summary>
		public bool UpdateStageRecord( string areaId, string stageId, bool isClear, int score, string rank )
		{
			if( !areaId.Contains( "free" ) && !isClear ){
				return false;
			}

			int bestScore = Common.Instance.valueList.GetFieldInt("currentScore");
			
			if( score > bestScore ){
				return true;
			}
			
			return false;
		}

		/// <summary>
		/// An island record yields clear and open-check flags with Score 0. Without one, an area id
		/// containing free takes Score from the free-run synthesis high score. Anything else
		/// returns null.
		/// </summary>
		public StageRecordData GetStageRecord( string areaId, string stageId )
		{
			StageRecordData data = null;

			appNetworkElement.DataIslandStageRecord record = GetIslandRecordStage( areaId, stageId );
			if( record != null )
			{
				data = new StageRecordData();
				data.IsClear = IsStageClear( areaId, stageId );
				data.IsOpenCheck = IsStageOpenCheck( areaId, stageId );
			}else if( areaId.Contains( "free" ) ){
				appNetworkElement.DataFreeRunRecord freeRecord = GetFreeRecord();
				if( freeRecord != null ){
					data = new StageRecordData();
					data.Score.Value = freeRecord.synthesis_high_score;
				}
			}

			return data;
		}

		public void BackupMission()
		{
		}

		public void BackupMissionDelete()
		{
		}

		public void RollbackMission()
		{
		}

		/// <summary>
		/// True while at least one tutorial-category mission has no clear date. When tutorial
		/// missions exist and all are cleared, it calls RemoveAllMissionData and returns false.
		/// With no tutorial missions it returns false.
		/// </summary>
		public bool IsTutorialMission()
		{
            bool isExistTutorial = false;
			bool isCompleteTutorial = true;

            for( int i = 0; i < GetHaveMissionNum(); ++i ){
                appMissionParam.MissionData missionData = GetHaveMissionData( i );
                if( missionData == null ){ continue; }
                if( missionData.Category == appMissionParam.Category.TUTORIAL ){
					isExistTutorial = true;
					// Index i picks both the mission data and its clear date from mission_list key
					// order, so both refer to the same mission.
					DateTime date = GetMissionClearDate(i);
					if( date == DateTime.MinValue ){
						isCompleteTutorial = false;
					}
                }
			}
            if( isExistTutorial ){
				if( isCompleteTutorial ){
					RemoveAllMissionData();
					return false;
				}
				return true;
			}
			return false;
		}
		/// <summary>
		/// ミッションの数.
		/// </summary>
		/// <returns>The have mission.</returns>
		public int GetHaveMissionNum(){
			return GetMissionListNum();
		}
		/// <summary>
		/// ミッションの内容.
		/// </summary>
		/// <returns>The have mission.</returns>
		/// <param name="index">Index.</param>
		public appMissionParam.MissionData GetHaveMissionData( int index ){
			return GetMissionData( index );
		}
		/// <summary>
		/// ミッションのクリア状況.
		/// </summary>
		/// <returns><c>true</c>, if have mission is clear was gotten, <c>false</c> otherwise.</returns>
		/// <param name="index">Index.</param>
		public bool GetHaveMissionIsClear( int index )
		{
			// A mission counts as cleared when its clear date is set. An out-of-range index
			// returns MinValue and so counts as not cleared.
			DateTime date = GetMissionClearDate(index);
			if( date == DateTime.MinValue ){
				return false;
			}
			return true;
		}
		/// <summary>
		/// ミッションの報酬獲得状況.
		/// ギルドミッションのみ使用。いつか実装見送り。
		/// </summary>
		/// <returns><c>true</c>, if have mission is gain reward was gotten, <c>false</c> otherwise.</returns>
		/// <param name="index">Index.</param>
		public bool GetHaveMissionIsGainReward( int index )
		{
			// Reward state is reported the same as the clear state.
			return GetHaveMissionIsClear( index );
		}
		/// <summary>
		/// ミッションの進捗度.
		/// </summary>
		/// <returns><c>true</c>, if have mission value was gotten, <c>false</c> otherwise.</returns>
		/// <param name="index">Index.</param>
		public float GetHaveMissionValue( int index )
		{
			return GetMissionProgress( index );
		}

		public void CheckMissionData()
		{
		}

		public void AddMissionData( appMissionParam.Category category )
		{
		}
		public void AddMissionData( string id )
		{
		}
		public void AddMissionData( appMissionParam.Category category, string id )
		{
		}
		public void AddMissionData( appMissionParam.MissionData data )
		{
		}
		public void AddMissionData( appMissionParam.MissionData data, int limit )
		{
		}
		public void RemoveMissionData( string id )
		{
		}
		public void RemoveAllMissionData()
		{
		}

		public bool GainMissionReward( int index )
		{
			return true;
		}

		public bool UpdateMissionDataRun( string areaId, string targetId, float val )
		{
			return UpdateMissionData( appMissionParam.Type.RUN, areaId, targetId, val );
		}
		public bool UpdateMissionDataItem( string areaId, string targetId, float val )
		{
			return UpdateMissionData( appMissionParam.Type.ITEM, areaId, targetId, val );
		}
		public bool UpdateMissionDataEnemy( string areaId, string targetId, float val ){
			return UpdateMissionData( appMissionParam.Type.ENEMY, areaId, targetId, val );
		}
		public bool UpdateMissionDataFreerun( string areaId, string targetId, float val ){
			return UpdateMissionData( appMissionParam.Type.FREERUN, areaId, targetId, val );
		}
		public bool UpdateMissionData( appMissionParam.Type type, string areaId, string targetId, float val )
		{
            return false;
		}

		public Player.TransformType GetUseTransform( int i )
		{
			// A slot past the end reads as TransformType.NULL. A negative index passes the guard
			// and throws.
			if( m_TransformSlotList == null || i >= m_TransformSlotList.Count ){ return Player.TransformType.NULL; }
			return m_TransformSlotList[ i ];
		}
		/// <summary>
		/// Grows the list with NULL placeholders up to index i, stores the type and saves. With an
		/// empty list, i = 2 gives NULL, NULL, type.
		/// </summary>
		public void SetUseTransform( int i, Player.TransformType type )
		{
			if( m_TransformSlotList == null ){ return; }
			while( i >= m_TransformSlotList.Count ){
				m_TransformSlotList.Add( Player.TransformType.NULL );
			}
			m_TransformSlotList[ i ] = type;
			SaveUseTransform();
		}
		/// <summary>
		/// Fills the first free slot, meaning one at or below NULL, and saves. The list never grows
		/// here, so with no free slot nothing changes and nothing is saved.
		/// </summary>
		public void AddUseTransform( Player.TransformType type )
		{
			if( m_TransformSlotList == null ){ return; }
			for( int i = 0; i < m_TransformSlotList.Count; ++i ){
				if( m_TransformSlotList[ i ] <= Player.TransformType.NULL ){
					m_TransformSlotList[ i ] = type;
					SaveUseTransform();
					return;
				}
			}
		}

		/// <summary>
		/// Same load pattern as LoadCheckedOpenStage: an empty stored value creates an empty list
		/// and writes it back.
		/// </summary>
		public void LoadUseTransform()
		{
			string jsonString = string.Empty;
			jsonString = OP13PlayerPrefs.Instance.GetTransformSlot();

			if( String.IsNullOrEmpty( jsonString ) ){
				m_TransformSlotList = new List<Player.TransformType>();
				SaveUseTransform();
			}else{
				m_TransformSlotList = LitJson.JsonMapper.ToObject<List<Player.TransformType>>( jsonString );
			}
		}
		public void SaveUseTransform()
		{
			string jsonString = LitJson.JsonMapper.ToJson( m_TransformSlotList );
			OP13PlayerPrefs.Instance.SetTransformSlot( jsonString );
		}

		/// <summary>
		/// Wraps the live character entry found by chara_id. Returns null when no character has
		/// that id.
		/// </summary>
		public TransformData GetTransformData( string key )
		{
			appNetworkElement.DataChara data = GetChara( key );
			if( data != null ){
				TransformData listData = new TransformData( key, data );
				return listData;
			}
			return null;
		}

		public void TransformRelease( Player.TransformType type )
		{
			// The enum value is used as an index into the level table keys, so TransformType order
			// must match the table's key order.
			string key = appLevelTable.LevelTableKey( (int)type );
			TransformRelease( key );
		}
		/// <summary>
		/// Looks up by dictionary key, while GetChara searches chara_id fields. CreateUser keys
		/// each character by its chara_id, so both agree for that data.
		/// </summary>
		public void TransformRelease( string key )
		{
			if( m_DefaultParam == null ){ return; }
			if( m_DefaultParam.chara_list == null || !m_DefaultParam.chara_list.ContainsKey( key ) ){ return; }
			m_DefaultParam.chara_list[ key ].chara_unlock = 1;
		}

		public int GetTransformDataNum()
		{
			return GetCharaUseNum();
		}

		/// <summary>
		/// Score multiplier from the level table at the default character's level. It returns 1.0
		/// when the character is missing or the table lookup fails.
		/// </summary>
		public float GetScoreBonusBase()
		{
			TransformData normalData = GetTransformData( "chopperDefault" );
			if( normalData == null ){ return 1.0f; }
			int level = normalData.Level;
			appLevelTable.LevelTableData.LevelInfo info = appLevelTable.GetLevelTableData( Player.TransformType.NORMAL, level );
			if( info == null )
			{
				Debug.Log("テーブルデータ取得失敗");
				return 1.0f;
			}
			return info.ScoreBonus;
		}
		public void AddTransformXP( string key, long xp )
		{
		}
		public void SetTransformLevel( string key, int level )
		{
		}
		public void AddTransformLevel( string key, int addValue )
		{
		}

		/// <summary>
		/// アイテムを獲得します。
		/// </summary>
		/// <param name="data">Data.</param>
		/// <param name="num">Number.</param>
		public void GainItem( appItemParam.ItemData data, int num )
		{
		}

		public void GainItem( appRecipeParam.RecipeData data, int num )
		{
		}

		public void GainItem( appEquipmentDB.EquipDefaultData data, int num )
		{
		}

		public void PowerUpItem(appEquipmentDB.EquipDefaultData data)
		{
		}

		public void GainItem( appItemParam.ItemData data )
		{
		}

		public void GainItem( appRecipeParam.RecipeData data )
		{
		}
		
		public void GainItem( appEquipmentDB.EquipDefaultData data )
		{
		}

		/// <summary>
		/// Routes each category to its count method. BOOST, SP and MAT count item_list by item
		/// type, recipe categories count valid recipes, and EQUIP counts all equipment.
		/// </summary>
		public int GetItemNum( ItemCategory category )
		{
			switch( category )
			{
			case ItemCategory.BOOST:
				return GetItemListNum( appItemParam.ItemData.Type.BOOST );
			case ItemCategory.SP:
				return GetItemListNum( appItemParam.ItemData.Type.SP );
			case ItemCategory.MAT:
				return GetItemListNum( appItemParam.ItemData.Type.MATERIAL );
			case ItemCategory.RECIPE_CLOTHES:
				return GetRecipeListNum( appRecipeParam.Category.CLOTHES );
			case ItemCategory.RECIPE_HAND:
				return GetRecipeListNum( appRecipeParam.Category.HAND );
			case ItemCategory.RECIPE_FACE:
				return GetRecipeListNum( appRecipeParam.Category.FACE );
			case ItemCategory.EQUIP:
				return GetEquipmentListNum();
			}
			
			return 0;
		}
		/// <summary>
		/// The count comes from item_list and the rank from the type-specific catalog lookup. The
		/// result is null when the count is zero or the catalog does not hold the id under that
		/// type.
		/// </summary>
		public HaveItem GetItem( appItemParam.ItemData.Type type, string id )
		{
			switch( type )
			{
			case appItemParam.ItemData.Type.BOOST:
				HaveItem item = null;
				int boostNum = GetItemNum( id );
				if( boostNum > 0 ){
					appItemParam.ItemData boost = appItemParam.GetItemBoostData( id );
					if( boost != null ){
						item = new HaveItem();
						item.Id = id;
						item.Num.Value = boostNum;
						item.Rank.Value = boost.GetRank();
					}
				}
				return item;
			case appItemParam.ItemData.Type.SP:
				HaveItem spitem = null;
				int spNum = GetItemNum( id );
				if( spNum > 0 ){
					appItemParam.ItemData sp = appItemParam.GetItemSpData( id );
					if( sp != null ){
						spitem = new HaveItem();
						spitem.Id = id;
						spitem.Num.Value = spNum;
						spitem.Rank.Value = sp.GetRank();
					}
				}
				return spitem;
			case appItemParam.ItemData.Type.MATERIAL:
				HaveItem matitem = null;
				int matNum = GetItemNum( id );
				if( matNum > 0 ){
					appItemParam.ItemData sp = appItemParam.GetItemMatData( id );
					if( sp != null ){
						matitem = new HaveItem();
						matitem.Id = id;
						matitem.Num.Value = matNum;
						matitem.Rank.Value = sp.GetRank();
					}
				}
				return matitem;
			}
			
			return null;
		}

		/// <summary>
		/// Item categories work as in the type overload. Recipe categories look up by recipes_list
		/// key and check the category, except RECIPE_BOOST, which accepts any category. Recipes get
		/// count 1 and rank 0, and EQUIP copies level data from the live equipment entry.
		/// </summary>
		public HaveItem GetItem( ItemCategory category, string id )
		{
			switch( category )
			{
			case ItemCategory.BOOST:
				HaveItem item = null;
				int boostNum = GetItemNum( id );
				if( boostNum > 0 ){
					appItemParam.ItemData boostData = appItemParam.GetItemBoostData( id );
					if( boostData != null ){
						item = new HaveItem();
						item.Id = id;
						item.Num.Value = boostNum;
						item.Rank.Value = boostData.GetRank();
					}
				}
				return item;
			case ItemCategory.SP:
				HaveItem spitem = null;
				int spNum = GetItemNum( id );
				if( spNum > 0 ){
					appItemParam.ItemData sp = appItemParam.GetItemSpData( id );
					if( sp != null ){
						spitem = new HaveItem();
						spitem.Id = id;
						spitem.Num.Value = spNum;
						spitem.Rank.Value = sp.GetRank();
					}
				}
				return spitem;
			case ItemCategory.MAT:
				HaveItem matitem = null;
				int matNum = GetItemNum( id );
				if( matNum > 0 ){
					appItemParam.ItemData sp = appItemParam.GetItemMatData( id );
					if( sp != null ){
						matitem = new HaveItem();
						matitem.Id = id;
						matitem.Num.Value = matNum;
						matitem.Rank.Value = sp.GetRank();
					}
				}
				return matitem;
			case ItemCategory.RECIPE_CLOTHES:
				HaveItem clothes = null;
				appRecipeParam.RecipeData recipeClothes = GetRecipe( id );
				if( recipeClothes != null && recipeClothes.Category == appRecipeParam.Category.CLOTHES ){
					clothes = new HaveItem();
					clothes.Id = recipeClothes.GetId();
					clothes.Num.Value = 1;
					clothes.Rank.Value = 0;
				}
				return clothes;
			case ItemCategory.RECIPE_HAND:
				HaveItem hand = null;
				appRecipeParam.RecipeData recipeHand = GetRecipe( id );
				if( recipeHand != null && recipeHand.Category == appRecipeParam.Category.HAND ){
					hand = new HaveItem();
					hand.Id = recipeHand.GetId();
					hand.Num.Value = 1;
					hand.Rank.Value = 0;
				}
				return hand;
			case ItemCategory.RECIPE_FACE:
				HaveItem face = null;
				appRecipeParam.RecipeData recipeFace = GetRecipe( id );
				if( recipeFace != null && recipeFace.Category == appRecipeParam.Category.FACE ){
					face = new HaveItem();
					face.Id = recipeFace.GetId();
					face.Num.Value = 1;
					face.Rank.Value = 0;
				}
				return face;
			case ItemCategory.RECIPE_BOOST:
				HaveItem boost = null;
				appRecipeParam.RecipeData recipeBoost = GetRecipe( id );
				if( recipeBoost != null ){
					boost = new HaveItem();
					boost.Id = recipeBoost.GetId();
					boost.Num.Value = 1;
					boost.Rank.Value = 0;
				}
				return boost;
			case ItemCategory.EQUIP:
				HaveEquipItem equip = null;
				appNetworkElement.DataEquipment dataEquip = GetEquipment( id );
				if( dataEquip != null ){
					appEquipmentDB.EquipDefaultData equipData = appEquipmentDB.GetEquipData( id );
					if( equipData != null ){
						equip = new HaveEquipItem();
						equip.Id = id;
						equip.Num.Value = 1;
						equip.Rank.Value = dataEquip.lv;
						equip.DressingLevel.Value = dataEquip.dressing_lv;
						equip.TotalXP = dataEquip.dressing_exp;
					}
				}
				return equip;
			}

			return null;
		}
		/// <summary>
		/// The index counts only entries of the category, in key order. For items, the count and
		/// the ItemData come from two separate scans in the same order, so they describe the same
		/// entry.
		/// </summary>
		public HaveItem GetItem( ItemCategory category, int index )
		{
			switch( category )
			{
			case ItemCategory.BOOST:
				HaveItem item = null;
				int boostNum = GetItemNum( appItemParam.ItemData.Type.BOOST, index );
				if( boostNum > 0 ){
					appItemParam.ItemData boost = GetItem( appItemParam.ItemData.Type.BOOST, index );
					if( boost != null ){
						item = new HaveItem();
						item.Id = boost.GetId();
						item.Num.Value = boostNum;
						item.Rank.Value = boost.GetRank();
					}
				}
				return item;
			case ItemCategory.SP:
				HaveItem spitem = null;
				int spNum = GetItemNum( appItemParam.ItemData.Type.SP, index );
				if( spNum > 0 ){
					appItemParam.ItemData sp = GetItem( appItemParam.ItemData.Type.SP, index );
					if( sp != null ){
						spitem = new HaveItem();
						spitem.Id = sp.GetId();
						spitem.Num.Value = spNum;
						spitem.Rank.Value = sp.GetRank();
					}
				}
				return spitem;
			case ItemCategory.MAT:
				HaveItem matitem = null;
				int matNum = GetItemNum( appItemParam.ItemData.Type.MATERIAL, index );
				if( matNum > 0 ){
					appItemParam.ItemData sp = GetItem( appItemParam.ItemData.Type.MATERIAL, index );
					if( sp != null ){
						matitem = new HaveItem();
						matitem.Id = sp.GetId();
						matitem.Num.Value = matNum;
						matitem.Rank.Value = sp.GetRank();
					}
				}
				return matitem;
			case ItemCategory.RECIPE_CLOTHES:
				HaveItem clothes = null;
				appRecipeParam.RecipeData recipeClothes = GetRecipe( appRecipeParam.Category.CLOTHES, index );
				if( recipeClothes != null ){
					clothes = new HaveItem();
					clothes.Id = recipeClothes.GetId();
					clothes.Num.Value = 1;
					clothes.Rank.Value = 0;
				}
				return clothes;
			case ItemCategory.RECIPE_HAND:
				HaveItem hand = null;
				appRecipeParam.RecipeData recipeHand = GetRecipe( appRecipeParam.Category.HAND, index );
				if( recipeHand != null ){
					hand = new HaveItem();
					hand.Id = recipeHand.GetId();
					hand.Num.Value = 1;
					hand.Rank.Value = 0;
				}
				return hand;
			case ItemCategory.RECIPE_FACE:
				HaveItem face = null;
				appRecipeParam.RecipeData recipeFace = GetRecipe( appRecipeParam.Category.FACE, index );
				if( recipeFace != null ){
					face = new HaveItem();
					face.Id = recipeFace.GetId();
					face.Num.Value = 1;
					face.Rank.Value = 0;
				}
				return face;
			case ItemCategory.EQUIP:
				HaveEquipItem equip = null;
				appNetworkElement.DataEquipment dataEquip = GetEquipment( index );
				if( dataEquip != null ){
					appEquipmentDB.EquipDefaultData equipData = GetEquipmentData( index );
					if( equipData != null ){
						equip = new HaveEquipItem();
						equip.Id = equipData.GetId();
						equip.Num.Value = 1;
						equip.Rank.Value = dataEquip.lv;
						equip.DressingLevel.Value = dataEquip.dressing_lv;
						equip.TotalXP = dataEquip.dressing_exp;
					}
				}
				return equip;
			}
			
			return null;
		}
		public HaveItem GetItem( appRecipeParam.Category category, string id )
		{
			switch( category )
			{
			case appRecipeParam.Category.CLOTHES:
				HaveItem clothes = null;
				appRecipeParam.RecipeData recipeClothes = GetRecipe( id );
				if( recipeClothes != null && recipeClothes.Category == appRecipeParam.Category.CLOTHES ){
					clothes = new HaveItem();
					clothes.Id = recipeClothes.GetId();
					clothes.Num.Value = 1;
					clothes.Rank.Value = 0;
				}
				return clothes;
			case appRecipeParam.Category.HAND:
				HaveItem hand = null;
				appRecipeParam.RecipeData recipeHand = GetRecipe( id );
				if( recipeHand != null && recipeHand.Category == appRecipeParam.Category.HAND ){
					hand = new HaveItem();
					hand.Id = recipeHand.GetId();
					hand.Num.Value = 1;
					hand.Rank.Value = 0;
				}
				return hand;
			case appRecipeParam.Category.FACE:
				HaveItem face = null;
				appRecipeParam.RecipeData recipeFace = GetRecipe( id );
				if( recipeFace != null && recipeFace.Category == appRecipeParam.Category.FACE ){
					face = new HaveItem();
					face.Id = recipeFace.GetId();
					face.Num.Value = 1;
					face.Rank.Value = 0;
				}
				return face;
			}
			
			return null;
		}
		public HaveItem GetItem( appRecipeParam.Category category, int index )
		{
			switch( category )
			{
			case appRecipeParam.Category.CLOTHES:
				HaveItem clothes = null;
				appRecipeParam.RecipeData recipeClothes = GetRecipe( appRecipeParam.Category.CLOTHES, index );
				if( recipeClothes != null ){
					clothes = new HaveItem();
					clothes.Id = recipeClothes.GetId();
					clothes.Num.Value = 1;
					clothes.Rank.Value = 0;
				}
				return clothes;
			case appRecipeParam.Category.HAND:
				HaveItem hand = null;
				appRecipeParam.RecipeData recipeHand = GetRecipe( appRecipeParam.Category.HAND, index );
				if( recipeHand != null ){
					hand = new HaveItem();
					hand.Id = recipeHand.GetId();
					hand.Num.Value = 1;
					hand.Rank.Value = 0;
				}
				return hand;
			case appRecipeParam.Category.FACE:
				HaveItem face = null;
				appRecipeParam.RecipeData recipeFace = GetRecipe( appRecipeParam.Category.FACE, index );
				if( recipeFace != null ){
					face = new HaveItem();
					face.Id = recipeFace.GetId();
					face.Num.Value = 1;
					face.Rank.Value = 0;
				}
				return face;
			}
			
			return null;
		}

		public bool FlowItem( appItemParam.ItemData data, int num )
		{
			return true;
		}
		
		public bool FlowItem( appItemParam.ItemData data )
		{
			return true;
		}

		/// <summary>
		/// Sums per-equipment dressing bonuses, merging entries with the same Effect and Target,
		/// then adds the bonus for the total dressing level and caps CoolTimeSub values. An entry
		/// is created only for effects listed in EffectTypeTable, so other effects are dropped.
		/// Every entry is a new object, so AddValue never changes the table's own effect data.
		/// </summary>
		public List<appEquipmentDB.EquipEffect> GetTotalDressingBonusEffectList()
		{
			List<appEquipmentDB.EquipEffect> effectList = null;
			effectList = new List<appEquipmentDB.EquipEffect>();
			
			int count = GetItemNum( ItemCategory.EQUIP );
			for( int i = 0; i < count; ++i ){
				
				List<appEquipmentDB.EquipEffect> bonusEffectList = GetDressingBonusEffectList( i );
				if( bonusEffectList == null ){ continue; }
				
				bool added = false;
				for( int j = 0; j < bonusEffectList.Count; ++j ){
					added = false;
					// effectList is built so that each Effect and Target pair appears once, so
					// this loop adds each value to exactly one entry.
					for( int jj = 0; jj < effectList.Count; ++jj ){
						appEquipmentDB.EquipEffect cell = effectList[jj];
						if( cell == null ){ continue; }
						if( cell.Effect == bonusEffectList[j].Effect && cell.Target == bonusEffectList[j].Target ){
							effectList[jj].AddValue( bonusEffectList[j].EffectValue );
							added = true;
						}
					}
					if( added == false ){
						if( appEquipmentDB.EffectTypeTable.ContainsKey( bonusEffectList[j].Effect ) == true ){
							appEquipmentDB.EquipEffect newEffect = new appEquipmentDB.EquipEffect( -1, "temp" );
							newEffect.SetEffect( bonusEffectList[j].Effect );
							newEffect.SetTarget( bonusEffectList[j].Target );
							newEffect.SetValue( bonusEffectList[j].EffectValue );
							newEffect.SetWeight( bonusEffectList[j].Weight );
							effectList.Add( newEffect );
						}
					}
				}
			}
			
			// user全体の強化値をもとにボーナスを計算
			int totalDressingLevel = GetTotalDressingLevel();
			List<appEquipmentDB.EquipEffect> bonusLevelEffectList = appEquipmentDB.GetEquipDressingBonusLevelEffectList( appUserParam.DRESSING_TOTAL_TABLE_KAY, totalDressingLevel );
			if( bonusLevelEffectList != null ){
				bool added = false;
				for( int j = 0; j < bonusLevelEffectList.Count; ++j ){
					added = false;
					for( int jj = 0; jj < effectList.Count; ++jj ){
						appEquipmentDB.EquipEffect cell = effectList[jj];
						if( cell == null ){ continue; }
						if( cell.Effect == bonusLevelEffectList[j].Effect && cell.Target == bonusLevelEffectList[j].Target ){
							effectList[jj].AddValue( bonusLevelEffectList[j].EffectValue );
							added = true;
						}
					}
					if( added == false ){
						if( appEquipmentDB.EffectTypeTable.ContainsKey( bonusLevelEffectList[j].Effect ) == true ){
							appEquipmentDB.EquipEffect newEffect = new appEquipmentDB.EquipEffect( -1, "temp" );
							newEffect.SetEffect( bonusLevelEffectList[j].Effect );
							newEffect.SetTarget( bonusLevelEffectList[j].Target );
							newEffect.SetValue( bonusLevelEffectList[j].EffectValue );
							newEffect.SetWeight( bonusLevelEffectList[j].Weight );
							effectList.Add( newEffect );
						}
					}
				}
			}
			
			// クールタイム軽減値の制限
			if( effectList != null ){
				for( int j = 0; j < effectList.Count; ++j ){
					appEquipmentDB.EquipEffect cell = effectList[j];
					if( cell == null ){ continue; }
					if( appEquipmentDB.EffectTypeTable.ContainsKey( cell.Effect ) &&
					    appEquipmentDB.EffectTypeTable[ cell.Effect ] == appEquipmentDB.EffectType.CoolTimeSub ){
						if( cell.EffectValue > appEquipmentDB.CoolTimeSubMax ){
							effectList[j].SetValue( appEquipmentDB.CoolTimeSubMax );
						}
					}
				}
			}
			
			return effectList;
		}

		/// <summary>
		/// Same pipeline as GetTotalDressingBonusEffectList, but dressing levels come from the
		/// equipment backup. It walks the current equipment list, so equipment absent from the
		/// backup contributes nothing.
		/// </summary>
		public List<appEquipmentDB.EquipEffect> GetBuckupTotalDressingBonusEffectList()
		{
			List<appEquipmentDB.EquipEffect> effectList = null;
			effectList = new List<appEquipmentDB.EquipEffect>();
			
			int count = GetItemNum( ItemCategory.EQUIP );
			for( int i = 0; i < count; ++i ){
				
				List<appEquipmentDB.EquipEffect> bonusEffectList = GetBuckupDressingBonusEffectList( i );
				if( bonusEffectList == null ){ continue; }
				
				bool added = false;
				for( int j = 0; j < bonusEffectList.Count; ++j ){
					added = false;
					for( int jj = 0; jj < effectList.Count; ++jj ){
						appEquipmentDB.EquipEffect cell = effectList[jj];
						if( cell == null ){ continue; }
						if( cell.Effect == bonusEffectList[j].Effect && cell.Target == bonusEffectList[j].Target ){
							effectList[jj].AddValue( bonusEffectList[j].EffectValue );
							added = true;
						}
					}
					if( added == false ){
						if( appEquipmentDB.EffectTypeTable.ContainsKey( bonusEffectList[j].Effect ) == true ){
							appEquipmentDB.EquipEffect newEffect = new appEquipmentDB.EquipEffect( -1, "temp" );
							newEffect.SetEffect( bonusEffectList[j].Effect );
							newEffect.SetTarget( bonusEffectList[j].Target );
							newEffect.SetValue( bonusEffectList[j].EffectValue );
							newEffect.SetWeight( bonusEffectList[j].Weight );
							effectList.Add( newEffect );
						}
					}
				}
			}
			
			// user全体の強化値をもとにボーナスを計算
			int totalDressingLevel = GetBuckupTotalDressingLevel();
			List<appEquipmentDB.EquipEffect> bonusLevelEffectList = appEquipmentDB.GetEquipDressingBonusLevelEffectList( appUserParam.DRESSING_TOTAL_TABLE_KAY, totalDressingLevel );
			if( bonusLevelEffectList != null ){
				bool added = false;
				for( int j = 0; j < bonusLevelEffectList.Count; ++j ){
					added = false;
					for( int jj = 0; jj < effectList.Count; ++jj ){
						appEquipmentDB.EquipEffect cell = effectList[jj];
						if( cell == null ){ continue; }
						if( cell.Effect == bonusLevelEffectList[j].Effect && cell.Target == bonusLevelEffectList[j].Target ){
							effectList[jj].AddValue( bonusLevelEffectList[j].EffectValue );
							added = true;
						}
					}
					if( added == false ){
						if( appEquipmentDB.EffectTypeTable.ContainsKey( bonusLevelEffectList[j].Effect ) == true ){
							appEquipmentDB.EquipEffect newEffect = new appEquipmentDB.EquipEffect( -1, "temp" );
							newEffect.SetEffect( bonusLevelEffectList[j].Effect );
							newEffect.SetTarget( bonusLevelEffectList[j].Target );
							newEffect.SetValue( bonusLevelEffectList[j].EffectValue );
							newEffect.SetWeight( bonusLevelEffectList[j].Weight );
							effectList.Add( newEffect );
						}
					}
				}
			}
			
			// クールタイム軽減値の制限
			if( effectList != null ){
				for( int j = 0; j < effectList.Count; ++j ){
					appEquipmentDB.EquipEffect cell = effectList[j];
					if( cell == null ){ continue; }
					if( appEquipmentDB.EffectTypeTable.ContainsKey( cell.Effect ) &&
					   appEquipmentDB.EffectTypeTable[ cell.Effect ] == appEquipmentDB.EffectType.CoolTimeSub ){
						if( cell.EffectValue > appEquipmentDB.CoolTimeSubMax ){
							effectList[j].SetValue( appEquipmentDB.CoolTimeSubMax );
						}
					}
				}
			}
			
			return effectList;
		}

		/// <summary>
		/// Sums dressing levels over all owned equipment. DressingLevel is added as an int here.
		/// </summary>
		public int GetTotalDressingLevel()
		{
			int totalLevel = 0;

			int count = GetItemNum( ItemCategory.EQUIP );
			for( int i = 0; i < count; ++i ){
				HaveEquipItem item = GetItem( ItemCategory.EQUIP, i ) as HaveEquipItem;
				if( item != null ){
					totalLevel += item.DressingLevel;
				}
			}
			return totalLevel;
		}

		public int GetBuckupTotalDressingLevel()
		{
			int totalLevel = 0;
			
			int count = GetItemNum( ItemCategory.EQUIP );
			for( int i = 0; i < count; ++i ){
				HaveEquipItem item = GetItem( ItemCategory.EQUIP, i ) as HaveEquipItem;
				if( item != null ){
					// The backup is read through appUserParam.current, not this. For the shared
					// instance these are the same object.
					appNetworkElement.DataEquipment backupData = appUserParam.current.GetBackupEquip( item.Id );
					if( backupData != null ){
						totalLevel += backupData.dressing_lv;
					}
				}
			}
			return totalLevel;
		}
		
		public List<appEquipmentDB.EquipEffect> GetDressingBonusEffectList( int index )
		{
			HaveEquipItem item = GetItem( ItemCategory.EQUIP, index ) as HaveEquipItem;
			if( item == null ){ return null; }
			return appEquipmentDB.GetEquipDressingBonusLevelEffectList( appUserParam.DRESSING_TABLE_KEY, item.DressingLevel );
		}

		public List<appEquipmentDB.EquipEffect> GetBuckupDressingBonusEffectList( int index )
		{
			HaveEquipItem item = GetItem( ItemCategory.EQUIP, index ) as HaveEquipItem;
			if( item == null ){ return null; }
			appNetworkElement.DataEquipment backupData = appUserParam.current.GetBackupEquip( item.Id );
			if( backupData == null ){ return null; }
			int level = backupData.dressing_lv;
			return appEquipmentDB.GetEquipDressingBonusLevelEffectList( appUserParam.DRESSING_TABLE_KEY, level );
		}

		public List<appEquipmentDB.EquipEffect> GetDressingBonusEffectList( string equipId )
		{
			HaveEquipItem item = GetItem( ItemCategory.EQUIP, equipId ) as HaveEquipItem;
			if( item == null ){ return null; }
			return appEquipmentDB.GetEquipDressingBonusLevelEffectList( appUserParam.DRESSING_TABLE_KEY, item.DressingLevel );
		}

		public void AddEquipDressingXP( string key, long xp )
		{
		}

		public void SetEquipDressingLevel( string key, int level )
		{
		}
		/// <summary>
		/// 作成可能アイテム一覧を数えます.
		/// </summary>
		/// <returns>作成可能数</returns>
		public int GetCreatableItemNumAll()
		{
			int num = 0;
			num += GetCreatableItemNum( appRecipeParam.Category.CLOTHES );
			num += GetCreatableItemNum( appRecipeParam.Category.HAND );
			num += GetCreatableItemNum( appRecipeParam.Category.FACE );
			return num;
		}

		/// <summary>
		/// Maps the recipe category to its item category. MAT stays as the marker for categories
		/// without a mapping, which return 0.
		/// </summary>
		public int GetCreatableItemNum( appRecipeParam.Category category )
		{
			int num = 0;

			ItemCategory itemCategory = ItemCategory.MAT;
			switch( category )
			{
			case appRecipeParam.Category.CLOTHES:
				itemCategory = ItemCategory.RECIPE_CLOTHES;
				break;
			case appRecipeParam.Category.HAND:
				itemCategory = ItemCategory.RECIPE_HAND;
				break;
			case appRecipeParam.Category.FACE:
				itemCategory = ItemCategory.RECIPE_FACE;
				break;
			}
			
			if( itemCategory == ItemCategory.MAT )
			{
				return 0;
			}
			
			// The count of valid recipes in the category bounds the index walk, and
			// GetItem(category, i) skips invalid recipes in the same way.
			int itemListNum = appUserParam.current.GetItemNum( itemCategory );
			for( int i = 0; i < itemListNum; ++i ){
				HaveItem item = GetItem( category, i );
				if( item == null ){ continue; }
				if( IsCreatableRecipe( item.Id ) ){
					num++;
				}
			}

			return num;
		}
		/// <summary>
		/// False when the recipe is unknown, not valid, short of any material, or short of candy.
		/// The material loop stops at the first shortage: needing 3 of a material while holding 2
		/// gives false.
		/// </summary>
		public bool IsCreatableRecipe( string recipeId )
		{
			bool isCreatable = true;
			appRecipeParam.RecipeData recipeData = appRecipeParam.GetRecipeData( recipeId );
			if( recipeData != null )
			{
				if( IsValidRecipe( recipeData ) == false )
				{
					isCreatable = false;
				}
				for( int i = 0; i < recipeData.FlowMaterials.Count; ++i )
				{
					string materialId = recipeData.FlowMaterials[ i ].Id;
					int needNum = recipeData.FlowMaterials[ i ].Num;
					int haveNum = 0;
					// Held materials are read through the MAT category, so an id that is not a
					// material in the catalog counts as 0.
					HaveItem data = appUserParam.current.GetItem( ItemCategory.MAT, materialId );
					if( data != null ){
						haveNum = data.Num;
					}
					if( needNum > haveNum )
					{
						isCreatable = false;
						break;
					}
				}
				int haveCandy = appUserParam.current.MoneyCandy;
				if( recipeData.FlowCandy > haveCandy ){
					isCreatable = false;
				}
			}else{
				isCreatable = false;
			}
			return isCreatable;
		}

		public string GetUseEquip_BodyID()
		{
			return GetCurrentEquipmentBody();
		}

		public string GetUseEquip_HandID()
		{
			return GetCurrentEquipmentHolding();
		}

		public string GetUseEquip_FaceID()
		{
			return GetCurrentEquipmentFace();
		}

		public void SetUseEquip_BodyID( string equipId )
		{
		}

		public void SetUseEquip_HandID( string equipId )
		{
		}

		public void SetUseEquip_FaceID( string equipId )
		{
		}

		public void Delete()
		{

		}

		/// <summary>
		/// ユーザパラメータ展開
		/// </summary>
		public override bool Decode( LitJsonWrapper json )
		{
			return true;
		}

		public override string ToString()
		{
			// Serializes the whole server response. Before SetParam it serializes null.
			return LitJsonWrapper.ToJson(m_DefaultParam);
		}

		public void SetUserName(string v)
		{
			// Writes straight into the response, so SetParam must have run first.
			m_DefaultParam.nickname = v;
		}

		public DateTime StaminaFlowTime
		{
			get{ return m_StaminaFlowTime; }
		}

		public void StaminaSub()
		{
			StaminaSub( 1 );
		}

		public void StaminaSub( int val )
		{
		}

		public void StaminaAdd()
		{
			StaminaAdd( 1 );
		}

		public void StaminaAdd( int val )
		{
		}

		public void GainCandy( int num )
		{
		}

		public bool FlowCandy( int num )
		{
			// Only checks that the amount is affordable. The candy balance is not reduced here.
			if( num <= MoneyCandy )
			{
				return true;
			}
			
			return false;
		}

		public void GainStar( int num )
		{
		}

		public bool FlowStar( int num )
		{
			// Same affordability check for stars. Star is not reduced.
			if( num <= Star )
			{
				return true;
			}
			
			return false;
		}

		public void SetUniqId( string v)
		{
		}
	}

	/// <summary>
	/// Wraps one character's level, exp and unlock flag. Its stats come from appLevelTable by id
	/// and level, with 0 returned while the transform is not valid.
	/// </summary>
	public class TransformData : appParamData
	{
		private Md5int m_Level = new Md5int(0);
		private long m_Exp = 0;
		private bool m_Unlocked;

		/// <summary>
		/// Leaves level 0 and the transform locked, so IsValid stays false until Decode fills the
		/// fields.
		/// </summary>
		public TransformData( int index, string key ) : base( index, key ) {}
		public TransformData( string key, appNetworkElement.DataChara chara ) : base( key )
		{
			if( chara == null ){ return; }
			m_Level.Value = chara.lv;
			m_Exp = chara.exp;
			// Any non-zero chara_unlock counts as unlocked here, while GetCharaUseNum counts only
			// 1.
			m_Unlocked = ( chara.chara_unlock != 0 );
		}
		public string GetName()
		{
			// Name and description come from the message array under this transform's id in the
			// character message category. Both return an empty string when it is missing.
			appMessageParam.MessageArray array = appMessageParam.GetMessageArray( appMessageParam.Category.CHOPPER, GetId() );
			if( array != null ){
				return array.GetString( "base", "name" );
			}
			return System.String.Empty;
		}
		public string GetDesc()
		{
			appMessageParam.MessageArray array = appMessageParam.GetMessageArray( appMessageParam.Category.CHOPPER, GetId() );
			if( array != null ){
				return array.GetString( "base", "desc" );
			}
			return System.String.Empty;
		}
	
		public int Level
		{
			get
			{
				return m_Level;
			}
		}

		public long Exp
		{
			get
			{
				return m_Exp;
			}
		}

		public float CoolTime
		{
			get
			{
				float coolTime = 0.0f;
				if( CurrentLevelInfo != null )
				{
					coolTime = CurrentLevelInfo.CoolTime;
				}
				return coolTime;
			}
		}

		public float TransFormTime
		{
			get
			{
				float transformTime = 0.0f;
				if( CurrentLevelInfo != null )
				{
					transformTime = CurrentLevelInfo.TransformTime;
				}
				return transformTime;
			}
		}

		public float ScoreBonus
		{
			get
			{
				float scoreBonus = 0.0f;
				if( CurrentLevelInfo != null )
				{
					scoreBonus = CurrentLevelInfo.ScoreBonus;
				}
				return scoreBonus;
			}
		}

		/// <summary>
		/// Matches substrings of the id in a fixed order, and the first match wins. An id
		/// containing two of the words maps to the earlier one, and an id with none maps to NULL.
		/// </summary>
		public Player.TransformType TransformType
		{
			get
			{
				string id = GetId();
				if( id.Contains( "Default" ) ) return Player.TransformType.NORMAL;	
				if( id.Contains( "Heavy" ) ) return Player.TransformType.HEAVY;	
				if( id.Contains( "Walk" ) ) return Player.TransformType.WALK;
				if( id.Contains( "Guard" ) ) return Player.TransformType.GUARD;
				if( id.Contains( "Horn" ) ) return Player.TransformType.HORN;
				if( id.Contains( "Kungfu" ) ) return Player.TransformType.KUNGFU;
				if( id.Contains( "Monster" ) ) return Player.TransformType.MONSTER;
				return Player.TransformType.NULL;
			}
		}

		public bool IsValid
		{
			get
			{
				// Requires level 1 or more and an unlocked character. The stat properties read as
				// 0 otherwise.
				return m_Level > 0 && m_Unlocked;
			}
		}

		public appLevelTable.LevelTableData.LevelInfo CurrentLevelInfo
		{
			get
			{
				// Each stat read runs the table lookup again, so a failing lookup logs an error on
				// every access.
				if(!IsValid)
				{
					return null;
				}
				appLevelTable.LevelTableData.LevelInfo info = appLevelTable.GetLevelTableData( GetId(), m_Level );
				if( info == null )
				{
					Debug.LogError("レベルテーブルアクセス失敗:Id["+GetId()+"]Level["+m_Level+"]");
					return null;
				}
				return info;
			}
		}

		public void AddLevel( int level )
		{
		}
		/// <summary>
		/// 経験値を追加.
		/// </summary>
		/// <param name="exp">Exp.</param>
		public void AddExp( long exp )
		{
		}
		/// <summary>
		/// レベル上書き.
		/// </summary>
		/// <param name="level">Level.</param>
		public void SetLevel( int level )
		{
		}
		/// <summary>
		/// 経験値上書き.
		/// </summary>
		/// <param name="exp">Exp.</param>
		public void SetExp( long exp )
		{
		}
		/// <summary>
		/// ステータスを更新する. ※経験値不可
		/// </summary>
		/// <returns><c>true</c>, if data refresh was othered, <c>false</c> otherwise.</returns>
		public bool OtherDataRefresh()
		{
			// An invalid transform counts as success. Only a failed level-table lookup for a valid
			// transform returns false. This lookup goes by index, while CurrentLevelInfo goes by
			// id.
			if( !IsValid )
			{
				return true;
			}
			appLevelTable.LevelTableData.LevelInfo info = appLevelTable.GetLevelTableData( GetIndex(), m_Level );
			if( info == null )
			{
				Debug.LogError("レベルテーブルアクセス失敗 Level:"+m_Level);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Runs the base decode, the reflection fill and the table check in order, stopping at the
		/// first step that fails.
		/// </summary>
		public override bool Decode( LitJsonWrapper json )
		{
			if( !base.Decode( json ) )
			{
				return false;
			}

			if( !DecodeReflection( json ) )
			{
				return false;
			}

			if( !OtherDataRefresh() )
			{
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// Step values index TUTORIAL_MESSAGE_SUBID and TUTORIAL_TEXTURE_NAME, are stored in
	/// OP13PlayerPrefs as ints, and become tutorial_list keys as decimal strings. Inserting a value
	/// renumbers every later step, so both tables and any stored keys would no longer line up. NUM
	/// equals the 39 steps.
	/// </summary>
	public enum TutotialStep
	{
		PLAYABLE_FIRST = 0,
		PLAYABLE_USOP,
		PLAYABLE_EQUIP,
		DIALOG_ISLAND_MODE,
		DIALOG_ITEM_GRAVITATE,
		DIALOG_STAGE_NORM_ITEM,
		DIALOG_ITEM_SCOPE,
		DIALOG_CHOPPER_MONSTER,
		DIALOG_CHOPPER_HEAVY,
		DIALOG_STAGE_NORM_ENEMY,
		DIALOG_CHOPPER_WALK,

		DIALOG_CHOPPER_HORN,
		DIALOG_ITEM_SLOT_ADD,
		DIALOG_CHOPPER_KUNGFU,
		DIALOG_CHOPPER_GUARD,
		DIALOG_FREERUN_MODE,
		DIALOG_ITEM_BOOST,
		DIALOG_TRANSFORM_COMBO,
		DIALOG_FREERUN_CONTINUE,
		DIALOG_SHOP,
		
		DIALOG_ITEM_MATERIAL,
		DIALOG_CREATE_RATE,
		DIALOG_EQUIP_PARAMETER,
		DIALOG_EQUIP_BONUS,
		DIALOG_STATUS,
		DIALOG_MISSION,
		DIALOG_TRANSFER,
		DIALOG_FRIEND,
		DIALOG_STAGE_LEVEL_LOCK,
		DIALOG_EQUIPMENT,
		DIALOG_FREERUN_MODE_RELEASE,
		DIALOG_MISSION_CLEAR,
		DIALOG_FIRST_MAIN_MENU,
		DIALOG_FIRST_STAGE_SELECT,
		DIALOG_FIRST_STAGE_PREP,
		DIALOG_FIRST_STAR_SHOP,
		DIALOG_WEEKLY_RANKING,
		DIALOG_AFTER_RANKING_REWARD,
		DIALOG_INBOX_OPEN,
		
		NUM
	};
}
