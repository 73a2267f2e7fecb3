/*
 * Lets the player send stamina to Facebook friends while the home screen's buttons are disabled.
 * On connect it reads the shared "CanShowSendStamina" flag and the user's send status, and only if
 * both allow it runs a chain of states: a server check of the Facebook account, then a friend list
 * sorted by last play date pushed as a selection view, then a send request and a notice popup.
 * Every failing or empty step pops this view and requests "idle". Release runs the creator's close
 * callback, turns the home buttons back on and removes the shared flag.
 */
using UnityEngine;
using System.Collections.Generic;

public class appFBSendStaminaView : appViewBase
{
	// タッチイベントID列挙
	private enum TouchEvent
	{
		RETURN = 0,

		/// <summary>
		/// MAX is not an event but the count passed to touchEvent.Initialize, so any new event must
		/// be added above it.
		/// </summary>
		MAX
	}

	// Facebook友達リスト情報
	private class FBFriend
	{
		// ユーザ情報
		public FBStructures.User	user;

		// 最終プレイ日時
		public System.DateTime playdate = System.DateTime.MinValue;

	}

	// 送信するかどうか
	private bool	m_CanSendRequest = false;

	// Facebook友達リスト
	private List<FBFriend>	m_FBFriendsList = new List<FBFriend>();

	// スタミナを送るユーザーのFacebookID
	private List<string>	m_SendUserFacebookIds = new List<string>();

	/// <summary>
	/// Callback supplied by the creator; Release invokes it only when it is not null, before the
	/// home buttons are turned back on.
	/// </summary>
	private System.Action m_OnClose;

	public appFBSendStaminaView(string id, System.Action onClose)
		: base(id)
	{
		m_OnClose = onClose;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		Debug.Log( "FB Stamina Send" );

		// Each name registered here must match the strings passed to RequestState in this class;
		// "idle" is requested but is not registered in this method.
		this.state.AddState("fbCheck",	new sysStateMachine.StateMethod(this.StateFbCheck_Begin));

		this.state.AddState("fbFriendGet", new sysStateMachine.StateMethod(this.StateFbFriendGet_Begin), new sysStateMachine.StateMethod(this.StateFbFriendGet_Main));
		this.state.AddState("fbAutoLogout", new sysStateMachine.StateMethod(this.StateFbAutoLogout_Begin), new sysStateMachine.StateMethod(this.StateFbAutoLogout_Main), new sysStateMachine.StateMethod(this.StateFbAutoLogout_End));
		this.state.AddState("fbSendStamina", new sysStateMachine.StateMethod(this.StateFbSendStamina_Begin), new sysStateMachine.StateMethod(this.StateFbSendStamina_Main), new sysStateMachine.StateMethod(this.StateFbSendStamina_End));
		this.state.AddState("fbSendStaminaNotice", new sysStateMachine.StateMethod(this.StateFbSendStaminaNotice_Begin));
		this.state.AddState("select", new sysStateMachine.StateMethod(this.StateSelect_Begin));

		this.touchEvent.Initialize( (int)TouchEvent.MAX );
		// OnTouchReturn is not overridden in this class, so the inherited handler receives the
		// return touch.
		this.touchEvent.SetProcess( (int)TouchEvent.RETURN, appFBSendStaminaView.TouchEvent.RETURN, this.OnTouchReturn );
	}

	public override void Release()
	{
		if( m_OnClose != null )
		{
			m_OnClose();
		}

		// Restores the four home buttons that OnActiveEnable turned off.
		if ( HomeManager.Instance != null )
		{
			HomeManager.Instance.SetHomeUIButtons( true , true , true , true );
		}

		// Removes the flag read in StateConnect_Begin so it does not carry over to the next time
		// this view is opened.
		Common.Instance.valueList.RemoveField("CanShowSendStamina");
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

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		
		if ( HomeManager.Instance != null )
		{
			// All four home buttons stay disabled for as long as this view is active.
			HomeManager.Instance.SetHomeUIButtons( false , false , false , false );
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}

	protected override void StateChange(sysStateMachine state)
	{
	}

	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// When the flag is false, m_CanSendRequest keeps its initial false and StateConnect_Main
		// closes the view without any network traffic.
		bool showStaminaSend = Common.Instance.valueList.GetFieldBool("CanShowSendStamina");

		// スタミナを送っているかチェックする
		if ( showStaminaSend == true )
		{
			m_CanSendRequest = appUserParam.current.CheckStaminaSendStatus();
		}
	}

	protected override void StateConnect_Main(sysStateMachine state)
	{
		if (m_CanSendRequest)
		{
			// Sending is allowed, so the flow continues with the server check of the Facebook
			// account.
			this.state.RequestState("fbCheck");
		}
		else
		{
			viewController.Pop();
			this.state.RequestState("idle");
		}
	}

	protected override void StateConnect_End(sysStateMachine state)
	{
	}

