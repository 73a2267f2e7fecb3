/*
 * Holds the stage parameter tree loaded from JSON: three static lists of areas (main, free run,
 * tutorial), each area owning stages, each stage owning chunk groups, each group owning chunks and
 * each chunk owning blocks. The static Decode builds every list, and each level's Decode reads its
 * fields after base.Decode, then builds and decodes its children, returning false at the first
 * child that fails. Children keep a reference to their parent, so any node can walk up to its
 * stage and area. GoalCondition reads live progress from game singletons to judge a stage goal,
 * and SetReload marks the lists stale until the next successful Decode.
 */
using System.Collections.Generic;

public static class appStageParam
{
    public class AreaData : appParamData
    {
        public AreaData(int index, string key) : base(index, key)
		{
		}

		/// <summary>
		/// Looks up the message array for this area's id and reads the name entry from its base
		/// section; an empty string comes back when no message array exists for the id.
		/// </summary>
		public string GetName()
        {
			var message = appMessageParam.GetMessageArray( appMessageParam.Category.STAGE, GetId() );

            if( message != null ) {
                return message.GetString( "base", "name" );
            }
			return string.Empty;
		}

		/// <summary>
		/// Same lookup as GetName, reading the desc entry of the base section instead.
		/// </summary>
		public string GetDesc()
        {
			var message = appMessageParam.GetMessageArray( appMessageParam.Category.STAGE, GetId() );

            if( message != null ) {
                return message.GetString( "base", "desc" );
            }
			return string.Empty;
		}
        
		/// <summary>
		/// Returns 0 when the area JSON had no stage array, since m_Stages is then never allocated.
		/// </summary>
		public int GetStageNum()
        {
			if( m_Stages != null ) {
				return( m_Stages.Length );
			}
			return 0;
		}


		/// <summary>
		/// Null or empty ids return null before the shared GetData lookup runs.
		/// </summary>
		public StageData GetStageData( string stageId )
        {
			if( string.IsNullOrEmpty( stageId ) == true ) {
                return null;
            }
			return GetData<StageData>( m_Stages, stageId );
		}

		/// <summary>
		/// Negative indexes are rejected here before reaching GetData.
		/// </summary>
		public StageData GetStageData( int index )
        {
			if( index < 0 ) {
                return null;
            }
			return GetData<StageData>( m_Stages, index );
		}

		/// <summary>
		/// Builds one StageData per element of the stage array, passing its array position and this
		/// area as the parent; a null element leaves a null slot at that index, and the first stage
		/// whose Decode fails makes the whole area fail.
		/// </summary>
		public override bool Decode( LitJsonWrapper json )
		{
			if( base.Decode( json ) == false ) {
				return false;
			}

			var jsonStageArray = json.GetField( "stage" );
			if( !jsonStageArray.isNull ) {
				m_Stages = new StageData[ jsonStageArray.Count ];

				for( var i = 0; i < jsonStageArray.Count; i++ ) {
					var jsonStage = jsonStageArray[i];
					if( jsonStage != null ) {
						m_Stages[i] = new StageData( i, this, jsonStage.GetFieldString( "id" ) );
						if( m_Stages[i] != null && m_Stages[i].Decode( jsonStage ) == false ) {
							return false;
						}
					}
				}
			}

			return true;
		}

		private StageData[] m_Stages;
	}

    public class StageData : appParamData
    {
        public StageData( int index, AreaData area, string key ) : base(index, key)
		{
			m_AreaData = area;
		}

		public AreaData GetAreaData()
        {
			return m_AreaData;
		}

		/// <summary>
		/// GoalCondition is a struct, so this getter hands back a copy; changes made through it do
		/// not reach the stored goal.
		/// </summary>
		public GoalCondition goalCondition {
			get { return m_GoalCondition; }
		}

		/// <summary>
		/// Stage names live in the parent area's message array, under a section named by the stage
		/// id, so a stage without an area yields an empty string.
		/// </summary>
		public string GetName()
        {
			if( m_AreaData != null ) {
				var message = appMessageParam.GetMessageArray( appMessageParam.Category.STAGE, m_AreaData.GetId() );

                if( message != null ) {
                    return message.GetString( GetId(), "name" );
                }
			}
			return string.Empty;
		}

