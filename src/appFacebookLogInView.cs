/*
 * Runs Facebook login for a view that removes itself once the flow ends. On open it pops at once
 * if already logged in; otherwise it logs in with coop when coop is requested and the account is
 * already linked, and without coop in every other case. After a non-coop login with coop
 * requested, it asks the server whether the Facebook account is already owned; a duplicate shows a
 * yes/no popup that either links anyway ("sendFB") or logs out and shows a notice. The login, link
 * and logout states poll FaceBookData.IsBusy in their Main handlers, then request "idle", and
 * their End handlers pop the view and may push a result popup. EndFlg stops back-key handling once
 * the flow has ended.
 */
using UnityEngine;

public class appFacebookLogInView : sysViewBase
{
	// タッチイベントID列挙
	private enum TouchEvent
	{
		RETURN = 0,

		/// <summary>
		/// MAX is the count passed to touchEvent.Initialize; new events belong above it.
		/// </summary>
		MAX
	}

	//終了フラグ
	private bool EndFlg = false;

	//Facebook連携されているフラグ
	private bool m_IsFacebookLinked = false;

	//共闘するかどうか
	private bool m_Coop = true;

	/// <summary>
	/// Initializes a new instance of the <see cref="appFacebookLogInView"/> class.
	/// </summary>
	public appFacebookLogInView(string id ,bool coop) : base(id)
	{
		// Chooses both the login path in StateOpen_Main and whether the duplicate check runs after
		// a non-coop login.
		m_Coop = coop;
	}
	
	/// <summary>
	/// 初期化.
	/// </summary>
	/// <param name="controller">ビュー管理クラス.</param>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		//Playerチェック
		this.state.AddState("playerCheck", new sysStateMachine.StateMethod(this.State_PlayerCheckBegin), new sysStateMachine.StateMethod(this.State_PlayerCheckMain), new sysStateMachine.StateMethod(this.State_PlayerCheckEnd));
		//facebookLoginWithCoop
		this.state.AddState("loginWithCoop", new sysStateMachine.StateMethod(this.State_LoginWithCoopBegin), new sysStateMachine.StateMethod(this.State_LoginWithCoopMain), new sysStateMachine.StateMethod(this.State_LoginWithCoopEnd));
		//facebookLoginWithoutCoop
		this.state.AddState("loginWithoutCoop", new sysStateMachine.StateMethod(this.State_LoginWithoutCoopBegin), new sysStateMachine.StateMethod(this.State_LoginWithoutCoopMain), new sysStateMachine.StateMethod(this.State_LoginWithoutCoopEnd));
		//facebook登録通信
		this.state.AddState("sendFB", new sysStateMachine.StateMethod(this.State_SendFBBegin), new sysStateMachine.StateMethod(this.State_SendFBMain), new sysStateMachine.StateMethod(this.State_SendFBEnd));
		//facebookログアウト
		this.state.AddState("fbLogOut", new sysStateMachine.StateMethod(this.State_FbLogoutBegin), new sysStateMachine.StateMethod(this.State_FbLogoutMain), new sysStateMachine.StateMethod(this.State_FbLogoutEnd));
		//faebookログアウト通知
		this.state.AddState("fbLogoutNotice", new sysStateMachine.StateMethod(this.State_FbLogoutNoticeBegin));

		// Read once here; StateOpen_Main decides the login path from this snapshot, not from a
		// fresh query.
		m_IsFacebookLinked = appUserParam.current.IsFacebookLinked();