	/// <summary>
	/// FB認証状態チェック開始ステート.
	/// </summary>
	/// <param name="state">このクラスの親のステートマシン.</param>
	private void StateFbCheck_Begin(sysStateMachine state)
	{
		//facebookが有効かどうかチェック
		if ( sysMonoSingleton<FaceBookData>.instance.IsEnabled && FB.IsLoggedIn)
		{
			appNetElm_PlayerFacebookCheck api = new appNetElm_PlayerFacebookCheck(sysMonoSingleton<FaceBookData>.instance.GetUserData().id);

			// A failed check leaves the home screen entirely and loads the "Title" scene instead
			// of just popping this view.
			api.OnError	= (appNetworkElement elm) =>
				{
					// タイトルに戻す
					ManagerBase.current.LoadLevelAsync("Title");
				};

			api.OnSuccess = (appNetworkElement elm) =>
				{
					//FB登録済み通信成功時の処理
					if ( api.FacebookStatus == appNetElm_PlayerFacebookCheck.owner_status.USER_DOUBLE && 
					     sysMonoSingleton<FaceBookData>.instance.IsEnabled && 
					     FB.IsLoggedIn)
					{
						//自動ログアウトして終了
						this.state.RequestState("fbAutoLogout");

					}else{
						//フレンド取得へ
						this.state.RequestState("fbFriendGet");
					}
					
				};


			appNetwork.instance.RequestAdd(api);
		}else{//facebookが有効じゃなかったら終了

			viewController.Pop();
			this.state.RequestState("idle");
		}
	}

	/// <summary>
	/// ユーザーをログアウトさせる.
	/// </summary>
	/// <param name="state">State.</param>
	private void StateFbAutoLogout_Begin(sysStateMachine state)
	{

		//共闘せずにログアウト
		sysMonoSingleton<FaceBookData>.instance.RequestLogOutWithoutCoop();
	}

	/// <summary>
	/// ユーザーをログアウトさせる処理のメインステート.
	/// </summary>
	/// <param name="state">State.</param>
	private void StateFbAutoLogout_Main(sysStateMachine state)
	{
		// Polls each frame until the logout request is no longer busy; the End handler registered
		// for this state then shows the logout notice.
		if(!sysMonoSingleton<FaceBookData>.instance.IsBusy) { 
			
			state.RequestState("idle");
		}
	}

