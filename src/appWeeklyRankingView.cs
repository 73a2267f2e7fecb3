/*
 * Shows a weekly ranking screen with two ranking types, high score and total mileage, each
 * viewable as the top list or as the entries around the player. The connect state checks whether
 * rankings can be shown and requests the list from the server. On success it stores the response
 * and precomputes the player's row indices and the ranker one place above. The load state then
 * instantiates the panel prefab, and Panel_Initialize turns the first two grid rows into hidden
 * templates and fills the side labels. The open state reveals the panel and builds the rows, and
 * tab or view touches rebuild them through UpdateRanking, DeleteRanking, CreateRanking and
 * AddButton.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 週間ランキングビュー
/// </summary>
public class appWeeklyRankingView : appViewBase
{
    //============================================================
    //	定義
    //============================================================
    // タッチイベント
    private enum TouchEvent
    {
        /// <summary>
        /// Each value is the id a handler is registered under in Initialize, and MAX is the count
        /// passed to touchEvent.Initialize, so a new event must be placed before MAX. The strings
        /// given to SetViewButtonMessage in Panel_Initialize spell the same names as these members.
        /// </summary>
        RETURN         
      , NEAR_RANKER    
      , TOP_RANKER     
      , REWARD         
      , SCORE         
      , MILEAGE         
      , MAX            
    };

    /// <summary>
    /// Chooses which response section is read, ranking_weekly_high_score or
    /// ranking_weekly_total_mileage, and how values are formatted; mileage values get an "m"
    /// suffix.
    /// </summary>
    private enum RankingType
    {
        SCORE = 0   // ハイスコア
        ,MILEAGE    // 走行距離
    };

    /// <summary>
    /// TOP50 reads the section's higher_order array and NEAR reads its near_rank array.
    /// </summary>
    private enum RankingViewType
    {
        TOP50 = 0   // 上位50位
        ,NEAR       // 自分周辺
    };

    /// <summary>
    /// Nickname and value of the ranker exactly one place above the player. CalcAboveData fills it
    /// and SetAboveMessage reads it.
    /// </summary>
    private class AboveData
    {
        public long score;
        public string name;
    }


    //============================================================
    //	変数
    //============================================================
    // Tween.
    private TweenPosition[]	m_TweenPosition;

    // パネルオブジェクト.
    private GameObject m_ObjPanel = null;

    /// <summary>
    /// Parent of the generated ranking rows; DeleteRanking destroys every child of this grid.
    /// </summary>
    private UIGrid m_Grid = null;
    /// <summary>
    /// Its UIPanel is moved by SetFirstItemPosition to scroll the list toward the player's row.
    /// </summary>
    private UIScrollView m_ScrollView = null;

    /// <summary>
    /// Row templates taken from the prefab's first two grid children. They are moved out of the
    /// grid and hidden so that DeleteRanking never destroys them, and AddButton clones 01 for even
    /// rows and 02 for odd rows.
    /// </summary>
    private GameObject m_ButtonObj01 = null;
    private GameObject m_ButtonObj02 = null;
    /// <summary>
    /// Server response, null until the request succeeds. The display methods null-check it before
    /// reading it.
    /// </summary>
    private appNetElm_RankingList.Response m_RankData = null;

    /// <summary>
    /// Set from CheckRankingStatus and cleared on a network error or a null response. While false,
    /// UpdateRanking does nothing and the open state shows the "Close" overlay through
    /// NoRanking(true).
    /// </summary>
    private bool m_CanShowRanking = false;
    /// <summary>
    /// True once rows have been built while the player was logged in, so OnActiveEnable rebuilds
    /// the rows at most once after a later login.
    /// </summary>
    private bool m_SetFBName = false;

    /// <summary>
    /// Left null when the player is first, has no positive rank, or the ranker one place above is
    /// missing from near_rank; SetAboveMessage then shows an empty message.
    /// </summary>
    private AboveData m_ScoreAbove;
    private AboveData m_MileageAbove;
    /// <summary>
    /// True when the player's rank is 1, which selects the congratulation message instead of the
    /// catch-up message.
    /// </summary>
    private bool m_ScoreTop = false;
    private bool m_MileageTop = false;
    /// <summary>
    /// Current tab and view. Panel_Initialize resets them to SCORE and NEAR every time the panel is
    /// built.
    /// </summary>
    private RankingType m_NowRankType = RankingType.SCORE;
    private RankingViewType m_NowViewType = RankingViewType.NEAR;
    /// <summary>
    /// -1 means not found. CreateRanking compares its row counter against these values, so -1
    /// highlights no row, and SetFirstItemPosition ignores any value below 3.
    /// </summary>
    private int m_ScoreNearMyIndex = -1;        // スコアランキング周辺時の自分のリストインデックス
    private int m_ScoreTopMyIndex = -1;         // スコアランキング全体時の自分のリストインデックス
    private int m_MileageNearMyIndex = -1;      // 走行距離ランキング周辺時の自分のリストインデックス
    private int m_MileageTopMyIndex = -1;       // 走行距離ランキング全体時の自分のリストインデックス

    //============================================================
    //	関数.
    //============================================================

    /// <summary>
    /// コンストラクタ.
    /// </summary>
    public appWeeklyRankingView(string id) : base(id)
    {
        // 処理なし.
    }

    /// <summary>
    /// 初期化.
    /// </summary>
    public override void Initialize(sysViewController controller)
    {
        // The base class is initialized before the touch table is set up.
        base.Initialize(controller);

        // タッチイベントの登録.
        touchEvent.Initialize((int)TouchEvent.MAX);
        // Every handler is registered on group 0, and each one returns false.
        touchEvent.SetProcess((int)0, TouchEvent.RETURN, this.OnTouchReturn);
        touchEvent.SetProcess((int)0, TouchEvent.NEAR_RANKER, this.OnTouchNearRanker);
        touchEvent.SetProcess((int)0, TouchEvent.TOP_RANKER, this.OnTouchTopRanker);
        touchEvent.SetProcess((int)0, TouchEvent.REWARD, this.OnTouchReward);
        touchEvent.SetProcess((int)0, TouchEvent.SCORE, this.OnTouchScore);
        touchEvent.SetProcess((int)0, TouchEvent.MILEAGE, this.OnTouchMileage);
    }

    /// <summary>
    /// 解放.
    /// </summary>
    public override void Release()
    {
        // Destroying the panel also removes the generated rows and both templates, because they
        // all sit under it.
        if (m_ObjPanel != null)
        {
            GameObject.Destroy(m_ObjPanel);
            m_ObjPanel = null;
        }

        // The panel is destroyed before base.Release runs.
        base.Release();
    }

    /// <summary>
    /// 更新設定.
    /// </summary>
    public override void Update()
    {
        // 貝底クラス実行.
        base.Update();
    }

    /// <summary>
    /// 背景更新.
    /// </summary>
    public override void UpdateBackground()
    {
        // 貝底クラス実行.
        base.UpdateBackground();
    }

    /// <summary>
    /// アクティブステータスが変えれた時に呼ばれる処理.
    /// </summary>
    public override void OnActiveEnable()
    {
        // After opening has finished, a return to this view rebuilds the rows once if the player
        // logged in since they were built, so the rows can show login names. The flag is set first
        // so the rebuild happens only once.
        m_Active = true;
        if (m_OpenEnd)
        {
            if (FB.IsLoggedIn && !m_SetFBName && m_CanShowRanking)
            {
                m_SetFBName = true;
                UpdateRanking();
                NoRanking(false);
            }
        }
    }

    //-----------------------------------------------------------.
    // タッチイベント.
    //-----------------------------------------------------------.
    // 近く.
    private bool OnTouchNearRanker(sysEventController.Message msg)
    {
        // The sound plays on every tap, even when the view is already selected.
        AudioController.Play(GameDefines.SE_OK);

        // The rows are rebuilt only when the view actually changes, so repeated taps on the same
        // view cost nothing.
        if(m_NowViewType != RankingViewType.NEAR)
        {
            m_NowViewType = RankingViewType.NEAR;
            UpdateRanking();
        }
        return(false);
    }

    // トップ.
    private bool OnTouchTopRanker(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        if(m_NowViewType != RankingViewType.TOP50)
        {
            m_NowViewType = RankingViewType.TOP50;
            UpdateRanking();
        }
        return(false);
    }

    // ランキング報酬.
    private bool OnTouchReward(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // Opens a reward list view for the current tab, using that section's title key and reward
        // data.
        if (m_NowRankType == RankingType.SCORE)
        {
            appWeeklyRankingRewardListView.InitParam param = new appWeeklyRankingRewardListView.InitParam();
            param.title = this.GetUIMessageFromMessageParam("Panel_RankingRewardList", "Label", "window00");
            param.DataReward = m_RankData.ranking_weekly_high_score.reward;
            // The pushed view takes the same "reward" id for either tab.
            this.viewController.Push("reward", new appWeeklyRankingRewardListView("reward", param));
        }
        else if (m_NowRankType == RankingType.MILEAGE)
        {
            appWeeklyRankingRewardListView.InitParam param = new appWeeklyRankingRewardListView.InitParam();
            param.title = this.GetUIMessageFromMessageParam("Panel_RankingRewardList", "Label", "window01");
            param.DataReward = m_RankData.ranking_weekly_total_mileage.reward;
            this.viewController.Push("reward", new appWeeklyRankingRewardListView("reward", param));
        }
        return (false);
    }

    // スコアタブ
    private bool OnTouchScore(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // The tab visuals, the catch-up message, the player's own value and the rows are refreshed
        // in that order for the new tab. The reward button is then enabled only if this section
        // carries reward data.
        if(m_NowRankType != RankingType.SCORE)
        {
            m_NowRankType = RankingType.SCORE;
            UpdateTab();
            SetAboveMessage();
            SetHighScore();
            UpdateRanking();

            GameObject rewardButten = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG_Right/Reward_button");
            if (rewardButten != null)
            {
                UIButton rewardButtonUI = rewardButten.GetComponent<UIButton>();
                if (rewardButtonUI != null)
                {
                    // A missing response, missing section or missing reward list each disable the
                    // button.
                    if (m_RankData == null || m_RankData.ranking_weekly_high_score == null || m_RankData.ranking_weekly_high_score.reward == null)
                    {
                        rewardButtonUI.isEnabled = false;
                    }
                    else
                    {
                        rewardButtonUI.isEnabled = true;
                    }
                }
            }
        }
        return (false);
    }

    // 走行距離タブ
    private bool OnTouchMileage(sysEventController.Message msg)
    {
        AudioController.Play(GameDefines.SE_OK);

        // Mirrors the score tab for mileage and checks the mileage section's reward data instead.
        if(m_NowRankType != RankingType.MILEAGE)
        {
            m_NowRankType = RankingType.MILEAGE;
            UpdateTab();
            SetAboveMessage();
            SetHighScore();
            UpdateRanking();

            GameObject rewardButten = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG_Right/Reward_button");
            if (rewardButten != null)
            {
                UIButton rewardButtonUI = rewardButten.GetComponent<UIButton>();
                if (rewardButtonUI != null)
                {
                    if (m_RankData == null || m_RankData.ranking_weekly_total_mileage == null || m_RankData.ranking_weekly_total_mileage.reward == null)
                    {
                        rewardButtonUI.isEnabled = false;
                    }
                    else
                    {
                        rewardButtonUI.isEnabled = true;
                    }
                }
            }
        }
        return (false);
    }

    // ステートの変更リクエスト.
    protected override void StateChange(sysStateMachine state)
    {
    }

    //============================================================
    //	接続処理.
    //============================================================

    // 開始.
    protected override void StateConnect_Begin(sysStateMachine state)
    {
        // When rankings can't be shown, no request is sent and the view goes straight to loading,
        // so the panel still appears with the no-ranking overlay.
        m_CanShowRanking = appUserParam.current.CheckRankingStatus();
        if(!m_CanShowRanking)
        {
            // 今ランキングが見れないのでロードステートに移行
            state.RequestState("load");
            return;
        }

        // The request is only queued here. Both callbacks move to the load state, so loading
        // starts only after a response or an error.
        appNetElm_RankingList api = new appNetElm_RankingList();
        api.OnError = (appNetworkElement elm) => 
        {
            // サーバーエラーが起きたのでロードステートに移行
            m_CanShowRanking = false;
            state.RequestState("load");
        };
        api.OnSuccess = (appNetworkElement elm) =>
        {
            // The response is stored before CalcAboveData runs, and both finish before the load
            // state's Panel_Initialize reads them.
            m_RankData = api.RankingList;

            // ランキングデータが取れなかったらもう見れないと判断
            if (m_RankData == null)
            {
                m_CanShowRanking = false;
            }
            else
            {
                // 自分の情報から上に追いつく為の値を計算する
                CalcAboveData();
            }

            // リストも取得できたので次はロードへ
            state.RequestState("load");
        };
        // The request is handed to the shared network queue, which calls OnSuccess or OnError
        // later.
        appNetwork.instance.RequestAdd(api);
    }

    // 処理.
    protected override void StateConnect_Main(sysStateMachine state)
    {
    }

    // 終了.
    protected override void StateConnect_End(sysStateMachine state)
    {
    }


    //============================================================
    //	ロード処理.
    //============================================================

    // 開始.
    protected override void StateLoad_Begin(sysStateMachine state)
    {
        // Requests the prefab under the key "weeklyRanking"; StateLoad_End looks the request up by
        // the same key.
        loader.RequestResource("weeklyRanking", "Prefabs/UI/Panel_Ranking2.prefab", typeof(GameObject));
    }

    // 終了.
    protected override void StateLoad_End(sysStateMachine state)
    {
        // If the request or its asset is missing, m_ObjPanel stays null and the open and close
        // states skip every panel step.
        sysLoader.RequestInfo reqInfo = loader.GetRequestInfo("weeklyRanking");

        if(reqInfo != null)
        {
            UnityEngine.Object asst = reqInfo.asset;
            if(asst != null)
            {
                // インスタンス化.
                m_ObjPanel = OP13Util.InstantiateUIObject(asst);

                // 位置調整.
                if (m_ObjPanel != null)
                {
                    // The panel is attached under the object tagged "MainAnchor" and its local
                    // scale is reset before any child lookups run.
                    m_ObjPanel.transform.SetParentWithTag("MainAnchor");
                    m_ObjPanel.transform.ResetLocalScale();
                    Panel_Initialize();
                }

                // リクエスト情報を破棄.
                loader.RemoveRequestInfo(reqInfo);
            }
        }
    }
    /// <summary>
    /// Builds the panel's initial contents. It must run after the connect state, because
    /// SetBoxInfo, SetAboveMessage, SetHighScore and the reward check all read m_RankData and the
    /// values from CalcAboveData. It leaves the panel inactive so that StateOpen_Begin reveals it.
    /// </summary>
    private void Panel_Initialize()
    {
        // Each button is bound by path to the touch event with the matching name.
        this.SetViewButtonMessage(m_ObjPanel, "NEAR_RANKER",     "Anchor_TopCenter/Window/BG_Left/Button/ButtonME");
        this.SetViewButtonMessage(m_ObjPanel, "TOP_RANKER",     "Anchor_TopCenter/Window/BG_Left/Button/ButtonTOP");
        this.SetViewButtonMessage(m_ObjPanel, "REWARD",     "Anchor_TopCenter/Window/BG_Right/Reward_button");
        this.SetViewButtonMessage(m_ObjPanel, "SCORE",     "Anchor_TopCenter/Window/BG_Right/ButtonTab/Button001");
        this.SetViewButtonMessage(m_ObjPanel, "MILEAGE",     "Anchor_TopCenter/Window/BG_Right/ButtonTab/Button002");

        // Every TweenPosition on the window is disabled so that nothing animates until the open
        // state plays one of them.
        GameObject objTween = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window");
        m_TweenPosition = objTween.GetComponents<TweenPosition>();
        foreach (TweenPosition tweenpos in m_TweenPosition)
        {
            tweenpos.enabled = false;
        }

        // UIGridオブジェクトとボタンオブジェクトを取得
        GameObject objSV = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG_Right/Root/Scroll View");
        if (objSV != null)
        {
            m_ScrollView = objSV.GetComponent<UIScrollView>();
            GameObject objGrid = this.FindObject(objSV, "Grid");
            if (objGrid != null)
            {
                m_Grid = objGrid.GetComponent<UIGrid>();
                // The child count is read once before the loop. Rows are found by padded name, so
                // i = 0 looks for "Ranking001" and i = 1 for "Ranking002". The first two become
                // templates and the rest are destroyed.
                int count = m_Grid.transform.childCount;
                for (int i = 0; i < count; i++)
                {
                    GameObject button = this.FindObject(m_Grid.gameObject, "Ranking" + (i + 1).ToString("000"));
                    if (button == null)
                    {
                        continue;
                    }
                    if (i == 0)
                    {
                        m_ButtonObj01 = button;
                        m_ButtonObj01.name = "Item_Dummy01";
                        // Moving the template under the scroll view takes it out of the grid, so
                        // the loop in DeleteRanking no longer reaches it.
                        m_ButtonObj01.transform.parent = m_ScrollView.transform;
                        m_ButtonObj01.SetActive(false);
                    }
                    else if (i == 1)
                    {
                        m_ButtonObj02 = button;
                        m_ButtonObj02.name = "Item_Dummy02";
                        // The second template is given the first one's world position before it is
                        // reparented.
                        m_ButtonObj02.transform.position = m_ButtonObj01.transform.position;
                        m_ButtonObj02.transform.parent = m_ScrollView.transform;
                        m_ButtonObj02.SetActive(false);
                    }
                    else
                    {
                        GameObject.Destroy(button);
                    }
                }
            }
        }

        // Clears the catch-up label; SetAboveMessage overwrites it a few lines later.
        string  strMes  = string.Empty;
        this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/BG_Left/RankingInfo/Label", strMes);
        SetBoxInfo();

        // Each panel build starts on the score tab and the near view. StateOpen_Main relies on
        // this when it positions the list with m_ScoreNearMyIndex.
        m_NowRankType = RankingType.SCORE;
        m_NowViewType = RankingViewType.NEAR;
        UpdateTab();
        SetAboveMessage();
        SetHighScore();

        // FB情報が取れているか
        if (FB.IsLoggedIn)
        {
            m_SetFBName = true;
        }

        // Only the score section is checked here, because the score tab is the default.
        if (m_RankData == null || m_RankData.ranking_weekly_high_score == null || m_RankData.ranking_weekly_high_score.reward == null)
        {
            GameObject rewardButten = this.FindObject(m_ObjPanel, "Anchor_TopCenter/Window/BG_Right/Reward_button");
            if (rewardButten != null)
            {
                UIButton rewardButtonUI = rewardButten.GetComponent<UIButton>();
                if (rewardButtonUI != null)
                {
                    rewardButtonUI.isEnabled = false;
                }
            }
        }
        // Kept hidden until StateOpen_Begin activates it.
        m_ObjPanel.SetActive(false);
    }
    //============================================================
    //	導入処理.
    //============================================================

    // 開始.
    protected override void StateOpen_Begin(sysStateMachine state)
    {
        // The panel is shown, and the first tween is rewound and played forward.
        if (m_ObjPanel != null)
        {
            // 有効にする.
            m_ObjPanel.SetActive(true);

            // TweenPosition起動.
            if (m_TweenPosition.Length >= 2)
            {
                m_TweenPosition[0].enabled = true;
                m_TweenPosition[0].ResetToBeginning();
                m_TweenPosition[0].PlayForward();
            }
        }
    }

    // 処理.
    protected override void StateOpen_Main(sysStateMachine state)
    {
        // Work is spread over successive calls through state.proc. Step 1 builds the rows or shows
        // the overlay, step 2 refreshes the scroll bar, and step 3 scrolls to the player's
        // near-score row and requests "main". Any other value only advances the counter.
        switch (state.proc)
        {
            case 1:
                if(m_CanShowRanking)
                {
                    UpdateRanking();
                    NoRanking(false);
                }
                else
                {
                    NoRanking(true);
                }
                break;
            case 2:
                if(m_ScrollView != null)
                {
                    m_ScrollView.OnScrollBar();
                }
                break;
            case 3:
                // This index matches the rows just built, because Panel_Initialize forced SCORE
                // and NEAR.
                SetFirstItemPosition(m_ScoreNearMyIndex);
                state.RequestState("main");
                break;
        }
        state.proc++;
    }

    // 終了.
    protected override void StateOpen_End(sysStateMachine state)
    {
		// チュートリアル
		if ((HomeManager.Instance != null) && HomeManager.Instance.ShouldStart_DialogTutorial33 == true)
		{
			// ダイアログチュートリアルフラグ OFFにする
			DebugOption.Instance.DialogTutorial_33 = false;
			// チュートリアルダイアログ
			viewController.Push("tips", new appTipsView("tips", 36)); // 36 : "チュートリアル"
		}
        // Set last; OnActiveEnable waits for this flag before rebuilding any rows.
        m_OpenEnd = true;
    }


    //============================================================
    //	退場処理.
    //============================================================

    // 開始.
    protected override void StateClose_Begin(sysStateMachine state)
    {
    }

    // 処理.
    protected override void StateClose_Main(sysStateMachine state)
    {
        // アイドルリクエスト.
        state.RequestState("idle");
    }

    // 終了.
    protected override void StateClose_End(sysStateMachine state)
    {
        // Hides the panel without destroying it; Release destroys it.
        if (m_ObjPanel != null)
        {
            // 無効にする.
            m_ObjPanel.SetActive(false);
        }
        // Signals that closing is done.
        m_CloseEnd = true;
    }

    /// <summary>
    /// Fills the two left-hand labels. The box label's "{0}" becomes the response's container_id,
    /// or "---" when the response or id is null. The time-limit label is filled only with data
    /// present and rankings viewable: end_date is converted to local time, formatted, and put in
    /// place of "&lt;time&gt;". Otherwise the label is set to empty.
    /// </summary>
    private void SetBoxInfo()
    {
        string str = this.GetUIMessageFromMessageParam("Panel_Ranking2", "Label", "box");
        if (m_RankData == null || m_RankData.container_id == null)
        {
            str = string.Format(str, "---");
        }
        else
        {
            str = string.Format(str, m_RankData.container_id.ToString());
        }
        this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/BG_Left/Ranking/BOX_Label", str);


        string strLimit = string.Empty;
        if(m_RankData != null && m_CanShowRanking)
        {
            strLimit = this.GetUIMessageFromMessageParam("Panel_Ranking2", "Label", "timelimit");
            DateTime dateLocal = Utilitys.ConvertLocaleDateTime(m_RankData.end_date);
            string strDate = Utilitys.GetLocaleDateTimeFormat(dateLocal);
            strLimit = strLimit.Replace("<time>", strDate);
        }

        this.FindAndSetMessageToLabel(m_ObjPanel, "Anchor_TopCenter/Window/BG_Left/Ranking/Limit_Label", strLimit);
    }

    /// <summary>
    /// Shows or hides the "Close" object under the list root; true means rankings are unavailable.
    /// A missing object is ignored.
    /// </summary>
    private void NoRanking(bool show)
    {
        GameObject objCmp = this.FindObject(m_ObjPanel,
            "Anchor_TopCenter/Window/BG_Right/Root/Close");
        if (objCmp == null) return;
        objCmp.SetActive(show);
    }

    /// <summary>
    /// Each tab has Active and NonActive children. The selected tab shows Active and the other
    /// shows NonActive, and any child not found is skipped.
    /// </summary>
    private void UpdateTab()
    {
        GameObject tabObj = this.FindObject(m_ObjPanel,
            "Anchor_TopCenter/Window/BG_Right/ButtonTab");
        if (tabObj == null) return;

        if (m_NowRankType == RankingType.SCORE)
        {
            GameObject score = this.FindObject(tabObj, "Button001/Active");
            if (score != null) score.SetActive(true);
            score = this.FindObject(tabObj, "Button001/NonActive");
            if (score != null) score.SetActive(false);
            GameObject mileage = this.FindObject(tabObj, "Button002/Active");
            if (mileage != null) mileage.SetActive(false);
            mileage = this.FindObject(tabObj, "Button002/NonActive");
            if (mileage != null) mileage.SetActive(true);
        }
        else if ( m_NowRankType == RankingType.MILEAGE )
        {
            GameObject score = this.FindObject(tabObj, "Button001/Active");
            if (score != null) score.SetActive(false);
            score = this.FindObject(tabObj, "Button001/NonActive");
            if (score != null) score.SetActive(true);
            GameObject mileage = this.FindObject(tabObj, "Button002/Active");
            if (mileage != null) mileage.SetActive(true);
            mileage = this.FindObject(tabObj, "Button002/NonActive");
            if (mileage != null) mileage.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the player's own weekly value for the current tab in its block and hides the other
    /// tab's block. Missing data shows 0. Under N0, a high score of 1234567 prints as "1,234,567",
    /// and a mileage of 5000 prints as "5,000m"; the separators follow the current culture.
    /// </summary>
    private void SetHighScore()
    {
        GameObject scorePointObj = null;

        string strScore = string.Empty;
        switch (m_NowRankType)
        {
            case RankingType.SCORE:
            {
                scorePointObj = this.FindObject(m_ObjPanel,
                    "Anchor_TopCenter/Window/BG_Left/BestScore");
                if (scorePointObj != null)
                {
                    scorePointObj.SetActive(true);
                    long score = 0;
                    if (m_RankData != null && m_RankData.ranking_weekly_high_score != null && m_RankData.ranking_weekly_high_score.my_rank != null)
                    {
                        score = m_RankData.ranking_weekly_high_score.my_rank.high_score;
                    }
                    strScore = score.ToString("N0");
                    this.FindAndSetMessageToLabel(scorePointObj, "Label01", strScore);
                }

                scorePointObj = this.FindObject(m_ObjPanel,
                    "Anchor_TopCenter/Window/BG_Left/BestMileage");
                if (scorePointObj != null)
                {
                    scorePointObj.SetActive(false);
                }
            }
            break;
            case RankingType.MILEAGE:
            {
                scorePointObj = this.FindObject( m_ObjPanel,
                    "Anchor_TopCenter/Window/BG_Left/BestMileage" );
                if (scorePointObj != null)
                {
                    scorePointObj.SetActive(true);
                    long mileage = 0;
                    if (m_RankData != null && m_RankData.ranking_weekly_total_mileage != null && m_RankData.ranking_weekly_total_mileage.my_rank != null)
                    {
                        mileage = m_RankData.ranking_weekly_total_mileage.my_rank.total_mileage;
                    }
                    strScore = mileage.ToString("N0") + "m";
                    this.FindAndSetMessageToLabel(scorePointObj, "Label01", strScore);
                }

                scorePointObj = this.FindObject(m_ObjPanel,
                    "Anchor_TopCenter/Window/BG_Left/BestScore");
                if (scorePointObj != null)
                {
                    scorePointObj.SetActive(false);
                }

            }
            break;
        }
    }

    // ランキングを削除
    private void DeleteRanking()
    {
        // Every grid child is destroyed, while the templates survive because they no longer sit in
        // the grid. Unity's Destroy takes effect at the end of the frame, which is harmless here
        // because AddButton sets each row's position explicitly.
        foreach (Transform child in m_Grid.transform )
        {
            UnityEngine.GameObject.Destroy(child.gameObject);
        }
    }

    // ランキングの更新
    private void UpdateRanking()
    {
        // Without viewable rankings the existing rows are left untouched.
        if (m_CanShowRanking == false)
        {
            return;
        }

        DeleteRanking();
        // Stays -1 in the top view, so SetFirstItemPosition leaves that list at its top; only the
        // near view scrolls toward the player.
        int myIndex = -1;
        switch (m_NowRankType)
        {
            case RankingType.MILEAGE:
                if (m_NowViewType == RankingViewType.TOP50)
                {
                    CreateRanking(m_RankData.ranking_weekly_total_mileage.higher_order);
                }
                else
                {
                    CreateRanking(m_RankData.ranking_weekly_total_mileage.near_rank);
                    myIndex = m_MileageNearMyIndex;
                }
                break;
            case RankingType.SCORE:
                if (m_NowViewType == RankingViewType.TOP50)
                {
                    CreateRanking(m_RankData.ranking_weekly_high_score.higher_order);
                }
                else
                {
                    CreateRanking(m_RankData.ranking_weekly_high_score.near_rank);
                    myIndex = m_ScoreNearMyIndex;
                }
                break;
        }

        // 自分のランクの位置を少し中央よりに調整
        SetFirstItemPosition(myIndex);
    }

    /// <summary>
    /// Chooses the player's stored index for the current tab and view, then clones one row per
    /// entry. The counter advances for null entries too, so row ids stay equal to array positions.
    /// This keeps the highlight aligned with the indices from CalcAboveData and the alternating
    /// styles tied to array order.
    /// </summary>
    private void CreateRanking(appNetElm_RankingList.DataRanker[] rankers)
    {
        int cnt = 0;
        int myIndex = -1;

        switch (m_NowRankType)
        {
            case RankingType.SCORE:
                switch (m_NowViewType)
                {
                    case RankingViewType.TOP50:
                        myIndex = m_ScoreTopMyIndex;
                        break;
                    case RankingViewType.NEAR:
                        myIndex = m_ScoreNearMyIndex;
                        break;
                }
                break;
            case RankingType.MILEAGE:
                switch (m_NowViewType)
                {
                    case RankingViewType.TOP50:
                        myIndex = m_MileageTopMyIndex;
                        break;
                    case RankingViewType.NEAR:
                        myIndex = m_MileageNearMyIndex;
                        break;
                }
                break;
        }

        // A null array is treated as empty: no rows are made, the count is 0 and the scroll bar is
        // hidden.
        if (rankers == null) rankers = new appNetElm_RankingList.DataRanker[0];
        foreach(appNetElm_RankingList.DataRanker ranker in rankers)
        {
            if (ranker != null)
            {
                bool isMe = false;
                if (cnt == myIndex)
                {
                    isMe = true;
                }
                AddButton(cnt, ranker, isMe);
            }
            cnt++;
        }
        
        // The count passed here includes null slots.
        UpdateScrollBar(cnt);
    }

    /// <summary>
    /// The vertical scroll bar is shown only for more than five items: 5 hides it and 6 shows it.
    /// </summary>
    private void UpdateScrollBar(int itemNum)
    {
        m_ScrollView.OnScrollBar();

        // スクロールバーの表示非表示
        // アイテム数で判定
        if (itemNum <= 5)
        {
            m_ScrollView.verticalScrollBar.gameObject.SetActive(false);
        }
        else
        {
            m_ScrollView.verticalScrollBar.gameObject.SetActive(true);
        }
    }

    // ボタンを増やす
    private GameObject AddButton(int Id, appNetElm_RankingList.DataRanker ranker, bool isMe)
    {
        // Nothing can be cloned before Panel_Initialize has stored both templates.
        if (m_ButtonObj01 == null || m_ButtonObj02 == null) return null;

        // ボタンを複製
        GameObject obj = null;

        // Even ids clone template 01 and odd ids clone template 02, which gives alternating row
        // styles. For example, id 0 uses 01 and id 3 uses 02.
        if (Id % 2 == 0)
        {
            obj = OP13Util.InstantiateUIObject(m_ButtonObj01);
        }
        else
        {
            obj = OP13Util.InstantiateUIObject(m_ButtonObj02);
        }

        Vector3 restPosition = obj.transform.localPosition;    // 複製しても位置はコピーされないので
        Vector3 localSc = obj.transform.localScale;             // 複製するとなぜか拡縮値が標準に戻ってしまうため

        // 親にして位置を再設定
        obj.transform.parent = m_Grid.transform;
        obj.transform.localScale = localSc;                     // ここで拡縮値を設定しないと、拡縮値が標準に戻ったまま(UIリストの表示が大きくなる)になる
        obj.transform.localPosition = restPosition;

        // 位置を再設定
        obj.transform.localPosition = new Vector3(0f, -84 * (Id), 0f);
        obj.name = "List" + Id.ToString("000");

        // The player's row shows the myrank background instead of the normal one.
        GameObject bg = this.FindObject(obj, "bg/bg");
        GameObject bgMe = this.FindObject(obj, "bg/myrank_bg");
        if (isMe)
        {
            if(bg != null){
                bg.SetActive(false);
            }
            if(bgMe != null){
                bgMe.SetActive(true);
            }

        }
        else
        {
            if (bg != null)
            {
                bg.SetActive(true);
            }
            if (bgMe != null)
            {
                bgMe.SetActive(false);
            }
        }

        // All digit children are hidden first. Ranks up to 3 activate the child named after the
        // number, so rank 2 activates "2". Higher ranks write their number into the "Label" child,
        // so rank 12 shows "12" there.
        Int32 value = ranker.rank;
        GameObject objNo = this.FindObject(obj, "bg/RankNo");
        if (objNo == null)
        {
            Debug.Log("RankNoがありません");
            return null;
        }
        foreach (Transform nums in objNo.transform)
        {
            nums.gameObject.SetActive(false);
        }
        string labelNo;
        if (value <= 3)
        {
            labelNo = value.ToString();
        }
        else
        {
            labelNo = "Label";
            GameObject obNo = this.FindObject(objNo, labelNo);
            if (obNo != null)
            {
                UILabel labelRank = obNo.GetComponent<UILabel>();
                if (labelRank != null)
                {
                    labelRank.text = value.ToString();
                }
            }
        }

        // If the chosen child is missing, the row stays in the grid inactive and null is returned.
        GameObject obj2 = this.FindObject(objNo, labelNo);
        if (obj2 == null)
        {
            Debug.Log("ランキングの数字がありません");
            return null;
        }
        else
        {
            obj2.SetActive(true);
        }

        int score = 0;
        string strScore = string.Empty;

        // Score rows show high_score, while mileage rows show total_mileage with an "m" suffix.
        if(m_NowRankType == RankingType.SCORE)
        {
            score = ranker.high_score;
            strScore = score.ToString("N0");
        }
        else if(m_NowRankType == RankingType.MILEAGE)
        {
            score = ranker.total_mileage;
            strScore = score.ToString("N0") + "m";
        }

        this.FindAndSetMessageToLabel(obj, "bg/Info/Score", strScore);

        // FB名.
        string name = string.Empty;
        // Names are resolved only while logged in. A matching own id gives the player's name,
        // otherwise the friend list is searched, and an unknown id gives an empty name. The result
        // is cut to 270 units of printed label width.
        if (FB.IsLoggedIn)
        {
            string fbid = ranker.facebook_id;
            if (!string.IsNullOrEmpty(fbid))
            {
                if (sysMonoSingleton<FaceBookData>.instance.GetUserData().id == fbid)
                {
                    name = sysMonoSingleton<FaceBookData>.instance.GetUserData().name;
                }
                else
                {
                    FBStructures.User datauser = sysMonoSingleton<FaceBookData>.instance.GetFriendData(fbid);
                    if (datauser != null)
                    {
                        name = datauser.name;
                    }
                }
            }
            GameObject fbNameObj = this.FindObject(obj, "bg/Info/FBName");
            if (fbNameObj != null)
            {
                UILabel label = fbNameObj.GetComponent<UILabel>();
                if (label != null)
                {
                    name = GetLimitedName(label, name, 270);
                }
            }
        }
        // Also runs when logged out, which clears any name the template label carried.
        this.FindAndSetMessageToLabel(obj, "bg/Info/FBName", name);

        // アプリ名.
        string appName = ranker.nickname;
        // The in-game nickname is always shown, whatever the login state.
        this.FindAndSetMessageToLabel(obj, "bg/Info/AppName", appName);

        // 表示する.
        obj.SetActive(true);

        // The scroll view is reset after each row is added.
        m_ScrollView.ResetPosition();
        return obj;
    }

    /// <summary>
    /// 自分のニックネームを検索して、上に追いつくための値などを計算する
    /// </summary>
    private void CalcAboveData()
    {
        // Walks the score section and then the mileage section. For each, it records a first-place
        // flag or the ranker one place above, then finds the player's index in near_rank and in
        // higher_order. Nothing is recorded when the response is missing or rankings are
        // unavailable.
        if (m_CanShowRanking == false)
        {
            return;
        }

        if (m_RankData == null)
        {
            // 処理しない
            return;
        }

        // スコアランキングでの上のニックネームを取得
        if (m_RankData.ranking_weekly_high_score != null && m_RankData.ranking_weekly_high_score.my_rank != null)
        {
            // A rank of 0 or below matches none of the branches, so the flags stay false and the
            // indices stay -1.
            Int32 myRank = m_RankData.ranking_weekly_high_score.my_rank.rank;
            if (myRank == 1)
            {
                // 一位なので１上へ行くランキングは無し
                m_ScoreTop = true;
            }
            else if (myRank > 0)
            {
                // 順位が0より大きい場合
                if (m_RankData.ranking_weekly_high_score.near_rank != null)
                {
                    for (int i = 0; i < m_RankData.ranking_weekly_high_score.near_rank.Length; i++)
                    {
                        appNetElm_RankingList.DataRanker ranker = m_RankData.ranking_weekly_high_score.near_rank[i];
                        if (ranker == null) continue;
                        // Looks for the entry ranked exactly one place higher: for myRank 7 it
                        // takes the first entry with rank 6. A gap in near_rank leaves
                        // m_ScoreAbove null.
                        if ((ranker.rank + 1) == myRank)
                        {
                            AboveData aboveData = new AboveData();
                            aboveData.name = ranker.nickname;
                            aboveData.score = ranker.high_score;
                            m_ScoreAbove = aboveData;
                            break;
                        }
                    }
                }
            }

            // 自分周辺スコアランキングでの自分のインデックスを取得
            if (myRank > 0)
            {
                // 順位が0より大きい場合
                if (m_RankData.ranking_weekly_high_score.near_rank != null)
                {
                    for (int i = 0; i < m_RankData.ranking_weekly_high_score.near_rank.Length; i++)
                    {
                        appNetElm_RankingList.DataRanker ranker = m_RankData.ranking_weekly_high_score.near_rank[i];
                        if (ranker == null) continue;
                        // The player's row is the first entry whose rank and nickname both match;
                        // with either branch below, the index stored is that entry's position.
                        if (ranker.rank == myRank && ranker.nickname == appUserParam.current.Name)
                        {
                            if (FB.IsLoggedIn && appUserParam.current.IsFacebookLinked() && !string.IsNullOrEmpty(ranker.facebook_id) && ranker.facebook_id == sysMonoSingleton<FaceBookData>.instance.GetUserData().id)
                            {
                                m_ScoreNearMyIndex = i;
                                break;
                            }
                            m_ScoreNearMyIndex = i;
                            break;
                        }
                    }
                }
            }

            // 自分ランキングスコアランキングでの自分のインデックスを取得
            if (myRank > 0)
            {
                // 順位が0より大きい場合
                if (m_RankData.ranking_weekly_high_score.higher_order != null)
                {
                    // Same search over the top list; a player outside that list keeps -1, so no
                    // row is highlighted there.
                    for (int i = 0; i < m_RankData.ranking_weekly_high_score.higher_order.Length; i++)
                    {
                        appNetElm_RankingList.DataRanker ranker = m_RankData.ranking_weekly_high_score.higher_order[i];
                        if (ranker == null) continue;
                        if (ranker.rank == myRank && ranker.nickname == appUserParam.current.Name)
                        {
                            if (FB.IsLoggedIn && appUserParam.current.IsFacebookLinked() && !string.IsNullOrEmpty(ranker.facebook_id) && ranker.facebook_id == sysMonoSingleton<FaceBookData>.instance.GetUserData().id)
                            {
                                m_ScoreTopMyIndex = i;
                                break;
                            }
                            m_ScoreTopMyIndex = i;
                            break;
                        }
                    }
                }
            }

        }

        // 走行距離ランキングでの上のニックネームを取得.
        if (m_RankData.ranking_weekly_total_mileage != null && m_RankData.ranking_weekly_total_mileage.my_rank != null)
        {
            // Mileage counterpart of the score block, writing the mileage flag, rival and indices.
            Int32 myRank = m_RankData.ranking_weekly_total_mileage.my_rank.rank;
            if (myRank == 1)
            {
                // 一位なので１上へ行くランキングは無し
                m_MileageTop = true;
            }
            else if (myRank > 0)
            {
                // 順位が0より大きい場合
                if (m_RankData.ranking_weekly_total_mileage.near_rank != null)
                {
                    for (int i = 0; i < m_RankData.ranking_weekly_total_mileage.near_rank.Length; i++)
                    {
                        appNetElm_RankingList.DataRanker ranker = m_RankData.ranking_weekly_total_mileage.near_rank[i];
                        if (ranker == null) continue;
                        // For myRank 4 this takes the first near_rank entry with rank 3 and keeps
                        // its total_mileage.
                        if ((ranker.rank + 1) == myRank)
                        {
                            AboveData aboveData = new AboveData();
                            aboveData.name = ranker.nickname;
                            aboveData.score = ranker.total_mileage;
                            m_MileageAbove = aboveData;
                            break;
                        }
                    }
                }
            }

            // 自分周辺走行距離ランキングでの自分のインデックスを取得
            if (myRank > 0)
            {
                // 順位が0より大きい場合
                if (m_RankData.ranking_weekly_total_mileage.near_rank != null)
                {
                    for (int i = 0; i < m_RankData.ranking_weekly_total_mileage.near_rank.Length; i++)
                    {
                        appNetElm_RankingList.DataRanker ranker = m_RankData.ranking_weekly_total_mileage.near_rank[i];
                        if (ranker == null) continue;
                        // The first entry matching both rank and nickname gives
                        // m_MileageNearMyIndex.
                        if (ranker.rank == myRank && ranker.nickname == appUserParam.current.Name)
                        {
                            if (FB.IsLoggedIn && appUserParam.current.IsFacebookLinked() && !string.IsNullOrEmpty(ranker.facebook_id) && ranker.facebook_id == sysMonoSingleton<FaceBookData>.instance.GetUserData().id)
                            {
                                m_MileageNearMyIndex = i;
                                break;
                            }
                            m_MileageNearMyIndex = i;
                            break;
                        }
                    }
                }
            }

            // 自分ランキング走行距離ランキングでの自分のインデックスを取得
            if (myRank > 0)
            {
                // 順位が0より大きい場合
                if (m_RankData.ranking_weekly_total_mileage.higher_order != null)
                {
                    for (int i = 0; i < m_RankData.ranking_weekly_total_mileage.higher_order.Length; i++)
                    {
                        appNetElm_RankingList.DataRanker ranker = m_RankData.ranking_weekly_total_mileage.higher_order[i];
                        if (ranker == null) continue;
                        // The first match by rank and nickname in the top list gives
                        // m_MileageTopMyIndex.
                        if (ranker.rank == myRank && ranker.nickname == appUserParam.current.Name)
                        {
                            if (FB.IsLoggedIn && appUserParam.current.IsFacebookLinked() && !string.IsNullOrEmpty(ranker.facebook_id) && ranker.facebook_id == sysMonoSingleton<FaceBookData>.instance.GetUserData().id)
                            {
                                m_MileageTopMyIndex = i;
                                break;
                            }
                            m_MileageTopMyIndex = i;
                            break;
                        }
                    }
                }
            }

        }
    }

    /// <summary>
    /// Picks the catch-up text for the current tab. First place shows the "info03" message. A known
    /// rival fills "&lt;name&gt;" with the rival's name, cut to 200 units of width, and "{0}" with
    /// the value, so 98765 becomes "98,765". Otherwise the label is emptied. The score template
    /// comes from "Panel_Ranking" and the mileage one from "Panel_Ranking2".
    /// </summary>
    private void SetAboveMessage()
    {
        GameObject obj = this.FindObject(m_ObjPanel,
            "Anchor_TopCenter/Window/BG_Left/RankingInfo/Label");
        if (obj != null)
        {
            UILabel label = obj.GetComponent<UILabel>();
            if (label != null)
            {
                string strMes = string.Empty;

                // スコアの場合
                switch (m_NowRankType)
                {
                    case RankingType.SCORE:
                        if (m_ScoreTop == true)
                        {
                            // スコアランキング１位の場合
                            strMes = this.GetUIMessageFromMessageParam("Panel_Ranking2", "Label", "info03"); // 1位おめでとうメッセージ
                        }
                        else if (m_ScoreAbove != null)
                        {
                            // スコアランキング順位が分かってる場合
                            strMes = this.GetUIMessageFromMessageParam("Panel_Ranking", "Label", "info01");
                            string name = GetLimitedName(label, m_ScoreAbove.name, 200);
                            strMes = strMes.Replace("<name>", name);
                            strMes = strMes.Replace("{0}", m_ScoreAbove.score.ToString("N0"));
                        }
                        break;

                    case RankingType.MILEAGE:
                        if (m_MileageTop == true)
                        {
                            // 走行距離ランキング１位の場合
                            strMes = this.GetUIMessageFromMessageParam("Panel_Ranking2", "Label", "info03"); // 1位おめでとうメッセージ
                        }
                        else if (m_MileageAbove != null)
                        {
                            // 走行距離ランキング順位が分かってる場合
                            strMes = this.GetUIMessageFromMessageParam("Panel_Ranking2", "Label", "info00");
                            string name = GetLimitedName(label, m_MileageAbove.name, 200);
                            strMes = strMes.Replace("<name>", name);
                            strMes = strMes.Replace("{0}", m_MileageAbove.score.ToString("N0"));
                        }
                        break;
                }
                // Set after GetLimitedName, which leaves its last measured prefix in this same
                // label.
                label.text = strMes;
            }
        }
    }

    /// <summary>
    /// Measures growing prefixes by writing each into the label and reading printedSize.x. The
    /// first prefix wider than maxsize is kept, including the character that crossed the limit, and
    /// "..." is appended: if the 5-character prefix of "ABCDEFG" is the first too wide, the result
    /// is "ABCDE...". If no prefix is too wide, the whole name is returned. The label keeps the
    /// last measured text, so callers set its text afterwards.
    /// </summary>
    private string GetLimitedName(UILabel label, string name, float maxsize)
    {
        int nameSize = 0;
        string plus = string.Empty;
        for (int i = 0; i <= name.Length; i++)
        {
            nameSize = i;
            label.text = name.Substring(0, i);
            if (label.printedSize.x > maxsize)
            {
                plus = "...";
                break;
            }
        }
        string returnName = name.Substring(0, nameSize) + plus;
        return returnName;
    }

    /// <summary>
    /// Indices 0 to 2 leave the list at its top, which also covers -1.
    /// </summary>
    private void SetFirstItemPosition(int centerIndex)
    {
        if (centerIndex < 3)
        {
            // 上３位以下は問答無用で上から3位までが表示される位置にする
            return;
        }

        // ScrollViewの枠からグリッドがはみ出ている部分をグリッド１マスの＋分を余分に見せて中央よりに表示させる
        if (m_ScrollView != null && m_Grid != null)
        {
            UIPanel panel = m_ScrollView.gameObject.GetComponent<UIPanel>();
            if (panel != null)
            {
                // The position is the row index plus 0.65 of a cell, so the player's row sits
                // below the top edge rather than flush with it.
                float unit = 0.65f;
                Vector3 pos = panel.transform.localPosition;
                // With a cellHeight of 84 and index 5, the panel moves up to 84 × 5.65 = 474.6.
                // The value is assigned rather than added, so repeated calls do not accumulate.
                pos.y = m_Grid.cellHeight * (centerIndex + unit);
                panel.transform.localPosition = pos;

                Vector2 offset = panel.clipOffset;
                // The clip offset moves by the opposite amount, keeping the visible window in
                // place while the content scrolls.
                offset.y = -m_Grid.cellHeight * (centerIndex + unit);
                panel.clipOffset = offset;
            }
        }
    }
}
