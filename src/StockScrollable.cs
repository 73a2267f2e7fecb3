/*
 * Keeps a list of chunk groups and picks the chunk object that should come next in a scrolling
 * stage. The ChunkGroupList setter stores the list and hides every child chunk, so it must be
 * called before Reset or any lookup, because they all dereference the list. GetNextChunkGo
 * collects the chunks of normal groups that match the current rank, or falls back to the
 * highest-ranked group. It then scans them from a random index for one that still ends before the
 * goal distance. When the remaining distance is too short, it returns a random chunk from the end
 * group instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//==========================================================
//ストックスクロールクラス
//==========================================================
public class StockScrollable : MonoBehaviour {

	//チャンクグループリスト
	private List<ChunkGroup> m_ChunkGroupList;

	//インスタンス
	private static StockScrollable _instance;

	public static StockScrollable Instance {get {return _instance;} }


	void Awake () {
		// The static Instance refers to the most recent StockScrollable to run Awake.
		_instance = this;
	}

	/// <summary>
	/// Reset。
	/// </summary>
	public void Reset()
	{
		//子供を全部削除
		for(int i = 0; i < transform.childCount; ++i)
		{
			GameObject go = transform.GetChild(i).gameObject;

			// Unity defers Destroy to the end of the frame, so childCount stays the same while
			// this loop indexes the children.
			GameObject.Destroy(go);
		}

		m_ChunkGroupList.Clear();
	}

	void Start () {
	}

	void Update () {
	}

	/// <summary>
	/// スタートチャンクグループのゲームオブジェクトの取得。
	/// </summary>
	public GameObject GetStartChunkGroupGo()
	{
		ChunkGroup found = m_ChunkGroupList.FirstOrDefault(cg=>cg.isStart);
		if(found != null)
		{
			return found.gameObject;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// エンドチャンクグループのゲームオブジェクトの取得。
	/// </summary>
	public GameObject GetEndChunkGroupGo()
	{
		// ChunkGroup単体のDestroy処理がなかったのでNullが残ってしまいFirstOrDefaultで取れない場合があるので、先にListから削除  
		m_ChunkGroupList.RemoveAll(item => item == null);
		ChunkGroup found = m_ChunkGroupList.FirstOrDefault(cg=>cg.isEnd);
		if(found != null)
		{
			return found.gameObject;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// 次のチャンクのゲームオブジェクトの取得。
	/// </summary>
	public GameObject GetNextChunkGo(int currentGroupRank)
	{
		appStageParam.GoalCondition goalCondition = Stage.Instance.GetGoalCondition();

		// 残りの距離が確定的に一つしか無いチャンクの長さと同じ場合は、Endにする 
		if(ActiveScrollable.Instance.CurrentChunk != null && Stage.Instance.IsValidGoal())
		{
			appStageParam.ChunkGroupData chunkGroup = Stage.Instance.GetChunkGroupData(appStageParam.ChunkGroupData.Type.END);
			if(chunkGroup != null)
			{
				appStageParam.ChunkData chunk = chunkGroup.GetChunkData(0);
				if(chunk != null)
				{
					float chunkLen = chunk.GetBlockLength();

					// ゴールまでの距離を超えるか？
					float tmpDistance = GameManager.Instance.GetDistance();
					tmpDistance += ActiveScrollable.Instance.CurrentChunk.GetNextChunkDistance();
					// Example: distance 100 plus next-chunk offset 20 plus end chunk length 30
					// gives 150; with a goal of 140, 140 < 150, so an end chunk is returned right
					// away.
					if( Stage.Instance.GetGoalDistance() < tmpDistance + chunkLen )
					{
						return GetEndChunkGroupGo().GetComponent<ChunkGroup>().GetChunkRandom().gameObject;
					}
				}
			}
		}

		List<GameObject> goList = new List<GameObject>();
		foreach(var cg in m_ChunkGroupList)
		{
			if(cg.isNormal && cg.InRank(currentGroupRank))
			{
				for(int i=0; i<cg.children.Count; ++i)
				{
					goList.Add(cg.children[i].gameObject);
				}
			}
		}
		if(goList.Count <= 0)
		{
			// The search starts from element 0 whether or not it is normal, so if no normal group
			// outranks it, the children of the first group are used.
			ChunkGroup maxCg = m_ChunkGroupList[0];
			for(int i=1; i<m_ChunkGroupList.Count; ++i)
			{
				ChunkGroup cg = m_ChunkGroupList[i];
				if(cg.isNormal && cg.GetRank() > maxCg.GetRank())
				{
					maxCg = cg;
				}
			}
			for(int i=0; i<maxCg.children.Count; ++i)
			{
				goList.Add(maxCg.children[i].gameObject);
			}
		}

		GameObject nextChunkGo = null;
		if(goList.Count > 0)
		{
			//設置可能なチャンクを探してランダムに決める
			int len = goList.Count;
			// The scan is circular from a random start. With len 4 and start 2 it checks 2, 3, 0,
			// 1 and stops at the first chunk that fits, or back at 2 after a full loop.
			int i = UnityEngine.Random.Range(0, len);
			int start = i;

			GameObject next = null;
			while(true)
			{
				next = goList[i];
				Chunk chunk = next.GetComponent<Chunk>();

				// ゴールまでの距離を超えるか？
				float tmpDistance = GameManager.Instance.GetDistance();
				if(ActiveScrollable.Instance.CurrentChunk != null)
				{
					tmpDistance += ActiveScrollable.Instance.CurrentChunk.GetNextChunkDistance();
				}

				if(chunk != null)
				{
					// ゴールがゆるすなら、チャンクの長さも考慮する 
					if( Stage.Instance.IsValidGoal()
					 && Stage.Instance.GetGoalDistance() > tmpDistance + chunk.GetLength() )
					{
						break;
					}
					else if(Stage.Instance.IsValidGoal() == false)
					{
						break;
					}
				}
				
				if(++i >= len)
				{
					i = 0;
				}
				if(i == start)
				{
					break;
				}
			}
			// If the loop wrapped around without a fit, i equals start, so the first candidate is
			// taken even though it does not fit; the goal check below then redirects to an end
			// chunk.
			nextChunkGo = goList[i];
		}


		// nextChunkGo is null only when goList is empty.
		if(nextChunkGo == null)
		{
			return GetEndChunkGroupGo().GetComponent<ChunkGroup>().GetChunkRandom().gameObject;
		}
		else
		{
			// ゴールまでの距離を超えるかもしれないので、Endにする 
			if(Stage.Instance.IsValidGoal() )
			{
				Chunk chunk = nextChunkGo.GetComponent<Chunk>();
				if(chunk != null)
				{
					float tmpDistance = GameManager.Instance.GetDistance();
					if(ActiveScrollable.Instance.CurrentChunk != null)
					{
						tmpDistance += ActiveScrollable.Instance.CurrentChunk.GetNextChunkDistance();
					}

					// This repeats the fit test because the scan may have ended on a chunk that
					// overruns the goal.
					if( Stage.Instance.GetGoalDistance() < tmpDistance + chunk.GetLength() )
					{
						return GetEndChunkGroupGo().GetComponent<ChunkGroup>().GetChunkRandom().gameObject;
					}
				}
			}
		}

		return nextChunkGo;
	}

	// Property ---------------------------------------------
	public List<ChunkGroup> ChunkGroupList
	{
		// Setting the list hides every child chunk of every group; there is no getter.
		set
		{
			m_ChunkGroupList = value;

			//子供達を非表示に
			if (m_ChunkGroupList != null)
			{
				for(int i=0; i<m_ChunkGroupList.Count; ++i)
				{
					for(int j=0; j<m_ChunkGroupList[i].children.Count; ++j)
					{
						m_ChunkGroupList[i].children[j].gameObject.SetActive(false);
					}
				}
			}
		}
	}

	public GameObject FindGueChunkGroupGO()
	{
		// Find returns the first group flagged isGue.
		return m_ChunkGroupList.Find(cg=> cg.isGue).gameObject;
	}
}
