/*
 * Runs a data transfer keyed on the Facebook user id and reports each outcome in a common popup.
 * It loads nothing, and its open state jumps straight to "Handoff". That state sends the transfer
 * request, and on success chains GetPlayer (stores fresh player data), fbUpdate (waits for a
 * Facebook user-data refresh) and Complete. Network errors in Connect or Handoff go to Suspend
 * instead. A Connect path checks the account's Facebook status and then either offers the transfer
 * or logs the user out of Facebook. The notice, Complete and Suspend popups each end by requesting
 * idle and calling viewController.Pop().
 */
using UnityEngine;

public class appSystemHandoffConfirmView : appViewBase
{
	//	コンストラクタ
	public appSystemHandoffConfirmView(string id) : base(id)
	{
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// State追加
		m_State.AddState("fbLogOut", StatefbLogOut_Begin, StatefbLogOut_Main, StatefbLogOut_End);
		// fbLogoutNotice, GetPlayer, Complete and Suspend register only a Begin handler; each
		// leaves through a popup or network callback that requests the next state.
		m_State.AddState("fbLogoutNotice", StateFbLogoutNotice_Begin); 
		m_State.AddState("Handoff", StateHandoff_Begin, StateHandoff_Main, StateHandoff_End);
		m_State.AddState("GetPlayer", StateGetPlayer_Begin);
		m_State.AddState("fbUpdate", StateFbUpdate_Begin, StateFbUpdate_Main);
		m_State.AddState("Complete", StateComplete_Begin);
		m_State.AddState("Suspend", StateSuspend_Begin);
	}

	public override void Release()
	{
		base.Release();
	}

	public override void Update()
	{
		base.Update();
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	//-------------------------------------

	protected override void StateChange(sysStateMachine state)
	{
	}

	//-----------------------------------------------
	// 自動
	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// Asks the server about the ownership status of this Facebook id. The callbacks fire later
		// and are the only thing that moves the state machine on from here.
		appNetElm_PlayerFacebookCheck api = new appNetElm_PlayerFacebookCheck(FaceBookData.instance.GetUserData().id);

		api.OnError = (appNetworkElement elm) => { state.RequestState("Suspend"); };

		api.OnSuccess = (appNetworkElement elm) =>
			{
				// USER_DOUBLE offers a choice: transfer (state "load") or back (Facebook logout).
				// Any other status shows a one-button popup that also leads to logout.
				if (api.FacebookStatus == appNetElm_PlayerFacebookCheck.owner_status.USER_DOUBLE)
				{
					appCommonPopupView.InitParam init = new appCommonPopupView.InitParam(
					this.GetUIMessageFromLocalParam("Panel_DataTransit", "DataTransitConfirmation", "info01"),
					this.GetUIMessageFromLocalParam("System", "base", "transit"),
					() =>
					{
						AudioController.Play(GameDefines.SE_OK);
						state.RequestState("load");
					},
					this.GetUIMessageFromLocalParam("System", "base", "back"),
					() =>
					{
						AudioController.Play(GameDefines.SE_CANCEL);
						state.RequestState("fbLogOut");
					});

					viewController.Push("popup2", new appCommonPopupView("popup2", init));
				}
				else
				{
					appCommonPopupView.InitParam init = new appCommonPopupView.InitParam(
						this.GetUIMessageFromLocalParam("Panel_DataTransit", "DataTransitConfirmation", "info02"),
						this.GetUIMessageFromLocalParam("System", "base", "ok"),
						() =>
						{
							AudioController.Play(GameDefines.SE_OK);
							state.RequestState("fbLogOut");
						});

					viewController.Push("popup2", new appCommonPopupView("popup2", init));
				}
			};

		appNetwork.instance.RequestAdd(api);
	}

	// 自動
	protected override void StateConnect_Main(sysStateMachine state)
	{
	}

	// 自動
	protected override void StateConnect_End(sysStateMachine state)
	{
	}

	private void StatefbLogOut_Begin(sysStateMachine state)
	{
		// FB切断
		// Facebookに渡すIDも削除するように変更したため，WithoutCoopに変更
		FaceBookData.instance.RequestLogOutWithoutCoop();
	}

	/// <summary>
	/// Polled every frame until FaceBookData is no longer busy with the logout request.
	/// </summary>
	private void StatefbLogOut_Main(sysStateMachine state)
	{
		// FB切断待ち
		if (FaceBookData.instance.IsBusy == false)
		{
			// The SDK session is logged out as well when it is still active; the notice popup
			// follows either way.
			if (FB.IsLoggedIn == true)
			{
				// FBログイン済み
				FB.Logout();
			}

			state.RequestState("fbLogoutNotice");
		}
	}

	private void StatefbLogOut_End(sysStateMachine state)
	{
	}