		public string GetStageObjectId()
        {
			return m_StageObjectId;
		}
		
		public bool GetIsNight()
        {
			return m_IsNight;
		}

		public string GetConditionForm()
        {
			return m_StartConditionForm;
		}

		public int GetConditionLevel()
        {
			return m_StartConditionLevel;
		}

		/// <summary>
		/// Returns the decoded expMin value.
		/// </summary>
		public int GetGainExp()
        {
			return m_ExpMin;
		}

		/// <summary>
		/// Walks the chunk groups in order and returns the index of the first group whose change
		/// length is greater than the distance, or of the first END group. With change lengths 100
		/// and 300 followed by an END group, distance 50 gives 0, 150 gives 1 and 500 gives 2.
		/// Because Decode adds an END group whenever the array exists, the loop returns inside it;
		/// 0 comes from the fallback only when there are no chunk groups.
		/// </summary>
		public int GetRank( float distance )
        {
			if( m_ChunkGroups != null ) {
				var rank = 0;
				for( var i = 0; i < m_ChunkGroups.Length; ++i ) {
					if( distance < m_ChunkGroups[i].GetChangeLength() || m_ChunkGroups[i].IsTypeEnd() ) {
						return rank;
					}
					++rank;
				}
			}
			return 0;
		}


		public int GetChunkGroupNum()
        {
			if( m_ChunkGroups != null ) {
				return( m_ChunkGroups.Length );
			}
			return 0;
		}

		/// <summary>
		/// Lookup by id, like the index overload below, is handed to the shared GetData helper.
		/// </summary>
		public ChunkGroupData GetChunkGroupData( string chunkGroupId )
        {
			return GetData<ChunkGroupData>( m_ChunkGroups, chunkGroupId );
		}

		public ChunkGroupData GetChunkGroupData( int index )
        {
			return GetData<ChunkGroupData>( m_ChunkGroups, index );
		}

		/// <summary>
		/// Returns the first chunk group of the given type in array order, or null when none
		/// matches or there are no groups.
		/// </summary>
		public ChunkGroupData GetChunkGroupData( ChunkGroupData.Type chunkGroupType )
        {
			if( m_ChunkGroups != null ) {
				for( var i = 0; i < m_ChunkGroups.Length; ++i ) {
					if( m_ChunkGroups[i].GetType() == chunkGroupType ) {
						return( m_ChunkGroups[i] );
					}
				}
			}
			return null;
		}


