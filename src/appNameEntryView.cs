//=================================================================================
//プレイヤー名入力シーン.
//=================================================================================
using UnityEngine;
using System;

//------------------------------------------------------------------------------------
/// <summary>
/// プレイヤー名入力View
/// </summary>
//------------------------------------------------------------------------------------
public class appNameEntryView : sysViewBase
{
	// タッチイベント.
	private enum TouchEvent
	{
		/// <summary>
		/// NEXT is the only event; MAX sets the size of touchEvent.
		/// </summary>
		NEXT=0,		// 次へイベント.
		MAX,
	};

	/// <summary>
	/// Instantiated in StateLoad_End and destroyed in Release.
	/// </summary>
	private GameObject m_ObjPanel = null;
	
	/// <summary>
	/// Copied from the text box when Next is tapped, then checked and sent to the create or rename
	/// API.
	/// </summary>
	private string m_UserName = string.Empty;
	
	
	/// <summary>
	/// Component on the text box that supplies InputName, which OnTouchNEXT reads.
	/// </summary>
	TextBoxInputString m_InputString = null;

	/// <summary>
	/// When set, it is called after the player data reload in place of popping this view.
	/// </summary>
	private Action m_Callback = null;	// コールバック.

	/// <summary>
	/// Selects the rename API over player creation and swaps the window title and button text.
	/// </summary>
	private bool m_IsRename = false;	// 名前変更時true.

	/// <summary>
	/// プレイヤー名入力スペース.
	/// </summary>
	public static UIInput NameEntrySpace = null;	

	//----------------------------------------------------------------
	// コンストラクタ.
	//----------------------------------------------------------------
	/// <summary>
	/// 初期設定にて呼ばれるコンストラクタ
	/// </summary>
	/// <param name="id">Id.</param>
	public appNameEntryView(string id) : base(id){}
	/// <summary>
	/// Sets rename mode with no callback, so the view pops itself when done.
	/// </summary>
	public appNameEntryView(string id, bool renameFlg) : base(id){m_IsRename = renameFlg;}
	public appNameEntryView(string id, Action callback) : base(id){m_Callback = callback;}
	public appNameEntryView(string id, bool renameFlg, Action callback) : base(id)
	{
		m_IsRename = renameFlg;
		m_Callback = callback;
	}
    
