/*
 * Base component for a stage or free-run world that resolves area and stage data from
 * appStageParam and decides when the run reaches its goal. SetId must be called first, because
 * every goal method falls back to a default while m_StageData is null. The goal distance lives in
 * m_Distance, where a negative value means it is not yet fixed. For item-collection and enemy-kill
 * goals, IsGoal fixes it lazily through ValidGoal from the active chunk list. Other goals take it
 * straight from the goal condition's Value. The map-piece and best-record properties return fixed
 * defaults.
 */
using UnityEngine;

/// <summary>
/// ゲームワールドの管理
/// StageとFreeRunの基底クラス
/// </summary>
public class AbstractStage : MonoBehaviour
{
    /// <summary>
    /// ゴール距離を再設定する条件
    /// </summary>
    private static readonly float DEFAULT_GOAL_DISTANCE = -1.0f; 

    /// <summary>
    /// 特定のゴールにおいてゴール判定から猶予を持たせる値
    /// </summary>
    private static readonly float ADD_GOAL_DISTANCE = 5.0f;

    /// <summary>
    /// スポーンしうるチャンクのID群
    /// </summary>
    private appStageParam.AreaData m_AreaData = null;

    /// <summary>
    /// ステージを管理するID
    /// </summary>
    private appStageParam.StageData m_StageData = default(appStageParam.StageData);

    /// <summary>
    /// エリア情報
    /// </summary>
    [SerializeField] private string m_AreaId = string.Empty;

    /// <summary>
    /// ステージ情報
    /// </summary>
    [SerializeField] private string m_StageId = string.Empty;

    /// <summary>
    /// ゴールへの距離。
    /// </summary>
    private float m_Distance = DEFAULT_GOAL_DISTANCE;

    public int Id{
        get{ 
            return 0;
        }
    }

    public string IdStr
    {
        get
        {
            // Zero-padded to three digits, so with Id fixed at 0 this is always "000".
            return Id.ToString("000");
        }
    }
    
    public string areaId
    {
        get 
        {
            // In free-run the stage id is returned as the area id. This reads the Stage
            // singleton's data, not this instance's m_StageData.
            if(Stage.Instance.stageData.goalCondition.IsFreeRun)
            {
                return m_StageId;
            }
            else 
            {
                return m_AreaId;
            }
        }
    }

    public string stageId
    {
        get{ 
            return m_StageId;
        }
    }

    public appStageParam.AreaData areaData
    {
        get{ 
            return m_AreaData;
        }
    }

    public appStageParam.StageData stageData
    {
        get
        {
            return m_StageData;
        }
    }

    public void SetId( string areaId, string stageId )
    {
        m_AreaId = areaId;
        m_StageId = stageId;
        
        // The branch is picked by substring: "free" uses the free-run tables, "tuto" the tutorial
        // tables, and anything else the normal area table. areaId must be non-null, since Contains
        // runs before any empty check.
        if( m_AreaId.Contains("free") )
        {
            if( string.IsNullOrEmpty( m_AreaId ) == false )
            {
                m_AreaData = appStageParam.GetFreeRunData(m_AreaId);
                if( m_AreaData == null )
                {
                    appDebugMenu.LogError( string.Format("フリーランデータが存在しません > {0}", m_AreaId ) );
                    // A failed area lookup returns early, so the stage data is not looked up and
                    // keeps whatever it held before.
                    return;
                }
            }

            if( string.IsNullOrEmpty( m_StageId ) == false )
            {
                m_StageData = appStageParam.GetFreeRunStageData(m_AreaId,m_StageId);
                if( m_StageData == null )
                {
                    appDebugMenu.LogError( string.Format("フリーランエリアデータが存在しません > {0}", m_StageId ) );
                    return;
                }
            }
        }
        else if( m_AreaId.Contains("tuto") )
        {
            if( string.IsNullOrEmpty( m_AreaId ) == false )
            {
                m_AreaData = appStageParam.GetTutorialAreaData(m_AreaId);
                if( m_AreaData == null )
                {
                    appDebugMenu.LogError( string.Format("チュートリアルデータが存在しません > {0}", m_AreaId ) );
                    return;
                }
            }

            if( string.IsNullOrEmpty( m_StageId ) == false )
            {
                m_StageData = appStageParam.GetTutorialStageData(m_AreaId,m_StageId);
                if( m_StageData == null )
                {
                    appDebugMenu.LogError( string.Format("チュートリアルステージデータが存在しません > {0}", m_StageId ) );
                    return;
                }
            }
        }
        else
        {
            if( string.IsNullOrEmpty( m_AreaId ) == false )
            {
                m_AreaData = appStageParam.GetAreaData(m_AreaId);
                if( m_AreaData == null )
                {
                    appDebugMenu.LogError( string.Format("エリアデータが存在しません > {0}", m_AreaId ) );
                    return;
                }
            }

            if( string.IsNullOrEmpty( m_StageId ) == false )
            {
                // Normal stages come from the area data fetched just above rather than from a
                // static appStageParam lookup.
                m_StageData = m_AreaData.GetStageData(m_StageId);
                if( m_StageData == null )
                {
                    appDebugMenu.LogError( string.Format("ステージデータが存在しません > {0}", m_StageId ) );
                    return;
                }
            }
        }
    }
    