		/// <summary>
		/// Reads the stage fields and goal, then builds the chunk groups. A List is used instead of
		/// a fixed array because an END group may have to be appended after the decoded ones.
		/// </summary>
		public override bool Decode( LitJsonWrapper json )
		{
			if( base.Decode( json ) == false ) {
				return false;
			}

			m_StageObjectId			= json.GetFieldString( "objectId" );
			m_IsNight				= json.GetFieldBool( "isNight" );
			m_StartConditionForm	= json.GetFieldString( "form" );
			m_StartConditionLevel	= json.GetFieldInt( "level" );
			m_ExpMin				= json.GetFieldInt( "expMin" );
			m_ExpMax				= json.GetFieldInt( "expMax" );

			GetGainExp();
			
			// Decode is called on the field itself, not through the goalCondition property, so the
			// struct is updated in place. A missing or empty goalCondition object leaves the goal
			// at its default type NONE and stage decoding continues.
			m_GoalCondition.Decode( json.GetField( "goalCondition" ) );

			var jsonChunkGroupsArray = json.GetField( "chunkGroup" );
			if( !jsonChunkGroupsArray.isNull ) {
				var chunkGroups = new List<ChunkGroupData>();
				
				for( var i = 0; i < jsonChunkGroupsArray.Count; i++ ) {
					var jsonChunkGroup = jsonChunkGroupsArray[i];
					// Null elements are skipped, so they take no place in the final array.
					if( jsonChunkGroup != null ) {
						var chunkGroup = new ChunkGroupData( i, this, jsonChunkGroup.GetFieldString( "id" ) );
						if( chunkGroup != null && chunkGroup.Decode( jsonChunkGroup ) == false ) {
							return false;
						}
						chunkGroups.Add( chunkGroup );
					}
				}

				// Checks whether any decoded group is already of type END.
				var isEnd = false;
				for( var i = 0; i < chunkGroups.Count; ++i ) {
					if( chunkGroups[i].IsTypeEnd() == true ) {
						isEnd = true;
						break;
					}
				}
				// When no END group exists, one is built as JSON in memory with fixed fields and a
				// single chunk holding one block, then decoded like any other group, so GetRank
				// always meets an END group. Its index is the current count, which is its position
				// in the finished array.
				if( isEnd == false ) {
					var jsonChunkGroupEnd = new LitJsonWrapper( LitJsonWrapper.Type.OBJECT );
					jsonChunkGroupEnd.AddField( "id", "end" );
					jsonChunkGroupEnd.AddField( "chunkGroup", "end" );
					jsonChunkGroupEnd.AddField( "type", "END" );
					jsonChunkGroupEnd.AddField( "bgm",  "jingle02" );
					jsonChunkGroupEnd.AddField( "speed", 5 );

					var jsonChunkArray				= new LitJsonWrapper( LitJsonWrapper.Type.ARRAY );
					var jsonChunkEnd				= new LitJsonWrapper( LitJsonWrapper.Type.OBJECT );
					jsonChunkEnd.AddField( "id", "chunk_001" );

					var jsonBlockArray				= new LitJsonWrapper( LitJsonWrapper.Type.ARRAY );
					var jsonBlockEnd				= new LitJsonWrapper( LitJsonWrapper.Type.OBJECT );
					jsonBlockEnd.AddField( "id", "block_000" );
					jsonBlockEnd.AddField( "length", 15 );
					jsonBlockArray.Add( jsonBlockEnd );

					jsonChunkEnd.AddField( "block", jsonBlockArray );
					jsonChunkArray.Add( jsonChunkEnd );
					jsonChunkGroupEnd.AddField( "chunk", jsonChunkArray );

					var chunkGroup = new ChunkGroupData( chunkGroups.Count, this, jsonChunkGroupEnd.GetFieldString( "id" ) );
					if( chunkGroup != null && chunkGroup.Decode( jsonChunkGroupEnd ) == false ) {
						return false;
					}
					chunkGroups.Add( chunkGroup );
				}

				// Without a chunkGroup array m_ChunkGroups stays null, and GetChunkGroupNum and
				// GetRank return 0.
				m_ChunkGroups = chunkGroups.ToArray();
			}

			return true;
		}

        private string				m_StageObjectId;
		private bool				m_IsNight;
		private string				m_StartConditionForm;
		private int					m_StartConditionLevel;
		private int					m_ExpMin;
		private int					m_ExpMax;
		private AreaData			m_AreaData;
		private ChunkGroupData[]	m_ChunkGroups;

		private GoalCondition m_GoalCondition = new GoalCondition();
    }

    public class ChunkGroupData : appParamData
    {
        /// <summary>
        /// Names are matched against the JSON type string by GetChunkGroupType; MAX only bounds
        /// that scan.
        /// </summary>
        public enum Type {
			NORMAL,
			TUTORIAL,
			START,
			END,
			BOSS,
			BONUS,

			MAX
		}

        public ChunkGroupData( int index, StageData stage, string key ) : base( index, key )
		{
			m_StageData = stage;
		}

		public AreaData GetAreaData()
        {
			return GetStageData().GetAreaData();
		}

		public StageData GetStageData()
        {
			return m_StageData;
		}


		/// <summary>
		/// Named GetType, this hides object.GetType for calls made on a ChunkGroupData reference,
		/// which is why the type comparison in StageData gets the decoded group type and not a
		/// System.Type.
		/// </summary>
		public Type	GetType()
        {
			return m_Type;
		}

		public bool	IsTypeNormal()
        {
			return m_Type == Type.NORMAL;
		}
		
		public bool	IsTypeTutorial()
        {
			return m_Type == Type.TUTORIAL;
		}

		public bool	IsTypeStart()
        {
			return m_Type == Type.START;
		}

		public bool	IsTypeEnd()
        {
			return m_Type == Type.END;
		}

		public bool	IsTypeBoss()
        {
			return m_Type == Type.BOSS;
		}

		public bool	IsTypeBonus()
        {
			return m_Type == Type.BONUS;
		}


