/*
 * Holds the current stage's per-section settings as a singleton built from stage data. Create
 * instantiates the stage object if needed, sets its ids and builds one Detail per chunk group,
 * holding the run speed, the BGM name and the distance at which the next group starts. Helpers map
 * a run distance to a group rank and read speed, BGM and switch distance by group index. Best rank
 * and best distance are stored separately for the noon and night settings.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Stage : AbstractStage {
	// ステージグループ詳細情報
	public class Detail {
		// 速度
		public float RunSpeed;
		// 切り替え距離
		public int SwitchDistance;
		// BGM
		public string BgmName;
	}
	
	public string guestSeName;

	protected List<Detail> m_GroupDetailList = new List<Detail>();

	// グループ数
	public int MaxGroupNum {
		get {return m_GroupDetailList.Count;}
	}

	public string BgmName {
		get {
			string bgmName = null;
			if( GameManager.Instance != null )
			{
				float distance = GameManager.Instance.GetDistance();
				int rank = GetRank( distance );
				// An out-of-range rank or a missing GameManager leaves the result null.
				if( rank < MaxGroupNum )
				{
					bgmName = m_GroupDetailList[rank].BgmName;
				}
			}
			return bgmName;
		}
	}

	private static Stage m_Instance;
	public static Stage Instance {
		get {return m_Instance;}
	}
	
	public static void Create( string areaId, string stageId ) {
		
		// instanceが存在しない場合は生成
		if( Instance == null )
		{
			// Instantiate runs the new object's Awake immediately, which sets m_Instance before
			// Instance is used on the next line.
			Instantiate(Resources.Load("FilesBuiltin/Prefabs/Game/Stage/StageDesc"));
		}
		
		// ステージ情報のセット
		Instance.SetId( areaId, stageId );
		
		// The detail list is rebuilt on each call, so calling Create again on the same instance
		// replaces the previous set of sections.
		m_Instance.Initialize();
	}

	private void Awake() {
		m_Instance = this;
	}

	public void Initialize() {
		m_GroupDetailList.Clear();
		for( int i=0; i<stageData.GetChunkGroupNum(); i++ )
		{
			appStageParam.ChunkGroupData groupData = stageData.GetChunkGroupData(i);
			if( groupData != null )
			{
				Detail groupDetail = new Detail();
				groupDetail.RunSpeed = groupData.GetSpeed();
				groupDetail.BgmName = groupData.GetBgmName();
				// SwitchDistance is taken from the following group; the last group has none and
				// keeps 0. Null groups are skipped, so list indices shift after a null group.
				appStageParam.ChunkGroupData nextGroupData = stageData.GetChunkGroupData(i + 1);
				if (nextGroupData != null) {
					groupDetail.SwitchDistance = nextGroupData.GetChangeLength();
				}
				m_GroupDetailList.Add( groupDetail );
			}
		}
	}
	
	//スコアから現在位置してるランクを取得する
	public int GetRank(float distance){
		if (stageData != null) {
			int rank = stageData.GetRank(distance);
			return rank;	
		}
		else
			return 0;
	}
	
	//ランクからスピードを返す
	public int GetSpeed(int rank){
		// Reads stage data directly rather than the Detail list; the float speed is truncated, and
		// with no data or an out-of-range rank the result is 5.
		if (stageData != null && rank < stageData.GetChunkGroupNum()) {
			appStageParam.ChunkGroupData data = stageData.GetChunkGroupData(rank);
			return (int)data.GetSpeed();	
		}
		else
			return 5;
	}
	
	//スコアからベストスコア更新
	public void SetBestRank(Rank rank){
		// Only slot 0 is written; if neither noon nor night is set, nothing is stored.
		if (GameSetting.Instance.IsNoon) {
			OP13PlayerPrefs.Instance.SetBestRankAtNoon(0, rank); // 合計ランクだけ記録
		}
		else if (GameSetting.Instance.IsNight) {
			OP13PlayerPrefs.Instance.SetBestRankAtNight(0, rank); // 合計ランクだけ記録
		}
	}
	
	//距離からベスト距離更新
	public void SetBestDistance(int distance){
		if (GameSetting.Instance.IsNoon) {
			OP13PlayerPrefs.Instance.SetBestDistanceAtNoon(0, distance); // 合計距離だけ記録
		}
		else if (GameSetting.Instance.IsNight) {
			OP13PlayerPrefs.Instance.SetBestDistanceAtNight(0, distance); // 合計距離だけ記録
		}
	}
	
	// スピードを取得する
	public float RunSpeed( int groupNum ) {
		
		if( groupNum < MaxGroupNum ) {
			return m_GroupDetailList[groupNum].RunSpeed;
		}
		return 0;
	}
	
	// switch距離を取得する
	public int SwitchDistance( int groupNum ) {
		
		if( groupNum < MaxGroupNum ) {
			return m_GroupDetailList[groupNum].SwitchDistance;
		}
		return 0;
	}
}
