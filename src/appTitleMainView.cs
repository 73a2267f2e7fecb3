/*
 * The title screen view. It adds its own states to the base state machine, binds five touch events
 * to panel buttons, and builds the title panel once the prefab has loaded. On connect,
 * StateConnect_Begin takes one of three paths: a resource download check, a message reload, or a
 * direct player fetch. The player fetch then leads to a social login, an automatic logout or the
 * load step. Once the panel is shown, StateMain_Main switches the social in and out buttons each
 * tick to match FB.IsLoggedIn. The panel in m_ObjPanel is shared by Panel_Initialize,
 * DisableConvertButton, the open and close steps, and Release.
 */
using UnityEngine;

/// <summary>
/// タイトルメインビュー.
/// </summary>
public class appTitleMainView : appViewBase
{
	/// <summary>
	/// イベント.
	/// </summary>
	private enum TouchEvent{
		/// <summary>
		/// Every name except MAX also appears as a string in Panel_Initialize's
		/// SetViewButtonMessage calls, next to the button path that should raise it.
		/// </summary>
		START,				///< スタート選択.
		DATATRANSIT,		///< データ引継ぎ選択.
		CLIPBOARD,			///< クリップボード選択.
		FACEBOOK,			///< フェイスブック選択.
		AD,					///< 広告選択.
		/// <summary>
		/// Initialize passes MAX to touchEvent.Initialize as the table size, so it must stay after
		/// every real event; with five events it is 5.
		/// </summary>
		MAX					///< 最大数.
	}

	// オブジェクトパネル.
	private GameObject m_ObjPanel = null;

	/// <summary>
	/// fb設定
	/// </summary>
	private GameObject m_FacebookInButton = null;
	/// <summary>
	/// Both buttons are looked up in Panel_Initialize and raise the same FACEBOOK event.
	/// StateMain_Main keeps exactly one of them active.
	/// </summary>
	private GameObject m_FacebookOutButton = null;

	/// <summary>
	/// 広告
	/// </summary>
	private Ad	m_Ad	= null;

	/// <summary>
	/// Constructor.
	/// </summary>
	public appTitleMainView( string id ) : base( id ) {}

	/// <summary>
	/// Initialize.
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		// ステートの登録.
		this.state.AddState( "downloadAll", this.StateDownloadAll_Begin, this.StateDownloadAll, this.StateDownloadAll_End );
		// The download chain runs in a fixed order: downloadAll requests reload, and reload
		// requests apiPlayerGet.
		this.state.AddState( "reload", this.StateReloadAll_Begin, this.StateReloadAll, this.StateReloadAll_End );
		// Only a Begin step is registered here, because the network callbacks in
		// StateAPIPlayerGet_Begin request the next state.
		this.state.AddState( "apiPlayerGet", this.StateAPIPlayerGet_Begin, null, null );
		this.state.AddState( "fbLogin", this.StateFbLogin_Begin, this.StateFbLogin_Main, this.StateFbLogin_End );
		this.state.AddState( "fbAutoLogout", this.StateFbAutoLogout_Begin, this.StateFbAutoLogout_Main, this.StateFbAutoLogout_End );
		this.state.AddState( "fbLogout", this.StateFbLogout_Begin, this.StateFbLogout_Main, this.StateFbLogout_End );
		// This state also has only a Begin step; the buttons of its popup request "main".
		this.state.AddState( "fbLogoutNotice", this.StateFbLogoutNotice_Begin, null, null );
		this.state.AddState( "UserCheck", this.StateUserCheck_Begin, this.StateUserCheck_Main, this.StateUserCheck_End );
		// Quit moves to "idle" on its first main tick, and its End step exits the application.
		this.state.AddState( "Quit", this.StateQuit_Begin, this.StateQuit_Main, this.StateQuit_End );

		// 基本機能を呼ぶ.
		base.Initialize( controller );

		// touch State初期化.
		this.touchEvent.Initialize( (int)TouchEvent.MAX );

		// ボタンイベントをバインド
		this.touchEvent.SetProcess( 0, TouchEvent.START, this.OnTouchStart );
		this.touchEvent.SetProcess( 0, TouchEvent.DATATRANSIT, this.OnTouchTransit );
		this.touchEvent.SetProcess( 0, TouchEvent.CLIPBOARD, this.OnTouchClipBoard );

