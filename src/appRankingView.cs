/*
 * Shows a Facebook friend score ranking panel. A state machine first checks the account link with
 * the server, then either fetches friends or logs out automatically when the link is gone, and
 * then loads and instantiates the ranking prefab. After the panel opens, the fbLogin state waits
 * for FaceBookData to go idle and, on exit, rebuilds the list. MakeRankingList merges the player
 * into the friend list, Initialize_DrawInfo clears the grid and clones one of two hidden row
 * templates per entry, and labels show the player's rank and the entry just ahead. The Facebook
 * and invite buttons push other views and re-enter fbLogin so the list refreshes after them, and
 * m_ObjPanel, the two templates and m_MyRank carry state between these steps.
 */
using UnityEngine;
using System.Collections.Generic;

public class appRankingView : appViewBase
{
	/// <summary>
	/// Touch event ids. Each value's name matches the message string given to SetViewButtonMessage
	/// in Panel_Initialize, and MAX is the count passed to touchEvent.Initialize.
	/// </summary>
	private enum TouchEvent{
		RETURN,			// 戻る
		FACEBOOK_ENTRY,		// ファイスブックログイン
		INVITE,				// 招待
		MAX,
	};


	// Public Method

	public appRankingView(string id)
		: base(id)
	{

	}

	/// <summary>
	/// Registers three states on top of those of the base view and binds each touch id to its
	/// handler. The fb states are entered from StateConnect_Begin, StateOpen_Main and the button
	/// handlers.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		// 初期化
		base.Initialize(controller);
		
