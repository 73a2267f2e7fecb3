/*
 * Shows a selectable list of users built from the list passed to the constructor, each row with a
 * name, an icon and a checkmark, and reports the checked users to a callback when the view is
 * released. The constructor wraps each user in a Friend row model, all checked at the start.
 * StateLoad_End loads and instantiates the panel prefab, and Panel_Initialize clones one template
 * row per friend. The touch handlers then toggle the Send flags and refresh the checkmarks, the
 * all-select mark and the send button. Release passes the still-checked users on only if the send
 * button closed the view; otherwise it passes an empty array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// フレンド一覧
/// </summary>
public class appFBFriendListView : sysViewBase
{
	private SendType m_SendType = SendType.Stamina;
	
	/// <summary>
	/// Row model pairing one user with its instantiated row; Send is the checked state, and
	/// ButtonUpdate mirrors it onto the row's "checkmark" child, so SetGameObject must run before
	/// ButtonUpdate can show anything.
	/// </summary>
	private class Friend 
	{
		private GameObject m_GameObj = null;
		private GameObject m_Check = null;
		private FBStructures.User m_User = null;
		public bool Send = false;


		public Friend(FBStructures.User user)
		{
			this.m_User = user;

		}

		public FBStructures.User User
		{
			get { return this.m_User; }
		}


		public void SetGameObject(GameObject obj)
		{
			this.m_GameObj = obj;
			// Assumes the row has a direct child named "checkmark"; Find returns null otherwise
			// and the next line would then throw.
			var work = m_GameObj.transform.Find("checkmark");
			this.m_Check = work.gameObject;
		}

		public void ButtonUpdate()
		{
			// Rows not yet bound by SetGameObject only log and return.
			if (this.m_GameObj == null)
			{
				Debug.Log("GameObject is NULL");
				return;
			}
			if (Send == true)
			{
				m_Check.SetActive(true);
			}
			else
			{
				m_Check.SetActive(false);
			}
		}
	}
	
	public enum SendType
	{
		Stamina, //!< スタミナ要求
		Begging,//!<フレンドに対する要求
	};

	private List<UIDragScrollView> m_DragScrollItemList = new List<UIDragScrollView>();
	private List<Friend> m_FriendList = new List<Friend>();
	
	private GameObject m_ArrowPrev = null;
	private GameObject m_ArrowNext = null;
	
	private GameObject m_ObjPanel = null;
	private UIGrid m_Grid = null;
	private UIScrollView m_ScrollView = null;
	private GameObject m_ButtonObj = null;
	
	private GameObject m_AllCheck =  null;
	private UIButton m_SendButton = null;
	private bool m_IsSend = false;

	private Action<FBStructures.User[]> m_OnClose = null;
	/// <summary>
	/// はじめおしらせを表示するかどうか
	/// </summary>
	private bool m_ShowNotice = false;

	/// <summary>
	/// タッチリスト.
	/// </summary>
	private enum TouchEvent
	{
		RETURN = 0,		// リターン
		CHECK,// チェックマークボタン
		CHECK_ALL,// 全体チェック
		SEND,// 送信
		MAX,
	};

	public appFBFriendListView(string id, SendType type, List<FBStructures.User> userList, Action<FBStructures.User[]> onClose, bool shownotice) : base(id)
	{
		m_SendType = type;
		m_ShowNotice = shownotice;
		m_FriendList.Clear();
		// Every user starts checked, so sending without touching anything includes the whole list.
		foreach(var friend in userList)
		{
			var work = new Friend(friend);
			work.Send = true;
			m_FriendList.Add(work);
		}

		m_OnClose = onClose;
	}

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// The RETURN, CHECK_ALL and SEND strings given to SetViewButtonMessage, and the CHECK
		// event type set on each row, match these enum member names.
		touchEvent.Initialize((int)TouchEvent.MAX);
		touchEvent.SetProcess((int)0, TouchEvent.RETURN, this.OnTouchReturn );
		touchEvent.SetProcess((int)0, TouchEvent.CHECK, this.OnTouchCheck);
		touchEvent.SetProcess((int)0, TouchEvent.CHECK_ALL, this.OnTouchCheckAll);
		touchEvent.SetProcess((int)0, TouchEvent.SEND, this.OnTouchSend);
	}

	public override void Release()
	{
		if (m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}
		
		// Any close other than the send button (for example the return button) clears every flag,
		// so the callback below then receives an empty array.
		if (m_IsSend == false)
		{
			foreach (var friend in m_FriendList)
			{
				friend.Send = false;
			}
		}
		
		// The callback runs on every release, including a cancel.
		if (m_OnClose != null)
		{
			var userList = new List<FBStructures.User>();
			foreach (var friend in m_FriendList)
			{
				if (friend.Send == false)
				{
					continue;
				}
				userList.Add(friend.User);
			}
			
			m_OnClose(userList.ToArray());
		}
		
		base.Release();
	}

	public override void Update()
	{
		base.Update();
		// Outside the "main" state, or with no friends, both scroll arrows are hidden; otherwise
		// their visibility follows the grid's vertical scroll position.
		if (m_State.GetCurrentStateName() != "main" || m_FriendList.Count <= 0)
		{
			if (m_ArrowPrev != null && m_ArrowPrev.activeSelf)
			{
				m_ArrowPrev.SetActive(false);
			}
			if (m_ArrowNext != null && m_ArrowNext.activeSelf)
			{
				m_ArrowNext.SetActive(false);
			}
		}
		else if (m_Grid != null)
		{
			if (m_ArrowPrev != null && m_ArrowNext != null)
			{
			    this.UpdateOnGridForArrow(m_Grid, m_ArrowPrev, m_ArrowNext, UIScrollView.Movement.Vertical);
            }
		}
	}

	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	public override void OnActiveEnable()
	{
		m_Active = true;
	}

	protected override bool OnTouchReturn(sysEventController.Message msg) 
	{
		AudioController.Play(GameDefines.SE_CANCEL);
		viewController.Pop();
		foreach (var friend in m_FriendList)
		{
			friend.Send = false;
		}
		return false;
	}
	
	private bool OnTouchCheck(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		// v_int is the row index stored by AddFriendButton, which equals the friend's position in
		// m_FriendList.
		var id = msg.v_int;
		m_FriendList[id].Send = m_FriendList[id].Send ? false : true;
		m_FriendList[id].ButtonUpdate();
		this.UpdateAllCheckButton();
		this.UpdateSendButton();
		return false;
	}
	
	private bool OnTouchCheckAll(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		bool result = true;
		foreach (var friend in m_FriendList)
		{
			if (friend.Send == false)
			{
				result = false;
				break;
			}
		}
		
		foreach (var friend in m_FriendList)
		{
			friend.Send = !result;
		}
		this.UpdateAllCheckButton();
		this.UpdateAllButtons();
		this.UpdateSendButton();
		return false;
	}
	
	private bool OnTouchSend(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_IsSend = true;
		viewController.Pop();
		return false;
	}
	
	/// <summary>
	/// ステートが変更された際に呼ばれます.
	/// </summary>
	/// 
	/// <param name="state">あたらしいステートIDが入っています.</param>
	protected override void StateChange(sysStateMachine state)
	{
	}



	/// <summary>
	/// ローダー始動ステートです.
	/// </summary>
	/// 
	/// <remarks>
	/// 登録されているローダーを動かしたい場合は、ここに処理を追加します.
	/// </remarks>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		//ファイルリクエストを行います.
		loader.RequestResource("friendList", "Prefabs/UI/Panel_Stamina.prefab", typeof(GameObject));
	}

	

	/// <summary>
	/// ローダー終了ステートです.
	/// </summary>
	/// 
	/// <remarks>
	/// 登録されているローダーを動かしたい場合は、ここに処理を追加します.
	/// </remarks>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateLoad_End(sysStateMachine state)
	{
		//アセットがリストにあるかをチェック.
		var info =  loader.GetRequestInfo("friendList");
		// The request info is removed only when its asset is non-null.
		if (info != null)
		{
			var asset = info.asset;
			//ロードがnullかチェック.
			if (asset != null)
			{
				// The panel is instantiated under the "MainAnchor" object with its local scale
				// reset, then wired up by Panel_Initialize.
				m_ObjPanel = OP13Util.InstantiateUIObject( asset );
				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag( "MainAnchor" );
						
					m_ObjPanel.transform.ResetLocalScale();
					
					Panel_Initialize();
				}
				
				loader.RemoveRequestInfo( info );
			}
		}
	}

	/// <summary>
	/// Must run after the panel exists; it sets m_Grid, m_ButtonObj, m_AllCheck and m_SendButton,
	/// which Initialize_DrawInfo and the update helpers use without null checks.
	/// </summary>
	private void Panel_Initialize()
	{
		// クリック通知系
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopCenter/Window/Button/Cancel");
		this.SetViewButtonMessage(m_ObjPanel, "CHECK_ALL", "Anchor_TopCenter/Window/AllSelect");
		this.SetViewButtonMessage(m_ObjPanel, "SEND", "Anchor_TopCenter/Window/Button/send");


		
		// テキストメッセージ関係
		string title = string.Empty;
		// The send type only chooses the title text, window01 for stamina and window02 for
		// begging.
		switch (m_SendType)
		{
		case SendType.Stamina:
			title =  this.GetUIMessageFromMessageParam("Panel_Stamina", "Label", "window01");
			break;
		case SendType.Begging:
			title =  this.GetUIMessageFromMessageParam("Panel_Stamina", "Label", "window02");
			break;
			
		default:
			break;
		}
		this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/Title" , title);
		if (m_ShowNotice == false)
		{
			var obj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/Notice_Label");
			if (obj != null)
			{
				obj.SetActive(false);
			}
		}
		m_AllCheck = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/AllSelect/checkmark");
		var objScroll = this.FindObject( m_ObjPanel, "Anchor_TopCenter/Window/Scroll View" );
		if (objScroll != null)
		{
			m_ScrollView = objScroll.GetComponent<UIScrollView>();
			var objGrid = this.FindObject( objScroll, "Grid" );
			if (objGrid != null)
			{
				m_Grid = objGrid.GetComponent<UIGrid>();
				int childCount = m_Grid.transform.childCount;
				// The prefab's grid children are searched as Item001 up to the child count. The
				// first found is kept as the clone template: it is renamed, moved under the scroll
				// view out of the grid, and hidden. Any later matches are destroyed, so the grid
				// ends up holding only cloned rows.
				for( int i = 0; i < childCount; ++i )
				{
					var obj = this.FindObject(  m_Grid.gameObject, "Item" + (i+1).ToString("000") );
					// こんな事が!!
					if( obj == null ){ continue; }
					if (i == 0)
					{
						m_ButtonObj = obj;
						m_ButtonObj.name = "Item_Dummy01";
						m_ButtonObj.transform.parent = m_ScrollView.transform;
						m_ButtonObj.SetActive(false);
					}
					else
					{
						GameObject.Destroy(obj);
					}
				}
			}
		}
		m_ArrowPrev = this.FindObject( m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Up" );
		m_ArrowNext = this.FindObject( m_ObjPanel, "Anchor_TopCenter/Window/Cursor/Down" );
		
		var objbutton = this.FindObject( m_ObjPanel, "Anchor_TopCenter/Window/Button/send" );
		if (objbutton != null)
		{
			m_SendButton = objbutton.GetComponent<UIButton>();
		}
		
		Initialize_DrawInfo();
		
		// The panel stays hidden until StateOpen_Begin shows it.
		m_ObjPanel.SetActive( false );
	}

	/// <summary>
	/// ステートが開始されたときに一度だけ呼ばれます.
	/// </summary>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);
		}
	}

	/// <summary>
	/// ステート状態が最初に一度だけ呼ばれます.
	/// </summary>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateOpen_Main(sysStateMachine state)
	{
		state.RequestState("main");
	}

	/// <summary>
	/// ステートが終わる時に一度だけ呼ばれます.
	/// </summary>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}


	/// <summary>
	/// ステートが開始されたときに一度だけ呼ばれます.
	/// </summary>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	/// <summary>
	/// ステート状態が最初に一度だけ呼ばれます.
	/// </summary>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Counts the elapsed close time as a fraction of OUT_ANM_TIME and moves to "idle" once
		// that fraction reaches 1.
		float time = state.time / OUT_ANM_TIME;
		if (time >= 1.0f)
		{
			time = 1.0f;
			state.RequestState("idle");
		}

		time = Mathf.Sin(time * 90 * Mathf.Deg2Rad);
	}

	/// <summary>
	/// ステートが終わる時に一度だけ呼ばれます.
	/// </summary>
	/// 
	/// <param name="state">ステート制御クラス.</param>
	protected override void StateClose_End(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(false);
		}
		
		m_CloseEnd = true;
	}
	
	/// 初期情報の表示
	private void Initialize_DrawInfo()
	{
		// Row indexes follow list order, so the index stored in each row's CHECK message addresses
		// the same Friend in OnTouchCheck.
		for (var i = 0; i < m_FriendList.Count; i++)
		{
			var friend = m_FriendList[i];
			AddFriendButton(i, friend);
			m_Grid.Reposition();
		}

		UpdateAllCheckButton();
		UpdateAllButtons();
		UpdateSendButton();
		CheckEnableScroll();
	}

	/// <summary>
	/// スクロールの表示の制御をじっこうする
	/// </summary>
	private void CheckEnableScroll()
	{
		// When 4 or fewer drag components were collected, dragging is turned off on those rows and
		// on the window's scroll area. Example: 3 friends give 3 entries, so dragging is disabled;
		// 7 friends give 6 entries (collection stops there), so it stays enabled. The list is
		// cleared afterwards either way.
		if(m_DragScrollItemList != null)
		{
			if (m_DragScrollItemList.Count <= 4)
			{
				foreach(var item in m_DragScrollItemList)
				{
					item.enabled = false;
				}
				var targetObj = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/scroll");
				if(targetObj != null)
				{
					var dragScroll = targetObj.GetComponent<UIDragScrollView>();
					if(dragScroll != null)
					{
						dragScroll.enabled = false;
					}
				}
			}
			
			m_DragScrollItemList.Clear();
		}
	}

	/// <summary>
	/// フレンドのボタンを追加
	/// </summary>
	/// <param name="MakeId">Make identifier.</param>
	/// <param name="friendData">Friend data.</param>
	private void AddFriendButton(int MakeId,  Friend friendData)
	{
		GameObject newItem = null;
		// Clones the hidden template. The local position and scale are saved before reparenting
		// into the grid and written back afterwards, so the clone keeps the template's local
		// values.
		newItem = OP13Util.InstantiateUIObject(m_ButtonObj);
		var offSetPos = newItem.transform.localPosition;
		var offSetScale = newItem.transform.localScale;
		newItem.transform.parent = m_Grid.transform;
		newItem.transform.localScale = offSetScale;
		newItem.transform.localPosition = offSetPos;
		newItem.SetActive(true);
		// The name uses the zero-based index, so the first clone is "Item000".
		newItem.name = "Item" + MakeId.ToString("000");
		friendData.SetGameObject(newItem);
		var text = newItem.transform.Find("BG/Text");
		if (text != null)
		{
			var label = text.GetComponent<UILabel>();
			if (label != null)
			{
				// The name is cut to fit a width of 100 units in this label.
				var strName = GetLimitedName(label, friendData.User.name, 100.0f);
				label.text = strName;
			}
		}

		var texture = newItem.transform.Find("Icon/Texture");
		if (texture != null)
		{
			var icon = texture.gameObject.AddComponent<FBUserIcon>();
			icon.User = friendData.User;
		}

		var viewMessage = newItem.transform.GetComponent<UIButtonViewMessage>();
		if (viewMessage != null)
		{
			// Each row sends "<view id>@CHECK" with its index as the value, which routes the tap
			// to OnTouchCheck.
			viewMessage.eventType = GetId() + "@" + "CHECK";
			viewMessage.values.AddField(null, MakeId);
		}
		if(m_DragScrollItemList != null )
		{
			// Collects at most 6 drag components, enough for the threshold of 4 in
			// CheckEnableScroll.
			if(m_DragScrollItemList.Count <= 5)
			{
				var drag = newItem.GetComponent<UIDragScrollView>();
				if (drag != null)
				{
					m_DragScrollItemList.Add(drag);
				}
			}
		}
	}

	/// リスト上のボタンの表示の更新
	private void UpdateAllButtons()
	{
		foreach (var friend in m_FriendList)
		{
			friend.ButtonUpdate();
		};
	}

	//　チェックマークの表示の更新
	private void UpdateAllCheckButton()
	{
		// With an empty friend list the flag stays true, so the all-select checkmark is shown.
		bool isAllCheck = true;
		foreach (var friend in m_FriendList)
		{
			if (friend.Send == false)
			{
				isAllCheck = false;
				break;
			}
		}
		
		if (isAllCheck)
		{
			m_AllCheck.SetActive(true);
		}
		else
		{
			m_AllCheck.SetActive(false);
		}
	}
	
	private void UpdateSendButton() 
	{
		// The send button is enabled only while at least one friend is checked.
		bool isSend = false;
		foreach (var friend in m_FriendList)
		{
			if (friend.Send)
			{
				isSend = true;
				break;
			}
		}
		
		m_SendButton.isEnabled = isSend;
	}
	
	private string GetLimitedName(UILabel label, string name, float maxsize)
	{
		var strLen = 0;
		var Limit = string.Empty;

		// Grows the label text one character at a time and stops at the first length whose printed
		// width exceeds maxsize. That length is kept and "..." is appended; if nothing overflows,
		// strLen ends at name.Length and the full name is returned. Example: if "Alexander" first
		// exceeds the width at 7 characters, the result is "Alexand...". The label's text is left
		// at the last tried prefix, so the caller assigns the returned string afterwards.
		for (int i = 0; i <= name.Length; i++)
		{
			strLen = i;

			label.text = name.Substring(0, i);

			if (label.printedSize.x > maxsize)
			{
				Limit = "...";
				break;
			}
		}
        
		string str = name.Substring(0, strLen) + Limit;

		return str;
	}
}
