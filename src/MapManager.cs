/*
 * Builds and drives the scrolling stage map for a Unity scene. Start, which Restart also re-runs,
 * waits for the stage and its resource requests and preloads night textures on night stages. It
 * then hands off to StartImpl, which builds background layers under activeScrollableGO and chunk
 * groups under stockScrollableGO, releases the bundles and sets the flag that isValid reports.
 * During play, Update advances distance from the scroll speed and turns distance into score.
 * LateUpdate checks goal conditions, shows distance cut-ins and refreshes the rank, while Prepare
 * resets run state and fills the active scroller from the stock.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MapManager : MonoBehaviour
{
	/// <summary>
	/// Score per unit of distance before magnification; a magnification of 1.5 gives 15 per unit.
	/// </summary>
	public const int ADDSCORE_PER_METER = 10;

	[SerializeField] private int m_CurrentRank;
	[SerializeField] private sysValueList m_ValueList = new sysValueList();
	public sysValueList valueList { get { return m_ValueList; } }
	public int currentRank { get { return m_CurrentRank; } }

	[SerializeField]
	private float m_ScrollForce;

	public float scrollForce
	{
		get
		{
			// Below the minimum, the raw value is returned with no bonuses at all.
			if (m_ScrollForce < GameDefines.Instance.HEAVY_CHOPPER_MAP_SCROLL_MIN)
			{
				return m_ScrollForce;
			}

			float scroll_force = m_ScrollForce + GameSetting.Instance.GetEquipEffect(Player.Instance.CurrentForm.TransformType).GetValue(appEquipmentDB.EffectType.MapSpeedUp);
			scroll_force += Player.Instance.CurrentForm.GetMapSpeedUp();
			scroll_force += Player.Instance.IsFirstDash ? GameDefines.Instance.CHOPPER_FIRST_DASH_ADD_SPEED : 0.0F;
			// Free-run bonus is 0.1 per chapter, capped at 2.0; for example, 25 chapters gives
			// 2.5, which is cut to 2.0.
			var plus_speed_by_free = GameManager.Instance.FreeRunChapter * 0.1F;			//自由走行の章数分増やす
			if (plus_speed_by_free > 2.0F)
			{
				plus_speed_by_free = 2.0F;
			}
			scroll_force += plus_speed_by_free;

			// If the added terms leave the sum under the minimum, it is raised to the minimum.
			if (scroll_force < GameDefines.Instance.HEAVY_CHOPPER_MAP_SCROLL_MIN)
			{
				scroll_force = GameDefines.Instance.HEAVY_CHOPPER_MAP_SCROLL_MIN;
			}
			
			return scroll_force;
		}
		set
		{
			// Every Background under activeScrollableGO receives the raw value, not the
			// bonus-adjusted getter result, so activeScrollableGO must be assigned before any
			// assignment to this property.
			foreach(var item in this.activeScrollableGO.GetComponentsInChildren<Background>())
			{
				item.ScrollForce = value;
			}

			m_ScrollForce = value;
		}
	}

	public bool isReachGoal { get { return m_ReachedGoal; } }
	private bool m_ReachedGoal = false;

	public static bool isValid
	{
		get
		{
			// Reads m_Instance directly, so Awake must have run; true only once StartImpl has
			// finished and at least one chunk exists.
			return m_Instance.m_ChunkList.Count > 0 && m_Instance.m_FinishedSetup;
		}
	}

	private bool m_FinishedSetup = false;
	private bool m_SetupOnError = false;
	private sysResources.RequestInfo m_FileBlock = null;
	private sysResources.RequestInfo m_FileFar = null;
	private float m_DistancePrev = 0.0F;
	/// <summary>
	/// Distance gathered toward the next score award; Update spends it one unit at a time.
	/// </summary>
	private float m_DistForScore = 0;
	public List<Chunk> m_ChunkList = null;
	private float m_SubDistanceScore = 0;//切り捨てで消えた小数点以下を貯めておく変数
	/// <summary>
	/// Keyed by trimmed texture name without ".png"; filled in Start and read by ChangeTexture.
	/// </summary>
	private Dictionary<string, Texture> m_NightTextures = new Dictionary<string, Texture>();

	public GameObject activeScrollableGO;
	public GameObject stockScrollableGO;
	public GameObject signbordMaxPrefab;
	public GameObject signbordGoalPrefab;
	//--------------------------------
	private static MapManager m_Instance = null;
	public static MapManager Instance { get { return m_Instance; } }
	//--------------------------------
	void Awake() 
	{
		// The list is created here, so Restart and CreateChunkGroup depend on Awake running first.
		m_ChunkList = new List<Chunk>();
		m_Instance = this;
	}

	// 並びなおす時はこいつ
	public void Restart()
	{
		// Only flags, the chunk list and the texture cache are reset; objects already created
		// under the scrollable roots are not touched here, and the goal flag is reset by Prepare
		// instead.
		this.m_FinishedSetup = false;
		this.m_SetupOnError = false;
		this.m_SubDistanceScore = 0;
		this.m_ChunkList.Clear();
		this.m_NightTextures.Clear();
		StartCoroutine(Start());
	}
	//--------------------------------
	// 補助メソッド
	//--------------------------------
	IEnumerator Start()
	{
		// Polls once per frame until the stage exists, then until both request lookups succeed.
		while (Stage.Instance == null)
			yield return 0;

		while (true)
		{
			// Stage id "100000" looks up separate block and far prefab paths; any other id uses
			// one ".bin" request for both fields.
			if (Stage.Instance.stageData.GetStageObjectId() == "100000")
			{
				m_FileBlock = appResources.instance.FindRequestInfo("Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + "/block.prefab");
				m_FileFar = appResources.instance.FindRequestInfo("Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + "/Far.prefab");
			}
			else
			{
				m_FileBlock = appResources.instance.FindRequestInfo("Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + ".bin");
				m_FileFar = m_FileBlock;
			}

			if (m_FileBlock != null && m_FileFar != null)
				break;
			yield return 0;
		}

		// Both requests must finish loading before LoadObject is called on them.
		while (m_FileBlock.isBusy || m_FileFar.isBusy)
			yield return 0;

		//夜ステージ用テクスチャの読み込み
		if (Stage.Instance.stageData.GetIsNight())
		{
			List<string> textureNameList = new List<string>();
			//まずステージに使われている全てテクスチャを収集
			GameObject blockPrefab = m_FileBlock.LoadObject("block.prefab", typeof(GameObject)) as GameObject;
			if (blockPrefab != null)
			{
				GameObject targetObj = Instantiate(blockPrefab) as GameObject;
				if (targetObj != null)
				{
					MeshRenderer[] renderers = targetObj.GetComponentsInChildren<MeshRenderer>();
					if (renderers != null)
					{
						for (int i = 0; i < renderers.Length; i++)
						{
							if (renderers[i].gameObject.name.Contains("gimmick"))
								continue;
							for (int j = 0; j < renderers[i].materials.Length; j++)
							{
								if (renderers[i].materials[j].mainTexture.name.Contains("gimmick"))
									continue;
								string name = renderers[i].materials[j].mainTexture.name.Replace("m00", "m01");
								// Trims anything after the last "m01", so a name like "x_m00_a"
								// keys as "x_m01". ChangeTexture trims the same way so its
								// lookup matches this key. A name with no "m01" after the swap
								// is skipped.
								int markerIndex = name.LastIndexOf("m01");
								if (markerIndex < 0)
									continue;
								int endIndex = markerIndex + "m01".Length;
								name = name.Substring(0, endIndex);
								if (!textureNameList.Contains(name + ".png"))
									textureNameList.Add(name + ".png");
							}
						}
					}
				}
				Destroy(targetObj);
				targetObj = null;
				yield return 0;
			}
			textureNameList.Remove(null);//NULLが入ってるみたいなので取り除く
			if (textureNameList.Count > 0)
			{
				//それからバンドルファイルをロードして有効化
				for (int i = 0; i < textureNameList.Count; i++)
				{
					textureNameList[i] = textureNameList[i].Replace(".png", string.Empty);
					sysResources.RequestInfo req = appResources.instance.Load("Model/Stages/Texture/" + textureNameList[i] + ".bin", null, false);
					while (req.isBusy)
						yield return null;
					Texture2D texture = req.LoadObject(textureNameList[i] + ".png", typeof(Texture2D)) as Texture2D;
					if (texture != null)
					{
						m_NightTextures.Add(textureNameList[i], texture);
					}
					else
						appDebugMenu.LogError("夜テクスチャが存在しません > " + textureNameList[i]);
					yield return 0;
					//バンドルファイルのバッグスペース解放
					req.Unload();
				}
			}
		}
		yield return StartCoroutine(StartImpl());
	}

	/// <summary>
	/// Background first, then chunk groups in index order; a raised error flag reports the
	/// request's error through FatalError and stops, leaving m_FinishedSetup false.
	/// </summary>
	IEnumerator StartImpl()
	{
		appStageParam.StageData stageData = Stage.Instance.stageData;
		//	背景生成
		yield return StartCoroutine(ActivateBackground(stageData));
		if (m_SetupOnError)
		{
			GameManager.Instance.FatalError(m_FileFar.error);
			yield break;
		}

		for (int groupNum = 0; groupNum < stageData.GetChunkGroupNum(); groupNum++)
		{
			//	ブロック生成
			yield return StartCoroutine(CreateChunkGroup(stageData, stageData.GetChunkGroupData(groupNum)));
			if (m_SetupOnError)
			{
				GameManager.Instance.FatalError(m_FileBlock.error);
				yield break;
			}
		}

		// リソース留めおきは止めます
		if (m_FileBlock != null)
		{
			m_FileBlock.Unload();
			if (Stage.Instance.stageData.GetStageObjectId() == "100000")
				sysMonoSingleton<sysResources>.instance.RemoveBundleCache("Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + "/block.prefab");
			else
				sysMonoSingleton<sysResources>.instance.RemoveBundleCache("Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + ".bin");
			m_FileBlock = null;
		}

		if (m_FileFar != null)
		{
			m_FileFar.Unload();
			if (Stage.Instance.stageData.GetStageObjectId() == "100000")
				sysMonoSingleton<sysResources>.instance.RemoveBundleCache("Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + "/Far.prefab");
			else
				sysMonoSingleton<sysResources>.instance.RemoveBundleCache("Prefabs/Stage/" + Stage.Instance.stageData.GetStageObjectId() + ".bin");
			m_FileFar = null;
		}
		// Collects the ChunkGroup objects that CreateChunkGroup parented under the stock root.
		StockScrollable.Instance.ChunkGroupList = StockScrollable.Instance.gameObject.FindChildren<ChunkGroup>();

		m_FinishedSetup = true;
	}

	/// <summary> リセット </summary>
	public void	Reset()
	{
		// Scrolling stops before every chunk in the active scroller is deactivated; Unity also
		// calls a method with this name in the editor when the component is reset.
		this.NotifyStopScroll();

		//	今あるチャンク全消去
		ActiveScrollable.Instance.ChunkChildren.ForEach(ch =>
		{
			ch.Deactive();
		});
	}

	/// <summary> リスタート準備 </summary>
	public void	Prepare()
	{
		// Order matters: scrolling stops and distance and score reset first, then every stock
		// chunk is hidden and given its dummy gimmick before the start chunks and refills are
		// moved in.
		this.NotifyStopScroll();

		GameManager.Instance.SetDistance(0);
		GameManager.Instance.UpdateScore();

		//	距離取り消し
		this.m_CurrentRank = 0;
		//	初期チャンクの作成
		this.valueList.Clear();
		m_ReachedGoal = false;//ゴールフラグOFF

		//ブロック非アクティブ化
		foreach (var v in this.m_ChunkList)
		{
			v.gameObject.SetActive(false);
			v.InstantiateDummyGimmick();//ダミーギミックをInstantiate
		}

		//　最初のチャンクを作る
		var initial_ch_list = this.GetInitial_ChunkList();
		foreach (var v in initial_ch_list)
		{
			ActiveScrollable.Instance.AddChunk(v.gameObject);
		}

		//リフレッシュ
		this.RefillChunkIfNotEnough();
	}

	/// <summary>プレイヤーを初期位置から始める場合に使うのでここで初期位置にしておく</summary>
	private List<Chunk> GetInitial_ChunkList()
	{
		//アクティブタンクがいないなら最初から作る
		if (ActiveScrollable.Instance.ChildChunkCount == 0)
		{
			//スタートチャンクを取り出す
			var go = StockScrollable.Instance.GetStartChunkGroupGo();
			if (go == null)
			{
				return new List<Chunk>();
			}
			return go.FindChildren<Chunk>();
		}
		return new List<Chunk>();
	}

	void Update()
	{
		if (GameManager.Instance == null) return;

		// Skipped on error, on pause or when not playing, so distance and score freeze in those
		// states.
		if (GameManager.Instance.isError == true ||
			GameManager.Instance.isPaused == true ||
			GameManager.Instance.isPlay == false)
		{
			return;
		}

		//前回の距離
		m_DistancePrev = GameManager.Instance.GetDistance();

		// Per-frame movement is derived from the bonus-adjusted speed, not the raw field.
		float move_len_per_frame = Chunk.DistancePerFrame(this.scrollForce);
		//自由走行の場合の距離抽出
		{
			string level_table_key = appLevelTable.LevelTableKey((int)Player.Instance.CurrentForm.TransformType);

			// Free-run distance is kept per transform type under "dist" plus the level table key.
			float dist_free_run = Common.Instance.valueList.GetFieldFloat("dist" + level_table_key);
			Common.Instance.valueList.SetField("dist" + level_table_key, dist_free_run + move_len_per_frame);
		}

		//移動
		GameManager.Instance.SetDistance(m_DistancePrev + move_len_per_frame);

		m_DistForScore += move_len_per_frame;

		//ここからスコア加算処理
		if (m_DistForScore >= 1.0f)
		{
			--m_DistForScore;

			{
				//得点を加算　一定距離ごとに一定スコアを加算
				float score_mag = GameSetting.Instance.GetNormalScoreMagnification(Player.Instance.CurrentForm.TransformType) + GameSetting.Instance.ScoreBonusAdd;
				score_mag += GameSetting.Instance.GetTransformComboBonusAdd(Player.Instance.TransformComboNum);
				score_mag *= GameSetting.Instance.GetFinalScoreMag();
				m_SubDistanceScore += ((float)ADDSCORE_PER_METER * score_mag);

				//整数部分のみをスコアに加算して小数点部分は溜めておく
				int add_score = (int)m_SubDistanceScore;
				m_SubDistanceScore -= add_score;
				int dist_score_sum = add_score + GameManager.DistScore;//合計計算
				GameManager.DistScore = dist_score_sum;
			}
		}
	}

	void LateUpdate()
	{
		if (GameManager.Instance == null) return;
		// Skipped in tutorials; unlike Update, it does not check isError.
		if (Common.Instance.IsTutorial()) return;
		if (GameManager.Instance.isPaused == true ||
			GameManager.Instance.isPlay == false)
		{
			return;
		}

		//自由走行ではステージ端でゴール判定
		if (Stage.Instance.stageData.goalCondition.IsFreeRun)
		{
			// Free-run stages request the "warpZone" state at the goal and do not set
			// m_ReachedGoal.
			if (Stage.Instance.IsGoal())
			{
				GameManager.Instance.RequestState("warpZone");
			}
		}
		else if (Stage.Instance.IsGoal())
		{
			m_ReachedGoal = true;//ゴール復帰できない扱い
			PlayerFSM.Instance.SendFsmEvent("DO_GOAL");
		}
		else
		{
			var goal = Stage.Instance.GetGoalCondition();
			if (goal.IsDistance)
			{
				// Fires only in the frame the remaining distance crosses 50 or 100; with goal
				// 1000, previous 945 and current 952, 995 < 1000 and 1002 >= 1000 shows the 50
				// cut-in, and the 100 check runs only when that fails.
				if (m_DistancePrev + 50 < Stage.Instance.GetGoalDistance() && GameManager.Instance.GetDistance() + 50 >= Stage.Instance.GetGoalDistance())
					Cutin.Instance.ShowDistance50();

				else if (m_DistancePrev + 100 < Stage.Instance.GetGoalDistance() && GameManager.Instance.GetDistance() + 100 >= Stage.Instance.GetGoalDistance())
					Cutin.Instance.ShowDistance100();
			}
		}
		// Runs every playing, unpaused frame, including after the goal is reached.
		UpdateRank();
	}

	public void UpdateRank()
	{
		//	ランク確認
		m_CurrentRank = Stage.Instance.GetRank(GameManager.Instance.GetDistance());
	}

	public void	RefillChunkIfNotEnough()
	{
		int childChunkCount = ActiveScrollable.Instance.ChildChunkCount;
		// Tops the active scroller up to two chunks: 0 children adds two, 1 adds one, and 2 or
		// more adds none.
		for (int i = 0; i < (2 - childChunkCount); ++i)
		{
			this.RefillChunk();
		}
	}

	public void	RefillChunk()
	{
		// The stock picks the next chunk according to the current rank.
		ActiveScrollable.Instance.AddChunk(StockScrollable.Instance.GetNextChunkGo(m_CurrentRank));
	}

	IEnumerator ActivateBackground(appStageParam.StageData stageData)
	{
		// A missing far request sets the error flag that StartImpl checks.
		if (m_FileFar == null)
		{
			m_SetupOnError = true;
			yield break;
		}

		// マップエリア
		appStageParam.AreaData areaData = stageData.GetAreaData();

		var prefab = m_FileFar.LoadObject("Far.prefab", typeof(GameObject)) as GameObject;

		if (prefab == null)
		{
			const string title = "ファーオブジェクトが存在しません";
			string text = "エリア:" + areaData.GetId();
			appDebugMenu.LogError(title + " > " + text);
			m_SetupOnError = true;
			yield break;
		}

		// Each child of the far prefab is copied under the active scroller at its local origin;
		// "far" is checked before "middle", so a name containing both gets BackgroundFar. One
		// frame is yielded per child.
		for (int i = 0; i < prefab.transform.childCount; ++i)
		{
			var prefabObj = prefab.transform.GetChild(i).gameObject;
			var go = Instantiate(prefabObj) as GameObject;
			go.transform.parent = this.activeScrollableGO.transform;
			go.transform.localPosition = Vector3.zero;
			if (go.gameObject.name.Contains("far"))
			{
				go.AddComponent<BackgroundFar>();
			}
			else if (go.gameObject.name.Contains("middle"))
			{
				go.AddComponent<BackgroundMiddle>();
			}

			go.SetActive(true);
			this.ChangeTexture(go);
			yield return 0;
		}

	}

	IEnumerator CreateChunkGroup(appStageParam.StageData stageData, appStageParam.ChunkGroupData chunkGroupData)
	{
		// The group object is built, filled, parented to the stock root, set up, has PostSetup run
		// on its blocks, and is left inactive until it is pulled into play.
		GameObject chunkGroupGo = new GameObject();
		chunkGroupGo.name = "ChunkGroup_" + chunkGroupData.GetId();
		ChunkGroup chunkGroup = chunkGroupGo.AddComponent<ChunkGroup>();

		List<Chunk> chunkList = CreateChunk(chunkGroupGo, chunkGroupData);
		if (chunkList == null)
		{
			m_SetupOnError = true;
			yield break;
		}
		// A group whose data yields one chunk gets a second full copy, so it holds two chunks.
		if (chunkList.Count == 1)
		{
			chunkList.AddRange(CreateChunk(chunkGroupGo, chunkGroupData));
		}
		m_ChunkList.AddRange(chunkList);

		chunkGroupGo.transform.parent = this.stockScrollableGO.transform;

		//	チャンクグループの設定
		chunkGroup.Setup(chunkGroupData);

		Block[] blocks = chunkGroup.GetComponentsInChildren<Block>();
		foreach (Block block in blocks)
		{
			block.PostSetup();
		}

		chunkGroupGo.SetActive(false);

	}

	List<Chunk> CreateChunk(GameObject parent, appStageParam.ChunkGroupData chunkGroupData)
	{
		if (m_FileBlock == null)
			return null;

		// Child names of the block prefab must be distinct, since Dictionary.Add throws on a
		// repeated key.
		Dictionary<string, GameObject> prefabTable = new Dictionary<string, GameObject>();
		List<Chunk> chunkList = new List<Chunk>();

		GameObject blockPrefab = m_FileBlock.LoadObject("block.prefab", typeof(GameObject)) as GameObject;
		if (blockPrefab == null)
		{
			const string title = "ブロックオブジェクトが存在しません";
			string text = "エリア:" + chunkGroupData.GetAreaData().GetId();
			appDebugMenu.LogError(title + " > " + text);
			return null;
		}

		for (int i = 0; i < blockPrefab.transform.childCount; ++i)
		{
			GameObject go = blockPrefab.transform.GetChild(i).gameObject;
			prefabTable.Add(go.name, go);
		}

		for (int chunkNum = 0; chunkNum < chunkGroupData.GetChunkNum(); chunkNum++)
		{
			// チャンク
			appStageParam.ChunkData chunkData = chunkGroupData.GetChunkData(chunkNum);

			GameObject chunkGo = new GameObject();
			chunkGo.name = chunkData.GetId();
			chunkGo.transform.parent = parent.transform;
			chunkGo.transform.localPosition = Vector3.zero;
			Chunk chunk = chunkGo.AddComponent<Chunk>();

			chunk.chunkGroup = parent.GetComponent<ChunkGroup>();

			//	ブロックの配列を初期化
			Block[] blocks = new Block[chunkData.GetBlockNum()];
			// Blocks are laid end to end along local Z; with lengths 10 and 15, the third block
			// sits at z = 25.
			float blockZ = 0;

			for (int blockNum = 0; blockNum < chunkData.GetBlockNum(); blockNum++)
			{
				// ブロック
				appStageParam.BlockData blockData = chunkData.GetBlockData(blockNum);

				GameObject prefab = null;
				if (prefabTable.TryGetValue(blockData.GetId(), out prefab) == false)
				{
					const string title = "ブロックが存在しません";
					string text = "エリア:" + chunkGroupData.GetAreaData().GetId()
						+ ", ブロック:" + blockData.GetId()
						+ "\n" + chunkGo.name;
					appDebugMenu.LogError(title + " > " + text);
					// An unknown block id logs and stops that chunk's block loop; the chunk is
					// still set up and added, and the remaining array slots stay null.
					break;
				}

				GameObject blockGo = Instantiate(prefab) as GameObject;
				blockGo.name = parent.name + "_" + chunk.name + "_blockIndex" + blockNum;
				blockGo.transform.parent = chunkGo.transform;
				blockGo.transform.localPosition = new Vector3(0.0F, 0.0F, blockZ);

				Block block = blockGo.AddComponent<Block>();
				block.Setup(blockData);

				blocks[blockNum] = block;

				this.ChangeTexture(blockGo);
				blockZ += block.Length;
			}

			chunk.Setup(chunkData);
			chunkList.Add(chunk);
		}

		prefabTable.Clear();
		blockPrefab = null;

		return chunkList;
	}

	void ChangeTexture(GameObject targetObj)
	{
		List<Material> mats = new List<Material>();
		// Materials come from every renderer whose object name lacks "gimmick"; each distinct
		// material is handled once.
		MeshRenderer[] renderers = targetObj.GetComponentsInChildren<MeshRenderer>();
		if (renderers != null)
		{
			for (int i = 0; i < renderers.Length; i++)
			{
				if (renderers[i].gameObject.name.Contains("gimmick"))
					continue;
				for (int j = 0; j < renderers[i].materials.Length; j++)
				{
					if (!mats.Contains(renderers[i].materials[j]))
						mats.Add(renderers[i].materials[j]);
				}
			}
		}
		// On night stages, main textures whose names contain "m00" are swapped for the cached
		// entry under the same trimmed key Start builds; names with no cache entry keep their
		// texture.
		if (Stage.Instance.stageData.GetIsNight())
		{
			for (int i = 0; i < mats.Count;i++ )
			{
				if (mats[i].mainTexture != null )
				{
					string textureName = mats[i].mainTexture.name;
					if (!string.IsNullOrEmpty(textureName) && textureName.Contains("m00"))
					{
						textureName = textureName.Replace("m00", "m01");
						textureName = textureName.Substring(0, textureName.LastIndexOf("m01") + "m01".Length);
						if (m_NightTextures.ContainsKey(textureName) && m_NightTextures[textureName] != null)
							mats[i].mainTexture = m_NightTextures[textureName];
					}
				}
			}
		}
		mats.Clear();
		mats = null;
		renderers = null;
	}

	public void NotifyScrollForce()
	{
		//移動
		this.scrollForce = Stage.Instance.GetSpeed(m_CurrentRank);
	}

	public void NotifyStopScroll()
	{
		// エフェクトを破棄し、停止
		EffectManager.Instance.DestroyRunningEffect();
		this.scrollForce = 0F;
	}

	#region private methods
	void LoadErrorPopup(string title, string text)
	{
		// Pauses everything and shows the "check" system window under the "MainAnchor" object at z
		// -500. Closing it unpauses, plays "se00", loads "Home" and destroys the window; the back
		// event only deactivates the window.
		sysPauseProc.PauseAll(true);
		var go = OP13Util.InstantiateUIObject(Resources.Load("FilesBuiltin/Prefabs/UI/Panel_SystemWindow"));
		if ( go != null )
		{
			go.transform.parent = GameObject.FindGameObjectWithTag("MainAnchor").transform;
			go.transform.localPosition = new Vector3(0.0F, 0.0F, -500.0F);
			go.transform.localScale = Vector3.one;

			var window = appSystemWindow.instance.Activate("check");
			if ( window != null )
			{
				window.valueList.SetField("title", title);
				window.valueList.SetField("text", text);
				
				window.AddEvent(NGUIWindowBase.EVENT_CLOSED,
					(desc) =>
					{
						sysPauseProc.PauseAll(false);
						AudioController.Play("se00");

						ManagerBase.current.LoadLevelAsync("Home");
						appSystemWindow.Destroy();
					}
				);

				window.AddEvent(NGUIWindowBase.EVENT_BACK,
					(desc) =>
					{
						appSystemWindow.instance.Disactivate();
					}
				);
			}
		}

	}
	#endregion private methods
}
