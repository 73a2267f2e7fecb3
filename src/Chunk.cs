/*
 * A scrolling stage segment. Each frame it moves toward negative z by the map's scroll force. Once
 * it is more than 10% of its own length past the origin, it removes signboards, dummies, tutorial
 * enemies and effects, leaves the active list and goes back, inactive, under its ChunkGroup. Setup
 * must come before Initialize and before any block's PostSetup, because those use the chunk data
 * and the dummy array Setup gathers. The length comes from the chunk data and is cached once
 * positive.
 */
using UnityEngine;
using System.Linq;

/// <summary>
/// チャンク
/// </summary>
public class Chunk : MonoBehaviour
{
    #region Private Variables
	private appStageParam.ChunkData m_ChunkData;
	
	private Transform m_Transform;
	private GameObject m_MaxDistanceSignBoardGO;
	private GameObject m_GoalDistanceSignBoardGO;
	
	private appDummy[] m_Dummys;
	
	/// <summary>
	/// Cached length; a value of 0 or less means it has not been read yet, so a zero-length chunk
	/// reads it again on every call.
	/// </summary>
	private float m_Length = 0;
    #endregion

    #region public variables
    public ChunkGroup chunkGroup;
    #endregion

    #region Property
    //透け・透けなしを考慮したエリア全体の長さ
    public float GetLength()
    {
        if (this.m_Length <= 0f)
        {
			this.m_Length = m_ChunkData.GetBlockLength();
        }
        return this.m_Length;
    }
    #endregion

    #region SystemMethod
    void Awake()
    {
    }
	
	//初期設定
	public void Setup( appStageParam.ChunkData chunkData )
	{
		m_ChunkData = chunkData;
		m_Transform = transform;

		// Each appDummy nested inside another is moved to the outer one's parent; the array
		// captured here still lists all of them afterwards.
		m_Dummys = gameObject.transform.GetComponentsInChildren<appDummy>();
		if( m_Dummys != null ) {
			for( int i = 0; i < m_Dummys.Length ; i++ )
			{
				if( m_Dummys[i] != null )
				{
					appDummy[] gimmicks = m_Dummys[i].transform.GetComponentsInChildren<appDummy>();
					if( gimmicks != null && gimmicks.Length > 0 )
					{
						for( int j = 0; j < gimmicks.Length; j++ )
						{
							gimmicks[j].transform.parent = m_Dummys[i].transform.parent;
						}
					}
				}
			}
		}
	}
	
	// Use this for initialization
	void Start()
	{
	}
	#endregion

    #region Public Method
    /// <summary>
    /// Mapが生成したときのInitialize
    /// </summary>
    public void Initialize()
    {
		if( Stage.Instance == null ) {
			Debug.LogError("Stage.Instance is null");
			return;
		}
		
		if( MapManager.Instance == null ) {
			Debug.LogError("MapManager.Instance is null");
			return;
		}
		
		InstantiateDummy();

        //ダミー設定
        if (ActiveScrollable.Instance.CurrentChunk != null)
        {
            //目標距離があるばあい
            var goalCondition = Stage.Instance.GetGoalCondition();
            // A goal sign is placed only while no sign is out yet and the reset goal distance
            // falls before this chunk's end, measured from where the current chunk's successor
            // starts. For example, next-chunk distance 40 and length 30 with goal 55 gives 55<70,
            // so a sign is placed.
            if (goalCondition.IsDistance ||
                goalCondition.IsItemCollection ||
                goalCondition.IsEnemyKill)
            {
                if (Stage.Instance.IsValidGoal() && !MapManager.Instance.valueList.GetFieldBool("goalSignboard") &&
                    goalCondition.GetResetGoalDistance() < ActiveScrollable.Instance.CurrentChunk.GetNextChunkDistance() + this.GetLength())
                {
                    // The shared flag blocks a second sign until Deactive clears it.
                    MapManager.Instance.valueList.SetField("goalSignboard", true);
                    this.m_GoalDistanceSignBoardGO = GameObject.Instantiate(MapManager.Instance.signbordGoalPrefab) as GameObject;
                    this.PutSignBoard(this.m_GoalDistanceSignBoardGO, (float)(goalCondition.GetResetGoalDistance() - this.gameObject.transform.localPosition.z));
                }
            }
        }
    }
	
	//道しるべには名前を正しく指定してください
	private void PutSignBoard(GameObject go, float positionZ)
	{
		// In tutorials the sign is left as instantiated, without being parented or positioned
		// here.
		if( Common.Instance.IsTutorial() )
		{
			return;
		}

		go.SetActive(true);
        go.transform.parent = this.gameObject.transform;
        // The sign is placed at local z, so it scrolls along with this chunk.
        go.transform.localPosition = new Vector3(-0.5f, 0f, positionZ);
	}
	
	void Update()
	{
        if (!DebugOption.Instance.enableStopScroll)
        {
			// The scroll is skipped while the debug stop option is on.
			m_Transform.localPosition -=  Vector3.forward * DistancePerFrame(MapManager.Instance.scrollForce);
        }
	}

    void LateUpdate()
    {
        // Runs after every chunk's Update, so this frame's scroll has already been applied.
        if (this.IsOutOfView())
        {
            //it should be deactivated after scrolled out of view.
            this.Deactive();
            
            //perform pooling only
            MapManager.Instance.RefillChunkIfNotEnough();
            
            MapManager.Instance.NotifyScrollForce();
        
        }
    }

