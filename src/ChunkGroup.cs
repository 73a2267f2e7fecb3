/*
 * Container for Chunk children that share one group data record. It reports the group's type and
 * rank from that data, scans children for their name-derived numbers and picks a random child.
 * Setup must supply the data before the type properties are read; the rank queries return false or
 * 0 without it.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// チャンクグループ
/// </summary>
public class ChunkGroup : MonoBehaviour
{
	#region Private Variables
	private appStageParam.ChunkGroupData m_ChunkGroupData;

	private int m_ChildCount;
	private Transform m_Transform;
    #endregion

    #region Property
    public List<Chunk> children
    {
        get
        {
            // Rebuilt on every access, so each min or max scan searches the children again.
            return this.gameObject.FindChildren<Chunk>();
        }
    }

    public bool isNormal
    {
        get
        {
			return m_ChunkGroupData.IsTypeNormal();
        }
    }
    
    public bool isTutorial
    {
        get
        {
			return m_ChunkGroupData.IsTypeTutorial();
        }
    }
        
    public bool isStart
    {
        get
        {
			return m_ChunkGroupData.IsTypeStart();
        }
    }

    public bool isEnd
    {
        get
        {
			return m_ChunkGroupData.IsTypeEnd();
        }
    }


    public bool isGue
    {
        get
        {
			return m_ChunkGroupData.IsTypeBonus();
        }
    }

	public appStageParam.ChunkGroupData ChunkGroupData
	{
		get { return m_ChunkGroupData; }
	}
	#endregion

	#region SystemMethod
	void Awake()
	{
		m_Transform = transform;
	}

	// Use this for initialization
	void Start()
	{
	}

	public void Setup( appStageParam.ChunkGroupData groupData )
    {
		m_ChunkGroupData = groupData;
	}
	
	// Update is called once per frame
	void Update()
	{
	}
	#endregion

	#region Public Method
	public bool InRank( int rank )
	{
		if( m_ChunkGroupData != null )
		{
			return m_ChunkGroupData.InRank( rank );
		}
		return false;
	}

	public int GetRank()
	{
		if( m_ChunkGroupData != null )
		{
			return m_ChunkGroupData.GetRank();
		}
		return 0;
	}
	
	public int GetChunkNumMin()
    {
        // Chunks without a readable number (-1) are skipped, so with none left the result stays
        // int.MaxValue.
        int _childNumMin = int.MaxValue;
        foreach(Chunk c in this.children)
        {
            if( c.GetNum() != -1 && _childNumMin > c.GetNum() )
            {
                _childNumMin = c.GetNum();
            }
        }
        return _childNumMin;
    }

    public int GetChunkNumMax()
    {
        int _childNumMax = int.MinValue;
        foreach(Chunk c in this.children)
        {
            // There is no -1 filter here, so an unnumbered chunk counts as -1 and an empty group
            // returns int.MinValue.
            if( _childNumMax < c.GetNum() )
            {
                _childNumMax = c.GetNum();
            }
        }
        return _childNumMax;
	}

	public Chunk GetChunkRandom()
	{
		// The integer Range excludes its upper bound, so any direct child can be picked with equal
		// chance.
		return m_Transform.GetChild( Random.Range( 0, m_Transform.GetChildCount() ) ).GetComponent<Chunk>();
	}
	#endregion
}
