/*
 * Loads mission definitions from a JSON "mission" array into four static tables, one per
 * difficulty category, and answers lookups by ID or by position. Decode builds a MissionData per
 * element, lets it read its own fields, then files it under its decoded Category. An element whose
 * category matched no name lands in the EASY table, because EASY is the enum's zero value.
 * SetReload marks the tables stale, so isValid reports false until the next Decode.
 * MissionData.GetDesc turns a record into display text: it picks a message template from the
 * record's Type and fields, then fills in the area, the target name and the target value.
 */
using System;
using System.Collections.Generic;

public static class appMissionParam
{
	public enum Category
	{
		EASY,
		NORMAL,
		HARD,
		TUTORIAL,
		NUM
	};

	public enum Type
	{
		NONE = -1,
		RUN,
		ITEM,
		ENEMY,
		FREERUN,
		SCORE,
		NUM
	};

	public class MissionData : appParamData
	{
		// カテゴリ.
		private Category m_Category;
		// タイプ.
		private Type m_Type;
		// 地域.
		private string m_AreaId;
		// 指定ターゲット.
		private string m_TargetId;
		// クリアバリュー.
		private float m_TargetValue = 0;
		// 報酬ID.
		private string m_GainId;
		// 報酬値.
		private int m_GainValue = 0;

		public MissionData( string key )
		: base( key )
		{
		}

		public string GetName()
		{
			return string.Empty;
		}