	public void Deactive()
	{
		// 道しるべの消去
		if( m_GoalDistanceSignBoardGO != null ) {
			MapManager.Instance.valueList.SetField("goalSignboard", false);
			GameObject.Destroy( m_GoalDistanceSignBoardGO );
		}
		if( m_MaxDistanceSignBoardGO != null ) {
			GameObject.Destroy( m_MaxDistanceSignBoardGO );
		}
		
		if( m_Dummys != null ) {
			for( int i = 0; i < m_Dummys.Length ; i++ )
			{
				if( m_Dummys[i] != null )
				{
					// Gimmick dummies stay with the chunk; other dummies are destroyed.
					if( !m_Dummys[i].IsGimmick ) {
						m_Dummys[i].Destroy();
					}
				}
			}
		}

		// Tutorialの時だけエネミーが残留している
		if (Common.Instance.IsTutorial ()) {
			foreach (Transform childTransform in this.transform) {
				if( childTransform.gameObject.name.Contains( "Enemy" ) ) {
					Object.Destroy( childTransform.gameObject );
				}
			}
		}

		Effect[] effects = this.GetComponentsInChildren<Effect>();
		foreach ( Effect effect in effects ) {
			// Effects under the chunk are handed back to the pool instead of being destroyed along
			// with it.
			PoolManager.Instance.Enqueue (effect.gameObject);
		}

        // Leaving the active list and returning under its group makes the chunk available to be
        // picked again.
        ActiveScrollable.Instance.chunkList.Remove(this);

        //放出
        this.gameObject.transform.parent = this.chunkGroup.gameObject.transform;
        this.gameObject.SetActive(false);
	}
	
	private void InstantiateDummy()
	{
		if( m_Dummys == null ) { return; }
		
		// ダミースタートコールバック
		// チュートリアルのステージもダミーNPCが出るがユーザー数が取れないので表示外にする
		if( m_ChunkData.GetChunkGroupData().IsTypeNormal() )	
        {
			// Normal-type groups create every dummy against the current chunk rather than this
			// one.
			Chunk currentChunk = ActiveScrollable.Instance.CurrentChunk;
			for( int i = 0; i < m_Dummys.Length; i++ )
			{
				if( m_Dummys[i] != null )
				{
					m_Dummys[i].Create( currentChunk );
				}
			}
		}
	}
	
	public void InstantiateDummyGimmick()
	{
		if( m_Dummys == null ) { return; }
		
		// ダミースタートコールバック
		// チュートリアルのステージもダミーNPCが出るがユーザー数が取れないので表示外にする
		if( m_ChunkData.GetChunkGroupData().IsTypeNormal() )	
		{
			for( int i = 0; i < m_Dummys.Length; i++ )
			{
				if( m_Dummys[i] != null && m_Dummys[i].IsGimmick )
				{
					// Only gimmick dummies are created here, against this chunk.
					m_Dummys[i].Create( this );
				}
			}
		}
	}
	
	private void InjectByInjectorList()
	{
	}
    #endregion

    #region Private Method
    public int GetNum()
    {
        string num = "";
        try
        {
            // Reads the two characters after "Chunk_" as a number, so "Chunk_07a" gives 7. A
            // non-numeric pair returns -1.
            num = gameObject.name.Substring("Chunk_".Length);
            num = num.Substring(0, 2);
            return System.Convert.ToInt32(num);
        }
        catch (System.FormatException)
        {
            return -1;
        }
    }

    public static float DistancePerFrame(float scrollForce) {
        // For example, force 2, sensitivity 5 and a 0.02 s frame move the chunk 0.2 units.
        return (scrollForce * GameDefines.Instance.CHUNK_SCROLL_SENSITIVE) * Time.deltaTime;
    }

    public float GetNextChunkDistance()
    {
		// Local z where the following chunk starts: this chunk's z plus its length.
		return GetLength() + gameObject.transform.localPosition.z;
    }

    public string GetChunkGroupID()
    {
		return m_ChunkData.GetChunkGroupData().GetId();
    }

    private bool IsOutOfView()
    {
		// A 30-unit chunk counts as out of view once z drops below -33.
		return m_Transform.localPosition.z < -GetLength() * 1.1f;
    }
	#endregion

	#region Property
	public float RestDistanceOnNextBlock
	{
		get
		{
			// Distance left to the end of the current block: block start plus length, minus the
			// distance travelled. A block spanning 10 to 15 with the chunk at z=-12 gives 3;
			// returns -1 when the chunk is not current.
			if (!IsCurrent) { return -1f; }
			var dest = CurrentBlock;
			return dest.transform.localPosition.z + dest.Length - System.Math.Abs(this.transform.localPosition.z);
		}
	}

	public Block CurrentBlock
	{
		get
		{
			// First throws when no block is current, so callers need one to match.
			return this.GetComponentsInChildren<Block>().Where(b => b.IsCurrent).First();
		}
	}

	public bool IsCurrent
	{
		get
		{
			// Current while its start has reached z=0 and its end has not; a 30-unit chunk is
			// current for z in (-30, 0].
			return (this.transform.localPosition.z <= 0 && GetLength() > System.Math.Abs(this.transform.localPosition.z));
		}
    }

    public float EndOfPointLocalPositionZ
    {
        get
        {
            return this.transform.localPosition.z + GetLength();
        }
    }

	#pragma warning disable 0414
	private float DiffMaxDistance {
		get {
			return Stage.Instance.BestDistance - GameManager.Instance.GetDistance();
		}
	}
    #pragma warning restore 0414
	#endregion	
}