		// Because both social buttons send this one event, the handler checks FB.IsLoggedIn to
		// choose between the login and logout popups.
		this.touchEvent.SetProcess( 0, TouchEvent.FACEBOOK, this.OnTouchFacebook );

		this.touchEvent.SetProcess( 0, TouchEvent.AD, this.OnTouchAd );
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public override void Release()
	{
		// オブジェクト解放.
		if( this.m_ObjPanel != null ){
			// The Ad component is added to a child of this panel, so destroying the panel also
			// removes it.
			Object.Destroy( this.m_ObjPanel );
			m_ObjPanel = null;
		}

		// 基本機能を呼ぶ.
		base.Release();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// 背景更新.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// 有効化通知.
	/// </summary>
	public override void OnActiveEnable()
	{
		m_Active = true;

		// When the view becomes active again with a linked account, the convert button is disabled
		// once more. This does nothing if the panel has not been built yet.
		if( appUserParam.current.IsFacebookLinked() ) {
			DisableConvertButton();
		}
	}

	/// <summary>
	/// 無効化通知.
	/// </summary>
	public override void OnActiveDisable()
	{
		m_Active = false;
	}

	/// <summary>
	/// スタートイベント.
	/// </summary>
	private bool OnTouchStart( sysEventController.Message msg )
	{
		AudioController.Play("se08");

		// UserCheck decides between going straight to the next level and showing name entry first.
		m_State.RequestState( "UserCheck" );

		return false;
	}
	/// <summary>
	/// データ転送.
	/// </summary>
	private bool OnTouchTransit( sysEventController.Message msg )
	{
		AudioController.Play(GameDefines.SE_OK);

		// If the social SDK data object is not enabled, the user only gets an OK popup. Otherwise
		// a yes/no popup is shown; yes pushes the handoff login view and no has no callback.
		if(!sysMonoSingleton<FaceBookData>.instance.IsEnabled) {
			// fb利用不可.
			appCommonPopupView.InitParam iparam = new appCommonPopupView.InitParam(
				this.GetUIMessageFromLocalParam( "Panel_DataTransit", "facebook", "info04" ),									///< メッセージテキスト.
				this.GetUIMessageFromLocalParam( "System", "base", "ok" )										///< はいボタンテキスト.
			);

			// ポップアップ.
			this.viewController.Push( "fbpopup", new appCommonPopupView("fbpopup", iparam) );
		} else {
			appCommonPopupView.InitParam iparam = new appCommonPopupView.InitParam(
				this.GetUIMessageFromLocalParam( "Panel_DataTransit", "DataTransitConfirmation", "info00" ),									///< メッセージテキスト.
				this.GetUIMessageFromLocalParam( "System", "base", "yes" ),										///< はいボタンテキスト.
				() => {
					this.viewController.Push( "handoffConf", (sysViewBase)new appSystemHandoffFacebookLoginView("handoffConf") );
				},
				this.GetUIMessageFromLocalParam( "System", "base", "no" ),										///< いいえボタンテキスト.
				null
			);

			// ポップアップ.
			this.viewController.Push( "popup", new appCommonPopupView("popup", iparam) );
		}

		return false;
	}
	/// <summary>
	/// ＩＤコピー.
	/// </summary>
	private bool OnTouchClipBoard( sysEventController.Message msg )
	{
		AudioController.Play(GameDefines.SE_OK);

		// This copies the same public id that Panel_Initialize shows after "ID:".
		Clipper.Copy( appUserParam.current.PublicId );
		return false;
	}

	/// <summary>
	/// Facebook.
	/// </summary>
	private bool OnTouchFacebook( sysEventController.Message msg )
	{
		AudioController.Play(GameDefines.SE_OK);

		// This is the same availability check as in OnTouchTransit, but it returns early so that
		// neither branch below runs.
		if(!sysMonoSingleton<FaceBookData>.instance.IsEnabled) {
			// fb利用不可.
			appCommonPopupView.InitParam iparam = new appCommonPopupView.InitParam(
				this.GetUIMessageFromLocalParam( "Panel_DataTransit", "facebook", "info04" ),									///< メッセージテキスト.
				this.GetUIMessageFromLocalParam( "System", "base", "ok" )										///< はいボタンテキスト.
			);

			// ポップアップ.
			this.viewController.Push( "fbpopup", new appCommonPopupView("fbpopup", iparam) );
			return false;
		}

		// When logged in, the yes button leads to the fbLogout state. When not logged in, it
		// pushes the login view with true instead.
		if (FB.IsLoggedIn) {
			appCommonPopupView.InitParam iparam = new appCommonPopupView.InitParam(
				this.GetUIMessageFromLocalParam( "Panel_DataTransit", "facebook", "info02" ),									///< メッセージテキスト.
				this.GetUIMessageFromLocalParam( "System", "base", "yes" ),										///< はいボタンテキスト.
				() => {
					AudioController.Play(GameDefines.SE_OK);
					//	ログアウトしますか?
					//	はい						
					//	→ Facebookからログアウトします					
					//	→ State = FbLogoutです
					this.state.RequestState("fbLogout");
				},
				this.GetUIMessageFromLocalParam( "System", "base", "no" ),										///< いいえボタンテキスト.
				null
			);
			// ポップアップ.
			this.viewController.Push( "popup", new appCommonPopupView("popup", iparam) );
			return false;
		} else {
			// ポップアップを開く.
			appCommonPopupView.InitParam iparam = new appCommonPopupView.InitParam(
				this.GetUIMessageFromLocalParam( "Panel_DataTransit", "facebook", "info00" ),									///< メッセージテキスト.
				this.GetUIMessageFromLocalParam( "System", "base", "yes" ),										///< はいボタンテキスト.
				() => {
					AudioController.Play(GameDefines.SE_OK);
					this.viewController.Push( "facebook", new appFacebookLogInView("facebook",true) );
				},
				this.GetUIMessageFromLocalParam( "System", "base", "no" ),										///< いいえボタンテキスト.
				null
				);

			// ポップアップ.
			this.viewController.Push( "popup", new appCommonPopupView("popup", iparam) );
		}

		return false;
	}

	/// <summary>
	/// 広告.
	/// </summary>
	private bool OnTouchAd( sysEventController.Message msg )
	{
		// m_Ad is only set once Panel_Initialize finds the Banners object. Before that, an ad
		// touch is ignored and the handler returns false.
		if( m_Ad != null ){
			return m_Ad.OnTouch( msg );
		}

		return false;
	}

	// StateChange.
	protected override void StateChange( sysStateMachine state )
	{
	}

	// StateConnect_Begin.
	protected override void StateConnect_Begin( sysStateMachine state )
	{
		// Without a stored UUID there is no player to fetch, so the download check, message reload
		// and player fetch are all skipped and the panel is loaded straight away (after the user data
		// of a social session already open, which the data transfer reads).
		if (!OP13PlayerPrefs.Instance.HasUUID()) {
			TitleManager.ReleaseLoadingUI();
			state.RequestState (FB.IsLoggedIn ? "fbLogin" : "load");
			return;
		}

		// If any one of the three early tutorials is unfinished, the download check and message
		// reload are skipped and the player is fetched directly.
		bool isDoneFirstTutorial = appUserParam.current.IsDoneTutorial( appUserParam.TutotialStep.PLAYABLE_FIRST );
		bool isDoneUSOPTutorial = appUserParam.current.IsDoneTutorial( appUserParam.TutotialStep.PLAYABLE_USOP );
		bool isDoneEquipTutorial = appUserParam.current.IsDoneTutorial ( appUserParam.TutotialStep.PLAYABLE_EQUIP );
		if ( !isDoneFirstTutorial || !isDoneUSOPTutorial || !isDoneEquipTutorial ) {
			// 初期チュートリアルの途中であればノーマルバージョンアップ前と同じ名言処理にもどす.
			TitleManager.ReleaseLoadingUI();
			state.RequestState("apiPlayerGet");
			return;
		}

		// 差分チェック.
		state.RequestState( "downloadAll" );
	}

	// StateConnect_Main.
	protected override void StateConnect_Main( sysStateMachine state )
	{
	}

	// StateConnect_End.
	protected override void StateConnect_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// StateDownloadAll_Begin
	/// </summary>
	private void StateDownloadAll_Begin( sysStateMachine state )
	{
		// 容量注意ウインドウを有効化.
		appResources.instance.EnableConfirmDialog();
		// リソースリスト更新.
		appResources.instance.CheckDownloadListAll();
	}

	/// <summary>
	/// StateDownloadAll
	/// </summary>
	private void StateDownloadAll( sysStateMachine state )
	{
		// ダウンロード完了待ち
		if( appResources.instance.isDownloading ){
			// This runs every tick until the resource manager stops downloading. The confirm
			// dialog enabled in Begin stays on until End turns it off.
			return;
		}

		// リロード.
		state.RequestState( "reload" );
	}

	/// <summary>
	/// StateDownloadAll_End
	/// </summary>
	private void StateDownloadAll_End( sysStateMachine state )
	{
		// 容量注意ウインドウを無効化.
		appResources.instance.DisableConfirmDialog();
	}

	/// <summary>
	/// StateReloadAll_Begin
	/// </summary>
	private void StateReloadAll_Begin( sysStateMachine state )
	{
		// If the messages are not valid yet, they are loaded by a coroutine run on TitleManager,
		// and StateReloadAll polls isValid each tick. If they are already valid, the player fetch
		// is requested at once.
		if( !appMessageParam.isValid ){
			appMessageParam.Initialize();
			TitleManager.Instance.StartCoroutine( appMessageParam.Load() );
		}else{
			state.RequestState( "apiPlayerGet" );
		}
	}

	/// <summary>
	/// StateReloadAll
	/// </summary>
	private void StateReloadAll( sysStateMachine state )
	{
		if( !appMessageParam.isValid ){
			return;
		}
		state.RequestState( "apiPlayerGet" );
	}

	/// <summary>
	/// StateReloadAll_End
	/// </summary>
	private void StateReloadAll_End( sysStateMachine state )
	{
		// On the download path, the loading UI is released only when this state is left. The other
		// two paths release it in StateConnect_Begin instead.
		TitleManager.ReleaseLoadingUI();
	}

	/// <summary>
	/// StateAPIPlayerGet_Begin
	/// </summary>
	private void StateAPIPlayerGet_Begin( sysStateMachine state )
	{
		appNetElm_PlayerGet elm = new appNetElm_PlayerGet( );
		elm.OnError = (appNetworkElement _elm)=>
		{
			// Any network error reloads the whole Title level rather than retrying.
			ManagerBase.current.LoadLevelAsync( "Title" );
		};
		elm.OnSuccess = (appNetworkElement _elm)=>
		{
			appNetElm_PlayerGet.Response response = _elm.GetResponse<appNetElm_PlayerGet.Response>();
			// The next state depends on the response. A linked account goes to fbLogin. An
			// unlinked account that is still logged in to the SDK goes to fbAutoLogout. Every
			// other case goes to load. A null response requests nothing, so the machine stays in
			// apiPlayerGet.
			if( response != null ){
				// response反映
				appUserParam.current.SetParam( response );

				// FBコントローラが生成されている？
				if (sysMonoSingleton<FaceBookData>.instance.IsEnabled) {

					// ログイン済み.
					if( appUserParam.current.IsFacebookLinked() ) {

						// Facebookに再ログインしにゆく
						state.RequestState("fbLogin");

					} else {
						// ログインしていない.
						if( FB.IsLoggedIn ) {
							// FBログアウトする
							state.RequestState("fbAutoLogout");

						} else {
							state.RequestState( "load" );
						}
					}

				} else {
					state.RequestState( "load" );
				}
			}
		};
		// Adding the element only queues it; the callbacks above run later, when the request
		// finishes.
		appNetwork.instance.RequestAdd( elm );
	}

	/// <summary>
	/// StateFbLogin_Begin
	/// </summary>
	private void StateFbLogin_Begin( sysStateMachine state )
	{
		// FASEBOOKにログインしているかどうか
		if( FB.IsLoggedIn ) {
			// An existing session only needs the user data; otherwise a login is started. In both
			// cases StateFbLogin_Main waits for IsBusy to clear and then moves to load, whatever
			// the outcome was.
			sysMonoSingleton<FaceBookData>.instance.RequestUserData ();
		} else {
			// Facebookにログインしにゆく
			sysMonoSingleton<FaceBookData>.instance.RequestLogIn();
		}
	}

	/// <summary>
	/// StateFbLogin_Main
	/// </summary>
	private void StateFbLogin_Main( sysStateMachine state )
	{
		// Facebookデータが取得できるまでまつ
		if (!sysMonoSingleton<FaceBookData>.instance.IsBusy) {
			state.RequestState("load");
		}
	}

	/// <summary>
	/// StateFbLogin_End
	/// </summary>
	private void StateFbLogin_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// StateFbAutoLogout_Begin
	/// </summary>
	private void StateFbAutoLogout_Begin( sysStateMachine state )
	{
        // This logout is started because the account is not linked while the SDK still reports a
        // logged-in user.
        sysMonoSingleton<FaceBookData>.instance.RequestLogOutWithoutCoop ();
	}

	/// <summary>
	/// StateFbAutoLogout_Main
	/// </summary>
	private void StateFbAutoLogout_Main( sysStateMachine state )
	{
		// Facebookデータが取得できるまでまつ
		if (!sysMonoSingleton<FaceBookData>.instance.IsBusy) {
			state.RequestState("load");
		}
	}

	/// <summary>
	/// StateFbAutoLogout_End
	/// </summary>
	private void StateFbAutoLogout_End( sysStateMachine state )
	{
		// The notice is pushed when the state ends, that is after load has been requested. Its OK
		// button only plays a sound.
		appCommonPopupView.InitParam iparam = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam( "Panel_DataTransit", "facebook", "info03" ),	///< メッセージテキスト.
			this.GetUIMessageFromLocalParam( "System", "base", "ok" ),					///< はいボタンテキスト.
			() => {
				AudioController.Play(GameDefines.SE_OK);
			}
		);

		// ポップアップ.
		this.viewController.Push( "popup2", new appCommonPopupView("popup2", iparam) );
	}

