/*
 * Shows a Facebook-connect popup and reports which way the user left it through three optional
 * callbacks. The constructor stores the callbacks, Initialize registers the LOGIN and CANCEL
 * handlers, and loading instantiates the panel prefab under MainAnchor and tags its two buttons
 * with event types named after those TouchEvent members. A button handler records the choice, pops
 * the view and runs its callback. Release destroys the panel and runs the third callback only if
 * no button was recorded. The home screen's buttons are hidden while this view is active.
 */
using System;
using UnityEngine;
using Facebook;


public class appFBConnectView : sysViewBase
{
	public delegate void Callback();
	
	/// <summary>
	/// Holds three callbacks, any of which may be null: Callback1 runs after the LOGIN button,
	/// Callback2 after the CANCEL button, and Callback3 from Release when neither button handler
	/// ran.
	/// </summary>
	public class InitParam {
		private Callback m_Callback1;
		private Callback m_Callback2;
		private Callback m_Callback3;
		
		public InitParam( Callback callback1, Callback callback2, Callback callback3 ) {
			m_Callback1 = callback1;
			m_Callback2 = callback2;
			m_Callback3 = callback3;
		}
		
		public Callback Callback1 {
			get { return m_Callback1; }
		}
		
		public Callback Callback2 {
			get { return m_Callback2; }
		}
		
		public Callback Callback3 {
			get { return m_Callback3; }
		}
	}
	
	
	/// <summary>
	/// Records how the view was left. BACKKEY is the starting value and stays set only when neither
	/// button handler ran before Release.
	/// </summary>
	public enum TouchedButton
	{
		BUTTON1,
		BUTTON2,
		BACKKEY,
	}
	/// <summary>
	/// MAX is the slot count passed to touchEvent.Initialize, so it must stay last.
	/// </summary>
	private	enum TouchEvent {
		LOGIN,
		CANCEL,
		MAX,
	}


	private GameObject      m_ObjPanel = null;
	private InitParam	m_InitParam = null;

