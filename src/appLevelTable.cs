/*
 * Holds the per-form level tables parsed from a JSON document and answers lookups by form id,
 * index or Player.TransformType. The static Decode builds one LevelTableData per element of
 * "formLevelTable". Each of those reads its model name, collider values and unlock ids, then
 * builds one LevelInfo per element of its "array", numbered from level 1. SetReload makes isValid
 * false until the next Decode, and isValid is also false until a table has been decoded. The
 * static getters resolve a LevelTableData through appParamData.GetData and return null, -1 or 0.0f
 * when none is found.
 */
using UnityEngine;
using System;

public static class appLevelTable
{
	// Forms, in the order of m_LevelTableKeys.
	public enum Table
	{
		DEFAULT = 0,	// chopperDefault
		BADCHOPPER = 6,	// chopperMonster
		/// <summary>
		/// Takes the value 7 from BADCHOPPER = 6, which matches the seven keys in m_LevelTableKeys.
		/// </summary>
		MAX,
	}

	/// <summary>
	/// The static Decode uses these as ids for forms whose JSON element is null, matched by
	/// position.
	/// </summary>
	private static string[] m_LevelTableKeys	= new string[] { "chopperDefault", "chopperHeavy", "chopperWalk", "chopperGuard", "chopperHorn", "chopperKungfu", "chopperMonster" };
	
	/// <summary>
	/// One entry per element of "formLevelTable", in JSON order; it stays null until Decode finds
	/// that field.
	/// </summary>
	private static LevelTableData[] m_TableData = null;
	/// <summary>
	/// Set by SetReload and cleared at the end of the static Decode; while it is set, isValid is
	/// false.
	/// </summary>
	private static bool			m_IsReload		= false;
	/// <summary>
	/// An index outside 0..6 logs a warning and returns null instead of throwing, so callers get a
	/// value for any position.
	/// </summary>
	public static string LevelTableKey( int index ) 
	{ 
		if( index < 0 || index >= m_LevelTableKeys.Length ) 
		{
			Debug.LogWarning( "インデックス[" + index + "]が m_LevelTableKeys にありません。" );
			return null;
		}
		
		return m_LevelTableKeys[ index ];
	}
	
	public static int LevelTableLength()
	{
		return m_LevelTableKeys.Length;
	}
	
    //==========================================================
	// 用意
	//==========================================================
	//----------------------------------------------------------
	
	//-----------------------------------------------------------
	// 有効なら真.
	public static bool isValid
	{
		// A reload request wins over loaded data: after SetReload this stays false until Decode
		// runs again, even though m_TableData still holds the old tables.
		get
		{
			// リロード中.
			if( m_IsReload	== true )
			{
				return false;
			}
			
			// 有効.
			if(m_TableData != null )
			{
				return true;
			}
			return false;
		}
	}

	//-----------------------------------------------------------
	// 初期化.
	public static void Initialize()
	{
	}

	//-----------------------------------------------------------
	public class LevelTableData : appParamData
	{
        /// <summary>
        /// One row of a form's level table; its level number is assigned by the parent's Decode
        /// rather than read from its own JSON element.
        /// </summary>
        public class LevelInfo : appParamData
		{

			/// <summary>
			/// 1-based, and set by DataDecode before Decode runs.
			/// </summary>
			private int m_Level;						// レベル
			private long m_TotalXP;				// 必要経験値
			private float m_ScoreBonus;				// スコアボーナス
			private float m_CoolTime;				// クールダウン時間
			private float m_TransformTime;			// 変身時間

			//-----------------------------------------------------------
			public LevelInfo( int index, string key )
				: base( index, key )
            {
            }

			//-----------------------------------------------------------
			public override bool Decode( LitJsonWrapper json )
			{
				// Stops at the first failing step, so DecodeReflection runs only after the base
				// decode succeeds.
				if( base.Decode( json ) == false )
				{
					return false;
				}
				if( DecodeReflection( json ) == false )
				{
					return false;
				}
				return true;
			}

			public bool DataDecode( int level, LitJsonWrapper json )
			{
				// Stores the level first, so it is in place before Decode runs; the result is
				// Decode's result.
				m_Level = level;
				return Decode( json );
			}

			//-----------------------------------------------------------
			// レベル
			public int Level
			{
				get { return m_Level; }
			}

			//-----------------------------------------------------------
			// 必要経験値
			public long TotalXp
			{
				get { return m_TotalXP; }
			}

			//-----------------------------------------------------------
			// スコアボーナス
			public float ScoreBonus
			{
				get { return m_ScoreBonus; }
			}

			//-----------------------------------------------------------
			// クールダウン時間
			public float CoolTime
			{
				get { return m_CoolTime; }
			}

			//-----------------------------------------------------------
			// 変身時間
			public float TransformTime
			{
				get { return m_TransformTime; }
			}
		}