	/// <summary>
	/// StateFbLogout_Begin
	/// </summary>
	private void StateFbLogout_Begin( sysStateMachine state )
	{
		sysMonoSingleton<FaceBookData>.instance.RequestLogOut ();
	}

	/// <summary>
	/// StateFbLogout_Main
	/// </summary>
	private void StateFbLogout_Main( sysStateMachine state )
	{
		// ログアウトするまでまつ
		if( !sysMonoSingleton<FaceBookData>.instance.IsBusy){
			// If the SDK still reports a login after the busy flag clears, the view returns to
			// main without the notice. Otherwise it moves to the logged-out notice.
			if( FB.IsLoggedIn ){
				// ログアウトに失敗している（）
				state.RequestState("main");
			} else {
				state.RequestState("fbLogoutNotice");
			}
		}
	}

	/// <summary>
	/// StateFbLogout_End
	/// </summary>
	private void StateFbLogout_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// StateFbLogoutNotice_Begin
	/// </summary>
	private void StateFbLogoutNotice_Begin( sysStateMachine state )
	{
		//	■ログアウトしました
		appCommonPopupView.InitParam iparam = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam( "Panel_DataTransit", "facebook", "info03" ),	///< メッセージテキスト.
			this.GetUIMessageFromLocalParam( "System", "base", "ok" ),					///< はいボタンテキスト.
			() => {
				// The OK callback and the final callback argument both return to main, so either
				// way the popup ends leads back to input.
				AudioController.Play(GameDefines.SE_OK);
				//	OKボタンを押下すると閉じる				
				state.RequestState ("main");
			},
			null,
			null,
			() => {
				AudioController.Play(GameDefines.SE_OK);
				state.RequestState ("main");
			}
		);

