/*
 * Shows the end-of-run result panel and reports the run to the server. On entering the connect
 * state it picks the island or free-run route from the "area" value. Free runs first post a
 * Facebook score and wait for it, then both routes send score, distance, candy, defeated enemies,
 * items and per-form experience, apply the response to appUserParam and move to loading. Loading
 * builds the result prefab and one CharaData row per used form. The main state then plays the
 * fades in turn and ticks each row's experience gauge, while touches either skip to the final
 * values or pop the view and advance the game's result flow.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using AppResult = appNetElm_IslandResult;
using FreeResult = appNetElm_FreeRunResult;

/// <summary>
/// The base view's state machine drives this class: connect, then the two states added in
/// Initialize, then load, open, main and close. The overrides below each run in one of those
/// states.
/// </summary>
public class appGameResultView : appViewBase {

	// 略称
	public static readonly string[] TRANDFORM_ICON_NAME = new string[]{
		"result_icon_000",	//  NORMAL,
		"result_icon_001",	//  FIGHTER_JET,
		"result_icon_002",	//  FIGHTER_HEAVY,
		"result_icon_005",	//  FIGHTER_SPEED,
		"result_icon_003",	//  SUBMARINE,
		"result_icon_004",	//  ROCKET_SANTA,
		"result_icon_006"	//  MONSTER,
	};

	/// <summary>
	/// Result panel created in StateLoad_End. This view owns it and destroys it in Release.
	/// </summary>
	private GameObject m_ObjPanel					= null;	// パネル表示用.

	/// <summary>
	/// Set in StateConnect_Begin from the "area" field; State_APIResultBegin reads it to pick the
	/// island or free-run request.
	/// </summary>
	private bool m_IsFreeRun;
	/// <summary>
	/// Fade tweens found on the panel in Panel_Initialize. Any that stay null, because the object
	/// or component is missing, make the matching phase in StateMain_Main pass straight through.
	/// </summary>
	private TweenAlpha m_TweenCandy;
	private TweenAlpha m_TweenBonus;
	private TweenAlpha m_TweenEnemy;
	private TweenAlpha m_TweenDistance;

	/// <summary>
	/// Starts at START, the enum's first value. It is changed only by StateMain_Main and the touch
	/// handlers.
	/// </summary>
	private Phase m_Phase;
	/// <summary>
	/// One row per used form, filled in Panel_Initialize in the order GetUsedTransformList returns.
	/// </summary>
	private List<CharaData> m_CharaDataList = new List<CharaData>();

	/// <summary>
	/// Set true by the finish callbacks added to the fade tweens; StateMain_Main waits on it before
	/// starting the next fade.
	/// </summary>
	bool m_NextPhase;

	/** コンストラクタ.
	 * @param	id	ステートマシンのユーザーIDとして使われる.
	 */
	public appGameResultView(string id) : base(id) {
	}

	/** 初期化.
	 */
	public override void Initialize(sysViewController controller) {
		// Both states are added before base.Initialize. sendScoreForFb runs only on free runs and
		// ends by requesting APIResult.
		state.AddState("APIResult", State_APIResultBegin, null, null);
		state.AddState("sendScoreForFb", State_SendScoreForFbBegin, State_SendScoreForFbMain, null);

		base.Initialize(controller);

		// An area string containing "free" counts as a free run, here and in StateConnect_Begin
		// and Panel_Initialize. RollbackMission runs only when it does not.
		string areaStage = Common.Instance.valueList.GetFieldString("area");
		if ( !areaStage.Contains("free") )
		{
			appUserParam.current.RollbackMission();
		}

		GameManager.Instance.DeleteBoostItemValueList();

		// タッチイベント初期化.
		touchEvent.Initialize((int)TouchEvent.MAX);
		// The panel button gets the message "SKIP" in Panel_Initialize and "NEXT" after
		// ChangeNextButton; these handlers are registered for the NEXT and SKIP events.
		touchEvent.SetProcess(0, TouchEvent.NEXT, OnTouchNext);
		touchEvent.SetProcess(0, TouchEvent.SKIP, OnTouchSkip);
	}

	/** 破棄.
	 */
	public override void Release() {
		// Nulling the field after Destroy means a second Release does not touch the destroyed
		// panel.
		if (m_ObjPanel != null) {
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		base.Release();
	}

	/** 更新.
	 */
	public override void Update() {
		base.Update();
	}
	/** 背景の更新.
	 */
	public override void UpdateBackground() {
		base.UpdateBackground();
	}

	#region TouchEvent.
	/**タッチ：次へ */
	private bool OnTouchNext(sysEventController.Message msg) {
		// Skip runs first so every fade and row holds its final value before the view is popped
		// and the game moves to its next result step.
		AudioController.Play(GameDefines.SE_OK);
		Skip();
		viewController.Pop();
		GameManager.Instance.NextResultState();
		return false;
	}
	/**タッチ：スキップ */
	private bool OnTouchSkip(sysEventController.Message msg) {
		// Skip leaves m_Phase at END. Setting WAIT afterwards puts the view in the same idle state
		// it reaches when the experience animation ends on its own.
		AudioController.Play(GameDefines.SE_OK);
		Skip();
		ChangeNextButton();
		m_Phase = Phase.WAIT;
		return false;
	}
	#endregion


	/** ステートが変更された.
	 * @param	state	ステートマシン.
	 */
	protected override void StateChange(sysStateMachine state) {
	}

	// 通信.
	protected override void StateConnect_Begin(sysStateMachine state) {
		// Chooses the route once per connection: island results go straight to APIResult, while
		// free runs post the Facebook score first.
		string areaStage = Common.Instance.valueList.GetFieldString("area");
		m_IsFreeRun = false;
		if (areaStage.Contains("free"))
		{
			m_IsFreeRun = true;
		}

		if(m_IsFreeRun == false)
		{
			state.RequestState("APIResult");
		}
		else
		{
			state.RequestState("sendScoreForFb");
		}
	}
	protected override void StateConnect_Main(sysStateMachine state) {
	}
	protected override void StateConnect_End(sysStateMachine state) {
	}

	/** アイランド500通信のステート処理 */
	protected void State_APIResultBegin(sysStateMachine state)
	{
		// m_IsFreeRun is already set by StateConnect_Begin before either route reaches this state.
		if(m_IsFreeRun == false)
		{
			StateAPIIslandResult_Begin(state);
		}
		else
		{
			StateAPIFreeRunResult_Begin(state);
		}
	}
	/// <summary>
	/// Builds and sends the island result. On success it copies the response into appUserParam and
	/// requests "load"; on error it loads the Title scene.
	/// </summary>
	protected void StateAPIIslandResult_Begin(sysStateMachine state) {
		// request data.
		AppResult.Request data = new AppResult.Request();
		if (GameManager.Instance.isGameClear) {
			data.clear_flag = 1;
		}
		else {
			data.clear_flag = 0;
		}
		data.area_id = Common.Instance.valueList.GetFieldString("area");
		data.stage_id = Common.Instance.valueList.GetFieldString("stage");

		data.score = GameManager.Instance.GetScore();
		data.mileage = (int)GameManager.Instance.GetFinalDistance();
		data.candy = GameItem.Instance.GetCandy();
		data.enemy = GameManager.Instance.DefeatEnemyCount;

		// Candy-type common items go in first, keyed by item ID with their collected count.
		data.item_list = new Dictionary<string, appNetworkElement.DataItemCount>();
		for(int i=0, imax=appItemParam.GetItemCmnNum(); i<imax; ++i){
			appItemParam.ItemData item = appItemParam.GetItemCmnData(i);
			if(item != null){
				if(item.isAppleCandy || item.isCottonCandy){
					// 共通アイテム[キャラアップアイテム]
					appNetworkElement.DataItemCount itemNumData = new appNetworkElement.DataItemCount();
					itemNumData.num = GameItem.Instance.GetItemCount(item.GetId());
					data.item_list.Add(item.GetId(), itemNumData);
				}
			}
		}
		// CmnHitItem拾得アイテム所得
		appItemParam.ItemData[] items = GameItem.Instance.GetMatItems();
		// Picked-up materials are merged in. An ID already present gets its count added to the
		// existing entry; otherwise a new entry is made, so Add never meets a duplicate key here.
		if (items != null && 0 < items.Length) {
			for (int i = 0; i < items.Length; ++i) {
				int itemNum = GameItem.Instance.GetItemCount(items[i].GetId());
				if (data.item_list.ContainsKey(items[i].GetId())) {
					data.item_list[items[i].GetId()].num += itemNum;
				}
				else {
					// アイテム所得
					appNetworkElement.DataItemCount DataNum = new appNetworkElement.DataItemCount();
					DataNum.num = itemNum;
					data.item_list.Add(items[i].GetId(), DataNum);
				}
			}
		}
		data.chara_list = new Dictionary<string, appNetworkElement.DataCharaExp>();
		// One gain value is reported for every form. Panel_Initialize reads it again and then
		// removes it, so this request must be built before the panel.
		int gainExp = Common.Instance.valueList.GetFieldInt("gainExp");

		// Forms with no level table key are left out of chara_list.
		var charas = GetUsedTransformList();
		for (int i = 0; i < charas.Count; i++)
		{
			// 変形先ごとのレベルテーブルキー取得.
			string key = appLevelTable.LevelTableKey((int)charas[i]);
			if ( !String.IsNullOrEmpty(key) )
			{
				appNetworkElement.DataCharaExp chara_data = new appNetworkElement.DataCharaExp();
				chara_data.exp = gainExp;
				// 該当フォーム距離の取得.
				float mileage = Common.Instance.valueList.GetFieldFloat("dist" + key);
				chara_data.mileage = (int)mileage;
				Common.Instance.valueList.RemoveField("dist" + key);
				// データに追加.
				data.chara_list.Add(key, chara_data);
			}
		}

		AppResult api = new AppResult(data);
		// Any failure abandons the result flow and goes back to the Title scene.
		api.OnError = delegate(appNetworkElement elm) {
			ManagerBase.current.LoadLevelAsync("Title");
		};
		api.OnSuccess = delegate(appNetworkElement elm) {
			// A null response still moves on to "load" and leaves the user data unchanged.
			AppResult.Response response = api.GetResponse<AppResult.Response>();
			if (response != null){
				appUserParam.current.UpdateCandy(response.candy);
				appUserParam.current.UpdateStaminaInfo(response.stamina_info);
				appUserParam.current.UpdateStaminaStatus(response.stamina_status);
				appUserParam.current.UpdateStageRecord(response.island_record_list);
				appUserParam.current.UpdateCharaList(response.chara_list);
				appUserParam.current.UpdateItemList(response.item_list);
				appUserParam.current.UpdateMissionList(response.mission_list);
				appUserParam.current.UpdateEquipmentList(response.equipment_list);
				// Mission rewards arrive as item ID to count. Each becomes a present with message
				// ID "Quest", and all are passed in one array.
				if (response.mission_item_list != null) {
					List<appNetworkElement.DataPresent> presentMissionData = new List<appNetworkElement.DataPresent>();
					foreach (string key in response.mission_item_list.Keys) {
						appNetworkElement.DataPresent missionData = new appNetworkElement.DataPresent();
						missionData.item_id = key;
						missionData.num = response.mission_item_list[key].num;
						missionData.message_id = "Quest";
						presentMissionData.Add(missionData);
					}
					appUserParam.current.UpdatePresentList(presentMissionData.ToArray());
				}
				// The same recipe list feeds both the recipe list and the gained-recipe list.
				appUserParam.current.UpdateRecipeList(response.recipes_list);
				appUserParam.current.UpdateGainRecipeList(response.recipes_list);
			}
			// The panel is only loaded after this request; until then the view stays in this
			// state.
			state.RequestState("load");
		};
		appNetwork.instance.RequestAdd(api);
	}
	/** フリーラン500通信のステート処理 */
	protected void StateAPIFreeRunResult_Begin(sysStateMachine state) {
		// request data.
		FreeResult.Request data = new FreeResult.Request();
		// Same shape as the island request minus clear flag, area and stage, plus friend_list.
		data.score = GameManager.Instance.GetScore();
		data.mileage = (int)GameManager.Instance.GetFinalDistance();
		data.candy = GameItem.Instance.GetCandy();
		data.enemy = GameManager.Instance.DefeatEnemyCount;

		data.item_list = new Dictionary<string, appNetworkElement.DataItemCount>();
		for(int i=0, imax=appItemParam.GetItemCmnNum(); i<imax; ++i){
			appItemParam.ItemData item = appItemParam.GetItemCmnData(i);
			if(item != null){
				if(item.isAppleCandy || item.isCottonCandy){
					// 共通アイテム[キャラアップアイテム]
					appNetworkElement.DataItemCount itemNumData = new appNetworkElement.DataItemCount();
					itemNumData.num = GameItem.Instance.GetItemCount(item.GetId());
					data.item_list.Add(item.GetId(), itemNumData);
				}
			}
		}
		// CmnHitItem拾得アイテム所得
		appItemParam.ItemData[] items = GameItem.Instance.GetMatItems();
		if (items != null && 0 < items.Length) {
			for (int i = 0; i < items.Length; ++i) {
				int itemNum = GameItem.Instance.GetItemCount(items[i].GetId());
				if (data.item_list.ContainsKey(items[i].GetId())) {
					data.item_list[items[i].GetId()].num += itemNum;
				}
				else {
					// アイテム所得
					appNetworkElement.DataItemCount DataNum = new appNetworkElement.DataItemCount();
					DataNum.num = itemNum;
					data.item_list.Add(items[i].GetId(), DataNum);
				}
			}
		}
		// IDs of Facebook friends passed during the run. State_SendScoreForFbMain clears them on a
		// permission error before this request is built.
		data.friend_list = GameManager.Instance.GetOvertakingFbUserIds();
		data.chara_list = new Dictionary<string, appNetworkElement.DataCharaExp>();
		int gainExp = Common.Instance.valueList.GetFieldInt("gainExp");

		List<Player.TransformType> charas = GetUsedTransformList();
		for (int i = 0; i < charas.Count; i++)
		{
			// 変形先ごとのレベルテーブルキー取得.
			string key = appLevelTable.LevelTableKey((int)charas[i]);
			if ( !String.IsNullOrEmpty(key) )
			{
				appNetworkElement.DataCharaExp chara_data = new appNetworkElement.DataCharaExp();
				chara_data.exp = gainExp;
				// 該当フォーム距離の取得.
				float mileage = Common.Instance.valueList.GetFieldFloat("dist" + key);
				chara_data.mileage = (int)mileage;
				Common.Instance.valueList.RemoveField("dist" + key);

				// データに追加.
				data.chara_list.Add(key, chara_data);
			}
		}

		FreeResult api = new FreeResult(data);
		api.OnError = delegate(appNetworkElement elm) {
			ManagerBase.current.LoadLevelAsync("Title");
		};
		api.OnSuccess = delegate(appNetworkElement elm) {
			FreeResult.Response response = api.GetResponse<FreeResult.Response>();
			if (response != null){
				appUserParam.current.UpdateCandy(response.candy);
				appUserParam.current.UpdateStaminaInfo(response.stamina_info);
				appUserParam.current.UpdateStageRecord(response.free_record);
				appUserParam.current.UpdateCharaList(response.chara_list);
				appUserParam.current.UpdateItemList(response.item_list);
				appUserParam.current.UpdateMissionList(response.mission_list);
				appUserParam.current.UpdateEquipmentList(response.equipment_list);
				// Presents are updated only when at least one mission reward came back.
				if (response.mission_item_list != null && 0 < response.mission_item_list.Count) {
					List<appNetworkElement.DataPresent> presentMissionData = new List<appNetworkElement.DataPresent>();
					foreach (string key in response.mission_item_list.Keys) {
						appNetworkElement.DataPresent missionData = new appNetworkElement.DataPresent();
						missionData.item_id = key;
						missionData.num = response.mission_item_list[key].num;
						missionData.message_id = "Quest";
						presentMissionData.Add(missionData);
					}
					appUserParam.current.UpdatePresentList(presentMissionData.ToArray());
				}
				appUserParam.current.UpdateRecipeList(response.recipes_list);
				appUserParam.current.UpdateGainRecipeList(response.recipes_list);
				// The bonus shown on the panel comes from this value; no rank_bonus means none.
				if (response.rank_bonus != null) {
					GameManager.Instance.OvertakingBonus = response.rank_bonus.num;
				}
			}
			state.RequestState("load");
		};
		appNetwork.instance.RequestAdd(api);
	}

	/** FacebookのスコアPost中のステート */
	private void State_SendScoreForFbBegin(sysStateMachine state)
	{
		// Posts only when logged in, Facebook user data is loaded and the stored score is lower.
		// For example, a stored 5000 and a run of 4800 sends nothing.
		int totalScore = GameManager.Instance.GetScore();
		if (FB.IsLoggedIn && sysMonoSingleton<FaceBookData>.instance.GetUserData() != null && sysMonoSingleton<FaceBookData>.instance.GetUserData().Score < totalScore)
		{
			sysMonoSingleton<FaceBookData>.instance.RequestSetScore(totalScore);
		}
	}
	private void State_SendScoreForFbMain(sysStateMachine state)
	{
		// Waits while FaceBookData is busy, then moves to APIResult. A permission error first
		// clears the passed-friend IDs that the free-run request reads.
		if (!sysMonoSingleton<FaceBookData>.instance.IsBusy)
		{
			if (FBUtilitys.HasPermissionError)
			{
				GameManager.Instance.ClearOvertakingFbUserIds();
			}
			state.RequestState("APIResult");
		}
	}

	/** 読み込みを開始する.
	 */
	protected override void StateLoad_Begin(sysStateMachine state) {
		// Queued under the key "GameResult", which StateLoad_End uses to fetch it.
		loader.RequestResource("GameResult", "Prefabs/UI/Game/Panel_Result.prefab", typeof(GameObject));
	}
	/** 画像の表示 */
	protected override void StateLoad_End(sysStateMachine state) {
		// If the request or its asset is missing, no panel is built and the tweens and rows stay
		// empty.
		sysLoader.RequestInfo req = loader.GetRequestInfo("GameResult");
		if (req != null) {
			UnityEngine.Object ui = req.asset;
			if(ui != null){
				// The panel is anchored to the view and its scale reset before Panel_Initialize
				// looks up its children by path.
				m_ObjPanel = OP13Util.InstantiateUIObject(ui);
				if(m_ObjPanel != null){
					this.AddMainAnchor(m_ObjPanel);
					m_ObjPanel.transform.localScale = Vector3.one;
					Panel_Initialize();
				}
				// The request info is released only after a non-null asset was used.
				loader.RemoveRequestInfo(req);
			}
		}
	}

	// パネル初期設定.
	private void Panel_Initialize() {
		// ボタンメッセージ設定.
		this.SetViewButtonMessage(m_ObjPanel, "SKIP", "Anchor_Center/ResultWindow/ButtonOK");

		// 敵撃破数取得..
		int enemyNum = GameManager.Instance.DefeatEnemyCount;
		// キャンディ取得.
		int candyNum = GameItem.Instance.GetCandy();
		// 距離取得.(自由走行時と通常時での取得の違い内包)
		int mileage = (int)GameManager.Instance.GetDistance();
		// On free-run stages the shown distance is the final distance, the same value sent as
		// mileage; other stages show the plain distance.
		if ( Stage.Instance.GetGoalCondition().IsFreeRun ) {
			mileage = (int)GameManager.Instance.GetFinalDistance();
		}
		// EXP取得.
		int gainExp = Common.Instance.valueList.GetFieldInt("gainExp");
		// 順位ボーナス取得.
		int gainBonus = GameManager.Instance.OvertakingBonus;


		// かんばん設定.
		string label1 = this.GetUIMessageFromMessageParam(
							"Panel_Game", "Result", "window"
							);
		// Labels are found by these paths inside the result prefab, so the paths must follow its
		// hierarchy.
		string label1Path = "Anchor_Center/ResultWindow/Title/Label";
		this.FindAndSetMessageToLabel(m_ObjPanel, label1Path, label1);
		// ボタンラベル設定.
		string label2 = this.GetUIMessageFromMessageParam(
							"Panel_Game", "ResultGainItem", "skip"
							);
		string label2Path = "Anchor_Center/ResultWindow/ButtonOK/BG/Label";
		this.FindAndSetMessageToLabel(m_ObjPanel, label2Path, label2);

		// アイテム設定.
		string label3 = this.GetUIMessageFromMessageParam(
							"Common", "Label", "item"
							);
		string label3Path = "Anchor_Center/ResultWindow/ResultItem/Text";
		this.FindAndSetMessageToLabel(m_ObjPanel, label3Path, label3);
		string label4 = candyNum.ToString();
		string label4Path = "Anchor_Center/ResultWindow/ResultItem/Icon/num";
		this.FindAndSetMessageToLabel(m_ObjPanel, label4Path, label4);
		// The candy and enemy fades sit on their icon objects, but the distance fade sits on its
		// number label.
		GameObject objCandy = this.FindObject(m_ObjPanel, "Anchor_Center/ResultWindow/ResultItem/Icon");
		if ( objCandy != null ) {
			m_TweenCandy = objCandy.GetComponent<TweenAlpha>();
		}

		// 敵撃破数設定.
		string label5 = this.GetUIMessageFromMessageParam(
							"Common", "Label", "enemy"
							);
		string label5Path = "Anchor_Center/ResultWindow/ResultEnemy/Text";
		this.FindAndSetMessageToLabel(m_ObjPanel, label5Path, label5);
		string label6 = enemyNum.ToString();
		string label6Path = "Anchor_Center/ResultWindow/ResultEnemy/Icon/num";
		this.FindAndSetMessageToLabel(m_ObjPanel, label6Path, label6);
		GameObject objEnemy = this.FindObject(m_ObjPanel, "Anchor_Center/ResultWindow/ResultEnemy/Icon");
		if ( objEnemy != null ) {
			m_TweenEnemy = objEnemy.GetComponent<TweenAlpha>();
		}

		// 距離設定.
		string label7 = this.GetUIMessageFromMessageParam(
							"Common", "Label", "length"
							);
		string label7Path = "Anchor_Center/ResultWindow/ResultDistance/Text";
		this.FindAndSetMessageToLabel(m_ObjPanel, label7Path, label7);
		// "#,0" adds group separators and no decimals, so 12345 becomes "12,345m".
		string label8 = mileage.ToString("#,0") + "m";
		string label8Path = "Anchor_Center/ResultWindow/ResultDistance/num";
		this.FindAndSetMessageToLabel(m_ObjPanel, label8Path, label8);
		GameObject objDistance = this.FindObject(m_ObjPanel, "Anchor_Center/ResultWindow/ResultDistance/num");
		if ( objDistance != null ) {
			m_TweenDistance = objDistance.GetComponent<TweenAlpha>();
		}

		// The grid's first child is the row template. It is used as the first row and cloned for
		// the rest, so with no child no rows are built and the experience phase ends at once.
		GameObject objCharaList = this.FindObject(m_ObjPanel, "Anchor_Center/ResultWindow/CharaList");
		if ( objCharaList != null ) {
			UIGrid uiGrid = objCharaList.GetComponent<UIGrid>();
			if ( uiGrid != null && uiGrid.transform.childCount > 0 ){
				GameObject objChara = objCharaList.transform.GetChild(0).gameObject;
				List<Player.TransformType> usedTransformList = GetUsedTransformList();
				for (int i = 0; i < usedTransformList.Count; i++){
					GameObject objInst = objChara;
					if (i > 0){
						objInst = OP13Util.InstantiateUIObject(objChara);
						// Clones are parented to the grid and have position and scale reset, and
						// Reposition then lays every row out.
						objInst.transform.parent = objCharaList.transform;
					}
					objInst.transform.localPosition = Vector3.zero;
					objInst.transform.localScale    = Vector3.one;
					// Each row works out its start and end experience from the gainExp read above,
					// which is removed at the end of this method.
					m_CharaDataList.Add(new CharaData(objInst, usedTransformList[i], gainExp));
				}
				uiGrid.Reposition();
			}
		}


		// ランクアップボーナス設定.
		bool b_IsFreeRun = false;
		// The bonus row shows only for free-run areas with a positive bonus. Otherwise it is
		// hidden and m_TweenBonus stays null, so the bonus phase is passed over.
		string areaStage = Common.Instance.valueList.GetFieldString("area");
		if ( areaStage.Contains("free") )
		{
			b_IsFreeRun = true;
		}
		GameObject objBonusRoot = this.FindObject(m_ObjPanel, "Anchor_Center/ResultWindow/RankupBonus/bonus");
		if ( objBonusRoot != null ) {
			UILabel labelBonus = objBonusRoot.GetComponent<UILabel>();
			if ( labelBonus != null ) {

				if(b_IsFreeRun)
				{
					if( gainBonus > 0 )
					{
						objBonusRoot.SetActive( true );
						// Padded to four digits, so a bonus of 25 shows as "+0025".
						labelBonus.text = "+"+gainBonus.ToString("0000");
						m_TweenBonus = labelBonus.GetComponent<TweenAlpha>();
					}
					else
					{
						objBonusRoot.SetActive( false );
					}
				}
				else
				{
					objBonusRoot.SetActive( false );
				}
			}
		}

		// EXP数値を使用しない値のため削除.
		Common.Instance.valueList.RemoveField("gainExp");
	}


	/** 開くのを開始する.
	 */
	protected override void StateOpen_Begin(sysStateMachine state) {
	}
	/** 開く */
	protected override void StateOpen_Main(sysStateMachine state) {
		// Opening lasts IN_ANM_TIME of state time; once that is reached the view enters main.
		float ratio = state.time / sysViewBase.IN_ANM_TIME;
		// 一定幅を超えない.
		if(ratio >= 1.0f) {
			ratio = 1.0f;
			state.RequestState("main");
		}
	}
	/** 開き終わった.
	 */
	protected override void StateOpen_End(sysStateMachine state) {
		// The panel is activated at the end of opening if it is not already active.
		m_OpenEnd = true;
		if (m_ObjPanel != null) {
			if(!m_ObjPanel.activeSelf) {
				m_ObjPanel.SetActive(true);
			}
		}
	}

	/** 閉じるのを開始する.
	 */
	protected override void StateClose_Begin(sysStateMachine state) {
	}
	/** 閉じる */
	protected override void StateClose_Main(sysStateMachine state) {
		// Closing lasts OUT_ANM_TIME of state time, then the view goes to idle.
		float ratio = state.time / sysViewBase.OUT_ANM_TIME;
		// 一定幅を超えない.
		if(ratio >= 1.0f) {
			ratio = 1.0f;
			state.RequestState("idle");
		}
	}
	/** 閉じ終わった.
	 */
	protected override void StateClose_End(sysStateMachine state) {
		// The panel is hidden before m_CloseEnd reports closing as done.
		if (m_ObjPanel != null) {
			if (m_ObjPanel.activeSelf) {
				m_ObjPanel.SetActive(false);
			}
		}

		m_CloseEnd = true;
	}

	/** メイン更新を開始.
	 */
	protected override void StateMain_Begin(sysStateMachine state) {
		// Input is enabled only while the main state runs and disabled again in StateMain_End.
		OnInputEnable();
		m_NextPhase = false;
	}
	/** メイン更新 */
	protected override void StateMain_Main(sysStateMachine state) {
		// Each phase starts one fade, registers a callback that sets m_NextPhase, and moves on.
		// The next phase waits for that flag, or goes on at once when its own tween is null. The
		// order is candy, bonus, enemy, distance, then the experience rows.
		switch (m_Phase) {
		case Phase.START:
			// The first fade starts 0.5 seconds after the main state began.
			if (state.time > 0.5f) {
				EventDelegate callback = new EventDelegate(()=>{
					m_NextPhase = true;
				});
				if (m_TweenCandy != null) {
					AudioController.Play("se03");
					m_TweenCandy.AddOnFinished(callback);
					m_TweenCandy.PlayForward();
				}
				m_NextPhase = false;
				m_Phase = Phase.ANIM_CHANDY;
			}
			break;

		case Phase.ANIM_CHANDY:
			// A missing tween counts as already finished.
			if (m_TweenCandy == null) {
				m_NextPhase = true;
			}
			if( m_NextPhase == true) {
				EventDelegate callback = new EventDelegate(()=>{
					m_NextPhase = true;
				});
				if (m_TweenBonus != null) {
					AudioController.Play("se03");
					m_TweenBonus.AddOnFinished(callback);
					m_TweenBonus.PlayForward();
				}
				m_NextPhase = false;
				m_Phase = Phase.ANIM_BONUS;
			}
			break;

		case Phase.ANIM_BONUS:
			if (m_TweenBonus == null) {
				m_NextPhase = true;
			}
			if( m_NextPhase == true) {
				EventDelegate callback = new EventDelegate(()=>{
					m_NextPhase = true;
				});
				if (m_TweenEnemy != null) {
					AudioController.Play("se03");
					m_TweenEnemy.AddOnFinished(callback);
					m_TweenEnemy.PlayForward();
				}
				m_NextPhase = false;
				m_Phase = Phase.ANIM_ENEMY;
			}
			break;

		case Phase.ANIM_ENEMY:
			if (m_TweenEnemy == null) {
				m_NextPhase = true;
			}
			if (m_NextPhase == true) {
				EventDelegate callback = new EventDelegate(()=>{
					m_NextPhase = true;
				});
				if (m_TweenDistance != null) {
					AudioController.Play("se03");
					m_TweenDistance.AddOnFinished(callback);
					m_TweenDistance.PlayForward();
				}
				m_NextPhase = false;
				m_Phase = Phase.ANIM_DISTANCE;
			}
			break;

		case Phase.ANIM_DISTANCE:
			if (m_TweenDistance == null) {
				m_NextPhase = true;
			}
			if (m_NextPhase == true) {
				// Rows fade in and show their starting level and gauge. state.time is reset so
				// ANIM_EXPSTART waits another 0.5 seconds.
				for (int i = 0; i < m_CharaDataList.Count; i++){
					m_CharaDataList[i].InitializeUI();
				}
				state.time = 0;
				m_Phase = Phase.ANIM_EXPSTART;
			}
			break;

		case Phase.ANIM_EXPSTART:
			if (state.time > 0.5f) {
				// se07 plays only if some row has experience to add. It is stopped when all rows
				// finish, on skip, or by ChangeNextButton.
				if (CheckWillUpdateEXP() == true){
					AudioController.Play("se07");
				}
				m_Phase = Phase.ANIM_EXP;
			}
			break;

		case Phase.ANIM_EXP:
			// Every row is ticked each frame, even after some have finished; the phase ends only
			// when all rows report done.
			bool endExpAnim = true;
			for (int i = 0; i < m_CharaDataList.Count; i++){
				if ( m_CharaDataList[i].Update() == false ){
					endExpAnim = false;
				}
			}
			if (endExpAnim == true){
				AudioController.Stop("se07");
				ChangeNextButton();
				m_Phase = Phase.WAIT;
			}
			break;

		// WAIT and END do nothing. From here a touch or the Android back key, checked every frame,
		// moves the view on.
		case Phase.WAIT:
			break;

		case Phase.END:
			break;
		}

		// アンドロイド「戻るキー」用.
		CheckAndroidBackKey();
	}

	/** メイン更新を終了.
	 */
	protected override void StateMain_End(sysStateMachine state) {
		// Input stays off outside the main state.
		OnInputDisable();
	}

	/** プレイ中に使用した変形先リスト取得 */
	public List<Player.TransformType> GetUsedTransformList()
	{
		// 順番を表示順に合わせる
		List<Player.TransformType> list = new List<Player.TransformType>();

		// NORMALはどのプレイでも術式選択によらず必ず切る
		list.Add(Player.TransformType.NORMAL);

		// NORMAL always comes first. The four use-slots are then read in order, with NULL and
		// repeats dropped, and MONSTER is appended if monster points were used. For example, slots
		// [SUBMARINE, NULL, SUBMARINE, NORMAL] give [NORMAL, SUBMARINE]. Both requests and
		// Panel_Initialize call this, so rows match the reported forms as long as the slots do not
		// change in between.
		for(int i = 0; i < 4; i++)
		{
			Player.TransformType trm = appUserParam.current.GetUseTransform(i);
			
			if(trm == Player.TransformType.NULL)
			{
				continue;
			}

			bool isIn = false;
			foreach(var l in list)
			{
				if(l == trm)
				{
					isIn = true;
					break;
				}
			}
			if(isIn == true)
			{
				continue;
			}

			list.Add(trm);
		}

		// モンスターは取得してたらお気持ち程度
		if(GameManager.Instance.isUsedMonsterPoint == true)
		{
			list.Add(Player.TransformType.MONSTER);
		}

		return list;
	}

	/** 演出スキップ */
	private void Skip() {
		// With from and to both 1, PlayForward lands at full alpha whatever the tween's progress.
		if (m_TweenCandy != null) {
			m_TweenCandy.from = 1.0f;
			m_TweenCandy.to = 1.0f;
			m_TweenCandy.PlayForward();
		}
		if (m_TweenBonus != null) {
			m_TweenBonus.from = 1.0f;
			m_TweenBonus.to = 1.0f;
			m_TweenBonus.PlayForward();
		}
		if (m_TweenEnemy != null) {
			m_TweenEnemy.from = 1.0f;
			m_TweenEnemy.to = 1.0f;
			m_TweenEnemy.PlayForward();
		}
		if (m_TweenDistance != null) {
			m_TweenDistance.from = 1.0f;
			m_TweenDistance.to = 1.0f;
			m_TweenDistance.PlayForward();
		}
		// Rows jump to their final level and experience; se07 is stopped and the phase set to END.
		for (int i = 0; i < m_CharaDataList.Count; i++) {
			m_CharaDataList[i].Skip();
		}
		AudioController.Stop("se07");
		m_Phase = Phase.END;
	}

	/** 経験値加算が必要かどうか */
	private bool CheckWillUpdateEXP()
	{
		// True as soon as any row has experience to animate.
		for (int i = 0; i < m_CharaDataList.Count; i++){
			if (m_CharaDataList[i].WillAddEXP()){
				return true;
			}
		}
		return false;
	}

	/** 経験値演出終了時または演出スキップ時に呼ばれるボタン表示切り替え */
	private void ChangeNextButton()
	{
		// Switches the button message to NEXT and its label to the common "next" text, and stops
		// se07 in case it is still playing.
		AudioController.Stop("se07");
		// ボタンメッセージ設定.
		this.SetViewButtonMessage(m_ObjPanel, "NEXT", "Anchor_Center/ResultWindow/ButtonOK");
		// ボタンラベル設定.
		string label = this.GetUIMessageFromMessageParam(
							"Common", "Button", "next"
							);
		string labelPath = "Anchor_Center/ResultWindow/ButtonOK/BG/Label";
		this.FindAndSetMessageToLabel(m_ObjPanel, labelPath, label);
	}

	/** 「戻るキー」対応.
	 */
	void CheckAndroidBackKey() {
		// Escape is ignored while a network request or Facebook call is in progress.
		if(appNetwork.instance != null && appNetwork.instance.IsConnecting){
			return;
		}

		if(sysMonoSingleton<FaceBookData>.instance != null && sysMonoSingleton<FaceBookData>.instance.IsBusy){
			return;
		}

		if( Input.GetKeyDown (KeyCode.Escape) ){
			OnClickAndroidBackKey();
		}
	}
	
	/** アンドロイドの決定ボタン.
	 */
	void OnClickAndroidBackKey() {
		// The back key acts like the Next button.
		OnTouchNext(null);
	}

	#region Liner Method
	void ShowCreatableNews(){
		
	}
	#endregion

	/// <summary>
	/// キャラデータ
	/// </summary>
	private class CharaData
	{
		/// <summary>
		/// Form shown by this row. Its integer value indexes TRANDFORM_ICON_NAME, and its key
		/// formId looks up level data.
		/// </summary>
		private Player.TransformType formType;
		private string				 formId;
		/// <summary>
		/// Tweens under LevelUpEffect, replayed on each level-up.
		/// </summary>
		private List<UITweener>      tweenEffectList = new List<UITweener>();
		private TweenAlpha           tweenRoot;
		private UISprite             spriteIcon;
		private UISprite             spriteGauge;
		private UILabel              labelLevel;
		private UILabel              labelExpNow;
		private UILabel              labelExpMax;

		/// <summary>
		/// levelNow and expNow are the animated values; levelPost and expPost are the totals after
		/// this run. expMin and expMax are the total XP at levelNow and levelNow+1, the band the
		/// gauge fills.
		/// </summary>
		private int                  levelNow;
		private int                  levelPost;
		private long                 expNow;
		private long                 expPost;
		private long                 expMin;
		private long                 expMax;

		/// <summary>
		/// Start values are the saved totals minus this run's gain. For example, Exp 1200 with a
		/// gain of 300 starts at 900, at the level the table gives for 900 total XP. If the key or
		/// saved data is missing, all counters stay 0.
		/// </summary>
		public CharaData(GameObject obj, Player.TransformType type, long gainExp)
		{
			if (obj != null)
			{
				formType = type;
				formId = appLevelTable.LevelTableKey((int)formType);
				if ( !String.IsNullOrEmpty(formId) )
				{
					appUserParam.TransformData data = appUserParam.current.GetTransformData(formId);
					if ( data != null )
					{
						expNow = data.Exp - gainExp;
						expPost = data.Exp;
						// If no level matches, levelNow stays 0.
						appLevelTable.LevelTableData.LevelInfo info = appLevelTable.GetLevelTableData_totalXP(formId, expNow);
						if ( info != null ){
							levelNow = info.Level;
						}
						levelPost = data.Level;
						UpdateExpInfo();
					}
				}

				// A missing child only logs a warning; its field stays null and later updates skip
				// it.
				tweenRoot = obj.GetComponent<TweenAlpha>();
				Transform trIcon = obj.transform.Find("Icon/Icon");
				if (trIcon != null){
					spriteIcon = trIcon.GetComponent<UISprite>();
					if (spriteIcon == null){
						Debug.LogWarning("キャラアイコンスプライトのコンポーネントが見つかりません。");
					}
				} else {
					Debug.LogWarning("キャラアイコンスプライトの取得に失敗しています。");
				}

				Transform trGauge = obj.transform.Find("Gauge/Gauge");
				if (trGauge != null){
					spriteGauge = trGauge.GetComponent<UISprite>();
					if (spriteGauge == null){
						Debug.LogWarning("経験値バースプライトのコンポーネントが見つかりません。");
					}
				} else {
					Debug.LogWarning("経験値バースプライトの取得に失敗しています。");
				}

				Transform trLevel = obj.transform.Find("Level");
				if (trLevel != null){
					labelLevel = trLevel.GetComponent<UILabel>();
					if (labelLevel == null){
						Debug.LogWarning("レベルラベルのコンポーネントが見つかりません。");
					}
				} else {
					Debug.LogWarning("レベルラベルの取得に失敗しています。");
				}

				Transform trExpNow = obj.transform.Find("exp/now");
				if (trExpNow != null){
					labelExpNow = trExpNow.GetComponent<UILabel>();
					if (labelExpNow == null){
						Debug.LogWarning("現在経験値ラベルのコンポーネントが見つかりません。");
					}
				} else {
					Debug.LogWarning("現在経験値ラベルの取得に失敗しています。");
				}

				Transform trExpMax = obj.transform.Find("exp/max");
				if (trExpMax != null){
					labelExpMax = trExpMax.GetComponent<UILabel>();
					if (labelExpMax == null){
						Debug.LogWarning("最大経験値ラベルのコンポーネントが見つかりません。");
					}
				} else {
					Debug.LogWarning("最大経験値ラベルの取得に失敗しています。");
				}

				Transform trEffect = obj.transform.Find("LevelUpEffect");
				if (trEffect != null){
					UITweener[] array = trEffect.GetComponentsInChildren<UITweener>();
					if (array != null){
						tweenEffectList.AddRange(array);
						if (tweenEffectList.Count <= 0){
							Debug.LogWarning("エフェクトのコンポーネントが見つかりません。");
						}
					}
				} else {
					Debug.LogWarning("エフェクトの取得に失敗しています。");
				}
			}
		}

		public string FormId
		{
			get { return formId; }
		}

		public void InitializeUI()
		{
			// Fades the row in, sets the form icon, and draws the starting gauge and labels.
			if (tweenRoot != null){
				tweenRoot.PlayForward();
			}
			if (spriteIcon != null){
				spriteIcon.spriteName = TRANDFORM_ICON_NAME[(int)formType];
			}
			UpdateUI();
		}

		public bool WillAddEXP()
		{
			// True only if experience is left to show and the current band still has room.
			if (expNow < expPost && expNow < expMax){
				return true;
			}
			return false;
		}

		public bool Update()
		{
			// Returns true once finished. Each call adds 5% of the current band, at least 1. A
			// band from 100 to 300 adds 10 per call, so about 20 calls per level; a band of 10
			// gives 0.5, which truncates to 0 and becomes 1.
			if(expNow >= expPost || expNow >= expMax){
				return true;
			}
			long diffExp = (long)((expMax - expMin) * 0.05f);
			if (diffExp <= 0){
				diffExp = 1;
			}
			expNow += diffExp;
			// The final total is never passed.
			if(expNow > expPost){
				expNow = expPost;
			}

			// Reaching the band's top is a level-up: the level rises (never past levelPost), the
			// band moves up and the effect tweens replay. At the highest table level expMax equals
			// expMin, so the next call returns true at once.
			if(expNow >= expMax)
			{
				expNow = expMax;
				AudioController.Play("se05");
				levelNow++;
				if(levelNow > levelPost){
					levelNow = levelPost;
				}
				UpdateExpInfo();
				tweenEffectList.ForEach((tween)=>{
					tween.PlayForward();
				});
			}
			UpdateUI();

			if(expNow >= expPost)
			{
				return true;
			}
			return false;
		}

		private void UpdateExpInfo()
		{
			// The lower edge is the total XP for levelNow. The upper edge is that for levelNow+1,
			// or equals the lower edge when the table has no next level.
			appLevelTable.LevelTableData.LevelInfo info = appLevelTable.GetLevelTableData(formType, levelNow);
			if ( info != null ) {
				expMin    = info.TotalXp;
			}
			info = appLevelTable.GetLevelTableData(formType, levelNow + 1);
			if ( info != null ) {
				expMax    = info.TotalXp;
			} else {
				expMax    = expMin;
			}
		}

		private void UpdateUI()
		{
			// The gauge and labels show progress inside the band. For example, expNow 250 between
			// 100 and 300 shows 150 / 200 and a fill of 0.75.
			long diffExp = expNow - expMin;
			long diffMax = expMax - expMin;
			if (spriteGauge != null){
				spriteGauge.fillAmount = ((float)diffExp) / diffMax;
			}
			if (labelLevel != null){
				labelLevel.text = "Lv." + levelNow;
			}
			if (labelExpNow != null){
				labelExpNow.text = diffExp.ToString();
			}
			if (labelExpMax != null){
				labelExpMax.text = diffMax.ToString();
			}
		}

		public void Skip()
		{
			if (spriteIcon != null){
				spriteIcon.spriteName = TRANDFORM_ICON_NAME[(int)formType];
			}
			if (tweenRoot != null){
				tweenRoot.from = 1.0f;
				tweenRoot.to = 1.0f;
				tweenRoot.PlayForward();
			}
			// Jumps to the final total and level, then rebuilds the band so the gauge shows the
			// end state.
			expNow = expPost;
			if(levelNow != levelPost){
				levelNow = levelPost;
			}
			UpdateExpInfo();
			UpdateUI();
		}

	}
	/// <summary>
	/// Main-state phases in the order StateMain_Main walks them.
	/// </summary>
	private enum Phase
	{
		START,
		ANIM_CHANDY,
		ANIM_BONUS,
		ANIM_ENEMY,
		ANIM_DISTANCE,
		ANIM_EXPSTART,
		ANIM_EXP,
		WAIT,
		END,
		NUM,
	}
	/// <summary>
	/// MAX is the count passed to touchEvent.Initialize.
	/// </summary>
	private enum TouchEvent {
		NEXT,
		SKIP,
		MAX,
	}
}
