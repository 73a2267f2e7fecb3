/*
 * Runs the home scene as a named state machine inherited from ManagerBase: preload, then load
 * (resource downloads), then postload (prefab and parameter coroutines), then the player and
 * stamina-inbox API calls, then start (view setup), then main. Main polls input and refreshes the
 * UI every frame. It leaves for apiStamina when OnApplicationPause has raised m_ReconnectStamina,
 * and returns to main after the server reply. The ShouldStart_DialogTutorial properties answer
 * whether each dialog tutorial should run, from debug overrides and the user's recorded tutorial
 * steps. The UI half caches widgets under m_HomeUIRoot once in InitializeUI, and UpdateUI redraws
 * them from appUserParam.current.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Network;
using Facebook.MiniJSON;

/// <summary>
/// Instance is assigned only in AwakeImpl, after the must-connect check passes, so it holds its
/// previous value (null on first run) until then.
/// </summary>
public class HomeManager : ManagerBase
{
	// チュートリアルチップのプリハブ
	private GameObject m_Panel_Tutorial = null;
	// チュートリアルマネージャのプリハブ
	private GameObject m_TutorialMangerPrefab = null;
	// チュートリアルを行うかどうか
	private bool m_HavetoDoTutorial = false;
	// スタミナ回復の為の通信フラグ
	private bool m_ReconnectStamina = false;
	// Property：スタミナ回復フラグ
	public bool IsReconnectStamina
	{
		get{ return m_ReconnectStamina; }
		set{ m_ReconnectStamina = value; }
	}
	// Property：チュートリアルチップ
	public GameObject TutorialTipsPrefab {
		get {
			return m_Panel_Tutorial;
		}
	}
	// Property：ロードシーン中か
	public bool IsLoading{ get { return (m_State.GetCurrentStateName() == "preload" || m_State.GetCurrentStateName() == "load" || m_State.GetCurrentStateName() == "postload"); } }
	// Property：メイン中か
	public bool IsMain { get { return (m_State.GetCurrentStateName() == "main"); } }
	// Property: チュートリアルを行うかどうか
	public bool IsPlayableTutorial{ get { return m_HavetoDoTutorial; } }

	// インスタンス
	private static HomeManager instance = null;
	// Property: インスタンス
	public static HomeManager Instance {
		// Returns whichever HomeManager last passed AwakeImpl's connection check.
		get { return instance; }
	}

	//ダイアログを使ったチュートリアル1
	public bool ShouldStart_DialogTutorial5 {
		// Check order matters: the per-tutorial debug flag forces true even when notStart_Tutorial
		// is set, then notStart_Tutorial forces false; otherwise the tutorial is due until its
		// step is recorded as done, and invalid user params give false. The properties below
		// follow the same pattern with a different step.
		get {
			if (DebugOption.Instance.DialogTutorial_5) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;

			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_EQUIPMENT);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル2
	public bool ShouldStart_DialogTutorial6 {
		// Same pattern as tutorial 5, keyed on the DIALOG_ITEM_MATERIAL step.
		get {
			if(DebugOption.Instance.DialogTutorial_6) return true;
			if(DebugOption.Instance.notStart_Tutorial) return false;
			
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_ITEM_MATERIAL);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル3
	public bool ShouldStart_DialogTutorial7 {
		// Same pattern, keyed on the DIALOG_SHOP step.
		get {
			if(DebugOption.Instance.DialogTutorial_7) return true;
			if(DebugOption.Instance.notStart_Tutorial) return false;
			
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_SHOP);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル4
	public bool ShouldStart_DialogTutorial8 {
		// Same pattern, keyed on the DIALOG_MISSION step.
		get {
			if(DebugOption.Instance.DialogTutorial_8) return true;
			if(DebugOption.Instance.notStart_Tutorial) return false;
			
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_MISSION);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル5
	public bool ShouldStart_DialogTutorial9 {
		get {
			if (DebugOption.Instance.DialogTutorial_9) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;

			// With valid params, the area/stage check below runs before the done check, so a
			// matching last stage suppresses this tutorial even if DIALOG_TRANSFER was never
			// recorded.
			if (appUserParam.isValid) {
				//クリア済みなら終了
				if (appUserParam.current.IslandLastAreaId == "100000" &&
				    appUserParam.current.IslandLastStageId == "st01") {
					// Only the exact pair area "100000" with stage "st01" returns here; any other
					// stage in that area falls through to the step check.
					return false;
				}
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_TRANSFER);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル Create_1st
	public bool ShouldStart_DialogTutorial23 {
		get {
			// Unlike the other properties, this reads appUserParam.current before the isValid
			// check and before the debug flags, so an empty or non-numeric area id returns false
			// even when DialogTutorial_23 is set.
			string areaId = appUserParam.current.IslandLastAreaId;
			if(string.IsNullOrEmpty(areaId)){
				Debug.LogWarning("エリアIDが設定されていません。");
				return false;
			}

			int areaNumber = 0;
			if(!int.TryParse(areaId, out areaNumber)) {
				Debug.LogWarning("エリアIDが不正です。[" + areaId + "]");
				return false;
			}

			// Area gate: for example "150000" parses to 150000 and returns false here, while
			// "200000" reaches the debug and step checks below.
			if(areaNumber < 200000) return false;			
			if (DebugOption.Instance.DialogTutorial_23) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;

			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_CREATE_RATE);
			}
			return false;
		}
	}
	
	//ダイアログを使ったチュートリアル Create_2nd
	public bool ShouldStart_DialogTutorial24 {
		get {
			// Same area parsing and 200000 gate as tutorial 23, then the usual debug and step
			// checks on DIALOG_EQUIP_BONUS.
			string areaId = appUserParam.current.IslandLastAreaId;
			if(string.IsNullOrEmpty(areaId)){
				Debug.LogWarning("エリアIDが設定されていません。");
				return false;
			}

			int areaNumber = 0;
			if(!int.TryParse(areaId, out areaNumber)) {
				Debug.LogWarning("エリアIDが不正です。[" + areaId + "]");
				return false;
			}

			if(areaNumber < 200000) return false;
			if (DebugOption.Instance.DialogTutorial_24) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;

			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_EQUIP_BONUS);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル ステータス  transfer_2nd1
	public bool ShouldStart_DialogTutorial25 {
		get {
			// Standard pattern on the DIALOG_STATUS step.
			if (DebugOption.Instance.DialogTutorial_25) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;

			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_STATUS);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル フレンド
	public bool ShouldStart_DialogTutorial27 {
		get {
			// Standard pattern on the DIALOG_FRIEND step.
			if (DebugOption.Instance.DialogTutorial_27) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FRIEND);
			}
			return false;
		}
	}

	//ダイアログを使ったチュートリアル ステージ説明 レベルロック開放
	public bool ShouldStart_DialogTutorial28 {
		get {
			// Standard pattern on the DIALOG_STAGE_LEVEL_LOCK step.
			if (DebugOption.Instance.DialogTutorial_28) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_STAGE_LEVEL_LOCK);
			}
			return false;
		}
	}

	#region 「スカバトしよう！」機能向けのチュートリアル

	/// <summary>スカバトしよう！機能のチュートリアル 1. チュートリアルステージ開始後の画面</summary>
	public bool ShouldStart_DialogTutorial29 {
		get {
			// Each property in this region uses the standard pattern, one per recorded step from
			// DIALOG_FIRST_MAIN_MENU through DIALOG_AFTER_RANKING_REWARD.
			if (DebugOption.Instance.DialogTutorial_29) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FIRST_MAIN_MENU);
			}
			return false;
		}
	}

	/// <summary>スカバトしよう！機能のチュートリアル 2. 「ヴィランズゲート」のメイン画面</summary>
	public bool ShouldStart_DialogTutorial30 {
		get {
			if (DebugOption.Instance.DialogTutorial_30) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FIRST_STAGE_SELECT);
			}
			return false;
		}
	}
	
	/// <summary>スカバトしよう！機能のチュートリアル 3. ステージ選択画面を出した後の HOMEメイン画面</summary>
	public bool ShouldStart_DialogTutorial31 {
		get {
			if (DebugOption.Instance.DialogTutorial_31) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FIRST_STAGE_PREP);
			}
			return false;
		}
	}

	/// <summary>スカバトしよう！機能のチュートリアル 4. 昇格ボーダーのページを開く前のチュートリアル</summary>
	public bool ShouldStart_DialogTutorial32 {
		get {
			if (DebugOption.Instance.DialogTutorial_32) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_FIRST_STAR_SHOP);
			}
			return false;
		}
	}

	/// <summary>スカバトしよう！機能のチュートリアル 5. ランキングページを開く前のチュートリアル</summary>
	public bool ShouldStart_DialogTutorial33 {
		get {
			if (DebugOption.Instance.DialogTutorial_33) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_WEEKLY_RANKING);
			}
			return false;
		}
	}

	/// <summary>スカバトしよう！機能のチュートリアル 6. ランキング報酬取得に関するもの</summary>
	public bool ShouldStart_DialogTutorial34 {
		get {
			if (DebugOption.Instance.DialogTutorial_34) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;
			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_AFTER_RANKING_REWARD);
			}
			return false;
		}
	}

	#endregion

	/// <summary>Idle移行直後のお知らせチュートリアル</summary>
	public bool ShouldStart_DialogTutorial35 {
		get {
			// Standard pattern on the DIALOG_INBOX_OPEN step.
			if (DebugOption.Instance.DialogTutorial_35) return true;
			if (DebugOption.Instance.notStart_Tutorial) return false;

			if (appUserParam.isValid) {
				return !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.DIALOG_INBOX_OPEN);
			}
			return false;
		}
	}

	// ----------------------------
	// optimaize function

	// Use this for initialization
	protected override void	AwakeImpl()
	{
		// If the must-connect check fails, the scene goes to Title before instance is set or any
		// state is registered, so this manager never enters preload.
		if(!ManagerBase.IsMustConnected()) {
			Debug.LogWarning("必須通信を行う為、タイトルに戻ります。");
			this.LoadLevelAsync("Title");
			return;
		}

		instance = this;

		// Releases assets that are no longer referenced and forces a garbage collection before
		// this scene queues its own loads.
		Resources.UnloadUnusedAssets();
		GC.Collect();

		// ステートマシン設定
		StateMachineInitialize();
	}
	
	// 初期化：ステートマシン設定
	private void		StateMachineInitialize()
	{
		// Each registration pairs a state name with begin, per-frame and end methods, with null
		// where a phase has none. The begin methods chain the states in order: preload, load,
		// postload, apiPlayerGet, apiInboxGet, start, main.
		m_State.AddState("preload",		new sysStateMachine.StateMethod(StatePreLoad_Begin),	null,				null);
		m_State.AddState("load",		new sysStateMachine.StateMethod(StateLoad_Begin),		new sysStateMachine.StateMethod(StateLoad_Main),		new sysStateMachine.StateMethod(StateLoad_End));
		m_State.AddState("postload",	new sysStateMachine.StateMethod(StatePostLoad_Begin),	null,				null);
		m_State.AddState("apiPlayerGet",	new sysStateMachine.StateMethod(StateAPIPlayerGet_Begin),	null,				null);
		m_State.AddState("apiInboxGet",	new sysStateMachine.StateMethod(StateAPIInboxGet_Begin),	null,				null);
		m_State.AddState("start",		new sysStateMachine.StateMethod(StateStart_Begin),		new sysStateMachine.StateMethod(StateStart),			null);
		m_State.AddState("main",		new sysStateMachine.StateMethod(StateMain_Begin),		new sysStateMachine.StateMethod(StateMain_Main),		new sysStateMachine.StateMethod(StateMain_End));
		m_State.AddState("end",			null,													new sysStateMachine.StateMethod(StateEnd),				null);

		// Reached only from StateMain_Main when m_ReconnectStamina is set; its success callback
		// returns to main.
		m_State.AddState("apiStamina", 	new sysStateMachine.StateMethod(StateAPIStamina_Begin),		null,				null);

		// Starts the chain; no other state is entered directly at startup.
		m_State.Reset("preload");
	}

	private IEnumerator PreparationTutorial()
	{
		// Waits for the resource system lock to clear before issuing builtin loads.
		while(sysResources.IsSystemLock())
		{
			yield return 0;
		}

		{
			// Each prefab is requested and polled until the request is no longer busy, then pulled
			// out by its file name; the two loads run one after the other.
			sysResources.RequestInfo req = appResources.instance.LoadBuiltin("Prefabs/Tutorial/Panel_Tutorial.prefab", typeof(GameObject), null, false);
			while(req.isBusy)
			{
				yield return null;
			}
			GameObject Tuto_panel = req.LoadObject("Panel_Tutorial.prefab", typeof(GameObject)) as GameObject;
			if(Tuto_panel!=null){
				m_Panel_Tutorial = Tuto_panel;
			}
			else{
				while(true) yield return null;
			}
			req.Unload();
		}

		{
			sysResources.RequestInfo req = appResources.instance.LoadBuiltin("Prefabs/Tutorial/TutorialManager.prefab", typeof(GameObject), null, false);
			while(req.isBusy)
			{
				yield return null;
			}
			GameObject TutoManager = req.LoadObject("TutorialManager.prefab", typeof(GameObject)) as GameObject;
			if(TutoManager!=null){
				m_TutorialMangerPrefab = TutoManager;
			}
			else{
				while(true) yield return null;
			}
			req.Unload();
		}
	}

	// ホーム開始時の初期化
	private void		Initialize()
	{
		//チュートリアルを行うか
		m_HavetoDoTutorial = false;

		// Unless notStart_Tutorial is set, only the first unfinished playable tutorial is chosen:
		// USOP before EQUIP. Each writes the gotoView value that the view switch below consumes,
		// and the sholdStart_Tutorial2/3 debug flags force their branch.
		if (!DebugOption.Instance.notStart_Tutorial) {
			if (!appUserParam.current.IsDoneTutorial (appUserParam.TutotialStep.PLAYABLE_USOP) || DebugOption.Instance.sholdStart_Tutorial2) {
				Common.Instance.valueList.SetField ("gotoView", "usopView");
				m_HavetoDoTutorial = true;
			} else if (!appUserParam.current.IsDoneTutorial (appUserParam.TutotialStep.PLAYABLE_EQUIP) || DebugOption.Instance.sholdStart_Tutorial3) {
				Common.Instance.valueList.SetField ("gotoView", "equipView");
				m_HavetoDoTutorial = true;
			}
		}
		
		// The tutorial branch depends on both prefabs that PreparationTutorial loaded during
		// postload.
		if(m_HavetoDoTutorial){
			Initialize_Tutorial();			
		}
		else{
			Initialize_Normal();
		}
		
		// UIの初期化
		InitializeUI();
		
		// ビューの設定
		viewController.Push("homeMain", new appHomeMainView("homeMain"));
		// gotoView is read after homeMain is pushed, so the target view is opened over it. For
		// example "usopView" opens workshopMain. Any value, known or not, is removed afterwards,
		// which makes the redirect one-shot; "homeStageSelect" is not written in this method.
		string goViewName = Common.Instance.valueList.GetFieldString("gotoView");
		if(!string.IsNullOrEmpty(goViewName)){
			if(goViewName == "homeStageSelect"){
				viewController.ClosePush (goViewName, new appHomeStageSelectView ("homeStageSelect"));
			} else if(goViewName == "usopView"){
				viewController.ClosePush("workshopMain", new appWorkshopMainView("workshopMain"));
			} else if (goViewName == "equipView") {
				viewController.ClosePush ("equipView", new appMyRoomDressUpView ("equipView"));
			}
			Common.Instance.valueList.RemoveField("gotoView");
		}
		
		//チュートリアル中はフリゲは表示しない
		if(m_HavetoDoTutorial == false){
			//通常
			//お知らせポップアップ表示
			bool readInformation = Common.Instance.valueList.GetFieldBool("isCheckNews");
			// isCheckNews lives in the shared valueList, so the system notification appears on the
			// first home entry only; later entries call CheckPresent instead.
			if(readInformation == false){
				viewController.Push("systemNotification", new appSystemNotificationView("systemNotification"));
				Common.Instance.valueList.SetField("isCheckNews", true);
			}
			else{
				//アメ、お知らせ確認
				CheckPresent ();
			}
		}
	}
	
	// ホーム開始時の初期化（チュートリアル実行時）
	private void		Initialize_Tutorial()
	{
		// The instance is parented under this manager's transform, and the tips panel prefab is
		// passed to its Initialize.
		GameObject obj = Instantiate(m_TutorialMangerPrefab) as GameObject;
		obj.transform.parent = this.transform;
		TutorialManager tutoManager = obj.GetComponent<TutorialManager>();
		tutoManager.Initialize(m_Panel_Tutorial);
	}
	
	// ホーム開始時の初期化（通常状態）
	private void		Initialize_Normal()
	{
	}
	
	/// <summary>
	/// Unity calls this with false when the app resumes; the flag only takes effect once the state
	/// machine is in main, so a resume during loading waits until then.
	/// </summary>
	protected void	OnApplicationPause(bool pause)
	{
		if(pause){
		}
		else{
			//リジューム
			m_ReconnectStamina = true;
		}
	}
	
	// --------------------------------------------------
	// ロード画面遷移：事前処理
	protected override void	LoadLevelAsyncPreprocess()
	{
	}
	
	// --------------------------------------------------
	// ステートマシン：ロード前の準備
	public void			StatePreLoad_Begin(sysStateMachine state)
	{
		// Preparation is queued, and the completion callback moves to load once the queued tasks
		// finish.
		m_Task.Add(Preparation());
		m_Task.CompleteCallback(delegate(sysTask prop){
			state.RequestState("load");
		});
	}
	
	// --------------------------------------------------
	// ステートマシン：ロード：開始
	public void			StateLoad_Begin(sysStateMachine state)
	{
		// While either playable tutorial (USOP or EQUIP) is unfinished, only the equip and item
		// common lists for the current language, the default sound list and the tutorial prefab
		// list are downloaded; the early return skips the full check. Invalid user params fall
		// through to the full check.
		if(appUserParam.isValid){
			if(!appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_USOP) || !appUserParam.current.IsDoneTutorial(appUserParam.TutotialStep.PLAYABLE_EQUIP)){
				// 最低限必要なリソースの取得のみ行う
				appResources.instance.EnableConfirmDialog();
				appResources.instance.DownloadCommonList(OP13PlayerPrefs.Instance.GetLanguage(), "index_cmn.json", "equip", null);
				appResources.instance.DownloadCommonList(OP13PlayerPrefs.Instance.GetLanguage(), "index_cmn.json", "item", null);
				appResources.instance.DownloadCommonList("index_sound.json", "def", null);
				
				// チュートリアルリソースDL
				appResources.instance.DownloadList("index_prefab.json", "tutorial", null);
				return;
			}
		}
		// 通常リソースチェック
		appResources.instance.EnableConfirmDialog();
		// The confirm dialog is enabled on both paths and disabled again in StateLoad_End.
		appResources.instance.CheckDownloadListAll();
	}
	
	// --------------------------------------------------
	// ステートマシン：ロード：メイン
	public void			StateLoad_Main(sysStateMachine state)
	{
		// Polled every frame; postload is requested only after downloading stops.
		if(appResources.instance.isDownloading){ return; }
		state.RequestState("postload");
	}
	
	// --------------------------------------------------
	// ステートマシン：ロード：終了
	public void			StateLoad_End(sysStateMachine state)
	{
		appResources.instance.DisableConfirmDialog();
	}
	
	// --------------------------------------------------
	// ステートマシン：ロード後の準備
	public void			StatePostLoad_Begin(sysStateMachine state)
	{
		// All three coroutines are queued together; apiPlayerGet is requested only from the
		// completion callback, after they have all finished.
		m_Task.Add(PreparationParam());
		m_Task.Add(PreparationTutorial());
		m_Task.Add(PreparationLevel());
		m_Task.CompleteCallback(delegate(sysTask prop){
			state.RequestState("apiPlayerGet");
		});
	}

	// --------------------------------------------------
	// ステートマシン：ホーム開始
	private void StateAPIPlayerGet_Begin(sysStateMachine state)
	{
		// An error sends the player back to Title. On success, a null response skips the parameter
		// update but still advances to the inbox request.
		appNetElm_PlayerGet api = new appNetElm_PlayerGet();
		api.OnError = delegate(appNetworkElement elm) {
			ManagerBase.current.LoadLevelAsync("Title");
		};
		api.OnSuccess = delegate(appNetworkElement elm) {
			var response = elm.GetResponse<appNetElm_PlayerGet.Response>();
			if(response != null) {
				// ユーザーデータを更新
				appUserParam.current.SetParam(response);
			} 
			state.RequestState("apiInboxGet");
		};
		appNetwork.instance.RequestAdd(api);
	}

	// --------------------------------------------------
	// ステートマシン：ホーム開始
	private void StateAPIInboxGet_Begin(sysStateMachine state)
	{
		// The inbox request runs only when the account is Facebook-linked, FaceBookData is enabled
		// and FB reports a login; otherwise start follows directly.
		if(!appUserParam.current.IsFacebookLinked() ||
		   !sysMonoSingleton<FaceBookData>.instance.IsEnabled || 
		   !FB.IsLoggedIn){
			state.RequestState("start");
			return;
		}
		appNetElm_StaminaInbox api = new appNetElm_StaminaInbox();
		api.OnError = delegate(appNetworkElement elm) {
			// On error the stamina inbox is reset to null and start is still requested, so an
			// inbox failure does not block the home screen.
			appUserParam.current.UpdateStaminaInbox(null);
			state.RequestState("start");
		};
		api.OnSuccess = delegate(appNetworkElement elm) {
			var response = api.GetResponse<appNetElm_StaminaInbox.Response>();
			if(response != null) {
				appUserParam.current.UpdateStaminaInbox(response);
			}
			state.RequestState("start");
		};
		appNetwork.instance.RequestAdd(api);
	}

	// --------------------------------------------------
	// ステートマシン：ホーム開始
	public void StateStart_Begin(sysStateMachine state)
	{
		// Runs once on entering start; it pushes the views that StateStart then waits on.
		Initialize();
	}
	
	public void			StateStart(sysStateMachine state)
	{
		// Stays in start until the current layer exists and reports isOpened, so main begins only
		// after the first view has finished opening.
		var layer = viewController.GetCurrentLayer();
		if(layer != null){
			if(	layer.isOpened == true ){
				state.RequestState("main");
			}
		}
	}
	
	// --------------------------------------------------
	// ステートマシン：ホーム開始
	public void			StateMain_Begin(sysStateMachine state)
	{
		// bgm14 starts only when neither bgm14 nor bgm13 is already playing, so music still
		// running is not restarted; this also runs on each return from apiStamina.
		if(AudioController.IsPlaying("bgm14") == false && AudioController.IsPlaying("bgm13") == false){
			AudioController.PlayMusic("bgm14");
		}
		
		ReleaseNowLoadingRoot();
		// View events resume here and are paused again in StateMain_End whenever main is left,
		// including during the stamina refresh.
		viewController.eventPause = false;
	}
	
	// --------------------------------------------------
	// ステートマシン：メイン画面
	public void			StateMain_Main(sysStateMachine state)
	{
		// The stamina refresh takes priority: the frame's back-key checks and UI update are
		// skipped, and leaving main pauses view events.
		if(m_ReconnectStamina){
			state.RequestState("apiStamina");
			return;
		}
		
		// The on-screen back button state is synced before the Android key is read, and the UI is
		// redrawn after both.
		CheckScreenBackKey();
		
		CheckAndroidBackKey();
		
		UpdateUI();
	}
	
	// --------------------------------------------------
	// ステートマシン：ホーム終了
	public void			StateMain_End(sysStateMachine state)
	{
		viewController.eventPause = true;
	}
	
	// --------------------------------------------------
	// ステートマシン：終了中
	public void			StateEnd(sysStateMachine state)
	{
	}

	// --------------------------------------------------
	// ステートマシン：ホーム開始
	public void StateAPIStamina_Begin(sysStateMachine state)
	{
		// The flag is cleared on both paths, so an error does not re-trigger the request; the
		// error path goes to Title instead of back to main.
		appNetElm_StaminaInfo api = new appNetElm_StaminaInfo();
		api.OnError = delegate(appNetworkElement elm) {
			m_ReconnectStamina = false;
			ManagerBase.current.LoadLevelAsync("Title");
		};
		api.OnSuccess = delegate(appNetworkElement elm) {
			var response = elm.GetResponse<appNetElm_StaminaInfo.Response>();
			if(response != null) {
				// ユーザーデータ更新
				appUserParam.current.UpdateStaminaInfo(response.stamina_info);
			}
			m_ReconnectStamina = false;
			state.RequestState("main");
		};
		appNetwork.instance.RequestAdd(api);
	}

	//---------------------------UI---------------------------------
	[SerializeField]
	private GameObject m_HomeUIRoot;	// ホームUIのルート
	/// <summary>
	/// Toggled through its alpha by VisibleHomeUI and InvisibleHomeUI.
	/// </summary>
	private UIPanel m_PanelHomeUI;	// ホームUIのルートのパネル
	/// <summary>
	/// Holds every UIButton on the ButtonBack object. Only element 0 gets click handlers and
	/// visibility changes, while CheckScreenBackKey enables or disables all of them.
	/// </summary>
	private UIButton[] m_ButtonBack;	// 戻るボタン
	/// <summary>
	/// Found lazily as the first SP item whose boost type is STAMINA, then cached for the popup and
	/// use methods.
	/// </summary>
	private appItemParam.ItemData m_StaminaItem;
	private GameObject m_StaminaUI;	// スタミナUI
	private UIButton m_ButtonAddStamina;	// スタミナ回復ボタン
	private UILabel m_LabelName;	// プレイヤー名
	private UILabel m_LabelLevel;	// プレイヤーレベル
	private UILabel m_LabelCandy;	// アメ
	private UILabel m_LabelStar;	// スター
	private UIButton m_ButtonMission;	// デイリーミッション
	private GameObject m_MissionClearUI;	// デイリーミッションクリアアイコン
	private UIButton m_InboxButton;

	/// <summary>
	/// Captured once in InitializeUI and written back in every UpdateUI call.
	/// </summary>
	private Vector3	m_StaminaUIWorldPos = Vector3.zero;
	/// <summary>
	/// Filled in step with m_StaminaIconDefPosList below, so index i in both lists refers to the
	/// same icon and its starting position.
	/// </summary>
	private List<GameObject> m_StaminaIconList = new List<GameObject>();
	private List<Vector3> m_StaminaIconDefPosList = new List<Vector3>();
	
	// ----------------------------
	// UI処理
	protected void	InitializeUI()
	{
		// If the root is unset, every widget field stays null and the later UI methods skip their
		// work through their null checks.
		var go = m_HomeUIRoot;
		
		if(go != null){
			m_PanelHomeUI = go.GetComponent<UIPanel>();

			// 戻るボタン取得
			GameObject Button_Back = go.FindChild("ButtonBack");
			if(Button_Back != null){
				// Element 0 gets the initial pop handler; SetHomeUIButtons later clears it and
				// rewires it for the current layer.
				m_ButtonBack = Button_Back.GetComponents<UIButton>();
				if(m_ButtonBack[0] != null){
					EventDelegate ed = new EventDelegate(() => {
						AudioController.Play(GameDefines.SE_CANCEL);
						viewController.Pop();
					});
					m_ButtonBack[0].onClick.Add(ed);
				}
			}

			// スタミナ表示設定
			m_StaminaUI = go.FindChild("StaminaWindow");
			if(m_StaminaUI != null){
				m_StaminaUIWorldPos = m_StaminaUI.transform.position;

				Transform iconRoot = m_StaminaUI.transform.Find("Contents");
				if(iconRoot != null){
					// Icons are looked up by the names "1" through childCount rather than by
					// sibling index. For example, children "1", "2", "3" fill the list in that
					// order, and a missing name is skipped, which leaves the list shorter.
					for(int i = 1; i <= iconRoot.childCount; i++){
						Transform obj = iconRoot.Find(i.ToString());
						if(obj != null){
							m_StaminaIconList.Add(obj.gameObject);
							Vector3 pos = obj.position;
							m_StaminaIconDefPosList.Add(new Vector3(pos.x, pos.y, pos.z));
						}
					}
				}
			}
			else{
				Debug.LogWarning("スタミナUIの取得に失敗しました。");
			}
			
			// スタミナ回復ボタン取得
			GameObject Button_Add = go.FindChild("Button_Add");
			if(Button_Add != null){
				m_ButtonAddStamina = Button_Add.GetComponent<UIButton>();
				if(m_ButtonAddStamina != null){
					EventDelegate ed = new EventDelegate(StaminaAddButton);
					m_ButtonAddStamina.onClick.Add(ed);
				}
			}
			else{
				Debug.LogWarning("スタミナ回復ボタンの取得に失敗しました。");
			}

			// 通知ボタン取得
			GameObject Button_inbox = go.FindChild("Button_inbox");
			if(Button_inbox != null){
				m_InboxButton = Button_inbox.GetComponent<UIButton>();
				if(m_InboxButton != null){
					EventDelegate ed = new EventDelegate(() => {
						if(viewController.GetCurrentLayer() != null && viewController.GetCurrentLayer().isOpened == false){ return; }
						AudioController.Play("se00");
						viewController.Push("receiveStamina", new appFBReceiveStaminaView("receiveStamina"));
					});
					m_InboxButton.onClick.Add(ed);
					
					// The NEW mark starts from the stored inbox state, and InBoxButtonNew hides it
					// when FB is not logged in.
					bool hasNew = appUserParam.current.IsStaminaInbox();
					InBoxButtonNew(hasNew);
				}
			}
			else{
				Debug.LogWarning("受け取りボタンの取得に失敗しました。");
			}

			// プレイヤー名ラベル取得
			GameObject IDname = go.FindChild("IDname");
			if(IDname != null){
				m_LabelName = IDname.GetComponent<UILabel>();
			}
			else{
				Debug.LogWarning("名前の取得に失敗しました。");
			}
			
			// プレイヤーレベルラベル取得
			GameObject Level = go.FindChild("Ch_Lv");
			if(Level != null){
				// The level label sits on a child of Ch_Lv, so it is searched for in the children.
				m_LabelLevel = Level.GetComponentInChildren<UILabel>();
			}
			else{
				Debug.LogWarning("レベルの取得に失敗しました。");
			}
			
			// アメ数ラベル取得
			GameObject Candy = go.FindChild("AppleCandyNumber");
			if(Candy != null){
				m_LabelCandy = Candy.GetComponent<UILabel>();
			}
			else{
				Debug.LogWarning("アメ数の取得に失敗しました。");
			}
			
			// ★数ラベル取得
			GameObject Star = go.FindChild("StarNumber");
			if(Star != null){
				m_LabelStar = Star.GetComponent<UILabel>();
			}
			else{
				Debug.LogWarning("★数の取得に失敗しました。");
			}
			
			// デイリーミッションボタン取得
			GameObject Button_dailymisson = go.FindChild("Button_dailymisson");
			if(Button_dailymisson != null){
				m_ButtonMission = Button_dailymisson.GetComponent<UIButton>();
				if(m_ButtonMission != null){
					EventDelegate ed = new EventDelegate(() => {
						if(viewController.GetCurrentLayer() != null && viewController.GetCurrentLayer().isOpened == false){ return; }
						AudioController.Play("se00");
						viewController.Push("mission", new appMissionMainView("mission"));
					});
					m_ButtonMission.onClick.Add(ed);
				}
			}
			else{
				Debug.LogWarning("デイリーミッションボタンの取得に失敗しました。");
			}
			
			// デイリーミッションクリアアイコン取得
			m_MissionClearUI = go.FindChild("clear_icon");
			if(m_MissionClearUI == null){
				Debug.LogWarning("デイリーミッションクリアアイコンの取得に失敗しました。");
			}
		}
		
		// Runs even when the root is null, so the player data is drawn once before main starts.
		UpdateUI();
	}
	
	// スタミナ回復ボタンが押された時の処理
	public void		StaminaAddButton()
	{
		// Clicks are ignored while the top layer exists but has not finished opening; the inbox
		// and mission buttons use the same guard.
		if(viewController.GetCurrentLayer() != null && viewController.GetCurrentLayer().isOpened == false){ return; }
		AudioController.Play("se00");
		
		viewController.Push("addStamina", new appAddStaminaMenuView("addStamina"));
	}
	
	/// <summary>
	/// Builds the use-item confirmation: button captions fall back to the literals when the Common
	/// message array is missing, the info00 template has "&lt;name&gt;" replaced first, and
	/// string.Format fills placeholder {0} with the owned count. For example, a template
	/// "&lt;name&gt; x{0}" with 3 owned gives the item name followed by " x3". Choosing yes calls
	/// StaminaItemUse.
	/// </summary>
	protected void	StaminaItemUsePopup()
	{
		// テーブルからアイテムを取得
		if(m_StaminaItem == null){
			// スタミナアイテムを取得する
			int max = appItemParam.GetItemSpNum();
			for(int i = 0; i < max; i++){
				appItemParam.ItemData item = appItemParam.GetItemSpData(i);
				if(item != null){
					if(item.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA){
						m_StaminaItem = item;
						break;
					}
				}
			}
		}
		
		string btnYes = "はい";
		string btnNo = "いいえ";
		appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");
		if(msgArray != null){
			btnYes = msgArray.GetString("Button", "yes");
			btnNo = msgArray.GetString("Button", "no");
		}
		
		// 所持数
		int haveCount = 0;
		if(m_StaminaItem != null){
			appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, m_StaminaItem.GetId());
			if(item != null){
				haveCount = (int)item.Num;
			}
		}

		// 仮テキスト
		string msg = "アイテムを使用し回復しますか？\nあと0個持っています";

		//　メッセージ
		appMessageParam.MessageArray labelArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Home");
		msg = labelArray.GetString("Label", "info00");

		// 名前
		if(m_StaminaItem != null){
			msg = msg.Replace("<name>", m_StaminaItem.GetName());
		}
		msg = string.Format(msg, haveCount);
		
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			msg,
			btnYes, StaminaItemUse,
			btnNo, null
			);
		viewController.Push("addStamina", new appCommonPopupView("addStamina", param));
	}
	
	/// <summary>
	/// Any entry returned by GetItem leads to the use view; no stamina item type, or no entry for
	/// it, leads to the purchase popup instead.
	/// </summary>
	protected void	StaminaItemUse()
	{
		// テーブルからアイテムを取得
		if(m_StaminaItem == null){
			// スタミナアイテムを取得する
			int max = appItemParam.GetItemSpNum();
			for(int i = 0; i < max; i++){
				appItemParam.ItemData item = appItemParam.GetItemSpData(i);
				if(item != null){
					if(item.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA){
						m_StaminaItem = item;
						break;
					}
				}
			}
		}
		
		// 所持しているか
		bool isPush = false;
		if(m_StaminaItem != null){
			appUserParam.HaveItem item = appUserParam.current.GetItem(appUserParam.UserData.ItemCategory.SP, m_StaminaItem.GetId());
			if(item != null){
				viewController.Push("itemUseStamina", new appItemUseStaminaView("itemUseStamina"));
				isPush = true;
			}
		}
		if(!isPush){
			StaminaItemPurchasePopup();
		}
	}
	
	/// <summary>
	/// Same lazy lookup and caption handling as the use popup, with the info01 template; choosing
	/// yes opens the shop view for this item's id.
	/// </summary>
	protected void	StaminaItemPurchasePopup()
	{
		// テーブルからアイテムを取得
		if(m_StaminaItem == null){
			// スタミナアイテムを取得する
			int max = appItemParam.GetItemSpNum();
			for(int i = 0; i < max; i++){
				appItemParam.ItemData item = appItemParam.GetItemSpData(i);
				if(item != null){
					if(item.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA){
						m_StaminaItem = item;
						break;
					}
				}
			}
		}
		
		// 仮テキスト
		string msg = "アイテムを購入しますか？";
		
		//　メッセージ
		appMessageParam.MessageArray labelArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_Home");
		msg = labelArray.GetString("Label", "info01");
		
		// 名前
		if(m_StaminaItem != null){
			msg = msg.Replace("<name>", m_StaminaItem.GetName());
		}
		
		string btnYes = "はい";
		string btnNo = "いいえ";
		appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");
		if(msgArray != null){
			btnYes = msgArray.GetString("Button", "yes");
			btnNo = msgArray.GetString("Button", "no");
		}
		
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			msg,
			btnYes, () => { // Callback
				viewController.Push("shopMain", new appShopMainView("shopMain", m_StaminaItem.GetId(), true));
			},
			btnNo, null
			);
		viewController.Push("purchaseStamina", new appCommonPopupView("purchaseStamina", param));
	}

	// ホームUIを表示する
	public void				VisibleHomeUI()
	{
		// Only the panel alpha changes, so the widgets stay active and UpdateUI keeps refreshing
		// them while hidden.
		if(m_PanelHomeUI != null){
			m_PanelHomeUI.alpha = 1.0f;
		}
	}

	// ホームUIを非表示にする
	public void				InvisibleHomeUI()
	{
		if(m_PanelHomeUI != null){
			m_PanelHomeUI.alpha = 0.0f;
		}
	}

	// ホームUIボタンの表示状態を返す
	public bool				IsVisibleButtonBack()
	{
		// Reports the active state of element 0 only; false when no back buttons were found.
		if(m_ButtonBack != null){
			return m_ButtonBack[0].gameObject.activeSelf;
		}
		return false;
	}

	// ホームUIボタンを表示する
	public void				VisibleButtonBack()
	{
		if(m_ButtonBack != null){
			m_ButtonBack[0].gameObject.SetActive(true);
		}
	}

	// ホームUIボタンを非表示にする
	public void				InvisibleButtonBack()
	{
		if(m_ButtonBack != null){
			m_ButtonBack[0].gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Called with the desired state of each home button. The back button is relabelled and rewired
	/// for the current layer: on homeMain it reads "Title" and loads the Title scene, and elsewhere
	/// it reads "Back" and pops the view. onClick is cleared first so repeated calls do not stack
	/// handlers.
	/// </summary>
	public void SetHomeUIButtons(bool isVisibleBack, bool isEnableStamina, bool isMission, bool isInbox = true)
	{
		// 戻るボタンの設定
		if(m_ButtonBack != null){
			if(m_ButtonBack[0].gameObject.activeSelf != isVisibleBack){
				m_ButtonBack[0].gameObject.SetActive(isVisibleBack);
			}
			var layer = viewController.GetCurrentLayer();
			if(layer != null){
				var layerId = layer.GetId();
				if(layerId == "homeMain"){
					if(m_ButtonBack[0] != null){
						UILabel[] labelList = m_ButtonBack[0].transform.GetComponentsInChildren<UILabel>(true);
						foreach(var label in labelList){
							label.text = "Title";
						}
						m_ButtonBack[0].onClick.Clear();
						EventDelegate ed = new EventDelegate(() => {
							AudioController.Play(GameDefines.SE_CANCEL);
							ManagerBase.current.LoadLevelAsync("Title");
						});
						m_ButtonBack[0].onClick.Add(ed);
					}
				}
				else {
					if(m_ButtonBack[0] != null){
						UILabel[] labelList = m_ButtonBack[0].transform.GetComponentsInChildren<UILabel>(true);
						foreach(var label in labelList){
							label.text = "Back";
						}
						m_ButtonBack[0].onClick.Clear();
						EventDelegate ed = new EventDelegate(() => {
							AudioController.Play(GameDefines.SE_CANCEL);
							viewController.Pop();
						});
						m_ButtonBack[0].onClick.Add(ed);
					}
				}
			}
		}
		
		if(m_ButtonAddStamina != null){
			// Enabled state and the colour state of every UIButtonColor below the button are set
			// together, so the look matches the clickability.
			m_ButtonAddStamina.isEnabled = isEnableStamina;
			UIButtonColor[] buttonColors = m_ButtonAddStamina.GetComponentsInChildren<UIButtonColor>();
			foreach(UIButtonColor color in buttonColors){
				UIButtonColor.State state = UIButtonColor.State.Disabled;
				if(isEnableStamina) state = UIButtonColor.State.Normal;
				color.SetState(state, false);
			}
		}
		if(m_ButtonMission != null){
			m_ButtonMission.isEnabled = isMission;
			UIButtonColor[] buttonColors = m_ButtonMission.GetComponentsInChildren<UIButtonColor>();
			foreach(UIButtonColor color in buttonColors){
				UIButtonColor.State state = UIButtonColor.State.Disabled;
				if(isMission) state = UIButtonColor.State.Normal;
				color.SetState(state, false);
			}
		}
		if(m_InboxButton != null){
			// When FB is logged in and the inbox is empty, the button is disabled whatever isInbox
			// says. For example, isInbox true with an empty inbox gives a disabled button; when
			// not logged in, isInbox is used as passed.
			if (FB.IsLoggedIn) {
				if(appUserParam.current.IsStaminaInbox() == false){
					isInbox = false;
				}
			}

			// NEWアイコンの表示
			bool check = appUserParam.current.IsStaminaInbox();
			InBoxButtonNew(check);

			m_InboxButton.isEnabled = isInbox;
			UIButtonColor[] buttonColors = m_InboxButton.GetComponentsInChildren<UIButtonColor>();
			foreach(UIButtonColor color in buttonColors){
				UIButtonColor.State state = UIButtonColor.State.Disabled;
				if(isInbox) state = UIButtonColor.State.Normal;
				color.SetState(state, false);
			}
		}
	}
	
	// ホームUIの更新
	protected void	UpdateUI()
	{
		// Called every main frame and once from InitializeUI. StaminaIconUpdate must run before
		// SetStaminaTimeSecond, because the latter decides "full" from the icon active states set
		// here.
		if(m_StaminaUI != null){
			// ずれ防止
			m_StaminaUI.transform.position = m_StaminaUIWorldPos;
			StaminaIconUpdate();
			SetStaminaTimeSecond(appUserParam.current.GetNextRecoveryTime());
		}

		if(m_LabelName != null){
			m_LabelName.text = appUserParam.current.Name;
		}
		if(m_LabelLevel != null){
			// Level comes from the transform data keyed by LevelTableKey(0). The prefix is the
			// message table's "level" string when available, else "Lv", so level 12 with the
			// default shows "Lv12".
			appUserParam.TransformData defaultChara = appUserParam.current.GetTransformData(appLevelTable.LevelTableKey(0));
			if(defaultChara != null){
				appMessageParam.MessageArray msgArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Common");
				string label = "Lv";
				if(msgArray != null){
					label = msgArray.GetString("Label", "level");
				}
				label += defaultChara.Level.ToString();
				m_LabelLevel.text = label;
			}
		}
		if(m_LabelCandy != null){
			m_LabelCandy.text = appUserParam.current.MoneyCandy.ToString();
		}
		if(m_LabelStar != null){
			m_LabelStar.text = appUserParam.current.Star.ToString();
		}
		if(m_MissionClearUI != null){
			// The clear icon follows the shared isNewClear flag on every frame.
			bool newClear = Common.Instance.valueList.GetFieldBool("isNewClear");
			m_MissionClearUI.SetActive(newClear);
		}
	}
	
	public void StaminaFlow()
	{
		// At zero or below nothing is consumed or saved; otherwise one unit is subtracted and the
		// user data persisted.
		if(appUserParam.current.Stamina <= 0) return;

		appUserParam.current.StaminaSub();
		appUserParam.current.SaveUserData();
	}

	public void StaminaRecovery()
	{
		// Adds stamina through StaminaAdd and saves immediately; the overload below passes a
		// count.
		appUserParam.current.StaminaAdd();
		appUserParam.current.SaveUserData();
	}
	
	public void StaminaRecovery(int count)
	{
		appUserParam.current.StaminaAdd(count);
		appUserParam.current.SaveUserData();
	}
	
	public void StaminaIconUpdate()
	{
		if(m_StaminaUI == null) return;

		// The add-stamina button is shown only when stamina is zero or below.
		int hasColl = appUserParam.current.Stamina;
		int maxColl = appUserParam.current.StaminaMax;

		if(m_ButtonAddStamina != null){
			if(hasColl > 0){
				m_ButtonAddStamina.gameObject.SetActive(false);
			}
			else{
				m_ButtonAddStamina.gameObject.SetActive(true);
			}
		}

		if(m_StaminaIconList != null && m_StaminaIconList.Count > 0){
			int maxCount = maxColl;
			if(maxCount > m_StaminaIconList.Count){ maxCount = m_StaminaIconList.Count; }
			// Positions are restored every call, and icons with index below the current stamina
			// are active, the rest inactive. For example, stamina 3 with 5 icons leaves icons 0 to
			// 2 on and 3 to 4 off; SetActive runs only when the state differs.
			for(int i = 0; i < m_StaminaIconList.Count; i++){
				Vector3 pos = m_StaminaIconDefPosList[i];
				m_StaminaIconList[i].transform.position = new Vector3(pos.x, pos.y, pos.z);
				if(i < hasColl){
					if(m_StaminaIconList[i].activeSelf == false){
						m_StaminaIconList[i].SetActive(true);
					}
				}
				else{
					if(m_StaminaIconList[i].activeSelf == true){
						m_StaminaIconList[i].SetActive(false);
					}
				}
			}
		}
	}
	
	public void SetStaminaTimeMilliSecond(long millisecond)
	{
		// Milliseconds to seconds, for example 90500 becomes 90.5.
		float second = (float)millisecond / 1000.0f;
		SetStaminaTimeSecond(second);
	}
	
	public void	SetStaminaTimeSecond(float second)
	{
		if(m_StaminaUI == null) return;

		Transform iconsRoot = m_StaminaUI.transform.Find("Contents");
		if(iconsRoot == null){
			Debug.LogWarning("StaminaRootがみつかりませんでした");
			return;
		}

		int maxCount = appUserParam.current.StaminaMax;
		bool recoveryCheck = true;
		// Stamina counts as full only when the first StaminaMax children of Contents, taken by
		// sibling index, are all active.
		for(int i = 0; i < maxCount; i++){
			if(iconsRoot.transform.GetChild(i).gameObject.activeSelf == false){
				recoveryCheck = false;
				break;
			}
		}

		Transform maxInfo = m_StaminaUI.transform.Find("Max");
		Transform labelInfo = m_StaminaUI.transform.Find("Label");

		if(maxInfo == null || labelInfo == null){
			Debug.Log("ラベルがnullでした");
			return;
		}

		// Full stamina shows the Max object; otherwise the countdown label is shown and filled in.
		if(recoveryCheck){
			maxInfo.gameObject.SetActive(true);
			labelInfo.gameObject.SetActive(false);
		}
		else{
			maxInfo.gameObject.SetActive(false);
			labelInfo.gameObject.SetActive(true);

			Transform timeInfo = m_StaminaUI.transform.Find("Label");
			if(timeInfo == null){
				Debug.Log("時間のラベルがnull");
				return;
			}

			UILabel label = timeInfo.GetComponent<UILabel>();
			// Adding 0.9 before truncating makes a partial second display as the next whole
			// second. For example, 59.2 becomes 60.1, giving 1 minute and 0 seconds, "01:00";
			// 125.0 becomes 125.9, giving "02:05".
			second += 0.9f;
			int min = (int)(second / 60);
			int sec = (int)(second % 60);
			label.text = min.ToString("00") + ":" + sec.ToString("00");
		}
	}

	// NEW マークの設定 引数（true:表示 or false:非表示）
	public void InBoxButtonNew(bool check)
	{
		if(m_InboxButton == null) return;

		// Without a Facebook login the NEW mark is always hidden, whatever the caller passed.
		if (!FB.IsLoggedIn) {
			check = false;
		}

		Transform tr = m_InboxButton.transform.Find("new_icon");
		if(tr != null){
			tr.gameObject.SetActive(check);
		}
	}
	
	// アンドロイドの戻るキー処理
	protected override void CheckAndroidBackKey()
	{
		// The key is ignored during tutorials, while a network request or the Facebook helper is
		// busy, and when the top layer's own view is not in its main state; Unity reports the
		// Android back key as Escape.
		if(m_HavetoDoTutorial) return;

		// 通信中は入力を受け付けない
		if(appNetwork.instance != null && appNetwork.instance.IsConnecting){ return; }
		if(sysMonoSingleton<FaceBookData>.instance != null && sysMonoSingleton<FaceBookData>.instance.IsBusy){ return; }
		
		// 選択中のレイヤーかつ、メインステートのビューなら入力を受け付ける
		var layer = viewController.GetCurrentLayer();
		if(layer != null){
			if(layer.GetView(layer.GetId()).isMainState == false){
				return;
			}
			if(Input.GetKeyDown(KeyCode.Escape)){
				OnClickAndroidBackKey();
			}
		}
	}
	
	// アンドロイドの戻るキー押された時の処理
	protected override void	OnClickAndroidBackKey()
	{
		// On homeMain the key loads Title with no cancel sound; on any other layer it plays the
		// cancel sound and pops one view.
		var layer = viewController.GetCurrentLayer();
		if(layer != null){
			if(layer.GetId() == "homeMain"){
				// ホームならタイトルへ戻る
				ManagerBase.current.LoadLevelAsync("Title");
			}
			else{
				// それ以外なら前の画面へ戻る
				AudioController.Play(GameDefines.SE_CANCEL);
				viewController.Pop();
			}
		}
	}

	// スクリーンの戻るキーの押下を制御
	private void CheckScreenBackKey()
	{
		// Mirrors the Android key conditions for the on-screen button. Element 0's enabled flag is
		// checked first so the buttons are only switched on a change, not re-coloured every frame.
		if(m_HavetoDoTutorial) return;
		if(m_ButtonBack == null) return;

		if (appNetwork.instance != null && appNetwork.instance.IsConnecting){
			if(m_ButtonBack[0].isEnabled){
				foreach(UIButton btn in m_ButtonBack){
					btn.isEnabled = false;
					btn.SetState(UIButtonColor.State.Disabled, true);
					btn.UpdateColor(true);
				}
			}
			return;
		}

		// 選択中のレイヤーかつ、メインステートのビューなら入力を受け付ける
		var layer = viewController.GetCurrentLayer();
		if(layer != null){
			if(layer.GetView(layer.GetId()).isMainState == false){
				if(m_ButtonBack[0].isEnabled){
					foreach(UIButton btn in m_ButtonBack){
						btn.isEnabled = false;
						btn.SetState(UIButtonColor.State.Disabled, true);
						btn.UpdateColor(true);
					}
				}
				return;
			}
			// Re-enabled buttons are put in the Hover colour state, and UpdateColor applies it
			// immediately.
			if(m_ButtonBack[0].isEnabled == false){
				foreach(UIButton btn in m_ButtonBack){
					btn.isEnabled = true;
					btn.SetState(UIButtonColor.State.Hover, true);
					btn.UpdateColor(true);
				}
			}
		}
	}
}