		/// <summary>
		/// Tutorial missions read a format string from the QUEST message set keyed by this
		/// mission's ID. Other categories read from the UI "Quest" set, using a sub-key chosen by
		/// GetMessageKeys. Returns an empty string when the needed message set is missing.
		/// </summary>
		public string GetDesc()
		{
			if( m_Category == Category.TUTORIAL ) {
				appMessageParam.MessageArray quest = appMessageParam.GetMessageArray( appMessageParam.Category.QUEST, GetId() );
				if( quest != null ) {
					string str = quest.GetString( "base", "desc" );
					// Placeholder {0} receives the clear value; for example, a desc of "Run {0} m"
					// with m_TargetValue 500 yields "Run 500 m".
					str = string.Format( str, m_TargetValue );
					return str;
				}
			} else {
				string baseMesId = "Quest";
				string typeId = "desc";

				string subId = string.Empty;
				string area  = string.Empty;
				string targetName = string.Empty;

				// Fills subId, area and targetName from m_Type and the area and target IDs. Any
				// value it does not set stays empty, so the Replace calls below simply remove that
				// tag.
				GetMessageKeys( ref subId, ref area, ref targetName );

				string quest = string.Empty;
				appMessageParam.MessageArray baseMessageArray = appMessageParam.GetMessageArray( appMessageParam.Category.UI, baseMesId );
				if( baseMessageArray != null ) {
					quest = baseMessageArray.GetString( subId, typeId );
					// Text tags are substituted first, then {0} is formatted with the clear value;
					// a "Run02" template gets both the stage name and the target name.
					quest = quest.Replace( "<area>", area );
					quest = quest.Replace( "<name>", targetName );
					quest = string.Format( quest, m_TargetValue );
					return quest;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Builds the template sub-key as a prefix plus a two-digit variant. For RUN: "Run02" when
		/// both target and area are set, "Run01" with only a target, "Run03" with only an area,
		/// "Run00" with neither. ITEM gives "Collect01", ENEMY "Defeat00", FREERUN "Run02" or
		/// "Run03" depending on whether a target is set, and SCORE "Score00". Any other Type leaves
		/// all three outputs untouched.
		/// </summary>
		void GetMessageKeys( ref string subId, ref string area, ref string target )
		{
			switch( m_Type ) {
			case Type.RUN:
				subId = "Run";

				if( !string.IsNullOrEmpty( m_TargetId ) ) {
					if( !string.IsNullOrEmpty( m_AreaId ) ) {
						subId += "02";
						// The area name comes from the STAGE message set keyed by the area ID; if
						// that set is missing, area keeps its incoming value.
						appMessageParam.MessageArray areaMesArray = appMessageParam.GetMessageArray( appMessageParam.Category.STAGE, m_AreaId );
						if( areaMesArray != null ) {
							area = areaMesArray.GetString( "base", "name" );
						}
					} else {
						subId += "01";
					}
					target = GetTransformName( m_TargetId );
				} else if( !string.IsNullOrEmpty( m_AreaId ) ) {
					subId += "03";
					appMessageParam.MessageArray areatMesArray = appMessageParam.GetMessageArray( appMessageParam.Category.STAGE, m_AreaId );
					if( areatMesArray != null ) {
						area = areatMesArray.GetString( "base", "name" );
					}
				} else {
					subId += "00";
				}
				break;
			case Type.ITEM:
				subId = "Collect";
				subId += "01";
				appMessageParam.MessageArray itemMesArray = appMessageParam.GetMessageArray( appMessageParam.Category.ITEM, m_TargetId );
				if( itemMesArray != null ) {
					target = itemMesArray.GetString( "base", "name" );
				}
				break;
			case Type.ENEMY:
				subId = "Defeat";
				subId += "00";
				break;
			// Free runs reuse the Run templates but fill <area> with the free-run label from the
			// UI "Common" set instead of a stage name.
			case Type.FREERUN:
				subId = "Run";
				if( !string.IsNullOrEmpty( m_TargetId ) ) {
					subId += "02";
					target = GetTransformName( m_TargetId );
				} else {
					subId += "03";
				}
				appMessageParam.MessageArray labelMesArray = appMessageParam.GetMessageArray( appMessageParam.Category.UI, "Common" );
				if( labelMesArray != null ) {
					area = labelMesArray.GetString( "Label", "freerun" );
				}
				break;
			case Type.SCORE:
				subId = "Score";
				subId += "00";
				// Score missions also use the free-run label as their area text.
				appMessageParam.MessageArray scoreLabelMesArray = appMessageParam.GetMessageArray( appMessageParam.Category.UI, "Common" );
				if( scoreLabelMesArray != null ) {
					area = scoreLabelMesArray.GetString( "Label", "freerun" );
				}
				break;
			}
		}

		/// <summary>
		/// Looks up a display name in the CHOPPER message set and inserts a line break before each
		/// opening parenthesis, ASCII or full-width; for example, "Name(Extra)" becomes
		/// "Name\n(Extra)". Returns empty if the set is missing.
		/// </summary>
		private string GetTransformName( string targetId )
		{
			string transformName = string.Empty;
			appMessageParam.MessageArray mesArray = appMessageParam.GetMessageArray( appMessageParam.Category.CHOPPER, targetId );
			if( mesArray != null ) {
				transformName = mesArray.GetString( "base", "name" );
				transformName = transformName.Replace( "(", "\n(" );
				transformName = transformName.Replace( "（", "\n（" );
			}
			return transformName;
		}

		#region Properites.

		// カテゴリ.
		public Category Category
		{	
			get{
				return m_Category;
			}
		}
		// タイプ.
		public Type Type
		{	
			get{
				return m_Type;
			}
		}
		// 地域.
		public string AreaId
		{
			get{
				return m_AreaId;
			}
		}
		// 指定ターゲット.
		public string TargetId
		{
			get{
				return m_TargetId;
			}
		}
		// クリアバリュー.
		public float TargetValue
		{
			get{
				return m_TargetValue;
			}
		}
		// 報酬ID.
		public string GainId
		{
			get{
				return m_GainId;
			}
		}
		// 報酬値.
		public int GainValue
		{
			get{
				return m_GainValue;
			}
		}
		
		#endregion.

		/// <summary>
		/// Returns false as soon as the base decode fails. Otherwise it reads all fields and
		/// returns true.
		/// </summary>
		public override bool Decode( LitJsonWrapper json )
		{
			if( !base.Decode( json ) ) {
				return false;
			}

			string category = json.GetFieldString( "category" );
			// The text is compared against the enum names. A missing or unrecognized category
			// leaves m_Category at its default, EASY.
			if( !string.IsNullOrEmpty( category ) ) {
				if( category == Category.EASY.ToString() ) {
					m_Category = Category.EASY;
				} else if( category == Category.NORMAL.ToString() ) {
					m_Category = Category.NORMAL;
				} else if( category == Category.HARD.ToString() ) {
					m_Category = Category.HARD;
				} else if( category == Category.TUTORIAL.ToString() ) {
					m_Category = Category.TUTORIAL;
				}
			}

			string type = json.GetFieldString( "normType" );
			// A missing or unrecognized normType leaves m_Type at its default value 0, which is
			// RUN, not NONE.
			if( !string.IsNullOrEmpty( type ) ) {
				if( type == Type.RUN.ToString() ) {
					m_Type = Type.RUN;
				} else if( type == Type.ITEM.ToString() ) {
					m_Type = Type.ITEM;
				} else if( type == Type.ENEMY.ToString() ) {
					m_Type = Type.ENEMY;
				} else if( type == Type.FREERUN.ToString() ) {
					m_Type = Type.FREERUN;
				} else if( type == Type.SCORE.ToString() ) {
					m_Type = Type.SCORE;
				}
			}
			
			m_AreaId	= json.GetFieldString( "area" );
			m_TargetId 	= json.GetFieldString( "target" );
			m_TargetValue = json.GetFieldFloat( "value" );
			m_GainId 	= json.GetFieldString( "gainId" );
			m_GainValue = json.GetFieldInt( "gainValue" );
			
			return true;
		}
	}

    // フラグ
	private static bool m_IsReload = false;
	// ミッションテーブル（イージー）
	private static Dictionary<string, MissionData> m_MissionEasyDictionary = null;
	// ミッションテーブル（ノーマル）
	private static Dictionary<string, MissionData> m_MissionNormalDictionary = null;
	// ミッションテーブル（ハード）
	private static Dictionary<string, MissionData> m_MissionHardDictionary = null;
	// ミッションテーブル（チュートリアル）
	private static Dictionary<string, MissionData> m_MissionTutorialDictionary = null;

	// JSONが正常にデコード出来ているかどうか.
	public static bool isValid
	{
		// True only when no reload is pending and all four tables exist.
		get{
			if( m_IsReload ) {
				return false;
			}
			if( m_MissionEasyDictionary != null
			&& m_MissionNormalDictionary != null
			&& m_MissionHardDictionary != null 
			&& m_MissionTutorialDictionary != null ) {
				return true;
			}
			return false;
		}
	}

    public static void Initialize()
    {
    }

	// デコード.
	public static bool Decode( LitJsonWrapper json )
	{
		// A null or empty root is rejected before any table is touched, so the existing tables
		// survive.
		if( json == null || json.Count == 0 ) {
			return false;
		}

		// ミッションデータを取得.
		LitJsonWrapper missionLJW = json.GetField( "mission" );
		// When "mission" is not an array, the old tables are kept, yet the reload flag is still
		// cleared below and true is returned.
		if( missionLJW.isArray ) {
			// テーブルを解析して生成してやる.
			m_MissionEasyDictionary 	= new Dictionary<string, MissionData>();
			m_MissionNormalDictionary 	= new Dictionary<string, MissionData>();
			m_MissionHardDictionary 	= new Dictionary<string, MissionData>();
			m_MissionTutorialDictionary = new Dictionary<string, MissionData>();
			// Each element is keyed by its "id". Dictionary.Add throws if two elements in the same
			// category share an id.
			for ( int i = 0; i < missionLJW.Count; i++ ) {
				string id = missionLJW[i].GetFieldString( "id" );
				MissionData data = new MissionData(id);
				data.Decode( missionLJW[i] );
				
				if( data.Category == Category.EASY ) {
					m_MissionEasyDictionary.Add( id, data );
				} else if ( data.Category == Category.NORMAL ) {
					m_MissionNormalDictionary.Add( id, data );
				} else if ( data.Category == Category.HARD ) {
					m_MissionHardDictionary.Add( id, data );
				} else if ( data.Category == Category.TUTORIAL ) {
					m_MissionTutorialDictionary.Add( id, data );
				}
			}
		}
		
		// Clearing the flag here is what lets isValid report true again after SetReload.
		m_IsReload = false;
		
		return true;
	}

	public static void SetReload()
	{
		m_IsReload = true;
	}

	/// <summary>
	/// Counts the entries in the category's table. An undecoded table gives 0, and NUM falls to the
	/// default case and also gives 0.
	/// </summary>
	public static int GetMissionNum( Category category )
	{
		switch( category ) {
		case Category.EASY:
			return GetMissionNum( m_MissionEasyDictionary );
		case Category.NORMAL:
			return GetMissionNum( m_MissionNormalDictionary );
		case Category.HARD:
			return GetMissionNum( m_MissionHardDictionary );
		case Category.TUTORIAL:
			return GetMissionNum( m_MissionTutorialDictionary );
		default:
			return 0;
		}
	}

	// IDからデータを取得.
	public static MissionData GetMissionData( string id )
	{
		// 各テーブルから取得.
		MissionData data = null;
		// Searches EASY, NORMAL, HARD and TUTORIAL in that order and returns the first hit, so an
		// id present in two tables resolves to the earlier one.
		data = GetMissionData( m_MissionEasyDictionary, id );
		if( data != null ) {
			return data;
		}
		data = GetMissionData( m_MissionNormalDictionary, id );
		if( data != null ) {
			return data;
		}
		data = GetMissionData( m_MissionHardDictionary, id );
		if( data != null ) {
			return data;
		}
		data = GetMissionData( m_MissionTutorialDictionary, id );
		if( data != null ) {
			return data;
		}

		return null;
	}

	public static MissionData GetMissionData( Category category, string id)
	{
		switch( category ) {
		case Category.EASY:
			return GetMissionData( m_MissionEasyDictionary, id );
		case Category.NORMAL:
			return GetMissionData( m_MissionNormalDictionary, id );
		case Category.HARD:
			return GetMissionData( m_MissionHardDictionary, id );
		case Category.TUTORIAL:
			return GetMissionData( m_MissionTutorialDictionary, id );
		default:
			return null;
		}
	}

	/// <summary>
	/// Here index is a position in the category table's key enumeration order.
	/// </summary>
	public static MissionData GetMissionData( Category category, int index )
	{
		switch( category ) {
		case Category.EASY:
			return GetMissionData( m_MissionEasyDictionary, index );
		case Category.NORMAL:
			return GetMissionData( m_MissionNormalDictionary, index );
		case Category.HARD:
			return GetMissionData( m_MissionHardDictionary, index );
		case Category.TUTORIAL:
			return GetMissionData( m_MissionTutorialDictionary, index );
		default:
			return null;
		}
	}

	private static int GetMissionNum( Dictionary<string, MissionData> dictionary )
	{
		if( dictionary != null && dictionary.Keys.Count > 0 ) {
			return dictionary.Keys.Count;
		}
		return 0;
	}

	private static MissionData GetMissionData( Dictionary<string, MissionData> dictionary, string id )
	{
		if( dictionary != null ) {
			MissionData data = null;
			if( dictionary.TryGetValue( id, out data ) ) {
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// Negative indexes and missing tables give null. The position follows the dictionary's
	/// enumeration order, and each call copies every key into a new array, so the cost grows with
	/// table size.
	/// </summary>
	private static MissionData GetMissionData( Dictionary<string, MissionData> dictionary, int index )
	{
		if( index < 0 ) { return null; }

		if( dictionary != null ) {
			string[] keys = new string[dictionary.Keys.Count];
			dictionary.Keys.CopyTo( keys, 0 );
			if( index < keys.Length ) {
				return dictionary[keys[index]];
			}
		}
		return null;
	}
}