		/// <summary>
		/// Distance threshold that StageData.GetRank compares the run distance with.
		/// </summary>
		public int GetChangeLength()
        {
			return m_ChangeLength;
		}

		public int GetRank()
        {
			return m_Rank;
		}

		/// <summary>
		/// True only when r equals the decoded rank exactly.
		/// </summary>
		public bool InRank( int r )
        {
			return r == m_Rank;
		}

		public string GetBgmName()
        {
			return m_Bgm;
		}

		public float GetSpeed()
        {
			return m_Speed;
		}


		public int GetChunkNum()
        {
			if( m_Chunks != null ) {
				return( m_Chunks.Length );
			}
			return 0;
		}

		public ChunkData GetChunkData( string chunkId )
        {
			return GetData<ChunkData>( m_Chunks, chunkId );
		}

		public ChunkData GetChunkData( int index )
        {
			return GetData<ChunkData>( m_Chunks, index );
		}


		/// <summary>
		/// Type text is mapped through GetChunkGroupType, so an unknown or missing type becomes
		/// NORMAL; chunks are then built like the stages of an area, with null elements leaving
		/// null slots.
		/// </summary>
		public override bool Decode( LitJsonWrapper json )
		{
			if( base.Decode( json ) == false ) {
				return false;
			}

			m_Type = GetChunkGroupType( json.GetFieldString( "type" ) );
			m_ChangeLength = json.GetFieldInt( "changeLength" );
			m_Rank = json.GetFieldInt( "rank" );
			m_Bgm = json.GetFieldString( "bgm" );
			m_Speed = json.GetFieldFloat( "speed" );

			var jsonChunkArray = json.GetField( "chunk" );
			if( !jsonChunkArray.isNull ) {
				m_Chunks = new ChunkData[ jsonChunkArray.Count ];

				for( var i = 0; i < jsonChunkArray.Count; i++ ) {
					var jsonChunk = jsonChunkArray[i];
					if( jsonChunk != null ) {
						m_Chunks[i] = new ChunkData( i, this, jsonChunk.GetFieldString( "id" ) );
						if( m_Chunks[i] != null && m_Chunks[i].Decode( jsonChunk ) == false ) {
							return false;
						}
					}
				}
			}

			return true;
		}

		private StageData	m_StageData;
		private Type		m_Type;
		private int			m_ChangeLength;
		private int 		m_Rank;
        private string      m_Bgm;
        private float       m_Speed;
		private ChunkData[] m_Chunks;
    }

    public class ChunkData : appParamData
    {
        public ChunkData( int index, ChunkGroupData chunkGroup, string key ) : base(index, key)
		{
			m_ChunkGroupData = chunkGroup;
		}

		/// <summary>
		/// Walks up through the chunk group and its stage to reach the area.
		/// </summary>
		public AreaData GetAreaData()
        {
			return GetStageData().GetAreaData();
		}

		public StageData GetStageData()
        {
			return GetChunkGroupData().GetStageData();
		}

		public ChunkGroupData GetChunkGroupData()
        {
			return m_ChunkGroupData;
		}


		/// <summary>
		/// Adds the lengths of all blocks in order, for example blocks of 10 and 5.5 give 15.5; 0
		/// when the chunk had no block array.
		/// </summary>
		public float GetBlockLength()
        {
			if( m_Blocks != null ) {
				var length = 0f;
				for( var i = 0; i < m_Blocks.Length; ++i ) {
					length += m_Blocks[i].GetLength();
				}
				return length;
			}

			return 0f;
		}

		public int GetBlockNum()
        {
			if( m_Blocks != null ) {
				return( m_Blocks.Length );
			}
			return 0;
		}

		public BlockData GetBlockData( string blockId )
        {
			return GetData<BlockData>( m_Blocks, blockId );
		}

		public BlockData GetBlockData( int index )
        {
			return GetData<BlockData>( m_Blocks, index );
		}
		

		/// <summary>
		/// Builds one BlockData per element of the block array with this chunk as parent, returning
		/// false at the first block that fails.
		/// </summary>
		public override bool Decode( LitJsonWrapper json )
		{
			if( base.Decode( json ) == false ) {
				return false;
			}

			var jsonBlockArray = json.GetField( "block" );
			if( !jsonBlockArray.isNull ) {
				m_Blocks = new BlockData[ jsonBlockArray.Count ];

				for( var i = 0; i < jsonBlockArray.Count; i++ ) {
					var jsonBlock = jsonBlockArray[i];
					if( jsonBlock != null ) {
						m_Blocks[i] = new BlockData( i, this, jsonBlock.GetFieldString( "id" ) );
						if( m_Blocks[i] != null && m_Blocks[i].Decode( jsonBlock ) == false ) {
							return false;
						}
					}
				}
			}

			return true;
		}

