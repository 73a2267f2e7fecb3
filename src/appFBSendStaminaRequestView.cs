/*
 * Runs a view as a chain of named states that asks Facebook friends for stamina. It first checks
 * that Facebook is enabled, logged in and not flagged by the server, as the invite view does. It
 * then fetches the server's begging list, builds a friend list ordered by exchange date and shows
 * a picker. The picked ids are sent through FaceBookData. Success is read from and then removed
 * from the shared "SendBeggingSuccess" field. MakeFriendList and OnSendListClose share the friend
 * and id lists between the picker and the send state.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class appFBSendStaminaRequestView : appViewBase
{
	/// <summary>
	/// Pairs a Facebook friend with the exchange date from the server list. Friends with no server
	/// entry keep DateTime.MinValue.
	/// </summary>
	private class FBFriend {
		public FBStructures.User user = null;
		public System.DateTime playdate = System.DateTime.MinValue;

	}

	enum TouchEvent
	{
		RETURN,
		MAX
	}

	/// <summary>
	/// Filled from the server response in StateFbFriendGet_Begin. It stays null when the response
	/// is null, and MakeFriendList accepts that.
	/// </summary>
	private appNetElm_StaminaBeggingListInfo.DataBeggingListInfo[] m_ActiveFriendsList;

	private List<FBFriend> m_FBFriendsList = new List<FBFriend>();

	/// <summary>
	/// Facebook ids chosen in the picker. OnSendListClose rebuilds it on each call, and
	/// StateFbSendStaminaReq_Begin sends it.
	/// </summary>
	private List<string> m_SendUserFacebookIds = new List<string>();

	public appFBSendStaminaRequestView(string id)
		:
		base(id)
	{ }

	/// <summary>
	/// Registers the extra states. The flow runs fbCheck, then fbFriendGet, then select, then the
	/// picker, then fbSendStaminaReq, with login and auto-logout branches along the way.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		
		Debug.Log("state init");

		//FB接続確認
		state.AddState("fbCheck", new sysStateMachine.StateMethod(
			StateFbCheck_Begin));

		//Facebookフレンド情報取得
		state.AddState("fbFriendGet", new sysStateMachine.StateMethod(
			StateFbFriendGet_Begin), new sysStateMachine.StateMethod(
			StateFbFriendGet_Main));
		//ログアウト
		state.AddState("fbAutoLogout", new sysStateMachine.StateMethod(
			StateFbAutoLogout_Begin), new sysStateMachine.StateMethod(
			StateFbAutoLogout_Main), new sysStateMachine.StateMethod(
			StateFbAutoLogout_End));
		//ログイン
		state.AddState("fbLogin", new sysStateMachine.StateMethod(
			StateFbLogin_Begin), new sysStateMachine.StateMethod(
			StateFbLogin_Main));
		//ログイン通知
		state.AddState("fbLoginNotice", new sysStateMachine.StateMethod(
			StateFbLoginNotice_Begin));

		//体力送信
		state.AddState("fbSendStaminaReq", new sysStateMachine.StateMethod(
			StateFbSendStaminaReq_Begin), new sysStateMachine.StateMethod(
			StateFbSendStaminaReq_Main), new sysStateMachine.StateMethod(
			StateFbSendStaminaReq_End));

		//体力通知完了通知
		state.AddState("fbSendStaminaReqNotice", new sysStateMachine.StateMethod(
			StateFbSendStaminaReqNotice_Begin));
		
		//フレンドリスト取得（通常フローへ）
		state.AddState("select", new sysStateMachine.StateMethod(
			StateSelect_Begin));

		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)TouchEvent.RETURN, appFBSendStaminaRequestView.TouchEvent.RETURN, OnTouchReturn);
	}

	/// <summary>
	/// Home buttons are restored only here, not in OnActiveDisable, so they stay limited until this
	/// view is released.
	/// </summary>
	public override void Release()
	{
		base.Release();
		if (HomeManager.Instance != null) {
			HomeManager.Instance.SetHomeUIButtons (true, true, true, true);
		}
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
	/// Leaves only the first home button enabled while this view is active.
	/// </summary>
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if(HomeManager.Instance != null) {
			HomeManager.Instance.SetHomeUIButtons(true, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}

	#region StateMachine
	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateConnect_Begin(sysStateMachine state)
	{
	}
	/// <summary>
	/// Unlike the invite view, this view has no precondition check and always goes straight to
	/// fbCheck.
	/// </summary>
	protected override void StateConnect_Main(sysStateMachine state)
	{
		state.RequestState("fbCheck");
	}
	protected override void StateConnect_End(sysStateMachine state)
	{
	}
	
	//フェイスブック接続状態確認
	private void StateFbCheck_Begin(sysStateMachine state)
	{		
		//		facebook連携がオンであり、ログインしているか
		if(FaceBookData.instance.IsEnabled && FB.IsLoggedIn) {
			//フェイスブック連携時のログイン異常があるかチェックする
			appNetElm_PlayerFacebookCheck api = new appNetElm_PlayerFacebookCheck(FaceBookData.instance.GetUserData().id);
			api.OnError = (elm) => {
				// 異常時はタイトルに飛ばす
				ManagerBase.current.LoadLevelAsync("Title");
			};
			// FACEBOOK_LINKED, with Facebook still enabled and logged in, forces the auto-logout.
			// Any other status goes on to fetch the begging list.
			api.OnSuccess = (elm) => {
				if((api.FacebookStatus == (int)Define.FacebookLinkType.FACEBOOK_LINKED)
					&& FaceBookData.instance.IsEnabled && FB.IsLoggedIn)
				{
					//自動ログアウト状態へ
					state.RequestState ("fbAutoLogout");
				}
				else
				{
					//Facebookフレンドリスト取得
					state.RequestState ("fbFriendGet");
				}
			};
			appNetwork.instance.RequestAdd(api);
		} else {
			// Facebook integration is off, so an info popup closes the view. Otherwise the player
			// is offered the connect view and login.
			if(!FaceBookData.instance.IsEnabled) {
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
				viewController.Push("fbpopup_CannotUse", new appCommonPopupView("fbpopup_CannotUse", param));
			} else {
				appFBConnectView.InitParam param = new appFBConnectView.InitParam(
					() => {
						// Yes moves to fbLogin, which ends in fbLoginNotice and then fbFriendGet.
						// Every other choice pops and idles.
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
						viewController.Push("popup_FBLogin", new appCommonPopupView("popup_FBLogin", subParam));
					},
					() => {
						viewController.Pop();
						state.RequestState("idle");
					},
					() => {
						viewController.Pop();
						state.RequestState("idle");
					});
				viewController.Push("popup_FBConnect", new appFBConnectView("popup_FBConnect", param));
			}
		}
	}
	private void StateFbAutoLogout_Begin(sysStateMachine state)
	{
		FaceBookData.instance.RequestLogOutWithoutCoop();
	}
	
	private void StateFbAutoLogout_Main(sysStateMachine state)
	{
		if(!FaceBookData.instance.IsBusy) {
			state.RequestState("idle");
		}
	}
	/// <summary>
	/// Registered as the end handler of fbAutoLogout. The popup appears as the state is left after
	/// the logout, and its close actions only pop the view.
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
		
		viewController.Push("popup_AutoLogout", new appCommonPopupView("popup_AutoLogout", param));
	}
	
	private void StateFbLogin_Begin(sysStateMachine state)
	{
		FaceBookData.instance.RequestLogIn();
	}	
	/// <summary>
	/// Polls until the login request is done. A successful login continues through the notice popup
	/// to the friend fetch; otherwise the view closes.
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
	private void StateFbLoginNotice_Begin(sysStateMachine state)
	{
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info01"),
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			() => {
				//Facebookフレンドリスト取得
				state.RequestState("fbFriendGet");
			},
			null,
			null,
			() => {
				//Facebookフレンドリスト取得
				state.RequestState("fbFriendGet");
			});
		viewController.Push("popup_FbLoginNotice", new appCommonPopupView("popup_FbLoginNotice", param));
	}

	/// <summary>
	/// Fetches the server begging list. On error, the Title level loads. On success, the state
	/// moves to "select" even when the response is null.
	/// </summary>
	private void StateFbFriendGet_Begin(sysStateMachine state)
	{
		appNetElm_StaminaBeggingListInfo api = new appNetElm_StaminaBeggingListInfo();
		api.OnError = (elm) => {
			ManagerBase.current.LoadLevelAsync("Title");
		};
		api.OnSuccess = (elm) => {
			appNetElm_StaminaBeggingListInfo.Response response = api.GetResponse<appNetElm_StaminaBeggingListInfo.Response>();
			if(response != null) {
				m_ActiveFriendsList = response.begging_list_info;
			}
			state.RequestState("select");
		};
		appNetwork.instance.RequestAdd(api);
	}

	/// <summary>
	/// Left empty on purpose: the OnSuccess callback makes the state change, not polling.
	/// </summary>
	private void StateFbFriendGet_Main(sysStateMachine state)
	{
	}
	
	/// <summary>
	/// Builds the list and pushes the friend picker. If the link or login check in MakeFriendList
	/// fails, no further state is requested.
	/// </summary>
	private void StateSelect_Begin(sysStateMachine state)
	{
		MakeFriendList();
	}

	private void StateFbSendStaminaReq_Begin(sysStateMachine state)
	{
		FaceBookData.instance.RequestSendBegging (m_SendUserFacebookIds.ToArray ());
	}
	
	/// <summary>
	/// Once FaceBookData is idle, reads the result and removes the flag right away, so the next
	/// send cannot see an old result.
	/// </summary>
	private void StateFbSendStaminaReq_Main(sysStateMachine state)
	{
		if(!FaceBookData.instance.IsBusy) {
			bool isSuccess = Common.Instance.valueList.GetFieldBool("SendBeggingSuccess");
			Common.Instance.valueList.RemoveField("SendBeggingSuccess");
			if(isSuccess)
				state.RequestState("fbSendStaminaReqNotice");
			else{
				viewController.Pop();
				state.RequestState("idle");
			}
		}
	}
	private void StateFbSendStaminaReq_End(sysStateMachine state)
	{
	}

		//体力送信の完了通知
	private void StateFbSendStaminaReqNotice_Begin(sysStateMachine state)
	{
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromMessageParam("Common", "Popup", "info04"),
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
		viewController.Push ("popup_FbSendStaminaReqNotice", new appCommonPopupView ("popup_FbSendStaminaReqNotice", param));
	}

	#endregion

	/// <summary>
	/// Merges the Facebook friends with the server's exchange dates, sorts the friends by date and
	/// opens the picker. OnSendListClose is passed as the picker's callback.
	/// </summary>
	private void MakeFriendList()
	{

		Debug.Log("FB連携:" + appUserParam.current.IsFacebookLinked());

		if(!appUserParam.current.IsFacebookLinked() || !FB.IsLoggedIn) {
			return;
		}

		int num = FaceBookData.instance.GetFriendNum();
		// With no friends, passing null to OnSendListClose pops the view and idles without opening
		// the picker.
		if(num == 0) {
			OnSendListClose(null);
			return;
		}

		m_FBFriendsList.Clear();

		List<FBStructures.User> list = new List<FBStructures.User>();
		// Each index below GetFriendNum becomes one entry. The inner loop stops at the first
		// server row whose facebook_id matches.
		for(int i=0; i<num; i++) {
			FBFriend newFriend = new FBFriend();
			newFriend.user = FaceBookData.instance.GetFriendData(i);
			if(m_ActiveFriendsList != null) {
				foreach(appNetElm_StaminaBeggingListInfo.DataBeggingListInfo info in m_ActiveFriendsList) {
					if(info.facebook_id == newFriend.user.id) {
						newFriend.playdate = info.exchange_date;
						break;
					}
				}
			}
			m_FBFriendsList.Add(newFriend);
		}
		System.DateTime aTime = System.DateTime.MinValue;
		//リストの並び変え
		{
			System.DateTime bTime = System.DateTime.MinValue;
			// Exchange sort, ascending by playdate. Example: dates [Mar 3, MinValue, Jan 5] become
			// [MinValue, Jan 5, Mar 3], so friends with no server entry come first. Because only a
			// strictly later date triggers a swap, equal dates do not swap at that step.
			for (int j = 0; j < m_FBFriendsList.Count - 1; j++)
			{
				for (int k = j + 1; k < m_FBFriendsList.Count; k++)
				{
					//日付順
					aTime = m_FBFriendsList[j].playdate;
					bTime = m_FBFriendsList[k].playdate;
					if(aTime > bTime){
						// Copies entry j into a fresh object before overwriting slot j. The
						// swapped-in element k is the same object, not a copy.
						FBFriend swap = new FBFriend();
						swap.user = m_FBFriendsList[j].user;
						swap.playdate = m_FBFriendsList[j].playdate;
						m_FBFriendsList[j] = m_FBFriendsList[k];
						m_FBFriendsList[k] = swap;
					}
				}
			}
		}
		foreach (FBFriend element in m_FBFriendsList) {
			list.Add(element.user);
		}
		// Opens the picker in Begging mode with the sorted users. OnSendListClose receives the
		// final selection.
		viewController.Push("SendFriendList", new appFBFriendListView("SendFriendList",
		                                                              appFBFriendListView.SendType.Begging,
		                                                              list,
		                                                              OnSendListClose,
		                                                              true));
	}

	/// <summary>
	/// An empty or null selection pops the view and idles. Otherwise, ids that are not empty are
	/// collected and the send state is requested.
	/// </summary>
	private void OnSendListClose(FBStructures.User[] sendlist)
	{
		m_SendUserFacebookIds.Clear();
		if(sendlist != null && sendlist.Length >0) {
			foreach(FBStructures.User id in sendlist) {
				string friend_id = id.id;
				if( string.IsNullOrEmpty( friend_id  ) == false ){
					m_SendUserFacebookIds.Add(friend_id);
				}
			}
			m_State.RequestState ("fbSendStaminaReq");
		} else {
			viewController.Pop();
			m_State.RequestState("idle");
		}
	}
}
