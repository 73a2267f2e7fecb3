using UnityEngine;
using System;

/// <summary>
/// チュートリアル下での一時停止用
/// </summary>
public class appTutorialPauseView : sysViewBase
{
	private Action m_OnClosed = null;

	public appTutorialPauseView(string id, Action closed) : base(id)
	{
		m_OnClosed = closed;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize( sysViewController controller )
	{
		base.Initialize( controller );

		// The pause is pushed only when tutorialPause is off. Release checks the same flag again,
		// so if the flag changes in between, the pushes and pops no longer match.
		if(GameManager.Instance.tutorialPause == false )
		{
			m_PauseProc = sysPauseProc.Push( "game" );
		}
	}

	/// <summary>
	/// 解放処理
	/// </summary>
	public override void Release()
	{
		if(GameManager.Instance.tutorialPause == false )
		{
			sysPauseProc.Pop( m_PauseProc );
			// The handle is reset after popping so that it is not popped a second time.
			m_PauseProc = sysPauseProc.Default;
		}
		if (m_OnClosed != null)
		{
			m_OnClosed();
		}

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
		// IsPause stays true through the whole close and is cleared only in StateClose_End.
		TutorialManager.Instance.IsPause = true;
		
		// ダイアログ表示
		TutorialDialog.Instance.ShowPause();

		TutorialDialog.Instance.backGO.SetActive(true);
	}

	/// <summary>
	/// オープンステート・メイン
	/// </summary>
	protected override void StateOpen_Main( sysStateMachine state )
	{
		// メインへ
		state.RequestState( "main" );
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
		// ダイアログ終了
		TutorialDialog.Instance.Hide();
	}

	/// <summary>
	/// クローズステート･メイン
	/// </summary>
	protected override void StateClose_Main( sysStateMachine state )
	{
		// The hide is given 0.5 seconds before the backdrop is turned off and the view goes idle.
		if (state.time > 0.5f)
		{
			state.RequestState( "idle" );

			TutorialDialog.Instance.backGO.SetActive(false);
		}
	}

	/// <summary>
	/// クローズステート･終了
	/// </summary>
	protected override void StateClose_End( sysStateMachine state )
	{
		// ポーズ終了
		TutorialManager.Instance.IsPause = false;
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
	}

	/// <summary>
	/// メインステート・メイン
	/// </summary>
	protected override void StateMain_Main( sysStateMachine state )
	{
	}

	/// <summary>
	/// メインステート・終了
	/// </summary>
	protected override void StateMain_End( sysStateMachine state )
	{
		// 入力受け付け解除
		OnInputDisable();
	}

}
