/*
 * Shows a timed series of tutorial lines through TutorialCutinText. Entering the main state shows
 * the field at m_NowIndex, and each main update adds elapsed time, moving to the next field once
 * the timer passes the interval; a click after the click-wait time pushes it past at once. After
 * the last field is shown, or with no fields given, the state goes to idle, and leaving main turns
 * off input and pops the view.
 */
using UnityEngine;

/// <summary>
/// チュートリアル中の会話メッセージビュー
/// </summary>
public class appTutorialMessageView : sysViewBase
{
	/// <summary>
	/// タッチイベント
	/// </summary>
	private enum TouchEvent : int
	{
		/// <summary>
		/// MAX is 0, so the touch table is set up with no entries.
		/// </summary>
		MAX,
	}

	/// <summary>
	/// SetMessage needs all three keys and fields non-null; UpdateMessage checks only m_Param and
	/// fields.
	/// </summary>
	public class InitParam
	{
		public string	arrayKey = null;	// メッセージ配列のキー
		public string	setKey = null;		// メッセージセットのキー
		public string[]	fields = null;		// 表示するメッセージのキー
		public float	interval = 3f;		// ビューの更新時間どれくらい表示するか
	};

	#region メンバ変数

	/// <summary>
	/// Index of the next field to show; StateMain_Begin shows field 0 and moves it to 1.
	/// </summary>
	private int				m_NowIndex = 0;
	private InitParam		m_Param = null;

	/// <summary>
	/// Seconds since the last line was shown, reset to 0 at each advance.
	/// </summary>
	private float 			m_Timer = 0;

	#endregion

	/// <summary>
	/// Without a param, m_Param stays null and the first main update goes straight to idle.
	/// </summary>
	public appTutorialMessageView( string id ) : base( id )
	{
	}
	public appTutorialMessageView( string id, InitParam param ) : base( id )
	{
		m_Param = param;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );
		// タッチイベントを作成
		touchEvent.Initialize( (byte)TouchEvent.MAX );
	}
	/// <summary>
	/// 解放処理
	/// </summary>
	public override void Release()
	{
		base.Release();
	}

	/// <summary>
	/// メイン更新
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// 背景描画直前更新
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	/// <summary>
	/// ロードステートを変更したとき
	/// </summary>
	/// <param name="state"></param>
	protected override void StateChange( sysStateMachine state )
	{
	}

	/// <summary>
	/// ロードステート・開始
	/// </summary>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// ロードステート・メイン
	/// </summary>
	protected override void StateLoad_Main( sysStateMachine state )
	{
		// メインへ
		state.RequestState( "idle" );
	}

	/// <summary>
	/// ロードステート・終了
	/// </summary>
	protected override void StateLoad_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// オープンステート・開始
	/// </summary>
	protected override void StateOpen_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// オープンステート・メイン
	/// </summary>
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// Stays in open for a little over 0.1 seconds of state time before moving to main.
		if (state.time > 0.1f)
		{
			m_State.RequestState( "main" );
		}
	}

	/// <summary>
	/// オープンステート・終了
	/// </summary>
	protected override void StateOpen_End( sysStateMachine state )
	{
		// オープン完了
		m_OpenEnd = true;
	}

	/// <summary>
	/// クローズステート･開始
	/// </summary>
	protected override void StateClose_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// クローズステート･メイン
	/// </summary>
	protected override void StateClose_Main( sysStateMachine state )
	{
	}

	/// <summary>
	/// クローズステート･終了
	/// </summary>
	protected override void StateClose_End( sysStateMachine state )
	{
		// クローズ完了
		m_CloseEnd = true;
	}

	/// <summary>
	/// メインステート・開始
	/// </summary>
	protected override void StateMain_Begin( sysStateMachine state )
	{
		// 入力受け付け
		OnInputEnable();

		SetMessage(m_NowIndex);
		m_NowIndex++;
	}

	/// <summary>
	/// メインステート・メイン
	/// </summary>
	protected override void StateMain_Main( sysStateMachine state )
	{
		UpdateMessage();
	}

	/// <summary>
	/// メインステート・終了
	/// </summary>
	protected override void StateMain_End( sysStateMachine state )
	{
		// 入力受け付け解除
		OnInputDisable();

		// StateMain_End runs when UpdateMessage requests idle, so the view closes right after the
		// last line.
		viewController.Pop();
	}

	/// <summary>
	/// 会話メッセージ更新処理
	/// </summary>
	private void UpdateMessage()
	{
		if (m_Param == null || m_Param.fields == null)
		{
			m_State.RequestState( "idle" );
			return;
		}

		m_Timer += sysTimerManager.DeltaTimeSystem;
		// Adding 100 forces the interval check below to pass in this same call; for example with
		// interval 3 and a click at 1.5 s past the wait, the timer becomes 101.5 and the next line
		// shows now.
		if( Input.GetMouseButtonDown(0) && m_Timer > GameDefines.Instance.TUTORIAL_CLICK_WAIT_SECONDS ) 	{	m_Timer += 100f;	}
		if (m_Timer > m_Param.interval)
		{
			m_Timer = 0;
			if(m_NowIndex < m_Param.fields.Length)
			{
				SetMessage(m_NowIndex);
				m_NowIndex++;
			}
			// With three fields, main begin shows 0, then each interval shows 1 and 2; index
			// reaches 3 with the last line, so idle is requested in the same step.
			if(m_NowIndex >= m_Param.fields.Length)
			{
				m_State.RequestState( "idle" );
			}
		}	
	}
	
	/// <summary>
	/// 会話セット
	/// </summary>
	private void SetMessage(int index)
	{
		if (m_Param == null || m_Param.arrayKey == null || m_Param.setKey == null || m_Param.fields == null)
		{
			return;
		}

		// An index past the end of fields shows nothing.
		if (index >= m_Param.fields.Length)
		{
			return;
		}
		string mes = this.GetUIMessageFromMessageParam(m_Param.arrayKey, m_Param.setKey, m_Param.fields[index]);
		if( TutorialCutinText.Instance != null ) 	{	TutorialCutinText.Instance.Show(mes);		}
	}

}