		// ポップアップを開く
		this.viewController.Push( "popup2", new appCommonPopupView("popup2", iparam) );
	}

	/// <summary>
	/// StateUserCheck_Begin
	/// </summary>
	private void StateUserCheck_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// StateUserCheck_Main
	/// </summary>
	private void StateUserCheck_Main( sysStateMachine state )
	{
		// チェック結果OK.
		const bool isOK = true;

		// エラーチェック.
		if( isOK ){
			m_State.RequestState( "main" );
			// A stored UUID goes straight to the next level. Without one, the name entry view is
			// pushed, and its callback moves on only if TitleManager still exists.
			if (OP13PlayerPrefs.Instance.HasUUID())
				TitleManager.Instance.RequestNextLevel();
			else
				viewController.ClosePush ("name", new appNameEntryView ("name", delegate {
					if (TitleManager.Instance != null)
						TitleManager.Instance.RequestNextLevel ();
				}));
		}else{
			m_State.RequestState( "Quit" );
		}
	}

	/// <summary>
	/// StateUserCheck_End
	/// </summary>
	private void StateUserCheck_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// StateQuit_Begin
	/// </summary>
	private void StateQuit_Begin( sysStateMachine state )
	{
	}
	
	/// <summary>
	/// StateQuit_Main
	/// </summary>
	private void StateQuit_Main( sysStateMachine state )
	{
		// Quit leaves through idle, so its End step and Application.Quit run when that transition
		// happens.
		m_State.RequestState( "idle" );
	}
	
	/// <summary>
	/// StateQuit_End
	/// </summary>
	private void StateQuit_End( sysStateMachine state )
	{
		Debug.Log( "アプリ終了" );
		Application.Quit();
	}

	/// <summary>
	/// StateLoad_Begin.
	/// </summary>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
		// リソースリクエスト.
		this.loader.RequestResource( "title", @"Prefabs/UI/Panel_Title.prefab", typeof(GameObject) );
	}

	/// <summary>
	/// StateLoad_End.
	/// </summary>
	protected override void StateLoad_End( sysStateMachine state )
	{
		// This reads the "title" request made in StateLoad_Begin. If the request info or its asset
		// is null, no panel is created and the request info is kept.
		sysLoader.RequestInfo info = this.loader.GetRequestInfo( "title" );
		if( info != null )
		{
			Object obj = info.asset;

			// The panel is parented under the MainAnchor-tagged object and its scale is reset
			// before Panel_Initialize runs, which looks up children by path under it.
			if (obj != null)
			{

				// オブジェクトのインスタンス化.
				m_ObjPanel = OP13Util.InstantiateUIObject(obj);

				// アタッチ.
				if (m_ObjPanel != null)
				{
					// 親アンカーへ.
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");

					// スケール補正.
					m_ObjPanel.transform.ResetLocalScale();

					// パネル初期化.
					this.Panel_Initialize();
				}

				// リクエスト情報を破棄.
				this.loader.RemoveRequestInfo( info );
			}
		}
	}

	/// <summary>
	/// Panel_Initialize
	/// </summary>
	private void Panel_Initialize()
	{
		this.SetViewButtonMessage( this.m_ObjPanel, "START",		@"Anchor_Center/start" );
		this.SetViewButtonMessage( this.m_ObjPanel, "DATATRANSIT",	@"Anchor_Center/convert" );
		this.SetViewButtonMessage( this.m_ObjPanel, "CLIPBOARD",	@"Anchor_BottomRight/button_copy" );
		// Both social buttons are bound to FACEBOOK, and the binding is made before their
		// visibility is set below.
		this.SetViewButtonMessage( this.m_ObjPanel, "FACEBOOK",		@"Anchor_Center/Facebook/ButtonFaceBook_IN" );
		this.SetViewButtonMessage( this.m_ObjPanel, "FACEBOOK",		@"Anchor_Center/Facebook/ButtonFaceBook_OUT" );
		this.SetViewButtonMessage( this.m_ObjPanel, "AD",			@"Anchor_BottomLeft/Banners/Texture" );

		// FBボタン初期化.
		this.m_FacebookInButton = this.FindObject( this.m_ObjPanel, @"Anchor_Center/Facebook/ButtonFaceBook_IN" );
		// The In button starts visible and the Out button hidden. StateMain_Main corrects this
		// each tick from FB.IsLoggedIn.
		if (this.m_FacebookInButton != null) {
			this.m_FacebookInButton.SetActive (true);
		}
		this.m_FacebookOutButton = this.FindObject( this.m_ObjPanel, @"Anchor_Center/Facebook/ButtonFaceBook_OUT" );
		if (this.m_FacebookOutButton != null) {
			this.m_FacebookOutButton.SetActive (false);
		}

		// ロゴ設定
		GameObject objLogo = this.FindObject( this.m_ObjPanel, @"Anchor_Center/logo" );
		if( objLogo != null ){
			UISprite sprite = objLogo.GetComponent<UISprite>();
			if( sprite != null ){
				sprite.spriteName = "title_logo_ww";
			}
		}
		// バージョン情報表示
		GameObject objVersion = this.FindObject( this.m_ObjPanel, @"Anchor_TopLeft/Ver/Ver" );
		if( objVersion != null ){
			UILabel labelVersion = objVersion.GetComponent<UILabel>();
			if( labelVersion != null ){
				labelVersion.text = string.Format( "Version:{0}", Utilitys.GetBundleVersion() );
			}
		}
		// ID表示
		GameObject objID = this.FindObject( this.m_ObjPanel, @"Anchor_TopLeft/ID/ID" );
		if( objID != null ){
			string ID = appUserParam.current.PublicId;
			// An empty id or "0" counts as having no account: the ID label is hidden and the
			// social In button is disabled. The button's UIButton component is used without a null
			// check.
			if( string.IsNullOrEmpty( ID ) || ID == "0" ){
				objID.SetActive( false );

				if (this.m_FacebookInButton != null) {
					UIButton btn = this.m_FacebookInButton.GetComponent<UIButton>();
					btn.isEnabled = false;
				}
			}else{
				UILabel labelVersion = objID.GetComponent<UILabel>();
				if( labelVersion != null ){
					labelVersion.text = "ID:" + appUserParam.current.PublicId;
				}
			}
		}

		// Data transfer is turned off when the account is already linked or a UUID is stored
		// locally.
		if( appUserParam.current.IsFacebookLinked() || OP13PlayerPrefs.Instance.HasUUID()) {
			DisableConvertButton();
		}

		// 広告を読み込む.
		GameObject objAd = this.FindObject( this.m_ObjPanel, @"Anchor_BottomLeft/Banners" );
		if( objAd != null ){
			// コンポーネント追加.
			this.m_Ad = objAd.AddComponent<Ad>();
			if( m_Ad != null )
			{
				this.m_Ad.SetAdList( TitleManager.Instance.AdList );
			}
		}
	}

	/// <summary>
	/// StateOpen_Begin.
	/// </summary>
	protected override void StateOpen_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// StateOpen_Main.
	/// </summary>
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// Open does no animation and goes straight to main on its first tick.
		state.RequestState( "main" );
	}

	/// <summary>
	/// StateOpen_End.
	/// </summary>
	protected override void StateOpen_End( sysStateMachine state )
	{
		// 開き終わり.
		m_OpenEnd	= true;

		// The panel is shown only when opening finishes, and StateClose_End hides it again when
		// closing finishes.
		if( m_ObjPanel != null && m_ObjPanel.activeSelf == false ){
			m_ObjPanel.SetActive( true );
		}
	}


	/// <summary>
	/// StateClose_Begin.
	/// </summary>
	protected override void StateClose_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// StateClose_Main.
	/// </summary>
	protected override void StateClose_Main( sysStateMachine state )
	{
		state.RequestState( "idle" );
	}

	/// <summary>
	/// StateClose_End.
	/// </summary>
	protected override void StateClose_End( sysStateMachine state )
	{
		// 閉じ終わり.
		m_CloseEnd	= true;

		if( m_ObjPanel != null && m_ObjPanel.activeSelf == true ){
			m_ObjPanel.SetActive( false );
		}
	}

	/// <summary>
	/// StateMain_Begin.
	/// </summary>
	protected override void StateMain_Begin( sysStateMachine state )
	{
		// 入力受付開始.
		this.OnInputEnable();
	}

	/// <summary>
	/// StateMain_Main.
	/// </summary>
	protected override void StateMain_Main( sysStateMachine state )
	{
		// Both social button fields must have been found in Panel_Initialize before main runs,
		// because they are used here without a null check.
		if( FB.IsLoggedIn ) {
			this.m_FacebookInButton.SetActive (false);
			this.m_FacebookOutButton.SetActive (true);
		} else {
			this.m_FacebookInButton.SetActive (true);
			this.m_FacebookOutButton.SetActive (false);
		}
	}

	/// <summary>
	/// StateMain_End.
	/// </summary>
	protected override void StateMain_End( sysStateMachine state )
	{
		// 入力受付終了.
		this.OnInputDisable();
	}

	/// <summary>
	/// データ引継ぎボタン無効化.
	/// </summary>
	private void DisableConvertButton()
	{
		// This can be called before the panel exists, for example from OnActiveEnable, and then it
		// does nothing.
		if( this.m_ObjPanel == null ){ return; }

		GameObject obj = this.FindObject( this.m_ObjPanel, @"Anchor_Center/convert" );
		if( obj != null )
		{
			// Passing true also collects buttons on inactive children. SetState(Disabled, true)
			// followed by UpdateColor(true) makes each button show its disabled color right away.
			UIButton[] buttons = obj.GetComponentsInChildren<UIButton>(true);
			foreach( UIButton button in buttons ){	
				// 無効化
				button.isEnabled = false;
				// Disable時の色変更
				button.SetState(UIButtonColor.State.Disabled, true);
				button.UpdateColor(true);
			}
		}
	}
}