	private void StateFbLogoutNotice_Begin(sysStateMachine state)
	{
		// 表示
		appCommonPopupView.InitParam init = new appCommonPopupView.InitParam(
						this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info03"),
						this.GetUIMessageFromLocalParam("System", "base", "ok"),
						() =>
						{
							AudioController.Play(GameDefines.SE_OK);
							state.RequestState("idle");
							viewController.Pop();
						},
						null, null,
						() =>
						{
							AudioController.Play(GameDefines.SE_OK);
							state.RequestState("idle");
							viewController.Pop();
						});

		viewController.Push("popup2", new appCommonPopupView("popup2", init));
	}

	void StateHandoff_Begin(sysStateMachine state)
	{
		// Uses the same Facebook user id as the Connect check. On failure, Suspend shows a generic
		// error popup.
		appNetElm_TransferExecute api = new appNetElm_TransferExecute(FaceBookData.instance.GetUserData().id);

		api.OnError = (appNetworkElement elm) => { state.RequestState("Suspend"); };

		api.OnSuccess = (appNetworkElement elm) =>
			{
				// The next state is requested before the prefs are touched; the UUID is written
				// back with its current value and then saved.
				state.RequestState("GetPlayer");

				// UUID残す用の処理．1回目の決定情報送信が失敗した時に備えて．
				OP13PlayerPrefs.Instance.SetUUID(OP13PlayerPrefs.Instance.GetUUID());
				OP13PlayerPrefs.Instance.Save();
			};

		appNetwork.instance.RequestAdd(api);
	}

	void StateHandoff_Main(sysStateMachine state)
	{
	}

	void StateHandoff_End(sysStateMachine state)
	{
	}

	void StateGetPlayer_Begin(sysStateMachine state)
	{
		appNetElm_PlayerGet api = new appNetElm_PlayerGet();

		api.OnError = (appNetworkElement elm) => 
			{ 
				// エラー時はTitleへ
				ManagerBase.current.LoadLevelAsync("Title");
			};

		api.OnSuccess = (appNetworkElement elm) => 
			{
				// A null response skips storing the data but still advances to fbUpdate.
				appNetElm_PlayerGet.Response get_res = elm.GetResponse<appNetElm_PlayerGet.Response>();
				if (get_res != null)
				{
					// データを記憶
					appUserParam.current.SetParam(get_res);
				}

				state.RequestState("fbUpdate");
			};

		appNetwork.instance.RequestAdd(api);
	}

	void StateFbUpdate_Begin(sysStateMachine state)
	{
		FaceBookData.instance.RequestUserData();
	}
	void StateFbUpdate_Main(sysStateMachine state)
	{
		// Moves on to Complete once FaceBookData stops being busy, without checking whether the
		// refresh succeeded.
		if (FaceBookData.instance.IsBusy == false)
		{
			state.RequestState("Complete");
		}
	}

	void StateComplete_Begin(sysStateMachine state)
	{
		// The final callback repeats the OK action, so both ways of leaving the popup request idle
		// and pop.
		appCommonPopupView.InitParam init = new appCommonPopupView.InitParam(
					this.GetUIMessageFromLocalParam("Panel_DataTransit", "DataTransitConfirmation", "info03"),
					this.GetUIMessageFromLocalParam("System", "base", "ok"),
					() =>
					{
						AudioController.Play(GameDefines.SE_OK);
						state.RequestState("idle");
						viewController.Pop();
					},
					null, null,
					() =>
					{
						AudioController.Play(GameDefines.SE_OK);
						state.RequestState("idle");
						viewController.Pop();
					});

		viewController.Push("popup2", new appCommonPopupView("popup2", init));
	}

	void StateSuspend_Begin(sysStateMachine state)
	{
		// The message comes from the common popup texts instead of the transfer-specific local
		// texts.
		appCommonPopupView.InitParam init = new appCommonPopupView.InitParam(
					this.GetUIMessageFromMessageParam("Common", "Popup", "info01"),
					this.GetUIMessageFromLocalParam("System", "base", "ok"),
					() =>
					{
						AudioController.Play(GameDefines.SE_OK);
						state.RequestState("idle");
						viewController.Pop();
					},
					null, null,
					() =>
					{
						AudioController.Play(GameDefines.SE_OK);
						state.RequestState("idle");
						viewController.Pop();
					});

		viewController.Push("popup2", new appCommonPopupView("popup2", init));
	}

	//-----------------------------------------------

	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// 無し
	}


	protected override void StateLoad_End(sysStateMachine state)
	{

	}

	private void Panel_Initialize()
	{
	}

	//-----------------------------------------------

	protected override void StateOpen_Begin(sysStateMachine state)
	{
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// There is no panel to animate, so the first open frame goes straight to Handoff and the
		// transfer starts as soon as the view opens.
		state.RequestState ("Handoff");
	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}
	//-----------------------------------------------

	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// Closing has no animation and goes to idle on its first frame.
		state.RequestState("idle");
	}

	protected override void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
	}

	//-----------------------------------------------

	protected override void StateMain_Begin(sysStateMachine state)
	{
		OnInputEnable();
	}

	protected override void StateMain_Main(sysStateMachine state)
	{
	}

	protected override void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();
	}
}
