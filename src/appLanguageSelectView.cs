/*
 * Shows a drop-down list of languages, lets the player pick one and, on confirm, saves the choice,
 * reloads the message data and loads the Title level. After the panel prefab loads,
 * Panel_Initialize keeps the first designed grid item as a hidden template and clones one button
 * per LanguageName message, naming each clone after its message id; OnTouchItem reads that name
 * back into m_SelectLanguage. Confirming enters PreChange, which shows a confirmation popup when
 * the view was opened from the options screen, and then GoToTitle queues the reloads on m_Task,
 * which only advances while Update is called. When the tasks finish the state moves to idle, and
 * leaving GoToTitle starts the Title load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

//------------------------------------------------------------------------------------
/// <summary>
/// 言語タイトルView
/// </summary>
//------------------------------------------------------------------------------------
public class appLanguageSelectView : sysViewBase
{
	// タッチイベント.
	private enum TouchEvent
	{
		OK=0,	// "決定"タッチ.
		PULLDOWN,	// "プルダウン"タッチ.
		SELECT,		// "選択"タッチ.
		/// <summary>
		/// MAX is passed to touchEvent.Initialize as the number of events, so any new event belongs
		/// before it.
		/// </summary>
		MAX,
	};
	/// <summary>
	/// Instantiated from the prefab in StateLoad_End and destroyed in Release.
	/// </summary>
	private GameObject m_ObjPanel = null;

	/// <summary>
	/// Grid that receives every cloned language button; AddButton parents each clone here.
	/// </summary>
	private GameObject m_Grid = null;
	private UIScrollView m_ScrollView = null;
	/// <summary>
	/// Hidden template that AddButton clones; while it is null no language buttons can be added.
	/// </summary>
	private GameObject m_ButtonObj01 = null;	
	private GameObject m_OKButton = null;		// "OK"ボタン.
	private GameObject m_PullDownList = null;	// "プルダウンリスト"本体.
	private UILabel m_MainLabel = null;			// "プルダウンリスト"文字列.

	/// <summary>
	/// Message id of the chosen language, which is also the clone's object name. It is set in
	/// StateOpen_Begin and OnTouchItem, and is prefixed with an underscore before being turned into
	/// a language id in StateGoToTitle_Begin.
	/// </summary>
	private string m_SelectLanguage = null;		// 選択された言語.

	private Action m_Callback = null;	// コールバック.

	// オプション設定画面で言語変更する時true(タイトル画面で言語変更する時は未操作)
	private bool m_FromOption = false;

	/// <summary>
	/// Runs the message reloads queued in StateGoToTitle_Begin; it is advanced in Update and reset
	/// in Release.
	/// </summary>
	private sysTask m_Task = new sysTask();	// 処理管理用タスク.

	/// <summary>
	/// Temporary list used only inside Panel_Initialize to decide whether scrolling is needed; it
	/// is cleared there once the check is done.
	/// </summary>
	private List<UIDragScrollView> m_DragScrollItemList = new List<UIDragScrollView>();

	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	public appLanguageSelectView(string id) : base(id){}
	/// <summary>
	/// fromOption true means the view was opened from the options screen. The saved language is
	/// then preselected, and confirming an unchanged choice just closes the view.
	/// </summary>
	public appLanguageSelectView(string id, bool fromOption) : base(id)
	{
		m_FromOption = fromOption;
	}
	public appLanguageSelectView(string id, Action callback) : base(id)
	{
		m_Callback = callback;
	}
    
	//----------------------------------------------------------------
	// 初期化.
	//----------------------------------------------------------------
	public override void Initialize(sysViewController controller)
	{
		// Base initialization runs first; the registrations below use m_State and touchEvent.
		base.Initialize(controller);	
		
		// 状態を設定.
		m_State.AddState( "PreChange", StatePreChange_Begin );			// 遷移前状態.
		// GoToTitle has an end handler. It runs when the task completion callback requests idle
		// and leaves this state, and it starts the Title level load.
		m_State.AddState( "GoToTitle", StateGoToTitle_Begin, null, StateGoToTitle_End );			// 最終状態.

		// タッチイベント初期化.
		touchEvent.Initialize((int)TouchEvent.MAX);
		// Binds each touch event to its handler for single-finger touches.
		touchEvent.SetProcess((int)TOUCH_FINGER.ONE, (object)TouchEvent.OK, OnTouchOK);
		touchEvent.SetProcess((int)TOUCH_FINGER.ONE, (object)TouchEvent.PULLDOWN, OnTouchPullDown);
		touchEvent.SetProcess((int)TOUCH_FINGER.ONE, (object)TouchEvent.SELECT, OnTouchItem);
		
		// タスク初期化.
		m_Task.Initialize();
	}
    
	//----------------------------------------------------------------
	// 解放.
	//----------------------------------------------------------------
	public override void Release()
	{
		// Destroying the panel also removes the template and the cloned buttons, because both sit
		// under it.
		if( m_ObjPanel != null )
		{
			GameObject.Destroy( m_ObjPanel );
			m_ObjPanel = null;
		}
		
		// Drops any reload tasks still pending if the view is released during the transition.
		m_Task.Reset();
		
		base.Release();
	}
    
	//----------------------------------------------------------------
	// 更新.
	//----------------------------------------------------------------
	public override void Update()
	{
		base.Update();
		
		// Advancing m_Task here is what lets the queued message loads finish and fire their
		// completion callback.
		m_Task.Update();
	}

	//----------------------------------------------------------------
	// 背景更新.
	//----------------------------------------------------------------
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	
	//----------------------------------------------------------------
	// タッチ：OK.
	//----------------------------------------------------------------
	private bool OnTouchOK(sysEventController.Message msg)
	{
		// Only plays the sound and requests PreChange; saving and reloading happen in the state
		// handlers.
		AudioController.Play(GameDefines.SE_OK);
		
		// 状態遷移.
		m_State.RequestState("PreChange");
		
		return false;
	}

	/// <summary>
	/// Toggles the drop-down. The OK button is hidden while the list is open, so the player cannot
	/// confirm in the middle of choosing.
	/// </summary>
	private bool OnTouchPullDown(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);

		// "プルダウンリスト"が表示中なら.
		if (m_PullDownList.activeSelf == true)
		{
			m_PullDownList.SetActive(false);

			// 言語が選ばれていたら.
			if (m_SelectLanguage != null)
			{
				// If no language has been chosen, the OK button stays hidden after the list
				// closes.
				m_OKButton.SetActive(true);
			}
		}

		// "プルダウンリスト"が未表示なら.
		else
		{
			m_PullDownList.SetActive(true);
			m_OKButton.SetActive(false);
		}

		return false;
	}
    
	/// <summary>
	/// Handles a tap on a cloned language button. The tapped object's name is the language message
	/// id that AddButton gave it.
	/// </summary>
	private bool OnTouchItem(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		
		GameObject selectobj = msg.gameObject as GameObject;

		m_SelectLanguage = selectobj.name;

		// Updates the closed drop-down's caption to the chosen language's display name, then shows
		// OK and closes the list.
		m_MainLabel.text = sysViewBaseExtention.GetUIMessageFromMessageParam ( this, "Language", "LanguageName", m_SelectLanguage );
		m_OKButton.SetActive(true);
		m_PullDownList.SetActive(false);
		return false;
	}
	
	//----------------------------------------------------------------
	// 通常時状態.
	//----------------------------------------------------------------
	protected override void StateChange(sysStateMachine state)
	{
	}
    
	//----------------------------------------------------------------
	// ロード開始.
	//----------------------------------------------------------------
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// 読み込みリクエスト.
		loader.RequestResource("language", "Prefabs/UI/Panel_LanguageSelect.prefab", typeof(GameObject));
	}
	
	//----------------------------------------------------------------
	// ロード終了.
	//----------------------------------------------------------------
	protected override void StateLoad_End(sysStateMachine state)
	{
		// UIを探す.
		sysLoader.RequestInfo info = loader.GetRequestInfo("language");
		// If the request or its asset is missing, no panel is created and m_ObjPanel stays null.
		if( info != null )
		{
			UnityEngine.Object asset = info.asset;
			if( asset != null )
			{
				// 読み込んだデータからインスタンスを作成.
				m_ObjPanel = OP13Util.InstantiateUIObject( asset ) as GameObject;
				// Panel_Initialize runs only when instantiation succeeded. The load request is
				// removed either way once an asset was found.
				if(m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();

					// パネル初期化.
					Panel_Initialize();
				}

				// 読み込みリクエストを消す.
				loader.RemoveRequestInfo( info );
			}
		}
	}
	
	//----------------------------------------------------------------
	// パネル初期化.
	//----------------------------------------------------------------
	private void Panel_Initialize()
	{
		// 決定ボタン.
		this.SetViewButtonMessage( m_ObjPanel, "OK", "Anchor_Center/ButtonOK");

		// プルダウンボタン.
		this.SetViewButtonMessage( m_ObjPanel, "PULLDOWN", "Anchor_Center/SelectWindow/BG/Button");

		// Kept so the touch handlers can show and hide the OK button and the list.
		m_OKButton = this.FindObject( m_ObjPanel, "Anchor_Center/ButtonOK" );		

		m_PullDownList = this.FindObject( m_ObjPanel, "Anchor_Center/SelectWindow/BG/DropdownList" );

		// "スクロールビュー"取得.
		GameObject obj = this.FindObject( m_ObjPanel, "Anchor_Center/SelectWindow/BG/DropdownList/Scroll View" );
		if ( obj != null )
		{
			m_ScrollView = obj.GetComponent<UIScrollView>();
		}

		// Hidden further down when few languages are listed.
		GameObject scroll = this.FindObject(m_ObjPanel, "Anchor_Center/SelectWindow/BG/DropdownList/Scroll");
		m_Grid = this.FindObject( m_ObjPanel, "Anchor_Center/SelectWindow/BG/DropdownList/Scroll View/Grid" );
		if ( m_Grid != null )
		{
			// The child count is read once before the loop, so reparenting or destroying children
			// inside it does not change how many names are tried. Each index is looked up by name,
			// e.g. i = 0 gives "Language001" and i = 1 gives "Language002".
			int itemCount = m_Grid.transform.childCount;
			for ( int i = 0; i < itemCount; i++ )
			{
                GameObject obj1 = this.FindObject( m_Grid, "Language"+ (i + 1).ToString("000") );
				if ( obj1 == null )
				{
					continue;
				}
				
				// The first designed item becomes the clone template. It is renamed, moved under
				// the scroll view so it no longer sits among the grid's items, and hidden; every
				// other designed item is destroyed.
				if ( i == 0 )
				{// "Item_Dummy01"はオブジェクト保持.
					m_ButtonObj01 = obj1;
					m_ButtonObj01.name = "Item_Dummy01";
					m_ButtonObj01.transform.parent = m_ScrollView.transform;
					m_ButtonObj01.SetActive( false );
				}
				else
				{// それ以外のオブジェクトは消す.
					GameObject.Destroy( obj1 );
				}
			}
            
			int rank = 0;
			// The language list comes from the UI message category "Language". If the array or its
			// LanguageName set is missing, no buttons are added and the list stays empty.
			appMessageParam.MessageArray messageArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Language");
			if (messageArray != null)
			{
				appMessageParam.MessageSet languageList = messageArray.GetMessageSet("LanguageName");
				if (languageList == null)
				{
					Debug.LogWarning("言語リストがnullです");
				}
				else
				{
					// dataNum is the number of languages. One button is added per message: the
					// index i sets its vertical position and the message id becomes its name.
					rank = languageList.dataNum;
					
					// 登録！
					for( int i = 0; i < rank; i ++ )
					{
						appMessageParam.Message messageData = languageList.GetMessage(i);
	                    
						// ボタン追加！
						AddButton(i, messageData.GetId());
					}
                    
					// 4つ以下の場合はスクロール無効、フリック無効.
					if( m_DragScrollItemList.Count <= 4 )
					{
						// AddButton stops collecting drag components once the list holds more than
						// 4, so the list reaches at most 5 entries when each clone has a
						// UIDragScrollView. For example, 3 languages give 3 entries and scrolling
						// is turned off, while 7 languages stop at 5 and scrolling stays on.
						for(int i = 0; i < m_DragScrollItemList.Count; i ++)
						{
							if( m_DragScrollItemList[i].enabled == true )
							{
								m_DragScrollItemList[i].enabled = false;
							}
						}
						if(scroll != null)
						{
							scroll.SetActive(false);
						}
					}
                    
					m_DragScrollItemList.Clear();
				}
			}
		}
		
		// Leaves the panel in its opening layout: list open, OK hidden, and the whole panel
		// inactive until StateOpen_Begin shows it.
		m_PullDownList.SetActive(true);
		m_OKButton.SetActive(false);

		m_ObjPanel.SetActive(false);
	}

	//----------------------------------------------------------------
	// 遷移前状態.
	//----------------------------------------------------------------
	private void StatePreChange_Begin(sysStateMachine state)
	{
		// 初回言語選択フラグを降ろす.
		OP13PlayerPrefs.Instance.EndLganguageFirstSet();
		
		// オプション設定画面からの場合、現在の言語と比較し言語が変更されていたら.
		if (m_FromOption == true)
		{
			// Turns the saved language code into a key so it can be compared with the selected
			// key.
			int nowLanguageCode = OP13PlayerPrefs.Instance.GetLanguage();
			string languageKey = sysLanguage.GetKey(nowLanguageCode);
			
			// 現在設定中の言語が選択した言語と同じであればOP13の確認画面の処理をスキップ.
			if (languageKey == m_SelectLanguage)
			{
				// An unchanged language closes the view and goes idle. Nothing is saved or
				// reloaded beyond the first-set flag that was already cleared above.
				viewController.Pop();
				m_State.RequestState("idle");
				return;
			}
			
			// OP13の確認画面.
			string infoMessage = this.GetUIMessageFromMessageParam( "Common", "Popup", "info00" );
            string okButtonMessage = this.GetUIMessageFromMessageParam( "Common", "Button", "ok" );
            // Both supplied callbacks play the sound and request GoToTitle; the two nulls between
            // them leave those popup parameters unset.
            appCommonPopupView.InitParam initParam = new appCommonPopupView.InitParam(infoMessage, okButtonMessage,
																					  () =>
			{
				AudioController.Play(GameDefines.SE_OK);
				
				// 状態遷移.
				m_State.RequestState("GoToTitle");
			},
                                                                                      null, null,
																					  () =>
			{
				AudioController.Play(GameDefines.SE_OK);
				
				// 状態遷移.
				m_State.RequestState("GoToTitle");
			}
			);
			// The popup is pushed on top, and this view stays in PreChange until a callback
			// requests GoToTitle.
			viewController.Push("popup", new appCommonPopupView("popup", initParam));
		}
		else
		{
			// When opened from the title screen, no confirmation is shown and the change proceeds
			// at once.
			m_State.RequestState("GoToTitle");
		}
	}
    
	//----------------------------------------------------------------
	// タイトル状態へ遷移開始.
	//----------------------------------------------------------------
	private void StateGoToTitle_Begin(sysStateMachine state)
	{
		// 言語設定.
		OP13PlayerPrefs.Instance.SetLanguage(sysLanguage.FindKeyToId("_" + m_SelectLanguage));
		
		// ローカルメッセージをロードし直す.
		m_Task.Add	( appLocalMessageParam.Load() );
		
		// メッセージデータをロードし直す.
		m_Task.Add	( appMessageParam.Load() );
		
		// 完了コールバック.
		m_Task.CompleteCallback((task)=>
		{
			// Runs after both loads queued above finish. Requesting idle leaves GoToTitle, whose
			// end handler loads the Title level.
			m_State.RequestState( "idle" );
		});
	}
	//----------------------------------------------------------------
	// タイトル状態へ遷移中.
	//----------------------------------------------------------------
	private void StateGoToTitle_Main(sysStateMachine state)
	{
	}
	//----------------------------------------------------------------
	// タイトル状態へ遷移終了.
	//----------------------------------------------------------------
	private void StateGoToTitle_End(sysStateMachine state)
	{
		// タイトル画面に遷移.
		ManagerBase.current.LoadLevelAsync( "Title" );
	}
    
	//----------------------------------------------------------------
	// 解放開始.
	//----------------------------------------------------------------
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// 変更しているかもしれないので更新.
		if (m_FromOption == true)
		{
			// When opened from the options screen, the saved language is preselected so the
			// caption shows the current setting.
			int langCode = OP13PlayerPrefs.Instance.GetLanguage();
			
			m_SelectLanguage = sysLanguage.GetKey(langCode);
		}
		// 初期選択言語設定.
		else
		{
			// Otherwise English is the initial selection.
			m_SelectLanguage = sysLanguage.GetKey(SystemLanguage.English);
		}

		// The caption label is looked up each time the view opens, so it is refreshed on every
		// reopen.
		GameObject obj = this.FindObject( m_ObjPanel, "Anchor_Center/SelectWindow/BG/Label" );
		if ( obj != null )
		{
			m_MainLabel = obj.GetComponent<UILabel>();
			if ( m_MainLabel != null )
			{
				m_MainLabel.text = sysViewBaseExtention.GetUIMessageFromMessageParam ( this, "Language", "LanguageName", m_SelectLanguage );
			}
		}

		// パネルをアクティブにする.
		if( m_ObjPanel != null )
		{
			m_ObjPanel.SetActive( true );
            
			// Only tweens in group 100 are restarted from the beginning, which replays the open
			// animation each time; other tweens keep their state.
			UITweener[] tweens = m_ObjPanel.GetComponentsInChildren<UITweener>();
			if( tweens != null )
			{
				for( int i = 0; i < tweens.Length; i ++ )
				{
					if( tweens[i].tweenGroup != 100 )
					{
						continue;
					}
					
					tweens[i].ResetToBeginning();
					tweens[i].PlayForward();
				}
			}
		}
	}
	//----------------------------------------------------------------
	// 解放中.
	//----------------------------------------------------------------
	protected override void StateOpen_Main(sysStateMachine state)
	{
		// Once state.time reaches IN_ANM_TIME the rate is at least 1 and the view moves to main;
		// earlier frames stay in the open state.
		float rate = state.time/IN_ANM_TIME;
		
		// アニメーションが終了していたら.
		if( rate >= 1.0f )
		{
			rate = 1.0f;
			state.RequestState( "main" );
		}
	}
	//----------------------------------------------------------------
	// 解放終了.
	//----------------------------------------------------------------
	protected override void StateOpen_End(sysStateMachine state)
	{
		// Marks the open phase as finished.
		m_OpenEnd = true;
	}
    
	//----------------------------------------------------------------
	// 終了開始.
	//----------------------------------------------------------------
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}
	//----------------------------------------------------------------
	// 終了中.
	//----------------------------------------------------------------
	protected override void StateClose_Main(sysStateMachine state)
	{
		// The close waits OUT_ANM_TIME before going idle; no close animation is started here.
		float rate = state.time/OUT_ANM_TIME;
		
		// アニメーションが終了していたら.
		if( rate >= 1.0f )
		{
			rate = 1.0f;
			state.RequestState( "idle" );
		}
	}
	//----------------------------------------------------------------
	// 終了終了.
	//----------------------------------------------------------------
	protected override void StateClose_End(sysStateMachine state)
	{
		// パネルを非アクティブにする.
		if( m_ObjPanel != null )
		{
			// Hides the panel without destroying it; Release destroys it.
			m_ObjPanel.SetActive( false );
		}
		
		m_CloseEnd = true;
	}

	//----------------------------------------------------------------
	// ボタン追加.
	//----------------------------------------------------------------
	private GameObject AddButton( int Id, string language)
	{
		// A null template means Panel_Initialize found no Language001 item, so no button is
		// created.
		if ( m_ButtonObj01 == null )
		{
			return null;
		}
		
		GameObject obj = null;

		obj = OP13Util.InstantiateUIObject(m_ButtonObj01) as GameObject;
		
		// 座標・大きさ調整.
		Vector3 pos = obj.transform.localPosition;
		// Position and scale are read before reparenting and reapplied afterwards, so the move
		// under the grid keeps the clone's scale.
		Vector3 size = obj.transform.localScale;

		{
			obj.transform.parent = m_Grid.transform;
			obj.transform.localScale = size;
			obj.transform.localPosition = pos;
			// The position is then replaced by a fixed 30-unit step down per index: Id 0 sits at y
			// 0 and Id 2 at y -60.
			obj.transform.localPosition = new Vector3( 0.0f, -30.0f * ( Id ), 0.0f );
		}
		// The message id becomes the object name, which OnTouchItem reads back as the selected
		// language.
		obj.name = language;

		
		// Collects drag components until the list holds more than 4; Panel_Initialize uses the
		// count to decide whether scrolling is needed.
		if(m_DragScrollItemList.Count <= 4)
		{
			UIDragScrollView dragScroll = obj.GetComponent<UIDragScrollView>();
			if ( dragScroll != null )
			{
				m_DragScrollItemList.Add(dragScroll);
			}
		}

		GameObject itemObj = this.FindObject( obj, "Label" );
		if ( itemObj != null )
		{	
			UILabel label = itemObj.GetComponent<UILabel>();
			if ( label != null )
			{
				// The button caption is the display name looked up with the same message id.
				label.text = sysViewBaseExtention.GetUIMessageFromMessageParam ( this, "Language", "LanguageName", language );
			}
		}

		// メッセージ設定.
		UIButtonViewMessage messageButton = obj.GetComponent<UIButtonViewMessage>();
		if( messageButton != null )
		{
			messageButton.eventGroup = "view";
			// Routes taps on the clone to this view's SELECT handler and attaches the clone itself
			// as a message value.
			messageButton.eventType = GetId() + "@SELECT";
			messageButton.values.AddField( null, obj );
		}

		// 表示する.
		obj.SetActive( true );

		return obj;
	}
}