		private ChunkGroupData	m_ChunkGroupData;
		private BlockData[] 	m_Blocks;
    }

    public class BlockData : appParamData
    {
        public BlockData( int index, ChunkData chunk, string key ) : base(index, key)
		{
			m_ChunkData = chunk;
		}

		/// <summary>
		/// Each upward getter chains through the parent references set at construction, from chunk
		/// to group to stage to area.
		/// </summary>
		public AreaData GetAreaData()
        {
			return GetStageData().GetAreaData();
		}

		public StageData GetStageData()
        {
			return GetChunkGroupData().GetStageData();
		}

		public ChunkGroupData GetChunkGroupData()
        {
			return GetChunkData().GetChunkGroupData();
		}

		public ChunkData GetChunkData()
        {
			return m_ChunkData;
		}


		public float GetLength()
        {
			return m_Length;
		}


		public override bool Decode( LitJsonWrapper json )
		{
			if( base.Decode( json ) == false ) {
				return false;
			}

			m_Length = json.GetFieldFloat( "length" );
			
			return true;
		}

		private ChunkData 	m_ChunkData;
		private float 		m_Length;
    }


	/// <summary>
	/// Stage goal: a type plus a numeric and a text value decoded from JSON, checked against live
	/// counts held by GameManager and GameItem.
	/// </summary>
	public struct GoalCondition
    {
        /// <summary>
        /// ITEM_COLLECTION uses ValueStr as the item key and Value as the count; the other checked
        /// goals use Value only.
        /// </summary>
        public enum Type {
			NONE,
			DISTANCE,
			ITEM_COLLECTION,				// アイテム収集
			ENEMY_KILL,						// 敵討伐
			FREERUN,
            TUTORIAL,
			
			MAX
		}

        #region Public properties
        public Type GoalType {
			get { return m_Type; }
		}

		public string ValueStr {
			get { return m_ValueStr; }
		}

		public float Value {
			get { return m_Value; }
		}

		/// <summary>
		/// NONE counts as an endless goal: IsGoal never returns true for it.
		/// </summary>
		public bool IsInfinity {
			get { return m_Type == Type.NONE; }
		}

		public bool IsDistance {
			get { return m_Type == Type.DISTANCE; }
		}

		public bool IsItemCollection {
			get { return m_Type == Type.ITEM_COLLECTION; }
		}

		public bool IsEnemyKill {
			get { return m_Type == Type.ENEMY_KILL; }
		}

		public bool IsFreeRun {
			get { return m_Type == Type.FREERUN; }
		}
        #endregion

        #region Public methods
        /// <summary>
        /// Distance and free-run goals compare the current distance with Value as floats; item and
        /// enemy goals truncate Value to an int first, so a value of 9.7 needs only 9. TUTORIAL and
        /// NONE always return false.
        /// </summary>
        public bool IsGoal()
        {
			if( m_Type == Type.DISTANCE ) {
	            if( GameManager.Instance.GetDistance() >= Value ) {
	                return true;
	            }
	        } else if( m_Type == Type.ITEM_COLLECTION ) {
                if( GameItem.Instance.GetItemCount( m_ValueStr ) >= (int)Value ) {
	                return true;
	            }
	        } else if( m_Type == Type.ENEMY_KILL ) {
	            if( GameManager.Instance.DefeatEnemyTargetCount >= (int)Value ) {
	                return true;
	            }
	        } else if( m_Type == Type.FREERUN ) {
	            if( GameManager.Instance.GetDistance() >= Value ) {
                    return true;
                }
	        } else if( m_Type == Type.TUTORIAL ) {
                
            }
			return false;
		}

		/// <summary>
		/// Reports the distance run so far for the two distance-based goal types and 0 for the
		/// rest.
		/// </summary>
		public float GetGoalDistance()
        {
			if( m_Type == Type.DISTANCE || m_Type == Type.FREERUN ) {
				return GameManager.Instance.GetDistance();
			}
			return 0f;
		}

