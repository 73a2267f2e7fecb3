/*
 * Runs a view as a chain of named states that decides whether a Facebook app request (invite) may
 * be sent, makes sure Facebook is enabled, logged in and not flagged by the server, then sends the
 * request and reports the result in popups. The connect handlers pick the first state from the
 * invitation checks, fbCheck asks the server about the link, and StateMain_Main starts
 * fbAppRequest. The send result comes back through the shared Common.Instance.valueList field
 * "AppRequestSuccess", which Release clears. Release also runs the caller's close callback.
 */
using UnityEngine;

public class appFBSendAppRequestView : appViewBase
{

	/// <summary>
	/// Touch slots for this view: RETURN is wired to OnTouchReturn, and MAX sizes the touch table.
	/// </summary>
	enum TouchEvent
	{
		RETURN,
		MAX
	}

	/// <summary>
	/// Set only in StateConnect_Begin and read in StateConnect_Main; it stays false when neither
	/// invitation check runs.
	/// </summary>
	private bool m_CanSendRequest;

	/// <summary>
	/// Chooses between two paths. When true, the invitation status is checked and notice popups
	/// explain refusals. When false, the popup status is used and refusals close the view without a
	/// message.
	/// </summary>
	private bool m_FBLogIn;

	/// <summary>
	/// Optional callback invoked from Release; null means nothing is called.
	/// </summary>
	private System.Action m_OnClose;

	public appFBSendAppRequestView(string id)
		:
		base(id)
	{ }

	public appFBSendAppRequestView(string id,bool LogInPopupFlg)
		:
		base(id)
	{
		m_FBLogIn = LogInPopupFlg;
	}

	public appFBSendAppRequestView(string id, bool LogInPopupFlg, System.Action onClose)
		:
		base(id)
	{
		m_FBLogIn = LogInPopupFlg;
		m_OnClose = onClose;
	}

	/// <summary>
	/// Registers the extra states that the state handlers below move between by name; the connect,
	/// main and idle handlers come from the base class.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		Debug.Log("FB App Request Send");

		// Reached only when m_FBLogIn is true and the invitation check refused sending.
		state.AddState("hadSendNotice", new sysStateMachine.StateMethod(StateHadSendNotice_Begin));

		//FB接続確認
		state.AddState("fbCheck", new sysStateMachine.StateMethod(
			StateFbCheck_Begin));

		//FBログイン
		state.AddState("fbLogin", new sysStateMachine.StateMethod(
			StateFbLogin_Begin), new sysStateMachine.StateMethod(
			StateFbLogin_Main));
		//FBログイン完了通知
		state.AddState("fbLoginNotice", new sysStateMachine.StateMethod(
			StateFbLoginNotice_Begin));

		//Facebookアプリ招待
		state.AddState("fbAppRequest", new sysStateMachine.StateMethod(
			StateFbAppRequest_Begin), new sysStateMachine.StateMethod(
			StateFbAppRequest_Main));

		//Facebook招待完了通知
		state.AddState("fbRequestSendNotice", new sysStateMachine.StateMethod(
			StateFbRequestSendNotice_Begin));
		//ログアウト
		state.AddState("fbAutoLogout", new sysStateMachine.StateMethod(
			StateFbAutoLogout_Begin), new sysStateMachine.StateMethod(
			StateFbAutoLogout_Main), new sysStateMachine.StateMethod(
			StateFbAutoLogout_End));

