/// <summary>
/// Builds each view's state machine with idle, connect, load, open, close and main states, each
/// bound to its Begin, Main and End virtual methods, and starts it in connect. By default, connect
/// moves on to load at its first Main tick. Subclasses override these hooks to load and show their
/// own UI.
/// </summary>
public class appViewBase : sysViewBase
{
	// 状態Index.
	protected int	m_ConnectState = -1;	// コネクト.

	// コネクトステートかどうか.
	public bool isConnectState
	{
		get
		{
			// True while the current state index equals the one returned when connect was
			// registered. It is -1 until Initialize runs, so the property is false before that.
			return m_State.GetCurrentState() == m_ConnectState;
		}
	}

	// コンストラクタ.
	public appViewBase(string id) : base(id) {}
	public appViewBase() : base(){ }

	// 初期化.
	public override void Initialize(sysViewController controller)
	{
		m_ViewController	= controller;
		m_TouchEvent		= this.CreateTouchEvent();
		m_Active			= false;
		m_Input				= false;
		m_Open				= false;
		m_OpenEnd			= false;
		// The view starts closed, with close already finished, and is neither open nor accepting
		// input.
		m_Close				= true;
		m_CloseEnd			= true;

		// ステートマシン.
		m_State.SetChangeCallback(StateChange);

		// 基本状態.
		m_IdleState = m_State.AddState("idle",
			new sysStateMachine.StateMethod(StateIdle_Begin),
			new sysStateMachine.StateMethod(StateIdle_Main),
			new sysStateMachine.StateMethod(StateIdle_End));
		// 個別ステート.
		m_ConnectState = m_State.AddState("connect",
			new sysStateMachine.StateMethod(StateConnect_Begin),
			new sysStateMachine.StateMethod(StateConnect_Main),
			new sysStateMachine.StateMethod(StateConnect_End));
		m_LoadState = m_State.AddState("load",
			new sysStateMachine.StateMethod(StateLoad_Begin),
			new sysStateMachine.StateMethod(StateLoad_Main),
			new sysStateMachine.StateMethod(StateLoad_End));
		// 中間ステート.
		m_OpenState = m_State.AddState("open",
			new sysStateMachine.StateMethod(StateOpen_Begin),
			new sysStateMachine.StateMethod(StateOpen_Main),
			new sysStateMachine.StateMethod(StateOpen_End));
		m_CloseState = m_State.AddState("close",
			new sysStateMachine.StateMethod(StateClose_Begin),
			new sysStateMachine.StateMethod(StateClose_Main),
			new sysStateMachine.StateMethod(StateClose_End));
		// 基本ステート.
		m_MainState = m_State.AddState("main",
			new sysStateMachine.StateMethod(StateMain_Begin),
			new sysStateMachine.StateMethod(StateMain_Main),
			new sysStateMachine.StateMethod(StateMain_End));

		// Reset enters connect only after every state is registered, since connect leads on to
		// load by name.
		m_State.Reset("connect");	// 開始命令.
	}
	// コネクト開始
	protected virtual void StateConnect_Begin(sysStateMachine state)
	{
	}
	// コネクト中
	protected virtual void StateConnect_Main(sysStateMachine state)
	{
		// The default connect does nothing in Begin and advances to load at its first Main tick.
		state.RequestState("load");
	}
	// コネクト終了
	protected virtual void StateConnect_End(sysStateMachine state)
	{
	}
}