	//----------------------------------------------------------------
	// 初期化.
	//----------------------------------------------------------------
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);	
		
		// 状態を設定.
		m_State.AddState( "apiPlayerCreate", StateAPIPlayerCreate_Begin );					// プレイヤ生成用API実行.
		// Create and rename both continue into apiPlayerGet on success and return to main on
		// error.
		m_State.AddState( "apiPlayerRename", StateAPIPlayerRename_Begin );					// プレイヤ名前変更用API実行.
		m_State.AddState( "apiPlayerGet", StateAPIPlayerGet_Begin );						// プレイヤデータ取得.

		// タッチイベント初期化.
		touchEvent.Initialize((int)TouchEvent.MAX);
		// Binds the Next button to OnTouchNEXT for single-finger touches.
		touchEvent.SetProcess((int)TOUCH_FINGER.ONE, (object)TouchEvent.NEXT, OnTouchNEXT);
	}
    
	//----------------------------------------------------------------
	// 解放.
	//----------------------------------------------------------------
	public override void Release()
	{
		if( m_ObjPanel != null )
		{
			GameObject.Destroy( m_ObjPanel );
			m_ObjPanel = null;
		}
		
		base.Release();
	}
    
	//----------------------------------------------------------------
	// 更新.
	//----------------------------------------------------------------
	public override void Update()
	{
		base.Update();
	}
    
	//----------------------------------------------------------------
	// 背景更新.
	//----------------------------------------------------------------
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	//----------------------------------------------------------------
	// タッチ：次へイベント.
	//----------------------------------------------------------------
	private bool OnTouchNEXT(sysEventController.Message msg)
	{
		// Valid input moves to the create or rename state; anything else shows an error popup and
		// stays on this screen.
		AudioController.Play(GameDefines.SE_OK);
        
		// Player Name.
		m_UserName = m_InputString.InputName;
		
		if(CheckIsInputNameOK())
		{
			if(m_IsRename)
			{
				// API実行.
				state.RequestState( "apiPlayerRename" );
			}
			else
			{
				// API実行.
				state.RequestState( "apiPlayerCreate" );
			}
		}
		else
		{
			string infoString = null;
			// Empty input shows message info01 and keeps the field. Any other rejected name clears
			// both the stored name and the text box and shows info00.
			if(string.IsNullOrEmpty(m_UserName))
			{
				infoString = this.GetUIMessageFromLocalParam ( "Panel_NameEntry", "Error", "info01" );
			}
			else
			{
				m_UserName = string.Empty;
				NameEntrySpace.value = string.Empty;
				infoString = this.GetUIMessageFromLocalParam ( "Panel_NameEntry", "Error", "info00" );
			}
			
			// ポップアップ.
			appCommonPopupView.InitParam initParam = new appCommonPopupView.InitParam( infoString, this.GetUIMessageFromLocalParam ( "System", "base", "ok"));
			// The popup is pushed over this view, which stays in its current state so the player
			// can edit and retry.
			viewController.Push( "popup", new appCommonPopupView( "popup", initParam ) );
		}

		return false;
	}


	/// <summary>
	/// Rejects empty names, names containing a backslash, a double quote or a newline, and names
	/// longer than 10 characters. Each check is independent, and any one failing makes the result
	/// false; e.g. an 11-character plain name fails on length alone.
	/// </summary>
	private bool CheckIsInputNameOK()
	{
		Debug.Log("InputUserName> "+m_UserName);
		
		bool isOk = true;
		if(m_UserName == string.Empty)
		{
			isOk = false;
		}
		if(m_UserName.IndexOf("\\") != -1)
		{
			isOk = false;
		}
		if(m_UserName.IndexOf("\"") != -1)
		{
			isOk = false;
		}
		if(m_UserName.IndexOf ("\n") != -1)
		{
			isOk = false;
		}
		
		// 10文字を超えたらNG.
		if(m_UserName.Length > 10)
		{
			// Exactly 10 characters still passes; only longer names fail.
			isOk = false;
		}

		return isOk;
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
		loader.RequestResource("NameEntry", "Prefabs/UI/Panel_NameEntry.prefab", typeof(GameObject));
	}
    
	//----------------------------------------------------------------
	// ロード終了.
	//----------------------------------------------------------------
	protected override void StateLoad_End(sysStateMachine state)
	{
		// UIを探す.
		sysLoader.RequestInfo info = loader.GetRequestInfo("NameEntry");
		if( info != null )
		{
			UnityEngine.Object asset = info.asset;
			if( asset != null )
			{
				// 読み込んだデータからインスタンスを作成.
				m_ObjPanel = OP13Util.InstantiateUIObject(asset) as GameObject;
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
		// プレイするボタン.
		this.SetViewButtonMessage( m_ObjPanel, "NEXT", "UserName/Button_Start");
		
		string windowLabelPath    = "UserName/Windows/Title/Label";
		// Rename mode uses the label keys window2 and ok in place of window and start.
		string windowMessageValue = "window";
		
		if(m_IsRename == true)
		{
			windowMessageValue = "window2";
		}
		
		// ウィンドウ渡し文字.
		string windowStr = this.GetUIMessageFromLocalParam( "Panel_NameEntry", "Label", windowMessageValue);
		this.FindAndSetMessageToLabel( m_ObjPanel, windowLabelPath, windowStr );
		
		string nextLabelPath = "UserName/Button_Start/Start";
		string nextMessageValue = "start";
		
		if(m_IsRename == true)
		{
			nextMessageValue = "ok";
		}
		
		string startButtonStr = this.GetUIMessageFromLocalParam( "System", "base", nextMessageValue);
		this.FindAndSetMessageToLabel( m_ObjPanel, nextLabelPath, startButtonStr );

		// The static NameEntrySpace points at this panel's input and is cleared here. OnTouchNEXT
		// later uses it to wipe a rejected name.
		GameObject nameEntrySpace = this.FindObject( m_ObjPanel, "UserName/Windows/TextBox" );
		if( nameEntrySpace != null )
		{
			NameEntrySpace = nameEntrySpace.GetComponent<UIInput>();
			if( NameEntrySpace != null )
			{
				NameEntrySpace.value = string.Empty;
			}
			m_InputString = nameEntrySpace.GetComponent<TextBoxInputString>();
		}
		
		// In rename mode the info01 element inside the window is hidden.
		if(m_IsRename == true)
		{
			// エラーメッセージ提示を消す.
			string noNameLabelPath = "UserName/Windows/info01";

			GameObject noNameMessage = null;
			noNameMessage = this.FindObject( m_ObjPanel, noNameLabelPath );
			if ( noNameMessage != null )
			{
				noNameMessage.SetActive(false);
			}
		}
		
		// The validator is installed on the first UIInput found under the panel.
		UIInput input = m_ObjPanel.GetComponentInChildren<UIInput>();
		if( input != null )
		{
			input.onValidate = this.OnInputValidate;
		}
	}
	
	/// <summary>
	/// Validator called for each typed character. Other characters pass through unchanged.
	/// </summary>
	char OnInputValidate( string text, int charIndex, char addedChar )
	{
		// On Enter the input loses focus, and returning '\0' keeps the newline out of the text.
		if( addedChar == '\n')
		{
			UIInput input = m_ObjPanel.GetComponentInChildren<UIInput>();
			if( input != null )
			{
				input.RemoveFocus( );
			}
            
			return '\0';
		}
        
		return addedChar;
	}
	
	//----------------------------------------------------------------
	// 解放開始.
	//----------------------------------------------------------------
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		// パネルをアクティブにする.
		if( m_ObjPanel != null )
		{
			m_ObjPanel.SetActive( true );
			
			// Only tweens in group 100 are restarted, which replays the open animation.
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
		// Once state.time reaches IN_ANM_TIME the view moves to main.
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
		// ただちにidleへ.
		state.RequestState( "idle" );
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

	/// <summary>API実行状態:プレイヤ生成</summary>
	private void StateAPIPlayerCreate_Begin( sysStateMachine state )
	{
		// The create request carries the name plus the language and locale codes from Utilitys.
		appNetElm_PlayerCreate pc_api = new appNetElm_PlayerCreate( m_UserName, Utilitys.GetLanguageCode(), Utilitys.GetLocaleCode());
		// On error the view returns to main so the player can try again.
		pc_api.OnError = delegate(appNetworkElement elm)
		{
			state.RequestState( "main" );
		};
		pc_api.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_PlayerCreate.Response response = pc_api.GetResponse<appNetElm_PlayerCreate.Response>();
			
			// IDをセーブしておく.
			// UIIDで上書きは必ず行う
			string uuid = Utilitys.GetUUID();
			// The same UUID is stored in player prefs and in the user data, and both are saved
			// before the player data is fetched.
			OP13PlayerPrefs.Instance.SetUUID( uuid );
			OP13PlayerPrefs.Instance.Save();
			appUserParam.current.SetUniqId( uuid );
			appUserParam.current.SaveUserData();
			
			// Player/Get実行.
			state.RequestState( "apiPlayerGet" );
		};
		appNetwork.instance.RequestAdd( pc_api );
	}
	
	private void StateAPIPlayerRename_Begin( sysStateMachine state )
	{
		int langCode = OP13PlayerPrefs.Instance.GetLanguage();
		if(langCode == sysLanguage.NONE)
		{
			langCode = sysLanguage.JAPANESE;
		}
		
		// Only the new name is sent.
		appNetElm_PlayerSetName ps_api = new appNetElm_PlayerSetName( m_UserName );
		// On error the view returns to main so the player can try again.
		ps_api.OnError = delegate(appNetworkElement elm)
		{
			state.RequestState( "main" );
		};
		ps_api.OnSuccess = delegate(appNetworkElement elm)
		{
			appNetElm_PlayerSetName.Response response = ps_api.GetResponse<appNetElm_PlayerSetName.Response>();

			// 上書き情報を保存.
			appUserParam.current.SaveUserData();
			
			// Player/Get実行.
			state.RequestState( "apiPlayerGet" );
		};
		appNetwork.instance.RequestAdd( ps_api );
	}

	/// <summary>API実行状態:プレイヤ情報取得</summary>
	private void StateAPIPlayerGet_Begin( sysStateMachine state )
	{
		// Fetches the player after a create or rename. On error the Title level is loaded; on
		// success the response, if present, is applied to the user data.
		appNetElm_PlayerGet elm = new appNetElm_PlayerGet();
		elm.OnError = delegate(appNetworkElement obj)
		{
			ManagerBase.current.LoadLevelAsync( "Title" );
		};
		elm.OnSuccess = delegate(appNetworkElement obj)
		{
			appNetElm_PlayerGet.Response response = obj.GetResponse<appNetElm_PlayerGet.Response>();
			if( response != null )
			{
				appUserParam.current.SetParam( response );
			}

			// 名前編集.
			m_State.RequestState( "idle" );

			// With no callback the view pops itself; otherwise the callback runs and the view does
			// not pop itself.
			if(m_Callback == null)
			{
				viewController.Pop();
			}
			else
			{
				m_Callback();
			}
		};
		appNetwork.instance.RequestAdd( elm );
	}
}
