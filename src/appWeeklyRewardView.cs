/*
 * Runs the weekly ranking reward sequence without any touch handling of its own. At connect it
 * reads the stored ranking result, and then load jumps straight to the highScore state. highScore
 * pushes a popup for the weekly high-score ranking when its rank is positive, and that popup's
 * callback moves on to Distance. Distance does the same for total mileage, optionally shows a tips
 * view, and then goes idle and pops this view. Release clears the stored ranking result and calls
 * the onClose callback.
 */
using UnityEngine;

public class appWeeklyRewardView : appViewBase
{
	private enum TouchEvent
	{
		/// <summary>
		/// With MAX at 0, the touch table is created empty.
		/// </summary>
		MAX = 0,
	}

	private appNetElm_PlayerGet.DataRankingResult m_RankingResult = null;
    private System.Action m_OnClose = null;

	public appWeeklyRewardView(string id, System.Action onClose) : base(id)
	{
        m_OnClose = onClose;
    }

	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// ステート設定.
		this.m_State.AddState("highScore", this.StateHighScore_Begin, this.StateHighScore_Main, this.StateHighScore_End);
		// These two states run in order: StateLoad_Begin enters highScore, and highScore's popup
		// callback, or its no-reward branch, enters Distance.
		this.m_State.AddState("Distance", this.StateDistance_Begin, this.StateDistance_Main, this.StateDistance_End);

		// イベント初期設定（なにもなし）.
		this.touchEvent.Initialize((int)TouchEvent.MAX);
	}

	// このビューが開放される時呼ばれます.
	public override void Release()
	{
		base.Release();

        // Clears the ranking result from the user params after base cleanup. onClose runs after
        // that.
        appUserParam.current.RemoveRankingResult();

        if (m_OnClose != null)
            m_OnClose();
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

		// Marks the view active. The home buttons turned off below are not turned back on in
		// OnActiveDisable.
		m_Active = true;

		if (HomeManager.Instance != null)
		{
			HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
		}
	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}
	// ステートの変更時処理.
	protected override void StateChange(sysStateMachine state)
	{
	}

	// 接続処理
	protected override void StateConnect_Begin(sysStateMachine state)
	{
		// May be null. The CheckShow methods treat a null result as no reward.
		m_RankingResult = appUserParam.current.GetRankingInfo();
	}
	protected override void StateConnect_Main(sysStateMachine state)
	{
		// The connect step does no work of its own and goes straight to "load".
		state.RequestState("load");
	}
	protected override void StateConnect_End(sysStateMachine state)
	{
	}


	// ロード処理.
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// No assets are loaded. The sequence moves directly to highScore.
		state.RequestState("highScore");
	}
	protected override void StateLoad_End(sysStateMachine state)
	{
	}

	// スコア報酬の表示.
	protected void StateHighScore_Begin(sysStateMachine state)
	{
		// スコア報酬があるか判定
		bool isReward = CheckShowScoreResult();

		if (isReward)
		{
			// スコア報酬の表示
			appWeeklyRewardPopupView.InitParam _info = new appWeeklyRewardPopupView.InitParam();
			_info.title = this.GetUIMessageFromMessageParam("Panel_RankingResult", "Label", "window00");
			_info.DataRanking = m_RankingResult.ranking_weekly_high_score;
			// Runs when the popup is released, so Distance starts only after the high-score popup
			// is gone.
			_info.Callback = () =>
			{
				state.RequestState("Distance");
			};

			viewController.Push("scoreReward", new appWeeklyRewardPopupView("scoreReward", _info));
		}
		else
		{
			// Without a high-score reward, the sequence moves directly to Distance.
			state.RequestState("Distance");
		}
	}
	protected void StateHighScore_Main(sysStateMachine state)
	{
	}
	protected void StateHighScore_End(sysStateMachine state)
	{
	}

	// 距離報酬の表示.
	protected void StateDistance_Begin(sysStateMachine state)
	{

		// 距離報酬があるか判定
		bool isReward = CheckShowDistanceResult();

		if (isReward)
		{
			// 距離報酬の表示
			appWeeklyRewardPopupView.InitParam _info = new appWeeklyRewardPopupView.InitParam();
			_info.title = this.GetUIMessageFromMessageParam("Panel_RankingResult", "Label", "window01");
			_info.DataRanking = m_RankingResult.ranking_weekly_total_mileage;
			_info.Callback = () =>
			{
                // The tips view (37) is shown only when HomeManager exists, its tutorial flag is
                // set and the player has at least one star. Otherwise the flow ends right away.
                if (HomeManager.Instance != null
                    && HomeManager.Instance.ShouldStart_DialogTutorial34
                    && appUserParam.current.Star > 0)
                {
                    // チュートリアル34 開始
                    // S361 Startコールと二重に呼ばれないようにフラグを折っておく
                    DebugOption.Instance.DialogTutorial_34 = false;

                    viewController.Push("tips",
                        new appTipsView("tips",
                                        37,
										delegate()
										{
											// Ends the sequence the same way as the else branch,
											// but only after the tips view calls back.
											state.RequestState("idle");
											viewController.Pop();
										}
										)
                                        );
                }
                else
                {
						state.RequestState("idle");
						// Goes idle and pops this view, which ends the sequence.
						viewController.Pop();
                }
            };

			viewController.Push("distanceReward", new appWeeklyRewardPopupView("distanceReward", _info));
		}
		else
		{
			// Without a distance reward, the sequence ends immediately.
			state.RequestState("idle");
			viewController.Pop();
		}
	}
	protected void StateDistance_Main(sysStateMachine state)
	{
	}
	protected void StateDistance_End(sysStateMachine state)
	{
	}

	// スコア報酬を表示するか判定.
	private bool CheckShowScoreResult() {
		if (m_RankingResult == null 
			|| m_RankingResult.ranking_weekly_high_score == null) {
			return false;
		}

		// A reward exists only when rank > 0. A rank of 0 or less means no popup.
		return (m_RankingResult.ranking_weekly_high_score.rank > 0);
	}

	// 距離報酬を表示するか判定.
	private bool CheckShowDistanceResult() {
		if (m_RankingResult == null 
			|| m_RankingResult.ranking_weekly_total_mileage == null) {
			return false;
		}

		// Same rule as CheckShowScoreResult, applied to the total-mileage ranking.
		return (m_RankingResult.ranking_weekly_total_mileage.rank > 0);
	}
}