	/// <summary>
	/// ユーザーへログアウト通知後のステート
	/// </summary>
	/// <param name="state">State.</param>
	private void StateFbAutoLogout_End(sysStateMachine state)
	{
		// The same handler is passed for the OK button and for the last callback, so both paths
		// play the OK sound and call Pop.
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			sysViewBaseExtention.GetUIMessageFromLocalParam(this, "Panel_DataTransit", "facebook", "info03"),	
			sysViewBaseExtention.GetUIMessageFromLocalParam(this, "System", "base", "ok"),
			() =>
			{
				// SE
				AudioController.Play( GameDefines.SE_OK );
				// 前の画面に戻る
				viewController.Pop();				
			},
			null,
			null,
			() =>
			{

				// SE
				AudioController.Play( GameDefines.SE_OK );
				// 前の画面に戻る
				viewController.Pop();
			}
		);
		viewController.Push( "popup", new appCommonPopupView("popup", param) );

	}

	/// <summary>
	/// Stateフレンドたちを取得する状態の開始ステート
	/// </summary>
	/// <param name="state">State.</param>
	private void StateFbFriendGet_Begin(sysStateMachine state)
	{
		// This state adds nothing of its own; it forwards straight to "select", whose Begin
		// handler builds the friend list.
		this.state.RequestState("select");			
	}

	private void StateFbFriendGet_Main(sysStateMachine state)
	{
	}

	private void StateFbSendStamina_Begin(sysStateMachine state)
	{
		appNetElm_StaminaSend.Request param = new appNetElm_StaminaSend.Request();

		List<appNetElm_StaminaSend.DataStaminaSend> tempSendList = new List<appNetElm_StaminaSend.DataStaminaSend>();

		// One entry per selected Facebook id, in the order OnSendListClose collected them.
		foreach(string id in m_SendUserFacebookIds )
		{
			appNetElm_StaminaSend.DataStaminaSend sdt = new appNetElm_StaminaSend.DataStaminaSend();
			sdt.facebook_id = id;
			tempSendList.Add(sdt);

		}

		param.send_list = tempSendList.ToArray();

		appNetElm_StaminaSend api = new appNetElm_StaminaSend(param);

		// On error the view pops and goes idle with no notice and no change to the stored send
		// status.
		api.OnError	= (appNetworkElement elm) =>
			{
				//pop
				viewController.Pop();

				state.RequestState("idle");

			};

		api.OnSuccess = (appNetworkElement elm) =>
			{
				// The server's returned send status is stored before the notice, replacing what
				// CheckStaminaSendStatus was given earlier.
				appUserParam.current.UpdateStaminaSendStatus( api.StaminaSendStatus );

				// Uses the m_State field rather than the state parameter to move to the notice.
				this.m_State.RequestState("fbSendStaminaNotice");
			};

		appNetwork.instance.RequestAdd(api);

	}
	
	private void StateFbSendStamina_Main(sysStateMachine state)
	{
	}

	private void StateFbSendStamina_End(sysStateMachine state)
	{
	}

	private void StateFbSendStaminaNotice_Begin(sysStateMachine state)
	{
		// Both callbacks play the OK sound, pop and request "idle", so closing the notice either
		// way ends the flow.
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Common", "Popup", "info03"),
			sysViewBaseExtention.GetUIMessageFromLocalParam(this, "System", "base", "ok"),
			() => {
				// SE
				AudioController.Play( GameDefines.SE_OK );
				viewController.Pop();
				state.RequestState("idle");
			},
			null,
			null,
			() => {
				// SE
				AudioController.Play( GameDefines.SE_OK );
				viewController.Pop();
				state.RequestState("idle");
			});

		viewController.Push("popup", new appCommonPopupView("popup" , param));
	}

	private void StateSelect_Begin(sysStateMachine state)
	{
		MakeFriendList();
	}

	private void MakeFriendList()
	{

		// Returns without pushing a list or requesting a state when the account is not linked or
		// not logged in.
		if (!appUserParam.current.IsFacebookLinked()||!FB.IsLoggedIn)
		{
			return;
		}

		int friendCnt = sysMonoSingleton<FaceBookData>.instance.GetFriendNum();

		// With no friends, this is handled the same as closing the list with no selection:
		// OnSendListClose(null) pops and goes idle.
		if (friendCnt == 0)
		{
			OnSendListClose( null );
			return;
		}

		m_FBFriendsList.Clear();

		List<FBStructures.User> tempList = new List<FBStructures.User>();

		for (int i = 0; i < friendCnt; ++i)
		{
			FBFriend fri = new FBFriend();

			fri.user	= sysMonoSingleton<FaceBookData>.instance.GetFriendData(i);
			// Friends for whom CheckStaminaSendableUser is false are skipped before their play
			// date is looked up, so they never reach the list.
			if(!appUserParam.current.CheckStaminaSendableUser(fri.user.id))
			{
				continue;
			}
			fri.playdate= sysMonoSingleton<FaceBookData>.instance.GetFriendPlayDate( fri.user.id );

			Debug.Log("user:" + fri.user.name + " date:" + fri.playdate);
			m_FBFriendsList.Add(fri);
		}


		// Exchange sort by playdate, earliest first: for times t3,t1,t2, i=0 swaps with j=1 giving
		// t1,t3,t2; j=2 keeps t1; i=1 swaps with j=2 giving t1,t2,t3.
		for (int i = 0; i < m_FBFriendsList.Count-1; ++i)
		{
			for ( int j = i + 1; j < m_FBFriendsList.Count; j++)
			{
				System.DateTime compareDate = m_FBFriendsList[i].playdate;
				System.DateTime compareNextDate = m_FBFriendsList[j].playdate;

				if ( compareDate > compareNextDate )
				{
					// Element i is copied into a fresh FBFriend before slot i is overwritten, so
					// slot j receives the old i values.
					FBFriend swap = new FBFriend();

					swap.user = m_FBFriendsList[i].user;
					swap.playdate = m_FBFriendsList[i].playdate;
					
					m_FBFriendsList[i] = m_FBFriendsList[j];
					
					m_FBFriendsList[j] = swap;	
				}

			}
		}

		foreach (FBFriend fri in m_FBFriendsList)
		{
			tempList.Add(fri.user);			
		}

		// The list view reports its selection through OnSendListClose, which decides between
		// sending and closing.
		viewController.Push("SendFriendList", new appFBFriendListView("SendFriendList", appFBFriendListView.SendType.Stamina, tempList, OnSendListClose, false));
	}

	private void OnSendListClose( FBStructures.User[] sendlist )
	{

		// Cleared on every call so ids from an earlier selection are never sent again.
		m_SendUserFacebookIds.Clear();
		
		if( sendlist != null && sendlist.Length > 0 )
		{
			foreach (FBStructures.User user in sendlist)
			{
				string friendFacebookID = user.id;
				// Entries with a null or empty id are dropped; if every id is empty, fbSendStamina
				// is still requested with an empty send_list.
				if( !string.IsNullOrEmpty(friendFacebookID) )
				{
					m_SendUserFacebookIds.Add(friendFacebookID);
				}
			}

			this.m_State.RequestState("fbSendStamina");
		}
		else
		{
			// A null or empty selection, including the no-friends case from MakeFriendList, closes
			// the view without sending.
			viewController.Pop();
			this.m_State.RequestState("idle");
		}
	}

}