		// ステート初期化
		state.AddState("fbDataGet", new sysStateMachine.StateMethod(StateFbDataGet_Begin), new sysStateMachine.StateMethod(StateFbDataGet_Main), new sysStateMachine.StateMethod(StateFbDataGet_End));
		// fbLogin does nothing in Begin, only waits for FaceBookData to become idle in Main, and
		// redraws the ranking in End, so requesting it is how this view refreshes the list.
		state.AddState("fbLogin", new sysStateMachine.StateMethod(StateFbLogin_Begin), new sysStateMachine.StateMethod(StateFbLogin_Main), new sysStateMachine.StateMethod(StateFbLogin_End));
		// fbAutoLogout is reached only from fbDataGet, when the account is no longer linked.
		state.AddState("fbAutoLogout", new sysStateMachine.StateMethod(StateFbAutoLogout_Begin), new sysStateMachine.StateMethod(StateFbAutoLogout_Main), new sysStateMachine.StateMethod(StateFbAutoLogout_End));
		
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess(0, 
							  TouchEvent.RETURN, 
							  new sysEventController.EventProcess(OnTouchReturn));
		touchEvent.SetProcess(0, 
							  TouchEvent.FACEBOOK_ENTRY, 
							  new sysEventController.EventProcess(OnTouchFacebook));
		touchEvent.SetProcess(0, 
							  TouchEvent.INVITE, 
							  new sysEventController.EventProcess(OnTouchInviteButton));

	}

    /// <summary>
    /// 破棄します.
    /// </summary>
    public override void Release()
	{
		// The panel is created in StateLoad_End, so it is destroyed here before the base release.
		// Clearing the field makes the null checks in OnActiveEnable and the open and close states
		// skip it.
		if(m_ObjPanel != null){
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}

		base.Release();
	}

    /// <summary>
    /// 毎フレーム更新します.
    /// </summary>
    public override void Update()
	{
		base.Update ();

		// スクロール操作なしで一定時間経過したら矢印をフェードで上下に動かす演出
		if(m_Grid != null && m_ArrowPrev != null && m_ArrowNext != null){
			// リストが一つ以下ならアロー非表示
			if(m_OpenEnd){
				// Arrows are driven only after StateOpen_End has set m_OpenEnd; until then both
				// stay hidden.
				this.UpdateOnGridForArrow(m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical);
			}else{
				m_ArrowPrev.gameObject.SetActive(false);
				m_ArrowNext.gameObject.SetActive(false);
			}
		}

	}

    /// <summary>
    /// 背景を更新します.
    /// </summary>
    public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
    /// <summary>
    /// アクティブになります.
    /// </summary>
    public override void OnActiveEnable()
	{
		m_Active = true;

		// When this view becomes active while logged in, the login button is hidden. If no ranking
		// has been built yet but the panel exists, fbLogin is requested so its End step draws the
		// list.
		if(FB.IsLoggedIn){
			//FBログインボタン非表示
			if(m_FacebookEntry != null)
				m_FacebookEntry.SetActive(false);
		
			//ランキングのリストが出来てない時にログインしている時は更新
			if(m_RankingList.Count == 0 && m_ObjPanel != null) 
				m_State.RequestState("fbLogin");
		}
	}

	/// <summary>
	/// Facebookボタンを押した
	/// </summary>
	private bool OnTouchFacebook(sysEventController.Message msg)
	{
		// When FaceBookData is not enabled, only an info popup is shown. Otherwise a yes/no popup
		// appears whose yes callback pushes the login view and requests fbLogin, and the no option
		// has no callback.
		AudioController.Play(GameDefines.SE_OK);
		// Facebook未リンク時
		if(!sysMonoSingleton<FaceBookData>.instance.IsEnabled)
		{
			// ポップアップを表示
			appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
				this.GetUIMessageFromLocalParam ("Panel_DataTransit", "facebook", "info04"),
				this.GetUIMessageFromLocalParam ("System", "base", "ok"));
			this.viewController.Push("fbpopup", new appCommonPopupView("fbpopup", param));
			return false;
		}
		
		// ユーザに確認ポップアップ
		appCommonPopupView.InitParam param2 = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam ("Panel_DataTransit", "facebook", "info00"),
			this.GetUIMessageFromLocalParam ("System", "base", "yes"), 
			() => {
				AudioController.Play(GameDefines.SE_OK);
				// Facebookログイン画面を表示
				this.viewController.Push("facebook", new appFacebookLogInView("facebook", true));
				// Requested after the login view is pushed, so fbLogin's Main keeps waiting while
				// FaceBookData is busy, and its End then redraws using the resulting login state.
				m_State.RequestState("fbLogin");
			},
			this.GetUIMessageFromLocalParam ("System", "base", "no"), null);
		this.viewController.Push("popup", new appCommonPopupView("popup", param2));
			
		return false;
	}


	/// <summary>
	/// Facebookにリクエストを送るボタンを押した
	/// </summary>
	private bool OnTouchInviteButton(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_STAGE_CHANGE);
		// Facebookリクエストを送る画面を表示
		this.viewController.Push("FBappRequest", new appFBSendAppRequestView("FBappRequest", true));
		// Same refresh as after a login: fbLogin waits for FaceBookData to be idle, then its End
		// rebuilds the list.
		m_State.RequestState("fbLogin");
		return false;
	}

	/// <summary>
	/// ステート変更
	/// </summary>
	protected override void StateChange (sysStateMachine state)
	{
	}

	/// <summary>
	/// サーバへの接続開始.
	/// </summary>
	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// ログインアンドリンクチェック
		if(sysMonoSingleton<FaceBookData>.instance.IsEnabled && FB.IsLoggedIn){
			// The server check runs only when FaceBookData is enabled and FB is logged in, and it
			// is keyed by the Facebook user id. Otherwise the view goes straight to load.
			appNetElm_PlayerFacebookCheck api = new appNetElm_PlayerFacebookCheck (sysMonoSingleton<FaceBookData>.instance.GetUserData().id);
			
			api.OnError = (elm) => {
				// Any error from the check leaves this screen by loading the Title scene.
				ManagerBase.current.LoadLevelAsync("Title");
			};
			
			api.OnSuccess = (elm) =>{
				// USER_DOUBLE clears the local account link only if the login is still active when
				// the reply arrives. Either way, the friend data step runs next.
				if(api.FacebookStatus == appNetElm_PlayerFacebookCheck.owner_status.USER_DOUBLE && sysMonoSingleton<FaceBookData>.instance.IsEnabled && FB.IsLoggedIn){
					appUserParam.current.ResetFacebookLink ();
				}
				state.RequestState("fbDataGet");
			};
			
			// The request is only queued. StateConnect_Main does nothing, so the view stays in
			// connect until one of the two callbacks picks the next state.
			appNetwork.instance.RequestAdd(api);
		}
		else{
			state.RequestState("load");
		}
	}
	
	/// <summary>
	/// サーバへの接続更新.
	/// </summary>
	protected override void StateConnect_Main(sysStateMachine state)
	{
	}
	
	/// <summary>
	/// サーバへの接続終了.
	/// </summary>
	protected override void StateConnect_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// サーバへの接続開始.
	/// </summary>
	private void StateFbDataGet_Begin(sysStateMachine state)
	{
		// 未ログインなら
		if(!FB.IsLoggedIn){
			// Without an FB login there is nothing to fetch, so loading starts at once and no
			// friend request is made.
			state.RequestState("load");
			return;
		}	
		
		// リンクしていれば
		if(appUserParam.current.IsFacebookLinked()){
			// 友達リスト取得
			sysMonoSingleton<FaceBookData>.instance.RequestGetFriends();
		}
	}
	
	/// <summary>
	/// サーバへの接続更新.
	/// </summary>
	private void StateFbDataGet_Main(sysStateMachine state)
	{
		// Waits while FaceBookData is busy, for example with the friend request started in Begin.
		// If the account is not linked it then logs out automatically, otherwise it moves on to
		// load.
		if(!sysMonoSingleton<FaceBookData>.instance.IsBusy){
			// リンクしていなかったら
			if(!appUserParam.current.IsFacebookLinked()){
				state.RequestState("fbAutoLogout");
			}
			else{
				// エラー表示は行わない
				state.RequestState("load");
			}
		}
	}
	
	/// <summary>
	/// サーバへの接続終了.
	/// </summary>
	private void StateFbDataGet_End(sysStateMachine state)
	{
	}
	
	/// <summary>
	/// サーバへの接続開始.
	/// </summary>
	private void StateFbLogin_Begin(sysStateMachine state)
	{
	}
	
	/// <summary>
	/// サーバへの接続更新.
	/// </summary>
	private void StateFbLogin_Main(sysStateMachine state)
	{
		if (!sysMonoSingleton<FaceBookData>.instance.IsBusy) {
			// Leaves for main only once FaceBookData is idle; this state's End then does the
			// redraw.
			state.RequestState("main");
		}
	}
	
	/// <summary>
	/// サーバへの接続終了.
	/// </summary>
	private void StateFbLogin_End(sysStateMachine state)
	{
		//FBログインしていたら
		if (FB.IsLoggedIn) {
			//FBログインボタン非表示
			if(m_FacebookEntry != null)
				m_FacebookEntry.SetActive(false);
			// Rebuilds m_RankingList and the grid rows. m_MyRank is still -1 if MakeRankingList
			// has never placed the player, and then no rank text is written.
			Initialize_DrawInfo();
			if(m_MyRank == -1){
				return;
			}
			//自分のランキングを書き換え
			string ranking = this.GetUIMessageFromMessageParam("Panel_Ranking", "Label", "info00");
			// m_MyRank is a zero-based list index, so index 1 fills the {0} slot with 2.
			ranking = ranking.Replace("{0}", (m_MyRank+1).ToString());
			this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/BG_Left/Ranking/Label", ranking);

			//自分のスコアをランキングに入れてないの出力文面変更
			if(m_MyRank != 0){
				// For m_MyRank above 0, the entry at m_MyRank - 1 (just ahead of the player) fills
				// the info01 text. Its name, trimmed to 200 units of printed width, replaces
				// <name>, and its score with group separators replaces {0}. Example: [800, player
				// 500, 300] gives m_MyRank 1, rank text 2 and the entry scoring 800 here.
				GameObject messageobject = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG_Left/RankingInfo/Label");
				if(messageobject != null){
					UILabel messageobjectlabel = messageobject.GetComponent<UILabel>();
					if(messageobjectlabel != null){
						string name = GetLimitedName(messageobjectlabel, m_RankingList[m_MyRank - 1].name, 200.0f);
						string laskplayer = this.GetUIMessageFromMessageParam("Panel_Ranking", "Label", "info01");
						laskplayer = laskplayer.Replace("<name>", name);
						laskplayer = laskplayer.Replace("{0}", m_RankingList[m_MyRank - 1].Score.ToString("N0"));
						messageobjectlabel.text = laskplayer;
					}
				}
			}
			//ランキング外なら別メッセージ
			else if(m_MyRank == 0){
				
				// When the player's entry is at index 0, the info03 text is shown instead.
				string messagebuff = this.GetUIMessageFromMessageParam("Panel_Ranking2", "Label", "info03");
				string path = "Anchor_TopCenter/Window/BG_Left/RankingInfo/Label";
				this.FindAndSetMessageToLabel(m_ObjPanel, path, messagebuff);
			}
		}
	}

	/// <summary>
	/// サーバへの接続開始.
	/// </summary>
	private void StateFbAutoLogout_Begin(sysStateMachine state)
	{
		// FaceBookData performs the logout. Main waits until it is no longer busy before
		// requesting load, and End then shows a popup with the info03 text.
		sysMonoSingleton<FaceBookData>.instance.RequestLogOutWithoutCoop ();
	}

	/// <summary>
	/// サーバへの接続更新.
	/// </summary>
	private void StateFbAutoLogout_Main(sysStateMachine state)
	{
		if (!sysMonoSingleton<FaceBookData>.instance.IsBusy) {
			state.RequestState("load");
		}
	}

	/// <summary>
	/// サーバへの接続終了.
	/// </summary>
	private void StateFbAutoLogout_End(sysStateMachine state)
	{
		// ポップアップ表示
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam ("Panel_DataTransit", "facebook", "info03"),
			this.GetUIMessageFromLocalParam ("System", "base", "ok"), () => {
				AudioController.Play(GameDefines.SE_OK);
			});
		// Pushed when the state is left, which happens after Main has requested load.
		this.viewController.Push("popup2", new appCommonPopupView("popup2", param));

	}

    /// <summary>
    /// ロード開始.
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The prefab is requested under the key ranking, and StateLoad_End reads it back with the
		// same key.
		loader.RequestResource("ranking", "Prefabs/UI/Panel_Ranking.prefab", typeof(GameObject));
	}

    /// <summary>
    /// ロード終了待ち.
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
	{
		// If the request info or its asset is missing, nothing is created and m_ObjPanel stays
		// null; the request info is removed only after an asset was found.
		sysLoader.RequestInfo info = loader.GetRequestInfo("ranking");
		
		if(info != null){
			Object obj = info.asset;
			
			if(obj != null){
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);
				
				if(m_ObjPanel != null)
				{
					// 表示位置は、MainAnchor下
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					
					// プレハブが縮小されていることがあるので、Scaleを1に戻しておく
					m_ObjPanel.transform.ResetLocalScale();
				
					// Panel_Initialize needs m_ObjPanel set and ends by deactivating it, so the
					// panel stays hidden until StateOpen_Begin.
					Panel_Initialize();
				}
				
				// リクエスト削除
				loader.RemoveRequestInfo(info);
			}
		}
	}
	
	/// <summary>
	/// Panel初期化.
	/// </summary>
	private void Panel_Initialize()
	{
		//戻る
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopLeft/Button");
		//ログインボタン
		this.SetViewButtonMessage(m_ObjPanel, "FACEBOOK_ENTRY", "Anchor_TopCenter/Window/BG_Right/Root/FaceBookEntry/Button_FB/rule");
		//リクエストを送るボタン
		this.SetViewButtonMessage(m_ObjPanel, "INVITE", "Anchor_TopCenter/Window/BG_Right/Invite_button");
		//全体のウィンドウ
		GameObject window = this.FindObject(m_ObjPanel,"Anchor_TopCenter/Window");
		// Every TweenPosition on the window is disabled so nothing animates before
		// StateOpen_Begin, which re-enables only the first one.
		m_TweenPosition = window.GetComponents<TweenPosition>();
		//ウィンドウ全体の表示をさせない
		foreach(TweenPosition tween in m_TweenPosition)
		{
			tween.enabled = false;
		}
		
		GameObject viewObject = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG_Right/Root/Scroll View");
		if(viewObject != null)
		{
			m_ScrollView = viewObject.GetComponent<UIScrollView>();
			GameObject gridObj = this.FindObject(viewObject, "Grid");
			if(gridObj != null)
			{
				m_Grid = gridObj.GetComponent<UIGrid>();
				
				// The child count is read once, and rows are looked up by name (Ranking001,
				// Ranking002, and so on) instead of by child index, so moving or destroying rows
				// inside the loop skips none.
				int max = m_Grid.transform.childCount;
				for (int i = 0; i < max; i++)
				{
					GameObject listItem = this.FindObject(m_Grid.gameObject, "Ranking" + (i + 1).ToString("000"));
					if(listItem == null){
						continue;
					}
					if(i == 0)
					{
						// The first two sample rows become the even and odd templates for
						// AddButton. Moving them under the scroll view takes them out of the grid,
						// so the grid cleanup in Initialize_DrawInfo leaves them alone, and they
						// are kept inactive.
						m_ButtonObj01 = listItem;
						m_ButtonObj01.name = "Item_Dummy01";
						//プレファブ中からコピー時に位置をスクロール部に設定
						m_ButtonObj01.transform.parent = m_ScrollView.transform;
					
						// パーツの削除
						m_ButtonObj01.SetActive(false);
					}
					else if(i == 1)
					{
						m_ButtonObj02 = listItem;
						m_ButtonObj02.name = "Item_Dummy02";
						// The second template takes the first one's world position before it is
						// reparented.
						m_ButtonObj02.transform.position = m_ButtonObj01.transform.position;
						//プレファブ中からコピー時に位置をスクロール部に設定
						m_ButtonObj02.transform.parent = m_ScrollView.transform;
						// パーツの削除
						m_ButtonObj02.SetActive(false);
					}
					else{
						// 不要なパーツの削除
						GameObject.Destroy(listItem);
					}
				}
			
			}
		}
		//初期化時は何も表示しない
		string ranking = string.Empty;
		// Rank and info labels stay empty until StateFbLogin_End fills them.
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/BG_Left/Ranking/Label", ranking);
		string laskplayer = string.Empty;
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/BG_Left/RankingInfo/Label", laskplayer);

		//ログインボタンオブジェクトを取得
		this.m_FacebookEntry = this.FindObject(m_ObjPanel,"Anchor_TopCenter/Window/BG_Right/Root/FaceBookEntry");
		if(FB.IsLoggedIn){
			//FBログインボタン非表示
			m_FacebookEntry.SetActive(false);
		}

		// 最後に非表示でインスタンスを生成しているものを必要に応じて表示する
		m_ObjPanel.SetActive(false);
	}
	
	/// <summary>
	/// サーバへの接続開始.
	/// </summary>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		//UI表示
		if (m_ObjPanel != null) {
			m_ObjPanel.SetActive(true);
			//ウィンドウ全体の表示
			if (m_TweenPosition.Length >= 2) {
				// Only the first tween plays, from its start, and only when the window has at
				// least two TweenPosition components.
				m_TweenPosition [0].enabled = true;
				m_TweenPosition [0].ResetToBeginning ();
				m_TweenPosition [0].PlayForward ();
			}
		}
	}
	
	/// <summary>
	/// サーバへの接続更新.
	/// </summary>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		if(FB.IsLoggedIn){
			// When logged in, fbLogin is requested so its End draws the ranking once FaceBookData
			// is idle. Otherwise the view moves on to main without building a list.
			m_State.RequestState ("fbLogin");
		} else {
			state.RequestState ("main");
		}
	}
	
	/// <summary>
	/// サーバへの接続終了.
	/// </summary>
	protected override void StateOpen_End(sysStateMachine state)
	{
		// Setting m_OpenEnd lets Update start driving the scroll arrows.
		m_OpenEnd = true;

		// When HomeManager reports that this tutorial dialog should start, the DebugOption flag is
		// cleared and a tips view with the same number is pushed over this view.
		if(HomeManager.Instance.ShouldStart_DialogTutorial27){
			DebugOption.Instance.DialogTutorial_27 = false;
			this.viewController.Push ("tips", new appTipsView ("tips", 27));
		}
	}

    /// <summary>
    /// Viewを閉じる.
    /// </summary>
    protected override void StateClose_Begin(sysStateMachine state)
	{

	}
	
	/// <summary>
	/// 閉じるアニメーション更新.
	/// </summary>
	protected override void StateClose_Main(sysStateMachine state)
	{
		   // アニメ時間の比率を算出
        float ratio = state.time / OUT_ANM_TIME;
       
       // Viewを閉じるのは全部終わったタイミング
        if (ratio >= 1.0f)
        {
            // Once state.time reaches OUT_ANM_TIME, the ratio is held at 1 and idle is requested,
            // which ends the close.
            ratio = 1.0f;
			// スタイル待機に移行する
            state.RequestState("idle");
        }

        // Sin曲線でそれっぽく
        ratio = Mathf.Sin(ratio * 90.0f * Mathf.Deg2Rad);
		
		
	}
	
	/// <summary>
	/// 閉じる開始.
	/// </summary>
	protected override void StateClose_End(sysStateMachine state)
	{
		//UI表示の解除
		if (m_ObjPanel != null) {
			// Hides the panel without destroying it (Release destroys it). m_CloseEnd marks the
			// close as finished.
			m_ObjPanel.SetActive (false);
		}
		m_CloseEnd = true;
	}

	//ランキングの表示
	private void Initialize_DrawInfo()
	{
		//ランキングのリストを作成
		MakeRankingList();

		// The best score shows 0 unless the account is linked, FaceBookData is enabled and FB is
		// logged in. N0 adds group separators, e.g. 12345 becomes 12,345 in an English culture.
		int bestscore = 0;
		//自分のスコアを書き換え
		if (appUserParam.current.IsFacebookLinked () && sysMonoSingleton<FaceBookData>.instance.IsEnabled && FB.IsLoggedIn) {			
			bestscore = sysMonoSingleton<FaceBookData>.instance.GetUserData().Score;
		}

		this.FindAndSetMessageToLabel(this.m_ObjPanel,"Anchor_TopCenter/Window/BG_Left/BestScore/Label01", bestscore.ToString("N0"));

		// Every grid child is removed before new rows are added; the templates live under the
		// scroll view, so they survive. Unity's Destroy takes effect at the end of the frame.
		foreach(Transform child in m_Grid.transform)
		{
			GameObject.Destroy(child.gameObject);
		}

		// Rows are added in list order, so a row's index equals its list index and matches
		// m_MyRank for the player.
		for(int i = 0 ; i < m_RankingList.Count; i++)
		{
			AddButton(i, m_RankingList[i]);
		}
		if(m_ScrollView != null)
		{
			m_ScrollView.ResetPosition();
		}
	}

	//リストをリストに入れる
	private GameObject AddButton(int Id, FBStructures.User friend)
	{
		//表示用ボタンの形 偶数と奇数でボタンの形を変える
		if(m_ButtonObj01 == null || m_ButtonObj02 == null) return null;
		// Even indices clone the first template and odd indices the second, so row styles
		// alternate.
		GameObject panel = null;
		if(Id % 2 == 0)
		{
			panel = OP13Util.InstantiateUIObject(m_ButtonObj01);
		}
		else
		{
			panel = OP13Util.InstantiateUIObject(m_ButtonObj02);
		}
		
		Vector3 position = panel.transform.localPosition;
		Vector3 scale = panel.transform.localScale;
		panel.transform.parent = m_Grid.transform;
		panel.transform.localScale = scale;
		panel.transform.localPosition = position;
		// This replaces the local position restored just above. Rows are stacked 84 units apart
		// going down, so index 2 sits at y = -168, while the scale stays as the clone had it
		// before reparenting.
		panel.transform.localPosition = new Vector3(0, -84 * Id, 0);
		panel.name = "List" + Id.ToString("000");
		
	//ボタン内の文面設定
		GameObject rankingparentobj = this.FindObject(panel, "bg/RankNo");
		if(rankingparentobj == null){
			Debug.Log("RankNoがありません");
			return null;
		}

		
		//ランキングの数字を無効化
		foreach(Transform child in rankingparentobj.transform)
		{
			// All rank markers are hidden first, then one is shown. Indexes 0 to 2 activate the
			// child named 1, 2 or 3; later indexes activate the child named Label showing Id + 1,
			// so index 4 shows 5.
			child.gameObject.SetActive(false);
		}

		string rankingName = "Label";
		//3より小さいならBG名称を変更
		if(Id < 3){
			rankingName = (Id+1).ToString();
		}
		//かつ、それ以上ならLabelに数値変更
		else{
			GameObject rankingobj = this.FindObject(rankingparentobj, rankingName);
			if(rankingobj != null){
				UILabel label = rankingobj.GetComponent<UILabel>();
				if(label != null ) 				
				{
					label.text = (Id+1).ToString();
				}
			}
		}
		
		//ランキングの数字を有効化
		GameObject rankingNumobj = this.FindObject(rankingparentobj, rankingName);
		if(rankingNumobj == null){
			Debug.Log("ランキングの数字がありません");
			// A missing part makes the method return null before panel.SetActive(true) is reached.
			return null;
		}
		rankingNumobj.SetActive(true);
		
		//アイコンを入れる
		GameObject iconobj = this.FindObject(panel,"bg/Icon/Texture");
		if(iconobj != null)
		{
			// The icon component is handed the same user entry that the row shows.
			FBUserIcon icon =  iconobj.AddComponent<FBUserIcon>();
			icon.User = friend;
		}
		
		//名前変更共通部分
		GameObject scoreobj = this.FindObject(panel,"bg/Info/Score");
		GameObject nameObj = this.FindObject(panel, "bg/Info/FBName");
		GameObject appNameObj = this.FindObject(panel, "bg/Info/AppName");
		//オブジェクトが見つからない時
		if(scoreobj == null || nameObj == null|| appNameObj == null){
			Debug.Log("オブジェクトがありません");
			
			return null;
		}
		
		UILabel score = scoreobj.GetComponent<UILabel>();
		if( score != null ) 				
		{
			score.text = friend.Score.ToString("N0");
		}
		UILabel name = nameObj.GetComponent<UILabel>();
		if (name != null) {
			// The Facebook name is trimmed to 220 units of width. The nickname that FaceBookData
			// holds for the same id is trimmed to 200 and wrapped in parentheses.
			string buff = GetLimitedName(name, friend.name, 220.0f);
			name.text = buff;
		}
		UILabel appNameLabel = appNameObj.GetComponent<UILabel>();
		if (appNameLabel != null) {
			string buff = sysMonoSingleton<FaceBookData>.instance.GetUserNickname(friend.id);
			string name2 = GetLimitedName(appNameLabel, buff, 200.0f);
			string printMessage = "(<name>)";	//++変換用
			printMessage = printMessage.Replace("<name>", name2);	//++変換
			appNameLabel.text = printMessage;
		}
		
		panel.SetActive(true);
		return panel;
	}

	//ランキングのリストを作成
	private void MakeRankingList()
	{
		Debug.Log ("FB連携:" + appUserParam.current.IsFacebookLinked ());
		// Without a link or a login, the list and m_MyRank are left as they were, not cleared.
		if (!appUserParam.current.IsFacebookLinked () || !FB.IsLoggedIn) {
			return;		
		}
		
		//自分のユーザ情報を見る
		FBStructures.User myFriend = sysMonoSingleton<FaceBookData>.instance.GetUserData ();
		//フレンドの数を取得
		int friendnum = sysMonoSingleton<FaceBookData>.instance.GetFriendNum ();	
		//リストを初期化
		m_RankingList.Clear ();
		//なぜか取れなかったら何もしない
		if(myFriend == null)return;
		//友達がいなかったら
		if(friendnum == 0)
		{
			//自分だけランキング
			m_RankingList.Add(myFriend);
			// With no friends, the list holds only the player at index 0.
			m_MyRank = 0;
			return;
		}
		// The player goes in before the first friend whose score is not higher, so a tie puts the
		// player first, and m_MyRank records that index. If no friend qualifies, the player is
		// appended last with index friendnum. Example: player 500 and friends 800 then 300 give
		// [800, player, 300] and m_MyRank 1.
		for(int i = 0; i < friendnum; i++)
		{

			FBStructures.User friend = sysMonoSingleton<FaceBookData>.instance.GetFriendData(i);
			//自分のスコアがある
			if(myFriend != null && myFriend.Score >= friend.Score )
			{
				//自分のユーザー情報だったデータを表示
				m_RankingList.Add(myFriend);
				//自分のユーザーが登録された位置を記録
				m_MyRank = i;
				//自分のユーザーは登録したから消去
				myFriend = null;
			}
			//友達追加
			m_RankingList.Add(friend);
			//最後のプレイヤーまで来ていて
			if(i == friendnum - 1 && myFriend != null)
			{
				//自分のユーザーまだ登録してないならここで表示
				m_RankingList.Add(myFriend);
				//ユーザーの記録位置は友達最後の位置
				m_MyRank = friendnum;
				//自分のユーザーは登録したから消去
				myFriend = null;
			}
		
		}
	}
	
	
	//文字列を切り出し
	private string GetLimitedName(UILabel label,string name, float maxsize)
	{
		// Writes growing prefixes into the label and measures printedSize.x. At the first prefix
		// wider than maxsize it returns that prefix, including the character that crossed the
		// limit, plus "...", so if "ABCD" is the first too-wide prefix of "ABCDE" the result is
		// "ABCD...". A name that fits comes back whole, and because the label keeps the last
		// prefix written, callers set its text afterwards.
		int length = 0;
		string plus = string.Empty;
		for (int i = 0; i <= name.Length; i++) {
			//文字列の後端位置を記憶
			length = i;
			//テキストをそこまで書いてみて
			label.text = name.Substring (0, i);
			//描画範囲を越えたら
			if (label.printedSize.x > maxsize) {
				plus = "...";
				break;
			 }
		}
		//記憶してた値までを代入のと最後に"..."をつける
		string reallyname = name.Substring (0, length) + plus;
		return reallyname;
	}

	/// <summary>
	/// The instantiated panel. It is null until StateLoad_End succeeds and again after Release.
	/// </summary>
	GameObject m_ObjPanel;			// パネル

	private UIGrid m_Grid;
	private UIScrollView m_ScrollView;
	/// <summary>
	/// Row templates taken from the prefab in Panel_Initialize and kept inactive under the scroll
	/// view.
	/// </summary>
	private GameObject m_ButtonObj01;
	private GameObject m_ButtonObj02;
	private GameObject m_FacebookEntry;
	private GameObject m_ArrowPrev;
	private GameObject m_ArrowNext;
	/// <summary>
	/// The window's tweens; only index 0 is played, in StateOpen_Begin.
	/// </summary>
	private TweenPosition[] m_TweenPosition;
	
	/// <summary>
	/// Ranking entries in display order, with the player included.
	/// </summary>
	private List<FBStructures.User> m_RankingList = new List<FBStructures.User> ();
	/// <summary>
	/// The player's index in m_RankingList. It stays -1 until MakeRankingList first places the
	/// player, and StateFbLogin_End treats -1 as nothing to show.
	/// </summary>
	private int m_MyRank = -1;
}
