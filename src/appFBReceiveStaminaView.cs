/*
 * Shows a stamina inbox built from Facebook friends and lets the player accept sent or returned
 * stamina, or answer begging requests. A state machine drives it: opening goes to a Facebook
 * check, then through login or auto-logout popups, an inbox fetch and list building, before the
 * panel opens in "main". The inbox is grouped into at most three rows, in the order begging,
 * request, return, and a row's position in that list is the index its button sends back. Accepting
 * stamina calls the server and rebuilds the rows from the inbox lists in the response. Answering
 * begging goes through the Facebook data object and then refetches the inbox.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class appFBReceiveStaminaView : appViewBase
{
	/// <summary>
	/// The order of these values must match the SetProcess registrations in Initialize. MAX sizes
	/// the touch event table.
	/// </summary>
	private enum TouchEvent
	{
		RETURN = 0,
		AGREE_RECEIVE_STAMINA,
		AGREE_RECEIVE_BEGGING,
		MAX,
	}

	/// <summary>
	/// One inbox row: the entries of a single category whose Facebook id resolves to a known
	/// friend, paired with the server record they came from.
	/// </summary>
	private class ReceiveData
	{
		public enum ReceiveType
		{
			Stamina,
			reStamina,
			Begging,
		}

		public class UserData
		{
			public FBStructures.User FacebookUserData = null;
			public appNetworkElement.DataStaminaRequest DataStaminaReq = null;
		}

		/// <summary>
		/// Chooses the button event, the button label and the row text in the view's lookup
		/// methods.
		/// </summary>
		public ReceiveType Type = ReceiveType.Stamina;
		public List<UserData>	RequestList	= new List<UserData>();

		/// <summary>
		/// Entries whose facebook_id has no friend record are dropped, so RequestList can be
		/// shorter than receiveList or empty. For example, three inbox entries where one id is not
		/// a friend give two UserData.
		/// </summary>
		public ReceiveData(appNetworkElement.DataStaminaRequest[] receiveList, ReceiveType type)
		{
			RequestList.Clear();
			Type = type;
			
			foreach (var receive in receiveList)
			{
				string facebookUserID = receive.facebook_id;
				FBStructures.User userData = sysMonoSingleton<FaceBookData>.instance.GetFriendData(facebookUserID);
				if (userData != null)
				{
					UserData addData = new UserData();
					addData.FacebookUserData = userData;
					addData.DataStaminaReq   = receive;
					RequestList.Add(addData);
				}
			}
		}

		/// <summary>
		/// Copies facebook_id and log_no from every kept entry, in list order, for the begging
		/// reply. Returns null rather than an empty array when no entry was kept.
		/// </summary>
		public appNetElm_StaminaSend.DataBegging[] GetStaminaSendDataBeggingArray()
		{
			if (RequestList.Count == 0)
			{
				return null;
			}

			List<appNetElm_StaminaSend.DataBegging> dataList = new List<appNetElm_StaminaSend.DataBegging>();
			foreach (UserData data in RequestList)
			{
				appNetElm_StaminaSend.DataBegging target = new appNetElm_StaminaSend.DataBegging();
				target.facebook_id = data.DataStaminaReq.facebook_id;
				target.log_no      = data.DataStaminaReq.log_no;
				dataList.Add(target); 
			}
			return dataList.ToArray();
		}

		/// <summary>
		/// Same mapping as the send variant, but builds the payload for the stamina receive
		/// request.
		/// </summary>
		public appNetElm_StaminaReceive.DataBegging[] GetStaminaReceiveDataBeggingArray()
		{
			if (RequestList.Count == 0)
			{
				return null;
			}
			
			List<appNetElm_StaminaReceive.DataBegging> dataList = new List<appNetElm_StaminaReceive.DataBegging>();
			foreach (UserData data in RequestList)
			{
				appNetElm_StaminaReceive.DataBegging target = new appNetElm_StaminaReceive.DataBegging();
				target.facebook_id = data.DataStaminaReq.facebook_id;
				target.log_no      = data.DataStaminaReq.log_no;
				dataList.Add(target); 
			}
			return dataList.ToArray();
		}
	}
	
	// 表示パネル.
	private GameObject					m_ObjPanel	= null;

	/// <summary>
	/// Scroll cursor objects. Update toggles them and UpdateOnGridForArrow drives them.
	/// </summary>
	private GameObject					m_ArrowPrev	= null;
	private GameObject					m_ArrowNext	= null;
	
	private UIScrollView				m_ScrollView = null;
	private UIGrid						m_Grid		 = null;
	/// <summary>
	/// Row templates taken out of the prefab grid in Panel_Initialize. Rows alternate between the
	/// two by index.
	/// </summary>
	private GameObject					m_DummyButtonObj01 = null;
	private GameObject					m_DummyButtonObj02 = null;

	/// <summary>
	/// Row index taken from the touched button's value. -1 means no pending action, and the End of
	/// each API state resets it to that.
	/// </summary>
	private int							m_ReceiveIndex = -1;
	
	/// <summary>
	/// Rebuilt from the cached inbox on every MakeScrollView. Its indices are the CreateID values
	/// bound to the row buttons.
	/// </summary>
	private List<ReceiveData>			m_ReceiveDataList = new List<ReceiveData>();
	
	/**
	 * コンストラクタ.
	 */
	public appFBReceiveStaminaView( string id )
		:
		base(id)
	{
	}
	
	/**
	 * 初期化
	 */
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		Debug.Log("state init");
		// ステート初期化.
		state.AddState("fbCheck",	 new sysStateMachine.StateMethod(StateFbCheck_Begin),	StateFbCheck_Main,	StateFbCheck_End);
		// The notice states register only a Begin. Their popup callbacks request the next state,
		// so they need no per-frame logic.
		state.AddState("fbLogin",	 new sysStateMachine.StateMethod(StateFbLogin_Begin),	StateFbLogin_Main,	StateFbLogin_End);
		state.AddState("fbLoginNotice",new sysStateMachine.StateMethod(StateFbLoginNotice_Begin),null,null);
		state.AddState("fbAutoLogout", new sysStateMachine.StateMethod(StateFbAutoLogout_Begin), StateFbAutoLogout_Main,StateFbAutoLogout_End);
		state.AddState("GetReceiveData",new sysStateMachine.StateMethod(StateGetReceiveData_Begin),StateGetReceiveData_Main, StateGetReceiveData_End);
		state.AddState("MakeScrollView",new sysStateMachine.StateMethod(StateMakeScrollView_Begin),StateMakeScrollView_Main, StateMakeScrollView_End);
		state.AddState("ApiStamina",	new sysStateMachine.StateMethod(StateApiStamina_Begin),	StateApiStamina_Main,	StateApiStamina_End);
		state.AddState("ApiBegging",	new sysStateMachine.StateMethod(StateApiBegging_Begin),	StateApiBegging_Main,	StateApiBegging_End);
		state.AddState("ReceiveStaminaNotice",new sysStateMachine.StateMethod(StateReceiveStaminaNotice_Begin), null, null);
		state.AddState("ReceiveBeggingNotice",new sysStateMachine.StateMethod(StateReceiveBeggingNotice_Begin), null, null);

		// タッチイベント初期化.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		// Event names in the view button messages ("RETURN", "AGREE_RECEIVE_STAMINA",
		// "AGREE_RECEIVE_BEGGING") are routed to these handlers.
		touchEvent.SetProcess( 0, TouchEvent.RETURN, OnTouchReturn );
		touchEvent.SetProcess( 0, TouchEvent.AGREE_RECEIVE_STAMINA, OnTouchAgreeStamina );
		touchEvent.SetProcess( 0, TouchEvent.AGREE_RECEIVE_BEGGING, OnTouchAgreeBegging );
	}
	
	/**
	 * 終了.
	 */
	public override void Release()
	{
		if( m_ObjPanel != null )
		{
			MonoBehaviour.Destroy( m_ObjPanel );
			m_ObjPanel = null;
		}

		base.Release();
	}
	
	/**
	 * 更新
	 */
	public override void Update()
	{
		// Cursor arrows stay visible only while the list is interactive and has rows. In every
		// other state, or with an empty list, both are hidden.
		base.Update();
		
		// 表示更新.
		if (m_State.GetCurrentStateName() == "main" &&
		    m_ReceiveDataList.Count > 0)
		{
			if (m_Grid != null &&
			    m_ArrowPrev != null &&
			    m_ArrowNext != null)
			{
				this.UpdateOnGridForArrow(m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical);
			}
		}
		else
		{
			if (m_ArrowPrev != null &&
			    m_ArrowPrev.activeSelf)
			{
				m_ArrowPrev.SetActive(false);
			}
			if (m_ArrowNext != null &&
			    m_ArrowNext.activeSelf)
			{
				m_ArrowNext.SetActive(false);
			}
		}
	}
	
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();
		if (HomeManager.Instance != null)
		{
			// Changes the home UI button flags while this view is active. OnActiveDisable sets all
			// four back to true.
			HomeManager.Instance.SetHomeUIButtons(true, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
	}

	private bool OnTouchAgreeStamina(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		Debug.Log("スタミナ受け取り");

		// The value is the CreateID that AddReceiveItem attached to the button, which is this
		// row's index in m_ReceiveDataList.
		m_ReceiveIndex = (int)msg.v_int;
		if (m_ReceiveIndex >= 0)
		{
			state.RequestState("ApiStamina");
		}
		return false;
	}
	
	private bool OnTouchAgreeBegging(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		Debug.Log("おねだり承認");

		// Same index binding as for stamina. StateApiBegging_Begin rejects the index if that row
		// is not a begging row.
		m_ReceiveIndex = (int)msg.v_int;
		if (m_ReceiveIndex >= 0)
		{
			state.RequestState("ApiBegging");
		}
		return false;
	}
	
	//---------------------------------------------------------------------
	/**
	 * ステート：切り替え
	 */
	protected override void		StateChange( sysStateMachine state ){}

	/**
	 * ステート：通信：開始
	 */
	protected override void		StateConnect_Begin( sysStateMachine state ){}

	/**
	 * ステート：通信：通信確認
	 */
	protected override void		StateConnect_Main( sysStateMachine state )
	{
		// Every time the view connects, it starts at the Facebook check before any data is shown.
		state.RequestState("fbCheck");
	}
	
	/**
	 * ステート：通信：終了
	 */
	protected override void		StateConnect_End( sysStateMachine state ){}

	//---------------------------------------------------------------------
	/**
	 * ステート：ローディング：開始
	 */
	protected override void		StateLoad_Begin( sysStateMachine state )
	{
		//------------------------------.
		// リソース要求.
		loader.RequestResource( "receiveStamina", "Prefabs/UI/Panel_InBox.prefab", typeof(GameObject) );
	}

	/**
	 * ステート：ローディング：終了
	 */
	protected override void		StateLoad_End( sysStateMachine state )
	{
		// オーダー取得.
		sysLoader.RequestInfo reqInfo = loader.GetRequestInfo( "receiveStamina" );
		// If the request info or the asset is missing, the method returns early and m_ObjPanel
		// stays null.
		if( reqInfo == null )
		{
			return;
		}
		UnityEngine.Object loadObject = reqInfo.asset;
		
		// アセットが正しく読み込めたか.
		if( loadObject == null )
		{
			return;
		}
		
		// 読み込んだオブジェクトを生成.
		m_ObjPanel = OP13Util.InstantiateUIObject( loadObject );
		if( m_ObjPanel != null )
		{
			m_ObjPanel.transform.SetParentWithTag("MainAnchor");
			m_ObjPanel.transform.ResetLocalScale();
			
			// Must run after the panel is instantiated, because it finds the grid and templates
			// inside it and builds rows from the list MakeScrollView already filled.
			Panel_Initialize ();
		}
		loader.RemoveRequestInfo( reqInfo );
	}
	
	/// <summary>
	/// Takes the prefab's sample children "item00", "item01" and so on. The first two become hidden
	/// templates, reparented under the scroll view so later grid clears do not destroy them. Any
	/// further samples are destroyed.
	/// </summary>
	private void	Panel_Initialize()
	{
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/Button");
		m_ArrowPrev = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Up");
		m_ArrowNext = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Down");
		
		GameObject scrollObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Scroll View");
		if (scrollObj != null)
		{
			m_ScrollView   = scrollObj.GetComponent<UIScrollView>();
			
			GameObject gridObj = this.FindObject(scrollObj, "Grid");
			if (gridObj != null)
			{
				m_Grid = gridObj.GetComponent<UIGrid>();
				int num = m_Grid.transform.childCount;
				for (int i = 0; i < num; ++i)
				{
					// The "00" format gives two digits, so index 3 looks up "item03".
					GameObject itemObj = this.FindObject(m_Grid.gameObject, "item" + i.ToString("00"));
					if (itemObj == null)
					{
						continue;
					}
					if (i == 0)
					{
						m_DummyButtonObj01 = itemObj;
						m_DummyButtonObj01.name = "Item_Dummy01";
						m_DummyButtonObj01.transform.parent = m_ScrollView.transform;
						m_DummyButtonObj01.SetActive(false);
					}
					else if (i == 1)
					{
						m_DummyButtonObj02 = itemObj;
						m_DummyButtonObj02.name = "Item_Dummy01";
						m_DummyButtonObj02.transform.parent = m_ScrollView.transform;
						m_DummyButtonObj02.SetActive(false);
					}
					else
					{
						MonoBehaviour.Destroy( itemObj );
					}
				}
			}
		}
		
		// Rows are built while the panel is still hidden. StateOpen_Begin later activates it.
		UpdateReceiveScrollView();
		m_ObjPanel.SetActive(false);
	}

	/**
	 * Scroll項目削除
	 */
	void DeleteReceiveScrollViewItems()
	{
		// Clears every row under the grid. The templates survive because they were moved out of
		// it.
		if (this.m_ObjPanel == null)
		{
			return;
		}
		foreach (Transform child in m_Grid.transform) 
		{
			MonoBehaviour.Destroy(child.gameObject);
		}
		this.m_ScrollView.ResetPosition();
	}
	
	/**
	 * Scroll項目更新
	 */
	void UpdateReceiveScrollView()
	{
		// Rows are added in m_ReceiveDataList order, so row i always carries CreateID i.
		if (m_ScrollView == null ||
		    m_Grid == null)
		{
			return;
		}
		
		// レス順で
		for (int i = 0; i < m_ReceiveDataList.Count; ++i)
		{
			ReceiveData dat = m_ReceiveDataList[i];
			
			AddReceiveItem(i, dat);
		}
		
		// 2つ以下だったらドラッグ行けません
		GameObject dragObj = this.FindObject(this.m_ObjPanel, "Anchor_TopCenter/Window/scroll");
		if (dragObj != null)
		{
			BoxCollider box = dragObj.GetComponent<BoxCollider>();
			if (box != null)
			{
				// With one or two rows the drag collider is disabled. For example, begging plus
				// request rows (2) cannot be dragged, while all three categories (3) can.
				if (m_ReceiveDataList.Count <= 2)
				{
					box.enabled = false;
				}
				else
				{
					box.enabled = true;
				}
			}
		}
		
		m_ScrollView.ResetPosition();
	}

	/// <summary>
	/// リスト項目追加.
	/// </summary>
	void	AddReceiveItem( int CreateID, ReceiveData data )
	{
		GameObject item = null;
		// Rows alternate templates: indices 0 and 2 clone the first template and index 1 clones
		// the second.
		if( (CreateID % 2) == 0 )
		{
			item = (GameObject)MonoBehaviour.Instantiate( m_DummyButtonObj01 );
		}
		else
		{
			item = (GameObject)MonoBehaviour.Instantiate( m_DummyButtonObj02 );
		}
		item.transform.parent = m_Grid.transform;
		item.transform.localPosition = Vector3.zero;
		item.transform.localScale = Vector3.one;
		
		if( item != null )
		{
			// A row whose senders were all dropped as non-friends is removed. Its index is still
			// used, so later rows keep their CreateID alignment.
			if (data.RequestList.Count == 0)
			{
				MonoBehaviour.Destroy(item);
				return;
			}

			item.SetActive(true);
			GameObject objButton = this.FindObject( item, "Button" );
			if( objButton != null )
			{
				UIButtonViewMessage viewMessage = objButton.transform.GetComponent<UIButtonViewMessage>();
				if( viewMessage != null )
				{
					// The event string is the view id, "@", and the event name, such as
					// "AGREE_RECEIVE_STAMINA". Both stamina types share one event.
					viewMessage.eventType = GetId() + "@" + GetEventMessage(data.Type);
					// Attaches the row index that the touch handler reads back as msg.v_int.
					viewMessage.values.AddField(null, CreateID);
				}
			}

			string butLabelMsg = GetButtonLabelMessage(data.Type);
			this.FindAndSetMessageToLabel( item, "Button/Sprite/Label", butLabelMsg );

			GameObject objTitle = this.FindObject( item, "Labe" );
			if( objTitle != null )
			{
				UILabel uiLabel = objTitle.GetComponent<UILabel>();
				if( uiLabel != null )
				{
					// The first sender's name represents the row, trimmed so it fits within 170
					// width units on this label.
					string name = data.RequestList[0].FacebookUserData.name;
					name = GetLimitedName(uiLabel, name, 170);

					int num = data.RequestList.Count;
					string infoLabel = this.GetUIMessageFromMessageParam("Panel_Inbox", "Label", "info00");
					string message = GetMessage(data.Type);
					// With several senders the text names the first one plus a count. For example,
					// 3 senders make {0} become "2" in the info text, and that text replaces
					// <name> in the category message.
					if (num > 1)
					{
						infoLabel = infoLabel.Replace("<fbname>", name);
						infoLabel = infoLabel.Replace("{0}", (num - 1).ToString());
						message = message.Replace("<name>", infoLabel);
					}
					else
					{
						message = message.Replace("<name>", name);
					}
					uiLabel.text = message;
				}
			}

			// Shows up to five sender icons.
			CreateIcon(item, data.RequestList, 5);
		}
	}

	/// <summary>
	/// Stamina and reStamina both map to the stamina accept event. Begging maps to its own event.
	/// </summary>
	private string GetEventMessage(ReceiveData.ReceiveType type)
	{
		string ret = string.Empty;
		switch (type)
		{
		case ReceiveData.ReceiveType.Stamina:
			ret = "AGREE_RECEIVE_STAMINA";
			break;
		case ReceiveData.ReceiveType.reStamina:
			ret = "AGREE_RECEIVE_STAMINA";
			break;
		case ReceiveData.ReceiveType.Begging:
			ret = "AGREE_RECEIVE_BEGGING";
			break;
		}
		return ret;
	}

	/// <summary>
	/// Both stamina types share one button label. Begging takes its label from the "Panel_Stamina"
	/// messages.
	/// </summary>
	private string GetButtonLabelMessage(ReceiveData.ReceiveType type)
	{
		string ret = string.Empty;
		switch (type)
		{
		case ReceiveData.ReceiveType.Stamina:
			ret = this.GetUIMessageFromMessageParam("Panel_Inbox", "Button", "info00");
			break;
		case ReceiveData.ReceiveType.reStamina:
			ret = this.GetUIMessageFromMessageParam("Panel_Inbox", "Button", "info00");
			break;
		case ReceiveData.ReceiveType.Begging:
			ret = this.GetUIMessageFromMessageParam("Panel_Stamina", "Button", "info01");
			break;
		}
		return ret;
	}

	/// <summary>
	/// Each category has its own template text, and AddReceiveItem fills its &lt;name&gt;
	/// placeholder.
	/// </summary>
	private string GetMessage(ReceiveData.ReceiveType type)
	{
		string ret = string.Empty;
		switch (type)
		{
		case ReceiveData.ReceiveType.Stamina:
			ret = this.GetUIMessageFromMessageParam("Panel_Inbox", "Label", "info01");
			break;
		case ReceiveData.ReceiveType.reStamina:
			ret = this.GetUIMessageFromMessageParam("Panel_Inbox", "Label", "info02");
			break;
		case ReceiveData.ReceiveType.Begging:
			ret = this.GetUIMessageFromMessageParam("Panel_Inbox", "Label", "info03");
			break;
		}
		return ret;
	}

	/// <summary>
	/// アイコン作成
	/// </summary>
	void CreateIcon(GameObject root, List<ReceiveData.UserData> userlist, int CreateNum)
	{
		// Icon slots are named "Icon1" to "IconN". Slot i gets user i. Slots with no user, or with
		// no UITexture, are destroyed. For example, 2 users with 5 slots fill Icon1 and Icon2 and
		// destroy Icon3 to Icon5.
		Transform iconRoot = root.transform.Find("FBicons");
		if (iconRoot == null)
		{
			return;
		}
		
		for (int i = 0; i < CreateNum; ++i)
		{
			GameObject iconItem = this.FindObject(iconRoot.gameObject, "Icon" + (i + 1).ToString());
			if (iconItem != null)
			{
				if (i < userlist.Count)
				{
					ReceiveData.UserData dat = userlist[i];
					GameObject textureObj = this.FindObject(iconItem, "Texture");
					if (textureObj != null)
					{
						UITexture texture = textureObj.GetComponent<UITexture>();
						if (texture != null)
						{
							// FBUserIcon receives the friend record and is responsible for the
							// picture.
							FBUserIcon userIcon = textureObj.AddComponent<FBUserIcon>();
							userIcon.User = dat.FacebookUserData;
							continue;
						}
					}
				}
				MonoBehaviour.Destroy(iconItem);
			}
		}
	}
	
	//-----------------------------------------------------------------------.
	// FB関連.
	//-----------------------------------------------------------------------.
	/// <summary>
	/// FB接続チェック
	/// </summary>
	private void	StateFbCheck_Begin( sysStateMachine state )
	{
		// Only a locally enabled and logged-in session is checked against the server. Otherwise
		// the player gets a notice when Facebook is disabled, or a connect prompt when it is
		// enabled but not logged in.
		if (sysMonoSingleton<FaceBookData>.instance.IsEnabled && FB.IsLoggedIn == true)
		{
			appNetElm_PlayerFacebookCheck api = new appNetElm_PlayerFacebookCheck(sysMonoSingleton<FaceBookData>.instance.GetUserData().id);
			// A failed server check loads the "Title" level instead of showing the inbox.
			api.OnError = (elm) => 
			{
				ManagerBase.current.LoadLevelAsync("Title");
			};
			api.OnSuccess = (elm) => 
			{
				// USER_DOUBLE from the server while still logged in locally leads to a forced logout.
				// Any other status goes straight to building the list from the cached inbox,
				// without refetching it.
				if (api.FacebookStatus == appNetElm_PlayerFacebookCheck.owner_status.USER_DOUBLE &&
				    sysMonoSingleton<FaceBookData>.instance.IsEnabled && FB.IsLoggedIn == true)
				{
					state.RequestState("fbAutoLogout");
				}
				else
				{
					state.RequestState("MakeScrollView");
				}
			};
			appNetwork.instance.RequestAdd(api);
		}
		else
		{
			//--------------------------------------
			if (sysMonoSingleton<FaceBookData>.instance.IsEnabled == false)
			{
				// With Facebook disabled, both the OK button and the close action pop the popup
				// and return to idle.
				appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
					this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info04"),
					this.GetUIMessageFromLocalParam("System", "base", "ok"),
					() =>
					{
						AudioController.Play(GameDefines.SE_OK);
						viewController.Pop ();
						state.RequestState("idle");
					},
					null,null,
					()=>
					{
						AudioController.Play(GameDefines.SE_OK);
						viewController.Pop ();
						state.RequestState("idle");
					}
					);
				
				viewController.Push("fbpopup", new appCommonPopupView("fbpopup", param));
			}
			else
			{
				// The first callback opens a yes/no confirmation. Only "yes" moves on to fbLogin,
				// and every other path pops and goes idle.
				appFBConnectView.InitParam initParam = new appFBConnectView.InitParam(
					()=>
					{
						appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
							this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info00"),
							this.GetUIMessageFromLocalParam("System", "base", "yes"),
							()=>
							{
								AudioController.Play(GameDefines.SE_OK);
								this.m_State.RequestState("fbLogin");
							},
							this.GetUIMessageFromLocalParam("System", "base", "no"),
							()=>
							{
								viewController.Pop ();
								state.RequestState("idle");
							},
							()=>
							{
								viewController.Pop ();
								state.RequestState("idle");
							}
							);
						viewController.Push("popup", new appCommonPopupView("popup", param));
					},
					()=>
					{
						viewController.Pop ();
						state.RequestState("idle");
					},
					()=>
					{
						viewController.Pop ();
						state.RequestState("idle");
					}
					);
				viewController.Push ("popup", new appFBConnectView("popup", initParam));
			}
		}
	}
	private void StateFbCheck_Main(sysStateMachine state)
	{
	}
	private void StateFbCheck_End(sysStateMachine state)
	{
	}

	private void StateFbLogin_Begin(sysStateMachine state)
	{
		// ログイン開始.
		sysMonoSingleton<FaceBookData>.instance.RequestLogIn();
	}
	private void StateFbLogin_Main(sysStateMachine state)
	{
		// Polls each frame until the login request finishes. A failed login pops and goes idle
		// without showing the inbox.
		if (sysMonoSingleton<FaceBookData>.instance.IsBusy == false)
		{
			if (FB.IsLoggedIn)
			{
				state.RequestState("fbLoginNotice");
			}
			else
			{
				viewController.Pop();
				state.RequestState("idle");
			}
		}
	}
	private void StateFbLogin_End(sysStateMachine state)
	{
	}

	private void StateFbLoginNotice_Begin(sysStateMachine state)
	{
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info01"),
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			()=>
			{
				// Both dismiss paths fetch the inbox. GetReceiveData checks the previous state to
				// know it came from this login notice.
				state.RequestState("GetReceiveData");
			},
			null,null,
			()=>
			{
				state.RequestState("GetReceiveData");
			}
			);
		
		viewController.Push("popup2", new appCommonPopupView("popup2", param));
	}

	private void StateFbAutoLogout_Begin(sysStateMachine state)
	{
		// ログアウト
		sysMonoSingleton<FaceBookData>.instance.RequestLogOutWithoutCoop();
	}
	/// <summary>
	/// Goes idle once logout finishes. The notice is pushed in End, so it appears only after the
	/// state is left.
	/// </summary>
	private void StateFbAutoLogout_Main(sysStateMachine state)
	{
		if (sysMonoSingleton<FaceBookData>.instance.IsBusy == false)
		{
			state.RequestState("idle");
		}
	}
	private void StateFbAutoLogout_End(sysStateMachine state)
	{
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromLocalParam("Panel_DataTransit", "facebook", "info03"),
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			()=>
			{
				AudioController.Play(GameDefines.SE_OK);
				viewController.Pop();
			},
			null,null,
			()=>
			{
				AudioController.Play(GameDefines.SE_OK);
				viewController.Pop();
			}
			);
		viewController.Push("popup2", new appCommonPopupView("popup2", param));
	}

	//-----------------------------------------------------------------------.
	// データ取得.
	//-----------------------------------------------------------------------.
	private void StateGetReceiveData_Begin(sysStateMachine state)
	{
		appNetElm_StaminaInbox api = new appNetElm_StaminaInbox();
		// A failed fetch still builds the list from whatever inbox is already cached.
		api.OnError = (elm) => 
		{
			state.RequestState("MakeScrollView");
		};
		api.OnSuccess = (elm) => 
		{
			// Updates the cached inbox and the home inbox badge before choosing the next state.
			appNetElm_StaminaInbox.Response retData = api.GetResponse<appNetElm_StaminaInbox.Response>();
			if (retData != null)
			{
				appUserParam.current.UpdateStaminaInbox(retData);
			}
			if (HomeManager.Instance != null)
			{
				bool isInbox = appUserParam.current.IsStaminaInbox();
				HomeManager.Instance.InBoxButtonNew(isInbox);
			}
			// Right after a fresh login an empty inbox closes the view instead of opening an empty
			// list.
			if (state.GetPrevStateName() == "fbLoginNotice")
			{
				if (appUserParam.current.IsStaminaInbox())
				{
					state.RequestState("MakeScrollView");
				}
				else
				{
					viewController.Pop();
					state.RequestState("idle");
				}
			}
			else
			{
				state.RequestState("MakeScrollView");
			}
		};
		appNetwork.instance.RequestAdd(api);
	}
	private void StateGetReceiveData_Main(sysStateMachine state)
	{
	}
	private void StateGetReceiveData_End(sysStateMachine state)
	{
	}

	private void StateMakeScrollView_Begin(sysStateMachine state)
	{
		// Rebuilds the rows from the cached inbox in a fixed order: begging, request, return.
		// Empty or null categories get no row, so there are at most three rows.
		m_ReceiveDataList.Clear();
		appNetElm_StaminaInbox.Response retData = appUserParam.current.GetInboxInfo();
		if (retData != null)
		{
			if (retData.begging_list != null && retData.begging_list.Length > 0)
			{
				ReceiveData receiveData = new ReceiveData(retData.begging_list, ReceiveData.ReceiveType.Begging);
				m_ReceiveDataList.Add(receiveData);
			}
			if (retData.request_list != null && retData.request_list.Length > 0)
			{
				ReceiveData receiveData = new ReceiveData(retData.request_list, ReceiveData.ReceiveType.Stamina);
				m_ReceiveDataList.Add(receiveData);
			}
			if (retData.return_list != null && retData.return_list.Length > 0)
			{
				ReceiveData receiveData = new ReceiveData(retData.return_list, ReceiveData.ReceiveType.reStamina);
				m_ReceiveDataList.Add(receiveData);
			}
		}
		
		// On first use the panel is not loaded yet and the load states build it. Otherwise the
		// view goes back to "main".
		if (m_ObjPanel == null)
		{
			state.RequestState("load");
		}
		else
		{
			state.RequestState("main");
		}
	}
	private void StateMakeScrollView_Main(sysStateMachine state)
	{
	}
	private void StateMakeScrollView_End(sysStateMachine state)
	{
		// Runs on the way out, so it fills the grid only if the panel already exists. A first load
		// builds rows in Panel_Initialize.
		if (m_ObjPanel != null)
		{
			UpdateReceiveScrollView();
			
			// 配置変更.
			m_Grid.Reposition();
			// バー更新.
			m_ScrollView.OnScrollBar();
			m_ScrollView.ResetPosition();
		}
	}

	//-----------------------------------------------------------------------.
	// スタミナ受け取りAPI.
	//-----------------------------------------------------------------------.
	private void StateApiStamina_Begin(sysStateMachine state)
	{
		appNetElm_StaminaReceive.Request request = new appNetElm_StaminaReceive.Request();
		
		//-------------------------------------------.
		if (m_ReceiveIndex >= m_ReceiveDataList.Count)
		{
			// A stale index or a begging row sends the flow to a fresh inbox fetch instead of
			// calling the API.
			state.RequestState("GetReceiveData");
			return;
		}
		ReceiveData mcData = m_ReceiveDataList[m_ReceiveIndex];
		if (mcData.Type == ReceiveData.ReceiveType.Begging)
		{
			state.RequestState("GetReceiveData");
			return;
		}
		
		// Only senders that resolved to friends are included in the receive payload.
		request.receive_list = mcData.GetStaminaReceiveDataBeggingArray();
		
		appNetElm_StaminaReceive api = new appNetElm_StaminaReceive (request);
		// On error the inbox is refetched, which also rebuilds the list.
		api.OnError = (elm) => 
		{
			state.RequestState("GetReceiveData");
		};
		api.OnSuccess = (elm) => 
		{
			//---------------------------.
			// 受け取ったスタミナを反映.
			appNetElm_StaminaReceive.Response retData = api.GetResponse<appNetElm_StaminaReceive.Response>();
			if (retData != null)
			{
				// スタミナ情報.
				appUserParam.current.UpdateStaminaInfo(retData.stamina_info);
				
				// スタミナインボックスも更新.
				appNetElm_StaminaInbox.Response retDataInbox = new appNetElm_StaminaInbox.Response();
				// The receive response carries the remaining inbox lists, so the cache is replaced
				// without another fetch. This is why the notice can go straight to MakeScrollView.
				retDataInbox.begging_list = retData.begging_list;
				retDataInbox.request_list = retData.request_list;
				retDataInbox.return_list  = retData.return_list;
				appUserParam.current.UpdateStaminaInbox(retDataInbox);
			}
			
			//---------------------------.
			state.RequestState("ReceiveStaminaNotice");
		};
		appNetwork.instance.RequestAdd(api);
	}
	private void StateApiStamina_Main(sysStateMachine state)
	{
	}
	private void StateApiStamina_End(sysStateMachine state)
	{
		// Clears the rows and the pending index when leaving the API state, whatever the result.
		DeleteReceiveScrollViewItems();
		m_ReceiveIndex = -1;
	}

	private void StateReceiveStaminaNotice_Begin(sysStateMachine state)
	{
		// The rows are cleared before the popup, so MakeScrollView can rebuild them without
		// duplicates.
		DeleteReceiveScrollViewItems();
		
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromMessageParam("Common", "Popup", "info05"),
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			()=>
			{
				AudioController.Play(GameDefines.SE_OK);
				state.RequestState("MakeScrollView");
			},
			null,null,
			()=>
			{
				AudioController.Play(GameDefines.SE_OK);
				state.RequestState("MakeScrollView");
			}
			);
		
		viewController.Push("ReceivePopup", new appCommonPopupView("ReceivePopup", param));
	}

	//-----------------------------------------------------------------------.
	// スタミナおねだり.
	//-----------------------------------------------------------------------.
	private void StateApiBegging_Begin(sysStateMachine state)
	{
		//-------------------------------------------.
		if (m_ReceiveIndex >= m_ReceiveDataList.Count)
		{
			state.RequestState("GetReceiveData");
			return;
		}
		// Guards against an index from an older list or a non-begging row. Either case goes to a
		// fresh inbox fetch.
		ReceiveData mcData = m_ReceiveDataList[m_ReceiveIndex];
		if (mcData.Type != ReceiveData.ReceiveType.Begging)
		{
			state.RequestState("GetReceiveData");
			return;
		}
		
		// FB返礼送る.
		sysMonoSingleton<FaceBookData>.instance.RequestReceiveBegging(mcData.GetStaminaSendDataBeggingArray());
	}
	private void StateApiBegging_Main(sysStateMachine state)
	{
		// Waits for the Facebook data object to finish the reply, then reads its result from the
		// shared value list.
		if (sysMonoSingleton<FaceBookData>.instance.IsBusy == false)
		{
			bool isPostSucl = Common.Instance.valueList.GetFieldBool("ReceiveBeggingSuccess");
			// The flag is removed right after it is read, so a later attempt never sees this
			// result.
			Common.Instance.valueList.RemoveField("ReceiveBeggingSuccess");
			if (isPostSucl)
			{
				state.RequestState("ReceiveBeggingNotice");
			}
			else
			{
				viewController.Pop();
				state.RequestState("idle");
			}
		}
	}
	/// <summary>
	/// Clears the pending index whether the reply succeeded or not.
	/// </summary>
	private void StateApiBegging_End(sysStateMachine state)
	{
		m_ReceiveIndex = -1;
	}
	
	private void StateReceiveBeggingNotice_Begin(sysStateMachine state)
	{
		// Begging replies return no inbox data, so after the popup the inbox is fetched again
		// rather than built from the cache.
		DeleteReceiveScrollViewItems();
		appCommonPopupView.InitParam param = new appCommonPopupView.InitParam(
			this.GetUIMessageFromMessageParam("Common", "Popup", "info06"),
			this.GetUIMessageFromLocalParam("System", "base", "ok"),
			()=>
			{
				AudioController.Play(GameDefines.SE_OK);
				state.RequestState("GetReceiveData");
			},
			null,null,
			()=>
			{
				AudioController.Play(GameDefines.SE_OK);
				state.RequestState("GetReceiveData");
			}
			);
		
		viewController.Push("ReceivePopup", new appCommonPopupView("ReceivePopup", param));
	}

	//---------------------------------------------------------------------.
	// ステート：演出：オープン：開始
	protected override void		StateOpen_Begin( sysStateMachine state )
	{
		// Makes visible the panel that Panel_Initialize left hidden.
		if( m_ObjPanel != null )
		{
			m_ObjPanel.SetActive(true);
		}
	}

	// ステート：演出：オープン：更新
	protected override void		StateOpen_Main( sysStateMachine state )
	{
		state.RequestState("main");
	}

	// ステート：演出：オープン：終了
	protected override void		StateOpen_End( sysStateMachine state )
	{
		// A one-time tutorial tip is pushed when HomeManager asks for it, and the debug flag is
		// then cleared.
		if (HomeManager.Instance != null &&
		    HomeManager.Instance.ShouldStart_DialogTutorial35 == true)
		{
			DebugOption.Instance.DialogTutorial_35 = false;
			viewController.Push("tips", new appTipsView("tips", 38));
		}
		
		// オープン演出終了したよ.
		m_OpenEnd = true;
	}

	// ステート：演出：クローズ：開始
	protected override void		StateClose_Begin( sysStateMachine state )
	{
	}

	// ステート：演出：クローズ：更新
	protected override void		StateClose_Main( sysStateMachine state )
	{
		// Elapsed time is normalized against OUT_ANM_TIME and clamped at 1, and idle is requested
		// once the close time has passed.
		float t = state.time / OUT_ANM_TIME;

		if( t >= 1.0f )
		{
			t = 1.0f;
			state.RequestState( "idle" );
		}

		float v = Mathf.Sin( t * 90.0f * Mathf.Deg2Rad );
	}
	
	// ステート：演出：クローズ：終了
	protected override void		StateClose_End( sysStateMachine state )
	{
		// Hides the panel instead of destroying it. Release destroys it.
		if( m_ObjPanel != null )
		{
			m_ObjPanel.SetActive(false);
		}
		
		// クローズ演出終了したよ.
		m_CloseEnd = true;
	}

	// ステート：メイン：開始
	protected override void		StateMain_Begin( sysStateMachine state )
	{
		// 配置変更.
		m_Grid.Reposition();
		// バー更新.
		m_ScrollView.OnScrollBar();
		// Touches are accepted only between StateMain_Begin and StateMain_End, so button presses
		// during API calls or popups are ignored.
		m_ScrollView.ResetPosition();

		// 入力受付開始.
		OnInputEnable();
	}

	// ステート：メイン：更新
	protected override void		StateMain_Main( sysStateMachine state )	{}

	// ステート：メイン：終了
	protected override void		StateMain_End( sysStateMachine state )
	{
		// 入力受付終了.
		OnInputDisable();
	}
	
	/// <summary>
	/// Grows the text one character at a time and measures it on the label. It stops at the first
	/// length whose width exceeds maxsize and appends "...".
	/// </summary>
	private string GetLimitedName(UILabel label, string name, float maxsize)
	{
		int num = 0;
		string dots = string.Empty;
		// The loop runs up to the full length, so a name that always fits ends with num equal to
		// name.Length and no dots. An empty name returns an empty string.
		for (int i = 0; i <= name.Length; ++i)
		{
			num = i;
			// This overwrites the label's text as a side effect. AddReceiveItem sets the final
			// text afterwards.
			label.text = name.Substring(0, i);
			
			// はみ出たらおしまい。.
			if (label.printedSize.x > maxsize)
			{
				dots = "...";
				break;
			}
		}
		// num is the length whose measured width first passed maxsize, so that prefix is what is
		// kept before the dots.
		string ret = name.Substring(0, num) + dots;
		return ret;
	}
}