		// MAX is the slot count, so every TouchEvent value below it has a valid index.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)TouchEvent.RETURN, appFBSendAppRequestView.TouchEvent.RETURN, OnTouchReturn);
	}

	/// <summary>
	/// Cleanup when the view is torn down, whatever path it took.
	/// </summary>
	public override void Release()
	{
		base.Release();
		// The close callback runs after base.Release and before the shared flags change.
		if (m_OnClose != null) {
			m_OnClose();
		}
		// Removing the flag keeps a result from this view from being read by the next send.
		// "SentAppRequest" is set to true even when no request was actually sent.
		Common.Instance.valueList.RemoveField ("AppRequestSuccess");
		Common.Instance.valueList.SetField ("SentAppRequest", true);

	}

	public override void Update()
	{
		base.Update();
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// Hides all four home UI buttons while this view is active; OnActiveDisable turns them back
	/// on.
	/// </summary>
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		m_Active = true;
		if(HomeManager.Instance != null) {
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if (HomeManager.Instance != null) {
			HomeManager.Instance.SetHomeUIButtons (true, true, true, true);
		}
	}

	#region StateMachine
	protected override void StateChange(sysStateMachine state)
	{

	}

	/// <summary>
	/// With m_FBLogIn false and the player not logged in, m_CanSendRequest keeps its false default,
	/// so StateConnect_Main closes the view.
	/// </summary>
	protected override void StateConnect_Begin(sysStateMachine state)
	{
		if(m_FBLogIn) {
			m_CanSendRequest = appUserParam.current.CheckInvitationStatus();
		} else {
			if(FB.IsLoggedIn) {
				m_CanSendRequest = appUserParam.current.CheckInvitationPopupStatus();
			}
		}
	}
	/// <summary>
	/// Three outcomes: sending allowed goes to fbCheck; refused with m_FBLogIn shows the
	/// hadSendNotice popup; refused without it pops the view and idles.
	/// </summary>
	protected override void StateConnect_Main(sysStateMachine state)
	{
		if(m_CanSendRequest) {
			state.RequestState("fbCheck");
		} else {
			if(m_FBLogIn) {
				state.RequestState ("hadSendNotice");
			} else {
				viewController.Pop();
				state.RequestState("idle");
			}

		}
	}
	protected override void StateConnect_End(sysStateMachine state)
	{

	}

	/// <summary>
	/// Both the OK button and the other close action pop the popup and idle, so the view ends
	/// either way.
	/// </summary>
	protected void StateHadSendNotice_Begin(sysStateMachine state){
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromMessageParam ("Common", "Popup", "info07"), 
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			() => {
				viewController.Pop ();
				state.RequestState ("idle");
			},
			null,
			null,
			() => {
				viewController.Pop ();
				state.RequestState ("idle");
			});
		viewController.Push ("cannotsendpopup", new appCommonPopupView ("cannotsendpopup", param));
	}

	//フェイスブック接続状態確認
	private void StateFbCheck_Begin(sysStateMachine state)
	{
		//		facebook連携がオンであり、ログインしているか
		if(FaceBookData.instance.IsEnabled && FB.IsLoggedIn) {
			//フェイスブック連携時のログイン異常があるかチェックする
			appNetElm_PlayerFacebookCheck api = new appNetElm_PlayerFacebookCheck(FaceBookData.instance.GetUserData().id);
			// A failed server check leaves this view and loads the Title level.
			api.OnError = (elm) => {
				// 異常時はタイトルに飛ばす
				ManagerBase.current.LoadLevelAsync("Title");
			};
			// A FACEBOOK_LINKED status, with Facebook still enabled and logged in when the reply
			// arrives, forces a logout. Any other status continues to "load".
			api.OnSuccess = (elm) => {
				if((api.FacebookStatus == (int)Define.FacebookLinkType.FACEBOOK_LINKED)
					&& FaceBookData.instance.IsEnabled && FB.IsLoggedIn)
				{
					//自動ログアウト状態へ
					state.RequestState ("fbAutoLogout");
				}
				else
				{
					state.RequestState ("load");
				}
			};
			// Queues the server call; the state does not change until one of the callbacks above
			// runs.
			appNetwork.instance.RequestAdd(api);
		} else {
            // Without m_FBLogIn, a missing login or a disabled integration just closes the view
            // with no prompt.
            if(!m_FBLogIn) {
                viewController.Pop();
                state.RequestState("idle");
            } else {
                // Facebook integration is turned off, so the player only gets an info popup and
                // the view closes.
                if (!FaceBookData.instance.IsEnabled) {
                    appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
                        this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info04"),
                        this.GetUIMessageFromLocalParam("System", "base", "ok"),
                        () => {
                            AudioController.Play (GameDefines.SE_OK);
                            
                            viewController.Pop();
                            state.RequestState("idle");
                        },
                        null,
                        null,
                        () => {
                            AudioController.Play (GameDefines.SE_OK);
                            
                            viewController.Pop();
                            state.RequestState("idle");
                        });
                    viewController.Push("fbpopup", new appCommonPopupView("fbpopup", param));
                } else {
                    // The connect view's first action opens a yes/no popup. Yes moves to fbLogin;
                    // no, and the connect view's other two actions, pop and idle.
                    appFBConnectView.InitParam param = new appFBConnectView.InitParam(
                        () => {
                            appCommonPopupView.InitParam subParam = new appCommonPopupView.InitParam(
                                this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info00"),
                                this.GetUIMessageFromLocalParam("System", "base", "yes"),
                                () => {
                                    AudioController.Play (GameDefines.SE_OK);
                                    
                                    //ログインを促す
                                    m_State.RequestState("fbLogin");
                                },
                                this.GetUIMessageFromLocalParam("System", "base", "no"),
                                () => {
                                    viewController.Pop();
                                    state.RequestState("idle");
                                },
                                () => {
                                    viewController.Pop();
                                    state.RequestState("idle");
                                });
                            viewController.Push("popup", new appCommonPopupView("popup", subParam));
                        },
                        () => {
                            viewController.Pop();
                            state.RequestState("idle");
                        },
                        () => {
                            viewController.Pop();
                            state.RequestState("idle");
                        });
                    viewController.Push("popup", new appFBConnectView("popup", param));
                }
            }
		}
	}

	/// <summary>
	/// Starts an asynchronous request. Completion is detected by polling IsBusy in
	/// StateFbAppRequest_Main.
	/// </summary>
	private void StateFbAppRequest_Begin(sysStateMachine state)
	{
		FaceBookData.instance.RequestAppRequest();
	}

	private void StateFbAppRequest_Main(sysStateMachine state)
	{
		// Runs every frame until FaceBookData is no longer busy, then acts once.
		if(!FaceBookData.instance.IsBusy) {
			// Only the popup-driven path (m_FBLogIn false) resets the invitation popup status, and
			// it does so whether the send succeeded or not.
			if(!m_FBLogIn) {
				appUserParam.current.ResetInvitationPopupStatus ();
			}
			// The outcome is read from the shared value list rather than returned by
			// RequestAppRequest.
			bool sendSuccess = Common.Instance.valueList.GetFieldBool ("AppRequestSuccess");
			if (sendSuccess) {
				state.RequestState ("fbRequestSendNotice");
			} else {
				viewController.Pop();
				state.RequestState("idle");
			}

		}
	}

	/// <summary>
	/// Final success popup; closing it pops the view and idles.
	/// </summary>
	private void StateFbRequestSendNotice_Begin(sysStateMachine state)
	{
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromMessageParam ("Common", "Popup", "info08"), 
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			() => {
				viewController.Pop();
				state.RequestState("idle");
			},
			null,
			null,
			() => {
				viewController.Pop();
				state.RequestState("idle");
			});
		viewController.Push ("sendNoticepopup", new appCommonPopupView ("sendNoticepopup", param));
	}

	/// <summary>
	/// Login runs asynchronously; StateFbLogin_Main polls for the end.
	/// </summary>
	private void StateFbLogin_Begin(sysStateMachine state)
	{
		FaceBookData.instance.RequestLogIn();
	}

	/// <summary>
	/// Once FaceBookData is idle, FB.IsLoggedIn decides the result: logged in shows the notice,
	/// anything else closes the view.
	/// </summary>
	private void StateFbLogin_Main(sysStateMachine state)
	{
		if(!FaceBookData.instance.IsBusy) {
			//ログイン成功
			if(FB.IsLoggedIn) {
				state.RequestState("fbLoginNotice");
			} else {
				viewController.Pop();
				state.RequestState("idle");
			}
		}
	}
	/// <summary>
	/// Both close actions go to "load", returning to the same continuation as the non-linked server
	/// check result.
	/// </summary>
	private void StateFbLoginNotice_Begin(sysStateMachine state)
	{
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info01"),
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			() => {
				state.RequestState("load");
			},
			null,
			null,
			() => {
				state.RequestState("load");
			});
		viewController.Push("popup2", new appCommonPopupView("popup2", param));
	}

	/// <summary>
	/// Logs out through FaceBookData after the server reported FACEBOOK_LINKED.
	/// </summary>
	private void StateFbAutoLogout_Begin(sysStateMachine state)
	{
		FaceBookData.instance.RequestLogOutWithoutCoop();
	}
	
	/// <summary>
	/// Waits for the logout to finish, then requests idle.
	/// </summary>
	private void StateFbAutoLogout_Main(sysStateMachine state)
	{
		if(!FaceBookData.instance.IsBusy) {
			state.RequestState("idle");
		}
	}

	/// <summary>
	/// Registered as the end handler of fbAutoLogout, so the info popup is shown when the state is
	/// left. Its close actions only pop and do not request another state.
	/// </summary>
	private void StateFbAutoLogout_End(sysStateMachine state)
	{
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info03"),
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			() => {
				AudioController.Play (GameDefines.SE_OK);
				
				viewController.Pop();
			},
			null,
			null,
			() => {
				AudioController.Play (GameDefines.SE_OK);

				viewController.Pop();
			});
		
		viewController.Push("popup2", new appCommonPopupView("popup2", param));
	}
	
	/// <summary>
	/// Starts the send only once HomeManager reports IsMain. When there is no HomeManager, the send
	/// starts at once.
	/// </summary>
	protected override void StateMain_Main(sysStateMachine state)
	{
		if(HomeManager.Instance != null) {
			if(HomeManager.Instance.IsMain) {
				state.RequestState ("fbAppRequest");
			}
		}else{
			state.RequestState ("fbAppRequest");
		}

	}
	#endregion
}