		// イベント初期化
		this.touchEvent.Initialize( (int)TouchEvent.MAX );
		this.touchEvent.SetProcess( (int)TouchEvent.RETURN, appFacebookLogInView.TouchEvent.RETURN, this.OnTouchReturn );
	}

	/// <summary>
	/// 破棄.
	/// </summary>
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update()
	{
		base.Update();

		// Once EndFlg is set by a failed login or the back key, only base.Update runs, so the back
		// key is no longer checked.
		if( this.EndFlg == true)
		{
			return;				// 終了するときは何もしない
		}

		// 通信中は何もしない
		CheckAndroidBackKey();
	}

	/// <summary>
	/// 背景更新.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// タッチ戻る通知.
	/// </summary>
	protected override bool OnTouchReturn(sysEventController.Message msg)
	{
		// The return touch does nothing here; leaving is handled only through the Android back key
		// check in Update.
		return false;
	}

	

	protected override void StateChange(sysStateMachine state)
	{
	}

	/// <summary>
	/// ユーザー重複チェックのbegin
	/// </summary>
	/// <param name="state">State.</param>
	private void State_PlayerCheckBegin(sysStateMachine state)
	{

		// Asks the server whether the logged-in Facebook user id is already registered to a
		// player.
		appNetElm_PlayerFacebookCheck api = new appNetElm_PlayerFacebookCheck(sysMonoSingleton<FaceBookData>.instance.GetUserData().id);

		// On error the state goes idle and the view pops without linking.
		api.OnError	= (appNetworkElement elm) =>
			{
				//スタンバイへ
				state.RequestState("idle");
				viewController.Pop();
			};

		api.OnSuccess = (appNetworkElement elm) =>
			{
				//FB登録済み
				if ( api.FacebookStatus == appNetElm_PlayerFacebookCheck.owner_status.USER_DOUBLE )
				{
					// "Yes" links this player anyway through sendFB; "No" and the last callback
					// both log the Facebook user out and lead to the logout notice.
					appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
						sysViewBaseExtention.GetUIMessageFromLocalParam(this, "Panel_DataTransit", "DataTransitConfirmation", "info04"),	
						sysViewBaseExtention.GetUIMessageFromLocalParam(this, "System", "base", "yes"),
						() => {

							AudioController.Play( GameDefines.SE_OK );

							//登録者(今いるユーザー)
							state.RequestState("sendFB");

						},
						sysViewBaseExtention.GetUIMessageFromLocalParam(this, "System", "base", "no"),
						() => {
							
							AudioController.Play( GameDefines.SE_CANCEL );

							//本人のFacebookをログアウトさせる
							state.RequestState("fbLogOut");
						},
						() => {
							
							AudioController.Play( GameDefines.SE_CANCEL );
							
							//本人のFacebookをログアウトさせる
							state.RequestState("fbLogOut");
						});
					viewController.Push( "popup_check_override", new appCommonPopupView("popup_check_override" , param) );

				}else{

					//初回登録
					state.RequestState("sendFB");

				}
			};


		appNetwork.instance.RequestAdd(api);

	}

	private void State_PlayerCheckMain(sysStateMachine state)
	{
	}

	private void State_PlayerCheckEnd(sysStateMachine state)
	{
	}

	/// <summary>
	/// 共闘ログインステートの開始
	/// </summary>
	/// <param name="state">State.</param>
	private void State_LoginWithCoopBegin(sysStateMachine state)
	{
		sysMonoSingleton<FaceBookData>.instance.RequestLogIn();
	}

	/// <summary>
	/// 共闘ログインステートのメイン
	/// </summary>
	/// <param name="state">State.</param>
	private void State_LoginWithCoopMain(sysStateMachine state)
	{
		// Polls until the login request finishes, then always goes idle; the End handler decides
		// which popup, if any, follows.
		if(!sysMonoSingleton<FaceBookData>.instance.IsBusy) { 
			
			//ログインされていなかったら終了させる
			if(!FB.IsLoggedIn) { 
				
				// A failed or cancelled login marks the flow as ended so the back key is ignored
				// from then on.
				this.EndFlg = true;
			}
			state.RequestState("idle");
		}
	}
	
	private void State_LoginWithCoopEnd(sysStateMachine state)
	{
		// On success this view is popped before the notice is pushed, so the notice is left on
		// top; on failure the view only pops.
		if (FB.IsLoggedIn)
		{
			appCommonPopupView.InitParam loginNotice = new appCommonPopupView.InitParam ( 
				sysViewBaseExtention.GetUIMessageFromLocalParam(this, "Panel_DataTransit", "facebook", "info01"),
				sysViewBaseExtention.GetUIMessageFromLocalParam(this, "System", "base", "ok"));

			viewController.Pop();
			viewController.Push ("popup_LoginWithCoopEnd", new appCommonPopupView("popup_LoginWithCoopEnd", loginNotice));
		} else {
			viewController.Pop();
		}
	}

	/// <summary>
	/// 共闘しないログインステートの開始
	/// </summary>
	/// <param name="state">State.</param>
	private void State_LoginWithoutCoopBegin(sysStateMachine state)
	{
		sysMonoSingleton<FaceBookData>.instance.RequestLogInWithoutCoop();
	}
	
	private void State_LoginWithoutCoopMain(sysStateMachine state)
	{
		if(!sysMonoSingleton<FaceBookData>.instance.IsBusy) { 
			
			//ログインされていなかったら終了させる
			if(!FB.IsLoggedIn) { 
				
				this.EndFlg = true;
			}
			// Only a successful login with coop requested goes on to the duplicate check; a
			// non-coop request or a failed login goes idle and the End handler pops.
			state.RequestState((FB.IsLoggedIn && m_Coop) ? "playerCheck" : "idle");
		}

	}

	private void State_LoginWithoutCoopEnd(sysStateMachine state)
	{
		if (FB.IsLoggedIn)
		{

			// A coop request from an unlinked account logs in first, then runs the duplicate check
			// before linking: Main requests "playerCheck" itself, as a request made here would be
			// overridden by "open" once the view is idle.
			if(!m_Coop)
			{
				viewController.Pop();
			}
			


		} else {

			viewController.Pop();

		}
	}

	/// <summary>
	/// 共闘登録ステートの開始
	/// </summary>
	/// <param name="state">State.</param>
	private void State_SendFBBegin(sysStateMachine state)
	{
		
		// Links the current player to the logged-in Facebook account; SendFBMain waits for it to
		// finish.
		sysMonoSingleton<FaceBookData>.instance.RequestCoop();
		
	}

	private void State_SendFBMain(sysStateMachine state)
	{
		if(!sysMonoSingleton<FaceBookData>.instance.IsBusy) { 
			
			//ログインされていなかったら終了させる
			if(!FB.IsLoggedIn) { 
				
				this.EndFlg = true;
			}
			// After linking ends the state always goes idle; SendFBEnd then shows the success
			// notice only when still logged in.
			state.RequestState("idle");
		}
		
	}

	private void State_SendFBEnd(sysStateMachine state)
	{
		if (FB.IsLoggedIn)
		{
			appCommonPopupView.InitParam loginNotice = new appCommonPopupView.InitParam ( 
				sysViewBaseExtention.GetUIMessageFromLocalParam(this, "Panel_DataTransit", "facebook", "info01"),
				sysViewBaseExtention.GetUIMessageFromLocalParam(this, "System", "base", "ok"));

			viewController.Pop();
			viewController.Push ("popup_SendFBEnd", new appCommonPopupView("popup_SendFBEnd", loginNotice));
		} else {
			viewController.Pop();
		}
	}



	/// <summary>
	/// Facebookログアウトのbegin
	/// </summary>
	/// <param name="state">State.</param>
	private void State_FbLogoutBegin(sysStateMachine state)
	{
		// The logout request is polled in State_FbLogoutMain, which chooses between closing and
		// the notice.
		sysMonoSingleton<FaceBookData>.instance.RequestLogOut();

	}

	/// <summary>
	/// Facebookログアウトのmain
	/// </summary>
	/// <param name="state">State.</param>
	private void State_FbLogoutMain(sysStateMachine state)
	{
		if(!sysMonoSingleton<FaceBookData>.instance.IsBusy) { 
			// Still logged in after the request means the logout did not take effect, so the view
			// closes without a notice; otherwise the notice is shown.
			if(FB.IsLoggedIn) { 
				//終了
				state.RequestState("idle");
				viewController.Pop();
			}else{
				//ログアウト済み
				state.RequestState("fbLogoutNotice");
			}
		}

	}

	/// <summary>
	/// Facebookログアウトのend
	/// </summary>
	/// <param name="state">State.</param>
	private void State_FbLogoutEnd(sysStateMachine state)
	{

	}



	/// <summary>
	/// Facebookログアウト通知のbegin
	/// </summary>
	/// <param name="state">State.</param>
	private void State_FbLogoutNoticeBegin(sysStateMachine state)
	{
		
		// Both callbacks play the OK sound, go idle and pop, so dismissing the notice either way
		// closes this view.
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			sysViewBaseExtention.GetUIMessageFromLocalParam(this, "Panel_DataTransit", "facebook", "info03"),	
			sysViewBaseExtention.GetUIMessageFromLocalParam(this, "System", "base", "ok"),
			() =>
			{
				AudioController.Play( GameDefines.SE_OK );
				
				state.RequestState("idle");
				
				viewController.Pop();
			},
			null,
			null,
			() =>
			{
				AudioController.Play( GameDefines.SE_OK );

				state.RequestState("idle");
				
				viewController.Pop();
			});

		viewController.Push( "popup_FbLogoutNotice", new appCommonPopupView("popup_FbLogoutNotice", param) );
	}


	/// <summary>
	/// ステート -> Open begin Sta
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート -> Open Sta
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Example: not logged in, coop true, not yet linked gives "loginWithoutCoop", which then
		// goes on to "playerCheck"; coop true and already linked gives "loginWithCoop".
		if (FB.IsLoggedIn)
		{
			state.RequestState("idle");
			viewController.Pop(); 
		}
		else
		{
			if (m_Coop)
			{
				if(m_IsFacebookLinked){
					//共闘ログインへ
					state.RequestState("loginWithCoop");
				}else{
					//非共闘ログインへ
					state.RequestState("loginWithoutCoop");
				}	
			}else{

				//非共闘ログインへ
				state.RequestState("loginWithoutCoop");
			}
		}
	}

	/// <summary>
	/// ステート -> Open End
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateOpen_End(sysStateMachine state)
	{
		// OPEN 完了フラグOn
		m_OpenEnd = true;	
	}

	/// <summary>
	/// ステート -> Close Begin
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート -> Cloes Main
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Close finishes at once; there is no closing animation to wait for.
		state.RequestState("idle");
	}

	/// <summary>
	/// ステート -> Close End
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateClose_End(sysStateMachine state)
	{
		//閉じた
		m_CloseEnd = true;
	}

	/// <summary>
	/// ステート -> Main Begin
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateMain_Begin(sysStateMachine state)
	{
		// Input is enabled only while in the main state and disabled again in StateMain_End.
		OnInputEnable();
	}

	/// <summary>
	/// ステート -> Main Main
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateMain_Main(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート -> Main End
	/// </summary>
	/// <param name="state">ステート管理クラス.</param>
	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();
	}



	/// <summary>
	/// Androidバックキー検知
	/// </summary>
	private void CheckAndroidBackKey()
	{
		// The back key is ignored while a network request is running or FaceBookData is busy, so a
		// running request is not interrupted by a pop.
		if ((appNetwork.instance != null) && appNetwork.instance.IsConnecting)
		{
			return;		
		}

		if ((sysMonoSingleton<FaceBookData>.instance!=null)&&sysMonoSingleton<FaceBookData>.instance.IsBusy)
		{	//通信中は何もしない
			return;
		}

		if (Input.GetKeyDown(KeyCode.Escape))
		{	//Androidの戻るボタンを押したもしくはバックキー
			this.OnClickAndroidBackKey();
		}
	}

	/// <summary>
	/// 閉じるボタン処理
	/// </summary>
	private void OnClickAndroidBackKey()
	{	//ポップアップを閉じる処理
		// The back key acts only in the "main" state: it requests a logout, ends the flow and pops
		// immediately without waiting for the logout to finish.
		if(state.GetCurrentStateName() == "main"){
					
			//本人のFacebookをログアウトさせる
			sysMonoSingleton<FaceBookData>.instance.RequestLogOut();


			EndFlg = true;

			viewController.Pop();
			
		}	
	}
}