		/// <summary>
		/// Remaining distance: with Value 1000 and 350 run it returns 650, and it turns negative
		/// once the target is passed. For other goal types the stage's own goal distance is used
		/// when Stage reports a valid goal, otherwise 0.
		/// </summary>
		public float GetResetGoalDistance()
        {
			if( m_Type == Type.DISTANCE || m_Type == Type.FREERUN ) {
				return m_Value - GameManager.Instance.GetDistance();
			}
			if( Stage.Instance.IsValidGoal() == true ) {
				return Stage.Instance.GetGoalDistance() - GameManager.Instance.GetDistance();
			}
			return 0f;
		}

		/// <summary>
		/// Current item count clamped to the target, so 12 items against a target of 10 reports 10.
		/// </summary>
		public int GetGoalItem()
        {
			if( m_Type == Type.ITEM_COLLECTION ) {
				var count = GameItem.Instance.GetItemCount( m_ValueStr );
	            if( count > (int)m_Value ) {
	                count = (int)m_Value;
	            }
				return count;
            }
			return 0;
		}

		/// <summary>
		/// Items still needed: target 10 with 7 collected gives 3, and collecting more than the
		/// target still gives 0 because of the clamp.
		/// </summary>
		public int GetResetGoalItem()
        {
			if( m_Type == Type.ITEM_COLLECTION ) {
				var count = GameItem.Instance.GetItemCount( m_ValueStr );
	            if( count > (int)m_Value ) {
	                count = (int)m_Value;
	            }
				return (int)m_Value - count;
            }
			return 0;
		}

		/// <summary>
		/// Returns the live defeat count from GameManager for enemy goals, 0 otherwise.
		/// </summary>
		public int GetGoalEnemy()
        {
            if( m_Type == Type.ENEMY_KILL ) {
				return GameManager.Instance.DefeatEnemyTargetCount;
			}
			return 0;
		}

		/// <summary>
		/// Kills still needed, not clamped: target 5 with 7 defeated gives -2.
		/// </summary>
		public int GetResetGoalEnemy()
        {
			if( m_Type == Type.ENEMY_KILL ) {
				return (int)m_Value - GameManager.Instance.DefeatEnemyTargetCount;
			}
			return 0;
		}

		/// <summary>
		/// Rejects a null or empty object; otherwise the type text is matched by
		/// GetGoalConditionType, so an unknown type becomes NONE.
		/// </summary>
		public bool Decode( LitJsonWrapper json )
		{
			if( json == null || json.Count == 0 ) {
                return false;
            }

			m_Type			= GetGoalConditionType( json.GetFieldString( "type" ) );
			m_ValueStr		= json.GetFieldString( "valueStr" );
			m_Value			= json.GetFieldFloat( "value" );

			return true;
		}
        #endregion

        #region Private variables
        private Type m_Type;
        private string m_ValueStr;
        private float m_Value;
        #endregion
    }


	/// <summary>
	/// Main, free-run and tutorial area lists, each filled by Decode from its own JSON array.
	/// </summary>
	private static AreaData[] m_AreaDatas = null;
	private static AreaData[] m_FreeRunDatas;
	private static AreaData[] m_TutorialDatas;
	/// <summary>
	/// Set by SetReload and cleared only by a Decode that runs to the end.
	/// </summary>
	private static bool m_IsReload;

	/// <summary>
	/// Data counts as usable only when no reload is pending and all three lists have been decoded
	/// at least once.
	/// </summary>
	public static bool isValid {
		get {
			if( m_IsReload ) {
				return false;
			}
			
			if( m_AreaDatas != null && m_FreeRunDatas != null && m_TutorialDatas != null ) {
				return true;
			}

			return false;
		}
	}
	
	public static void Initialize()
    {

    }