		protected int		m_transId;		// トランスフォームID
		protected string	m_modelName;	// プレハブのファイル名
		protected float		m_centerY;		// センターの高さ
		protected float		m_radius;		// Sカプセルコライダーの半径
		protected float		m_height;		// カプセルコライダーの高さ
		protected string	m_stageId;		// アンロック開放ステージ
		protected string	m_areaId;		// アンロック開放エリア


		/// <summary>
		/// Filled by Decode, where position i holds level i+1, so index 0 is level 1 and the last
		/// entry is the highest level.
		/// </summary>
		protected LevelInfo[] m_LevelInfoArray;

		//-----------------------------------------------------------
		public LevelTableData(int index, string key)
			: base (index, key)
		{
        }

		//-----------------------------------------------------------
		// 解放エリアId
		public string GetReleaseAreaId()
		{
			return m_areaId;
		}

		//-----------------------------------------------------------
		// 解放ステージId
		public string GetReleaseStageId()
		{
			return m_stageId;
		}

		/// <summary>
		/// The row count is also the highest level number, since levels run from 1 to Length.
		/// </summary>
		public int GetLevelMax()
		{
			return m_LevelInfoArray.Length;
		}
		
		/// <summary>
		/// Reads the last element, so at least one level must have been decoded.
		/// </summary>
		public LevelInfo GetLevelInfo_MaxLevel()
		{
			return m_LevelInfoArray[ m_LevelInfoArray.Length-1 ];
		}
		
		public LevelInfo GetLevelInfo(int level)
		{
			// Levels below 1 have no row and give null.
			if( level <= 0 )
				return null;
			
			// Example: with 10 rows, level 12 returns the level-10 row, and level 3 reads index 2.
			if( level > m_LevelInfoArray.Length ) // 最大値補正。
				return GetLevelInfo_MaxLevel();
			
			// level は 1 から始まのに、0 から読むので、-1 する。
			return m_LevelInfoArray[ level-1 ];
		}
		
		/// <summary>
		/// Scans the rows in order and returns the one just before the first row whose TotalXp
		/// exceeds xp, so rows are expected in ascending TotalXp. Example: with totals 0, 100 and
		/// 250, an xp of 150 stops at 250 (index 2) and returns index 1, which is level 2. An xp at
		/// or above the last total falls through to the highest level.
		/// </summary>
		public LevelInfo GetLevelInfo_totalXP( long xp )
		{
			for( int i = 0; i < m_LevelInfoArray.Length; i++ )
			{
				if( m_LevelInfoArray[ i ].TotalXp > xp )
				{
					return m_LevelInfoArray[ i-1 ];
				}
			}
			
			return GetLevelInfo_MaxLevel();
		}

		//-----------------------------------------------------------
		// プレハブ名
		public string GetModelName()
		{
			return m_modelName;
		}

		//-----------------------------------------------------------
		// センターの高さ
		public float GetCenterY()
		{
			return m_centerY;
		}

		//-----------------------------------------------------------
		// Sカプセルコライダーの半径
		public float GetRadius()
		{
			return m_radius;
		}

		//-----------------------------------------------------------
		// カプセルコライダーの高さ
		public float GetHeight()
		{
			return m_height;
		}


		//-----------------------------------------------------------
		// デコード.
		public override bool Decode( LitJsonWrapper json )
		{
			// Base fields come first; if they fail, the method returns before any of this form's
			// own fields change.
			if( base.Decode( json ) == false )
			{
				return false;
			}

			m_modelName = json.GetFieldString( "model" );
			m_centerY = json.GetFieldFloat( "centerY" );
			m_radius = json.GetFieldFloat( "radius" );
			m_height = json.GetFieldFloat( "height" );
			m_areaId = json.GetFieldString( "area" );
			m_stageId = json.GetFieldString( "stage" );
			
			// Each element of "array" becomes one level row.
			LitJsonWrapper array = json.GetField( "array" );
			int nSize = array.Count;
			m_LevelInfoArray = new LevelInfo[ nSize ];
			for( int i = 0; i < nSize; i++ )
			{
				// Every row takes the form's own "id" as its key and its array position as its
				// index.
				m_LevelInfoArray[i] = new LevelInfo( i, json.GetFieldString( "id" ) );
				LitJsonWrapper json_data = array[ i ];
				// A null element leaves its slot null, and decoding goes on with the next element.
				if( json_data != null )
				{
					// Level numbers are i+1, so the first array element is level 1. The first row
					// that fails makes this return false, and the later slots stay null.
					if( m_LevelInfoArray[i].DataDecode( i+1, json_data ) == false )
					{
						return false;
					}
				}
			}
			return true;
		}
    }
	//==========================================================