	/// <summary>
	/// Starts as BACKKEY so that Release runs Callback3 unless a button handler has overwritten it.
	/// </summary>
	private TouchedButton m_TouchedButton = TouchedButton.BACKKEY;
	

	
	public appFBConnectView( string id, InitParam param ) : base(id) {
		m_InitParam = param;
	}
	
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );
		
		// Sets up MAX (2) slots, then binds both handlers in group 0.
		touchEvent.Initialize( (int)TouchEvent.MAX );
		touchEvent.SetProcess( 0, TouchEvent.LOGIN,		OnTouchButton1 );
		touchEvent.SetProcess( 0, TouchEvent.CANCEL,	OnTouchButton2 );
	}
	
	public override void Release()
	{
		// The panel is destroyed before the back-key callback runs, so Callback3 never sees the
		// panel.
		if ( m_ObjPanel != null ) {
			UnityEngine.Object.Destroy( m_ObjPanel );
			m_ObjPanel = null;
		}
		
		if ( m_InitParam != null ) {
			// Runs only when no button handler set m_TouchedButton, so each way out triggers
			// exactly one callback.
			if ( m_TouchedButton == TouchedButton.BACKKEY ) {
				if ( m_InitParam.Callback3 != null ) {
					m_InitParam.Callback3();
				}
			}
		}
		
		base.Release ();
	}
	
	//--------------------------------------------------------------------------
    /// <summary>
    /// 更新
    /// </summary>
	public override void Update()
	{
		base.Update();
	}
	
	//--------------------------------------------------------------------------
    /// <summary>
    /// 背景更新
    /// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	

	/// <summary>
	/// Hides all four home buttons while the popup is active. OnActiveDisable turns all four back
	/// on.
	/// </summary>
	public override void OnActiveEnable()
    {
        base.OnActiveEnable();
		// ホーム画面のボタンタグ類をすべて無効・表示なしにする
		if( HomeManager.Instance != null ){
        	HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
    }

    public override void OnActiveDisable()
    {
        base.OnActiveDisable();
		// ホーム画面のボタンタグ類をすべて有効・表示ありにする
		if( HomeManager.Instance != null ){
			HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
		}
    }
	
	
		
	//--------------------------------------------------------------------------
	/// <summary>
	/// Touch Event
	/// </summary>
	protected bool OnTouchButton1( sysEventController.Message msg )
	{
		AudioController.Play( GameDefines.SE_STAGE_CHANGE );
		
		// Set before Pop and before the callback, so a later Release sees BUTTON1 and does not
		// also run Callback3.
		m_TouchedButton = TouchedButton.BUTTON1;
		viewController.Pop();

		if ( m_InitParam != null ) {
			if ( m_InitParam.Callback1 != null ) {
				m_InitParam.Callback1();
			}
		}

		return false;
	}
	
	protected bool OnTouchButton2( sysEventController.Message msg )
	{
		AudioController.Play( GameDefines.SE_STAGE_CHANGE );
		
		// Same order as OnTouchButton1: record BUTTON2 first so Release skips Callback3.
		m_TouchedButton = TouchedButton.BUTTON2;
		viewController.Pop();

		if ( m_InitParam != null ) {
			if ( m_InitParam.Callback2 != null ) {
				m_InitParam.Callback2();
			}
		}
		
		return false;
	}

    //--------------------------------------------------------------------------
    /// <summary>
    /// 状態変化の瞬間に呼ばれます.
    /// @param  state   状態管理クラス.
    /// </summary>
    protected override void StateChange(sysStateMachine state)
    {
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// ロード状態の開始処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // The request is keyed "fbpopup", and StateLoad_End looks it up with the same key.
        this.loader.RequestResource( "fbpopup", "Prefabs/UI/Panel_FBConnect.prefab", typeof( GameObject ) );
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// ロード状態の終了処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateLoad_End(sysStateMachine state)
    {
        sysLoader.RequestInfo resource = this.loader.GetRequestInfo( "fbpopup" );
        if (null != resource)
        {
            UnityEngine.Object objectData = resource.asset;
            if (objectData != null)
            {
                this.m_ObjPanel = OP13Util.InstantiateUIObject( objectData );

                if ( m_ObjPanel != null ) {                
					// Saves the prefab's own local scale so it can be put back after reparenting
					// under MainAnchor.
					Vector3 pos = m_ObjPanel.transform.localScale;
					m_ObjPanel.transform.SetParentWithTag( "MainAnchor");

					m_ObjPanel.transform.localScale = pos;

					// 子パネルはここで初期化
					Panel_Initialize();
                }

                // The request entry is dropped only after the asset has been instantiated.
                loader.RemoveRequestInfo(resource);
            }
        }
    }

	// ダイアログ初期化
    private void Panel_Initialize() {
		// Buttons are wired only when an InitParam was given. Without one the buttons send no view
		// event.
		if ( m_ObjPanel != null && m_InitParam != null ) {

            // Each button under this path gets the event type "<view id>@LOGIN", which matches the
            // TouchEvent member name.
            this.SetViewButtonMessage(m_ObjPanel, "LOGIN", "Anchor_Center/window/btn_FB");
            this.SetViewButtonMessage(m_ObjPanel, "CANCEL", "Anchor_Center/window/btn_close");
		}
    }
	
    //--------------------------------------------------------------------------
    /// <summary>
    /// 開く状態の開始処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        if (null != m_ObjPanel)
        {
            this.m_ObjPanel.SetActive(true);

            UITweener[] components = this.m_ObjPanel.GetComponentsInChildren<UITweener>();
            if (components != null)
            {
                foreach (UITweener component in components)
                {
                    // Only tweens in group 100 are rewound and replayed on open. Other tween
                    // groups are left as they are.
                    if (component.tweenGroup != 100)
                    {
                        continue;
                    }

                    component.ResetToBeginning();
                    component.PlayForward();
                }
            }
        }
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// 開く状態の更新処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Normalises the elapsed time by IN_ANM_TIME. Once the ratio reaches 1.0, for example
        // after exactly IN_ANM_TIME seconds, the view moves to "main".
        float time = state.time / IN_ANM_TIME;
        if (time >= 1.0f)
        {
            state.RequestState("main");
        }
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// 開く状態の終了処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateOpen_End(sysStateMachine state)
    {
        this.m_OpenEnd = true;
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// 閉じる状態の開始処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// 閉じる状態の更新処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateClose_Main(sysStateMachine state)
    {
        // Closing has no animation and goes straight to idle on its first update.
        state.RequestState( "idle" );
    }

    //--------------------------------------------------------------------------
    /// <summary>
    /// 閉じる状態の終了処理
    /// @param	state	状態管理クラス
    /// </summary>
    protected override void StateClose_End(sysStateMachine state)
    {
        if (null != m_ObjPanel)
        {
            // Only hidden here. The panel is destroyed in Release.
            this.m_ObjPanel.SetActive(false);
        }

        this.m_CloseEnd = true;
    }
}