    /// <summary>
    /// Builds the three area lists from the area, free and tuto arrays in that order. A missing
    /// array leaves its list as it was, and a null element leaves a null slot. The first area whose
    /// Decode fails returns false at once, leaving the lists replaced so far, including the partly
    /// filled one, in place and the reload flag unchanged.
    /// </summary>
    public static bool Decode( LitJsonWrapper json )
    {
		if( json == null || json.Count == 0 ) {
            return false;
        }

		var jsonAreaArray = json.GetField( "area" );
		if( !jsonAreaArray.isNull ) {
			m_AreaDatas = new AreaData[ jsonAreaArray.Count ];

			for( var i = 0; i < jsonAreaArray.Count; i++ ) {
				var jsonData = jsonAreaArray[i];
				if( jsonData != null ) {
					var area = new AreaData( i, jsonData.GetFieldString( "id" ) );
					if( area != null && area.Decode( jsonData ) == false ) {
						return false;
					}
					m_AreaDatas[i] = area;
				}
			}
		}

		var jsonFreeRunArray = json.GetField( "free" );
		if( !jsonFreeRunArray.isNull ) {
			m_FreeRunDatas = new AreaData[ jsonFreeRunArray.Count ];

			for( var i = 0; i < jsonFreeRunArray.Count; i++ ) {
				var jsonData = jsonFreeRunArray[i];
				if( jsonData != null ) {
					var area = new AreaData( i, jsonData.GetFieldString( "id" ) );
					if( area != null && area.Decode( jsonData ) == false ) {
						return false;
					}
					m_FreeRunDatas[i] = area;
				}
			}
		}
		
		var jsonTutorialArray = json.GetField( "tuto" );
		if( !jsonTutorialArray.isNull ) {
			m_TutorialDatas = new AreaData[ jsonTutorialArray.Count ];

			for( var i = 0; i < jsonTutorialArray.Count; i++ ) {
				var jsonData = jsonTutorialArray[i];
				if( jsonData != null ) {
					var area = new AreaData( i, jsonData.GetFieldString( "id" ) );
					if( area != null && area.Decode( jsonData ) == false ) {
						return false;
					}
					m_TutorialDatas[i] = area;
				}
			}
		}

		m_IsReload = false;
        return true;
    }

	/// <summary>
	/// Marks the loaded data stale so isValid reports false until Decode succeeds again.
	/// </summary>
	public static void SetReload()
	{
		m_IsReload = true;
	}

	/// <summary>
	/// Get the area data number.
	/// </summary>
	public static int GetAreaDataNum()
	{
		if( m_AreaDatas != null ) {
			return m_AreaDatas.Length;
		}
		return 0;
	}

	/// <summary>
	/// Get the area data.
	/// </summary>
	public static AreaData GetAreaData( string areaId )
	{
		if( string.IsNullOrEmpty( areaId ) == true ) {
            return null;
        }
		return appParamData.GetData<AreaData>( m_AreaDatas, areaId );
	}

	/// <summary>
	/// Get the area data.
	/// </summary>
	public static AreaData GetAreaData( int index )
	{
		if( index < 0 ) {
            return null;
        }
		return appParamData.GetData<AreaData>( m_AreaDatas, index );
	}

	/// <summary>
	/// Get the stage data.
	/// </summary>
	public static StageData GetStageData( string areaId, int index )
	{
		// Resolves the area by id first, then the stage by position; any invalid argument or
		// unknown area gives null.
		if( string.IsNullOrEmpty( areaId ) == true ) {
            return null;
        }
		if( index < 0 ) {
            return null;
        }

		var area = GetAreaData( areaId );
		if( area != null ) {
			return area.GetStageData( index );
		}
		return null;
	}

	/// <summary>
	/// Get the stage data.
	/// </summary>
	public static StageData GetStageData( string areaId, string stageId )
	{
		// Same two-step lookup by area id and stage id, with null for empty ids or an unknown
		// area.
		if( string.IsNullOrEmpty( areaId ) == true ) {
            return null;
        }
		if( string.IsNullOrEmpty( stageId ) == true ) {
            return null;
        }

		var area = GetAreaData( areaId );
		if( area != null ) {
			return area.GetStageData( stageId );
		}
		return null;
	}


	/// <summary>
	/// Get the Freerun Area data number.
	/// </summary>
	public static int GetFreeRunDataNum()
	{
		if( m_FreeRunDatas != null ) {
			return m_FreeRunDatas.Length;
		}
		return 0;
	}
	/// <summary>
	/// Get the free run area data.
	/// </summary>
	public static AreaData GetFreeRunData( string freeId )
	{
		if( string.IsNullOrEmpty( freeId ) == true ) {
            return null;
        }
		return appParamData.GetData<AreaData>( m_FreeRunDatas, freeId );
	}