    public virtual appStageParam.GoalCondition GetGoalCondition()
    {
        if(m_StageData != null)
        {
            return m_StageData.goalCondition;
        }
        // With no stage set, the type's default value is returned.
        return default (appStageParam.GoalCondition);
    }

    public virtual appStageParam.ChunkGroupData GetChunkGroupData( appStageParam.ChunkGroupData.Type type )
    {
        if(m_StageData != null)
        {
            return m_StageData.GetChunkGroupData(type);
        }
        return null;
    }

    public virtual void ValidGoal()
    {
        if(m_StageData != null)
        {
            // For these goal types the finish line depends on where the spawned chunks happen to
            // leave a large enough gap.
            if (m_StageData.goalCondition.IsItemCollection || m_StageData.goalCondition.IsEnemyKill)
            {
                float distance = 0.0f;
                int parentIndex = 0;
                for (parentIndex = 0; parentIndex < ActiveScrollable.Instance.chunkList.Count; parentIndex++)
                {
                    distance = ActiveScrollable.Instance.chunkList[parentIndex].GetNextChunkDistance();
                    // The first chunk whose gap to the next is at least 15 is chosen. If none
                    // qualifies, parentIndex ends at the list count and nothing is deactivated
                    // below.
                    if (distance >= 15.0f)
                    {
                        break;
                    }
                }

                //非アクティブにする。
                for (int i = ActiveScrollable.Instance.chunkList.Count - 1; i > parentIndex; i--)
                {
                    // Walks from the end down to just above parentIndex, so the chosen chunk stays
                    // active and every chunk after it is deactivated.
                    ActiveScrollable.Instance.chunkList[i].Deactive();
                }

                // Example: at distance 120 with a qualifying gap of 18, the goal becomes 120 + 18
                // + 5 = 143.
                m_Distance = GameManager.Instance.GetDistance() + distance + ADD_GOAL_DISTANCE;

                // Runs after the deactivation so the refill check sees the shortened chunk list.
                MapManager.Instance.RefillChunkIfNotEnough();
            }
            else
            {
                m_Distance = m_StageData.goalCondition.Value;
            }
        }
    }

    public virtual void ResetGoalDistance()
    {
        if(m_StageData != null)
        {
            if (m_StageData.goalCondition.IsItemCollection || m_StageData.goalCondition.IsEnemyKill)
            {
                // Back to -1 so the next IsGoal call recomputes the distance from the chunks.
                m_Distance = DEFAULT_GOAL_DISTANCE;
            }
            else
            {
                m_Distance = m_StageData.goalCondition.Value;
            }
        }
    }
    

    public virtual float GetGoalDistance()
    {
        return m_Distance;
    }

    public virtual bool IsGoal()
    {
        if(m_StageData != null)
        {
            if( m_StageData.goalCondition.IsGoal())
            {
                // The goal distance is fixed the first time IsGoal is called while it is still
                // negative.
                if(!IsValidGoal())
                {
                    ValidGoal();
                }

                if(GameManager.Instance.GetDistance() >= GetGoalDistance())
                {
                    return true;
                }
            }
        }
     
        return false;
    }

    public virtual bool WillGoal()
    {
        if(m_StageData != null)
        {
            if(!IsValidGoal())
            {
                // Unlike IsGoal this never fixes the distance, so it returns false until ValidGoal
                // has run.
                return false;
            }
            // Looks one frame ahead: it is true when the current distance plus one frame of
            // scrolling at the current scroll force reaches the goal.
            float nextFrameScrollForceDist = Chunk.DistancePerFrame(MapManager.Instance.scrollForce);
            if (GameManager.Instance.GetDistance() + nextFrameScrollForceDist >= GetGoalDistance())
            {
                return true;
            }
        }

        return false;
    }
    
    public virtual bool IsValidGoal()
    {
        // Zero counts as a valid distance. Only a negative value, such as the -1 sentinel, means
        // unset.
        if(m_Distance >= 0)
        {
            return true;
        }

        return false;
    }
    
    public virtual bool IsClear()
    {
        return appUserParam.current.IsStageClear(m_AreaId,m_StageId);
    }
    
    public virtual bool IsCompletePieceOfMap
    { 
        get
        {
            // All three counts are fixed at 0, so this is false unless a subclass overrides it.
            return PieceOfMap1Count > 0 && PieceOfMap2Count > 0 && PieceOfMap3Count > 0;
        }
    }

    public int PieceOfMap1Count
    {
        get
        {
            return 0;
        }
    }

    public int PieceOfMap2Count
    {
        get
        {
            return 0;
        }
    }

    public int PieceOfMap3Count
    {
        get
        {
            return 0;
        }
    }

    public Rank BestRankAtNoon
    {
        get
        {
            return Rank.NONE;
        }
    }

    public int BestDistanceAtNoon
    {
        get
        {
            return 0;
        }
    }

    public Rank BestRankAtNight
    {
        get
        {
            return Rank.NONE;
        }
    }

    public int BestDistanceAtNight
    {
        get
        {
            return 0;
        }
    }

    public int BestDistance
    {
        get
        {
            // Picks the noon or night record from GameSetting. Both getters return fixed defaults
            // here.
            if (GameSetting.Instance.IsNoon)
            {
                return BestDistanceAtNoon;
            }
            return BestDistanceAtNight;
        }
    }

    public Rank BestRank
    {
        get
        {
            if( GameSetting.Instance.IsNoon)
            {
                return BestRankAtNoon;
            }
            return BestRankAtNight;
        }
    }
}