	public static bool Decode( LitJsonWrapper json )
	{
		// Null or empty input returns false and leaves both the current tables and the reload flag
		// untouched.
		if(json == null || json.Count == 0)
		{
			return false;
		}

		// レベルテーブル.
		LitJsonWrapper formLevelTable = json.GetField( "formLevelTable" );
		// Without "formLevelTable" the old tables are kept, but the reload flag below is still
		// cleared.
		if(!formLevelTable.isNull)
		{
			// Replaces the whole array, so later lookups see only the forms from this document.
			m_TableData = new LevelTableData[formLevelTable.Count];
			for(int i=0; i<m_TableData.Length; ++i)
			{
				LitJsonWrapper json_data = formLevelTable[i];
				
				// A present element supplies its own "id"; a null one falls back to the key at the
				// same position.
				LevelTableData data = new LevelTableData( i, json_data != null ? json_data.GetFieldString( "id" ) : LevelTableKey(i) );
				if(json_data != null)
				{
					data.Decode(json_data);
				} else {
					Debug.Log( LevelTableKey(i) + " のレベルテーブル読込失敗" );
				}
				
				m_TableData[i] = data;
			}
		}

		// Ends any pending reload, so isValid can report true again.
		m_IsReload = false;
		
		return true;		

	}

	//-----------------------------------------------------------
	// リロードリクエスト.
	public static void SetReload()
	{
		m_IsReload	= true;
	}

	public static int GetLevelTableDataNum()
	{
		if( m_TableData != null )
		{
			return m_TableData.Length;
		}
		return 0;
	}
	
	public static int GetLevelMax( string id )
	{
        // Returns -1 when no form matches id, which callers can tell apart from a real level
        // count.
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, id );
        if( data == null )
		{
			return -1;
		}
		return data.GetLevelMax();
	}
	public static LevelTableData.LevelInfo GetMaxLevelTableData( string id )
	{
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, id );
        if( data == null )
		{
			return null;
		}
		return data.GetLevelInfo_MaxLevel();
	}
	public static LevelTableData.LevelInfo GetLevelTableData( string id, int level)
	{
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, id );
        if( data == null )
		{
			return null;
		}
		return data.GetLevelInfo( level );
	}
	public static LevelTableData.LevelInfo GetLevelTableData( int index, int level)
	{
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, index );
        if( data == null )
		{
			Debug.Log(m_TableData.Length);
			Debug.Log( "Index が不正です Index:" + index );
			return null;
		}
		return data.GetLevelInfo( level );
	}
	public static LevelTableData.LevelInfo GetLevelTableData( Player.TransformType type, int level)
	{
        // The enum's integer value is used as the table index, so TransformType values must line
        // up with positions in "formLevelTable".
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
        if( data == null )
		{
			return null;
		}
		return data.GetLevelInfo( level );
	}
	public static LevelTableData.LevelInfo GetLevelTableData_totalXP( string id, long xp)
	{
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, id );
        if( data == null )
		{
			return null;
		}
		return data.GetLevelInfo_totalXP( xp );
	}
	/// <summary>
	/// xp arrives here as an int and is widened to long for the scan.
	/// </summary>
	public static LevelTableData.LevelInfo GetLevelTableData_totalXP( int index, int xp)
	{
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, index );
        if( data == null )
		{
			return null;
		}
		return data.GetLevelInfo_totalXP( xp );
	}
	public static LevelTableData.LevelInfo GetLevelTableData_totalXP( Player.TransformType type, int xp)
	{
        LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
        if( data == null )
		{
			return null;
		}
		return data.GetLevelInfo_totalXP( xp );
	}
	
	// 解放エリアId
	public static string GetReleaseAreaId( Player.TransformType type )
	{
		LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
		if( data == null )
		{
			return null;
		}
		return data.GetReleaseAreaId();
	}

	// 解放ステージId
	public static string GetReleaseStageId( Player.TransformType type )
	{
		LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
		if( data == null )
		{
			return null;
		}
		return data.GetReleaseStageId();
	}	
	
	// プレハブ名
	public static string GetModelName( Player.TransformType type )
	{
		LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
		if( data == null )
		{
			return null;
		}
		return data.GetModelName();
	}

	// センターの高さ
	public static float GetCenterY( Player.TransformType type )
	{
		LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
		if( data == null )
		{
			// A missing form yields 0 for the center and collider values, where the string getters
			// give null.
			return 0.0f;
		}
		return data.GetCenterY();
	}

	// Sカプセルコライダーの半径
	public static float GetRadius( Player.TransformType type )
	{
		LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
		if( data == null )
		{
			return 0.0f;
		}
		return data.GetRadius();
	}

	// カプセルコライダーの高さ
	public static float GetHeight( Player.TransformType type )
	{
		LevelTableData data = appParamData.GetData<LevelTableData>( m_TableData, (int)type );
		if( data == null )
		{
			return 0.0f;
		}
		return data.GetHeight();
	}
}
