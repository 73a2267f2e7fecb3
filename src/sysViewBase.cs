using UnityEngine;

/// <summary>
/// One part of a layer, driven by a state machine that runs load, idle, open, main, close and back
/// to idle.
/// </summary>
public class sysViewBase
{
	protected static float IN_ANM_TIME = 0.1f;
	protected static float OUT_ANM_TIME = 0.1f;
	
	protected sysViewController		m_ViewController;
	protected sysEventController	m_TouchEvent;
	
	protected bool m_Active;
	protected bool m_Input;
	
	protected bool m_Open;
	protected bool m_OpenEnd;
	
	protected bool m_Close;
	protected bool m_CloseEnd;
	
	protected sysPauseProc m_PauseProc = sysPauseProc.Default;
	
	protected string			m_Id = string.Empty;
	protected sysStateMachine	m_State = new sysStateMachine();
	protected int				m_IdleState = -1;
	protected int				m_LoadState = -1;
	protected int				m_OpenState = -1;
	protected int				m_CloseState = -1;
	protected int				m_MainState = -1;
	/// <summary>
	/// sysViewController
	/// </summary>
	public sysViewController viewController
	{
		get{ return m_ViewController; }
	}
	/// <summary>
	/// sysEventController
	/// </summary>
	public sysEventController touchEvent
	{
		get{ return m_TouchEvent; }
	}
	/// <summary>
	/// sysStateMachine
	/// </summary>
	public sysStateMachine state
	{
		get{ return m_State; }
	}
	/// <summary>
	/// ポーズ中かどうか
	/// </summary>
	public bool isPaused
	{
		get{ return m_PauseProc.isPaused; }
	}
	/// <summary>
	/// アクティブ可能かどうか
	/// </summary>
	public bool isActive
	{
		get{ return m_Active; }
	}
	/// <summary>
	/// 入力が可能かどうか
	/// </summary>
	public virtual bool isInput
	{
		get{ return (m_Active && m_Input); }
	}
	/// <summary>
	/// Openメソッドが呼ばれたかどうか
	/// </summary>
	public bool isOpen 
	{
		get{ return m_Open; }
	}
	/// <summary>
	/// Openが終了しているかどうか
	/// </summary>
	public bool isOpenEnd
	{
		get{ return m_OpenEnd; }
	}
	/// <summary>
	/// Closeメソッドが呼ばれたかどうか
	/// </summary>
	public bool isClose
	{
		get{ return m_Close; }
	}
	/// <summary>
	/// Closeが終了しているかどうか
	/// </summary>
	public bool isCloseEnd
	{
		get{ return m_CloseEnd; }
	}
	/// <summary>
	/// 表示中かどうか
	/// </summary>
	public bool isDisp
	{
		// A view counts as shown from the start of opening until closing ends; idle and load count
		// as hidden.
		get { return isOpenState || isCloseState || isMainState; }
	}
	/// <summary>
	/// Idle中かどうか
	/// </summary>
	public bool isIdleState
	{
		get{ return m_State.GetCurrentState() == m_IdleState; }
	}
	/// <summary>
	/// 読み込み中かどうか
	/// </summary>
	public bool isLoadState
	{
		get{ return m_State.GetCurrentState() == m_LoadState; }
	}
	/// <summary>
	/// オープン中かどうか
	/// </summary>
	public bool isOpenState
	{
		get{ return m_State.GetCurrentState() == m_OpenState; }
	}
	/// <summary>
	/// クローズ中かどうか
	/// </summary>
	public bool isCloseState
	{
		get{ return m_State.GetCurrentState() == m_CloseState; }
	}
	/// <summary>
	/// メイン中かどうか
	/// </summary>
	public bool isMainState
	{
		get{ return m_State.GetCurrentState() == m_MainState; }
	}
	/// <summary>
	/// 読み込みマネージャ
	/// </summary>
	public sysLoader loader
	{
		get { return m_ViewController.loader; }
	}
	/// <summary>
	/// 値リスト
	/// </summary>
	public sysValueList valueList
	{
		get { return m_ViewController.valueList; }
	}
	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="id">ID</param>
	public sysViewBase(string id)
	{
		m_Id = id;
	}
	/// <summary>
	/// Constructor
	/// </summary>
	public sysViewBase()
	{
		m_Id = "view";
	}
	/// <summary>
	/// ToString
	/// </summary>
	/// <returns>ID</returns>
	public override string ToString()
	{
		return m_Id;
	}
	/// <summary>
	/// 初期化
	/// </summary>
	/// <param name="controller">sysViewController</param>
	public virtual void Initialize(sysViewController controller)
	{
		m_ViewController = controller;
		m_TouchEvent = CreateTouchEvent();
		
		m_Active = false;
		m_Input = false;

		m_Open = false;
		m_OpenEnd = false;
		
		// A fresh view starts as fully closed, so it sits in idle until Open or Start is called.
		m_Close = true;
		m_CloseEnd = true;

		m_State.SetChangeCallback(StateChange);
		m_IdleState = m_State.AddState("idle", StateIdle_Begin, StateIdle_Main, StateIdle_End);
		m_LoadState = m_State.AddState("load", StateLoad_Begin, StateLoad_Main, StateLoad_End);
		m_OpenState = m_State.AddState("open", StateOpen_Begin, StateOpen_Main, StateOpen_End);
		m_CloseState = m_State.AddState("close", StateClose_Begin, StateClose_Main, StateClose_End);
		m_MainState = m_State.AddState("main", StateMain_Begin, StateMain_Main, StateMain_End);
		// Every view begins in load and moves to idle only once the shared loader reports
		// everything loaded.
		m_State.Reset("load");
	}
	/// <summary>
	/// 開放処理
	/// </summary>
	public virtual void Release()
	{
		if(m_TouchEvent != null)
		{
			m_TouchEvent.Release();
			m_TouchEvent = null;
		}
	}
	/// <summary>
	/// イベント更新処理
	/// </summary>
	public virtual void UpdateEvent()
	{
		if(m_TouchEvent != null)
		{
		    if (isInput == false)
			{
				m_TouchEvent.Clear();
			}
			else
			{
				m_TouchEvent.Update();
			}
		}
	}
	/// <summary>
	/// 更新処理
	/// </summary>
	public virtual void Update()
	{
		int currentState = m_State.GetCurrentState();
		int requestState = m_State.GetRequestState();
		bool updateFlag = true;
		
		// While paused, the view stops updating unless it is loading or the whole game is paused
		// too.
		if( currentState != m_LoadState &&
			requestState != m_LoadState &&
			isPaused &&
			!GameManager.Instance.isPaused)
		{
			return;
		}
		
		if(isIdleState)
		{
			// Open wins over Close while idle; a closed idle view marks its close as finished so
			// the layer can be released.
			if(m_Open)
			{
				m_State.RequestState("open");
			}
			else if(m_Close)
			{
				m_CloseEnd = true;
			}
		}
		else if(isMainState && m_Close)
		{
			m_State.RequestState("close");
		}

		// An inactive view stays frozen in main, but may still finish loading, opening or closing.
		if (m_Active == false)
		{
			if (currentState == m_MainState || requestState == m_MainState)
			{
				updateFlag = false;
			}
		}
		
		if (updateFlag)
		{
			m_State.Update();
		}

		// Runs every frame while inactive, even when the view has nothing to do in the background.
		if (m_Active == false)
		{
			UpdateBackground();
		}
	}
	/// <summary>
	/// 非アクティブ時の背景更新処理
	/// </summary>
	/// <remarks>
	/// 非アクティブ中のView更新処理が不要な場合でも、無演算での背景更新処理は呼ばれるので注意。
	/// </remarks>
	public virtual void UpdateBackground()
	{
		// NOP
	}
	/// <summary>
	/// 識別子の取得
	/// </summary>
	/// <returns>識別子</returns>
	public virtual string GetId()
	{
		return m_Id;
	}
	/// <summary>
	/// オープン要求
	/// </summary>
	public virtual void Open()
	{
		// 開く
		m_Open = true;
		m_OpenEnd = false;

		// 閉じる解除
		m_Close = false;
		m_CloseEnd = false;
	}
	/// <summary>
	/// クローズ要求
	/// </summary>
	public virtual void Close()
	{
		// 開く解除
		m_Open = false;
		m_OpenEnd = false;
		
		// 閉じる
		m_Close = true;
		m_CloseEnd = false;
	}
	/// <summary>
	/// 開始要求
	/// </summary>
	public virtual void Start()
	{
		// 開く
		m_Open = true;
		m_OpenEnd = false;
		
		// 閉じる解除
		m_Close = false;
		m_CloseEnd = false;
	}
	/// <summary>
	/// 終了要求
	/// </summary>
	public virtual void End()
	{
		// 開く解除
		m_Open = false;
		m_OpenEnd = false;
		
		// 閉じる
		m_Close = true;
		m_CloseEnd = false;
	}
	/// <summary>
	/// アクティブ化
	/// </summary>
	public virtual void OnActiveEnable()
	{
		m_Active = true;
	}
	/// <summary>
	/// 非アクティブ化
	/// </summary>
	public virtual void OnActiveDisable()
	{
		m_Active = false;
	}
	/// <summary>
	/// 入力有効化
	/// </summary>
	public virtual void OnInputEnable()
	{
		m_Input = true;
	}
	/// <summary>
	/// 入力無効化
	/// </summary>
	public virtual void OnInputDisable()
	{
		m_Input = false;
	}
	/// <summary>
	/// タッチイベント作成
	/// </summary>
	/// <returns>sysEventController</returns>
	protected virtual sysEventController CreateTouchEvent()
	{
		return (new sysEventController("view", GetId()));
	}
	/// <summary>
	/// 戻るボタンイベント時のコールバック
	/// </summary>
	/// <param name="msg">Message</param>
	/// <returns>進行を許可するかどうか</returns>
	protected virtual bool OnTouchReturn(sysEventController.Message msg)
	{
		// Default back action plays the cancel sound and pops the top layer; returning false stops
		// further handling of the touch.
		AudioController.Play(GameDefines.SE_CANCEL);
		viewController.Pop();
		return false;
	}
	/// <summary>
	/// ステート変更時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateChange(sysStateMachine state)
	{
		
	}
	/// <summary>
	/// Idleステート開始時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateIdle_Begin(sysStateMachine state)
	{
		
	}
	/// <summary>
	/// Idleステート中のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateIdle_Main(sysStateMachine state)
	{
		
	}
	/// <summary>
	/// Idleステート終了時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateIdle_End(sysStateMachine state)
	{
		
	}
	/// <summary>
	/// Loadステート開始時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateLoad_Begin(sysStateMachine state)
	{
		
	}
	/// <summary>
	/// Loadステート中のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateLoad_Main(sysStateMachine state)
	{
		if(loader.IsLoaded())
		{
			state.RequestState("idle");
		}
	}
	/// <summary>
	/// Loadステート終了時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateLoad_End(sysStateMachine state)
	{
		
	}
	/// <summary>
	/// Openステート開始時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateOpen_Begin(sysStateMachine state)
	{
	}
	/// <summary>
	/// Openステート中のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateOpen_Main(sysStateMachine state)
	{
		// With no open animation, the view goes straight to main on the next frame.
		state.RequestState("main");
	}
	/// <summary>
	/// Openステート終了時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}
	/// <summary>
	/// Closeステート開始時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateClose_Begin(sysStateMachine state)
	{
	}
	/// <summary>
	/// Closeステート中のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateClose_Main(sysStateMachine state)
	{
		state.RequestState("idle");
	}
	/// <summary>
	/// Closeステート終了時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateClose_End(sysStateMachine state)
	{
		m_CloseEnd = true;
	}
	/// <summary>
	/// Mainステート開始時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateMain_Begin(sysStateMachine state)
	{
		// Input is allowed only during main, so taps during open and close animations are ignored.
		OnInputEnable();
	}
	/// <summary>
	/// Mainステート中のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateMain_Main(sysStateMachine state)
	{
	}
	/// <summary>
	/// Mainステート終了時のコールバック
	/// </summary>
	/// <param name="state">sysStateMachine</param>
	protected virtual void StateMain_End(sysStateMachine state)
	{
		OnInputDisable();
	}
}