	/// <summary>
	/// Get the free run area data.
	/// </summary>
	public static AreaData GetFreeRunData( int index )
	{
		if( index < 0 ) {
            return null;
        }
		return appParamData.GetData<AreaData>( m_FreeRunDatas, index );
	}

	/// <summary>
	/// Get the free run stage data.
	/// </summary>
	public static StageData GetFreeRunStageData( string freeId, int index )
	{
		// Free-run areas are searched in their own list, then the stage is taken by position.
		if( string.IsNullOrEmpty( freeId ) == true ) {
            return null;
        }
		if( index < 0 ) {
            return null;
        }

		var area = GetFreeRunData( freeId );
		if( area != null ) {
			return area.GetStageData( index );
		}
		return null;
	}

	/// <summary>
	/// Get the free run stage data.
	/// </summary>
	public static StageData GetFreeRunStageData( string freeId, string areaId )
	{
		// The second argument is used as a stage id within the free-run area found by freeId.
		if( string.IsNullOrEmpty( freeId ) == true ) {
            return null;
        }
		if( string.IsNullOrEmpty( areaId ) == true ) {
            return null;
        }

		var area = GetFreeRunData( freeId );
		if( area != null ) {
			return area.GetStageData( areaId );
		}
		return null;
	}


	/// <summary>
	/// Get the Tutorial Area data number.
	/// </summary>
	public static int GetTutorialAreaDataNum()
	{
		if( m_TutorialDatas != null ) {
			return m_TutorialDatas.Length;
		}
		return 0;
	}

    /// <summary>
    /// Get the tutorial area data.
    /// </summary>
	public static AreaData GetTutorialAreaData( string areaId )
	{
		if( string.IsNullOrEmpty( areaId ) == true ) {
            return null;
        }
		return appParamData.GetData<AreaData>( m_TutorialDatas, areaId );
	}

	/// <summary>
	/// Get the tutorial area data.
	/// </summary>
	public static AreaData GetTutorialAreaData( int index )
	{
		if( index < 0 ) {
            return null;
        }
		return appParamData.GetData<AreaData>( m_TutorialDatas, index );
	}

    /// <summary>
    /// Get the tutorial stage data.
    /// </summary>
	public static StageData GetTutorialStageData( string areaId, int index )
	{
		// Tutorial areas are searched in their own list, then the stage is taken by position.
		if( string.IsNullOrEmpty( areaId ) == true ) {
            return null;
        }
		if( index < 0 ) {
            return null;
        }

		var area = GetTutorialAreaData( areaId );
		if( area != null ) {
			return area.GetStageData( index );
		}
		return null;
	}

	/// <summary>
	/// Get the tutorial stage data.
	/// </summary>
	public static StageData GetTutorialStageData( string areaId, string stageId )
	{
		if( string.IsNullOrEmpty( areaId ) == true ) {
            return null;
        }
		if( string.IsNullOrEmpty( stageId ) == true ) {
            return null;
        }

		var area = GetTutorialAreaData( areaId );
		if( area != null ) {
			return area.GetStageData( stageId );
		}
		return null;
	}

	
	/// <summary>
	/// Scans the enum values before MAX and returns the one whose name equals typeName exactly,
	/// case-sensitive: BOSS maps to BOSS, while boss or null map to NORMAL.
	/// </summary>
	public static ChunkGroupData.Type GetChunkGroupType( string typeName )
	{
		for( var i = 0; i < (int)ChunkGroupData.Type.MAX; ++i ) {
			var type = (ChunkGroupData.Type)i;
			if( type.ToString() == typeName ) {
				return type;
			}
		}
		return ChunkGroupData.Type.NORMAL;
	}

	/// <summary>
	/// Same exact-name scan for goal types; anything unmatched, including null, becomes NONE.
	/// </summary>
	public static GoalCondition.Type GetGoalConditionType( string typeName )
	{
		for( var i = 0; i < (int)GoalCondition.Type.MAX; ++i ) {
			var type = (GoalCondition.Type)i;
			if( type.ToString() == typeName ) {
				return type;
			}
		}
		return GoalCondition.Type.NONE;
	}
}
