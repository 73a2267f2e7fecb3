/*
 * Shows the daily mission panel in one of two modes, chosen by the firstShow constructor argument.
 * StateLoad_End instantiates the loaded prefab and anchors it. It then sets up the three tab roots
 * Easy, Normal and Hard for the current mode and hides their contents. Next, it walks the held
 * missions: each one picks a tab by category, or by order among tutorial missions, and
 * SetVisibleUI plus InitializeUI show and fill that tab. The return touch pops the view and then
 * runs the optional callback. In normal mode, opening can push a tips view on top, and
 * m_IsNextTips then stops OnActiveDisable from re-enabling the home buttons.
 */
using UnityEngine;

/// <summary>
/// ミッション一覧画面.
/// </summary>
public class appMissionMainView : sysViewBase 
{
    //--------------------------------------------------------------------------------
    // 内部列挙定数.
    //--------------------------------------------------------------------------------

    private enum TouchEvent
    {
        RETURN,

        MAX
    }

    //--------------------------------------------------------------------------------
    // メンバー変数.
    //--------------------------------------------------------------------------------

	private GameObject			m_ObjPanel  = null;

    /// <summary>
    /// Optional callback, run by OnTouchReturn after the view is popped.
    /// </summary>
    private appCommonPresentView.Callback m_Callback = null;

    /// <summary>
    /// Chooses between the two modes. It is true only when the three-argument constructor is given
    /// true; the one-argument constructor leaves it false.
    /// </summary>
    private bool m_IsDailyFirstShow = false;

    /// <summary>
    /// Set just before the tips view is pushed, and cleared again each time this view becomes
    /// active.
    /// </summary>
    private bool m_IsNextTips = false;

    //--------------------------------------------------------------------------------
    // 関数(基本的なデータハンドラ、継承して使用).
    //--------------------------------------------------------------------------------
    /// <summary>
    /// コンストラクタ.
    /// </summary>
    /// <param name="id">ID.</param>
    public appMissionMainView(string id) : base(id)
    {
    }

    /// <summary>
    /// Constructor for callers that pick the mode and a callback to run when the view is closed by
    /// the return touch.
    /// </summary>
    public appMissionMainView(string id, bool firstShow, appCommonPresentView.Callback callback) : base(id)
    {
        m_IsDailyFirstShow = firstShow;
        m_Callback = callback;
    }

    /// <summary>
    /// 初期化.
    /// </summary>
	public override void Initialize( sysViewController controller )
	{
		// 親の呼び出し.
		base.Initialize( controller );
		
        // イベント初期化.
        touchEvent.Initialize( (int)TouchEvent.MAX );
        // RETURN is also the message bound to the Normal tab's close button in StateLoad_End, so
        // both reach OnTouchReturn.
        touchEvent.SetProcess( (int)TouchEvent.RETURN, (object)TouchEvent.RETURN, OnTouchReturn );
    }

	/// <summary>
	/// リソース削除.
	/// </summary>
	public override void Release()
	{
        // 削除.
        if( m_ObjPanel != null )
		{
			GameObject.Destroy( m_ObjPanel );
			m_ObjPanel = null;
		}
		
		// 親の呼び出し.
		base.Release();
	}
	
	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update()
	{
		// 親の呼び出し.
		base.Update();
		
	}

	/// <summary>
	/// バックグラウンド更新.
	/// </summary>
	public override void UpdateBackground()
	{
		// 親の呼び出し.
		base.UpdateBackground();
	}

    /// <summary>
    /// スタック追加時処理.
    /// </summary>
    public override void OnActiveEnable()
    {
        base.OnActiveEnable();

        if (HomeManager.Instance != null)
        {
            // In daily mode all four home buttons are disabled. Otherwise only the first is
            // enabled.
            if (m_IsDailyFirstShow)
            {
                HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
            }
            else
            {
                HomeManager.Instance.SetHomeUIButtons(true, false, false, false);
            }
        }

        // Cleared on each activation, so OnActiveDisable restores the home buttons unless the tips
        // view was pushed after this point.
        m_IsNextTips = false;

    }

    /// <summary>
    /// スタック解除時処理.
    /// </summary>
    public override void OnActiveDisable()
    {
        base.OnActiveDisable();
        if (HomeManager.Instance != null)
        {
            // When the tips view was pushed, the home buttons are left as they are instead of all
            // four being re-enabled.
            if (m_IsNextTips == false)
            {
                HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
            }
        }
    }

    /// <summary>
    /// メッセージ：戻る.
    /// </summary>
    protected override bool OnTouchReturn( sysEventController.Message msg )
	{
        // Plays the cancel sound, pops the view, and only then runs the callback if one was given.
        AudioController.Play(GameDefines.SE_CANCEL);
        
        // 閉じる.
        viewController.Pop();

        if( m_Callback != null )
        {
            m_Callback();
        }
        return false;
	}

    //--------------------------------------------------------------------------------
    // 関数(ステートマシーンのハンドラ、継承して使用).
    //--------------------------------------------------------------------------------
    /// <summary>
    /// 変更ステート.
    /// </summary>
    protected override void StateChange( sysStateMachine state )
	{
    }

    /// <summary>
    /// ロード更新.
    /// </summary>
    protected override void StateLoad_Begin( sysStateMachine state )
	{
        // リソースロード開始.
        loader.RequestResource( "Mission", "Prefabs/UI/Panel_DailyMission.prefab", typeof(GameObject) );

    }

    /// <summary>
    /// ロード完了時処理.
    /// </summary>
    protected override void StateLoad_End( sysStateMachine state )
	{
        // リクエスト情報取得.
        sysLoader.RequestInfo info = loader.GetRequestInfo( "Mission" );

        // If the request info or its asset is missing, m_ObjPanel stays null and all of the tab
        // setup below is skipped.
        if( info != null )
        {
            Object obj = info.asset;

            if( obj != null )
            {
                // The instantiated panel is owned by this view and destroyed in Release.
                m_ObjPanel = OP13Util.InstantiateUIObject( obj );

                if( m_ObjPanel != null )
                {
                    // Saves the prefab's local scale and restores it after AddMainAnchor, so
                    // anchoring leaves the panel's scale as authored.
                    Vector3 scale = m_ObjPanel.transform.localScale;
                    sysViewBaseExtention.AddMainAnchor(this, m_ObjPanel);
                    m_ObjPanel.transform.localScale = scale;
                }

                // リクエスト情報の削除.
                loader.RemoveRequestInfo( info );
            }
        }

        if (m_ObjPanel != null)
        {
            // Every tab root is found under m_ObjPanel by these relative paths. A missing object
            // is skipped, not treated as an error.
            string findPath = "";

            //一つ目のミッションタブ
            findPath = @"Anchor_TopCenter/Easy";
            GameObject tabObj = sysViewBaseExtention.FindObject(this, m_ObjPanel, findPath);

            // Easy tab: BG_today is shown only in daily mode and BG only in normal mode, so
            // exactly one background is active whenever both exist. Each activeSelf check avoids a
            // SetActive call when the state already matches.
            if (tabObj != null)
            {
                findPath = @"BG/BG_today";
                GameObject bg = sysViewBaseExtention.FindObject(this, tabObj, findPath);

                if (bg != null)
                {
                    if (bg.activeSelf != m_IsDailyFirstShow)
                    {
                        bg.SetActive(m_IsDailyFirstShow);
                    }
                }

                findPath = @"BG/BG";
                bg = sysViewBaseExtention.FindObject(this, tabObj, findPath);

                if (bg != null)
                {
                    if (bg.activeSelf != !m_IsDailyFirstShow)
                    {
                        bg.SetActive(!m_IsDailyFirstShow);
                    }
                }

                // Hides the tab's contents until a mission is assigned to it in the loop below.
                SetVisibleUI(tabObj, false);
            }


            //2つ目のミッションタブ
            findPath = @"Anchor_TopCenter/Normal";
            GameObject tabObj2 = sysViewBaseExtention.FindObject(this, m_ObjPanel, findPath);

            // Normal tab: its close button sends RETURN, and the button group is visible only in
            // daily mode.
            if (tabObj2 != null)
            {
                findPath = @"BG/Button/Close";
                sysViewBaseExtention.SetViewButtonMessage(this, tabObj2, "RETURN", findPath);

                findPath = @"BG/Button";
                GameObject button = sysViewBaseExtention.FindObject(this, tabObj2, findPath);

                if (button != null)
                {
                    if (button.activeSelf != m_IsDailyFirstShow)
                    {
                        button.SetActive(m_IsDailyFirstShow);
                    }
                }

                SetVisibleUI(tabObj2, false);
            }


            //3つ目のミッションタブ
            findPath = @"Anchor_TopCenter/Hard";
            GameObject tabObj3 = sysViewBaseExtention.FindObject(this, m_ObjPanel, findPath);

            // Hard tab: same background switch as the Easy tab.
            if (tabObj3 != null)
            {
                findPath = @"BG/BG_today";
                GameObject bg = sysViewBaseExtention.FindObject(this, tabObj3, findPath);

                if (bg != null)
                {
                    if (bg.activeSelf != m_IsDailyFirstShow)
                    {
                        bg.SetActive(m_IsDailyFirstShow);
                    }
                }

                findPath = @"BG/BG";
                bg = sysViewBaseExtention.FindObject(this, tabObj3, findPath);

                if (bg != null)
                {
                    if (bg.activeSelf != !m_IsDailyFirstShow)
                    {
                        bg.SetActive(!m_IsDailyFirstShow);
                    }
                }

                SetVisibleUI(tabObj3, false);
            }


            //ミッションの数だけ表示させる
            int categoryNum = 0;
            // The loop index is passed to InitializeUI, which reads the mission again by that
            // index. Null entries are skipped without using up a tab.
            for (int i = 0; i < appUserParam.current.GetHaveMissionNum(); i++)
            { 
                appMissionParam.MissionData data = appUserParam.current.GetHaveMissionData(i);

                if (data == null)
                {
                    continue;
                }

                // Reset for each mission, so a mission that matches no case leaves it null and is
                // not shown.
                findPath = null;
                // In tutorial mode only TUTORIAL missions are shown, filling Easy, Normal and Hard
                // in the order they appear. For example, with missions [TUTORIAL, other,
                // TUTORIAL], index 0 fills Easy and index 2 fills Normal. A fourth tutorial
                // mission matches no case and is dropped.
                if (appUserParam.current.IsTutorialMission())
                {
                    if (data.Category == appMissionParam.Category.TUTORIAL)
                    {
                        categoryNum++;
                        switch (categoryNum)
                        {
                            case 1:
                                findPath = @"Anchor_TopCenter/Easy";
                                break;
                            case 2:
                                findPath = @"Anchor_TopCenter/Normal";
                                break;
                            case 3:
                                findPath = @"Anchor_TopCenter/Hard";
                                break;
                        }
                    }
                }
                else if (data.Category == appMissionParam.Category.EASY)
                {
                    findPath = @"Anchor_TopCenter/Easy";
                }
                else if (data.Category == appMissionParam.Category.NORMAL)
                {
                    findPath = @"Anchor_TopCenter/Normal";
                }
                else if (data.Category == appMissionParam.Category.HARD)
                {
                    findPath = @"Anchor_TopCenter/Hard";
                }

                // Only missions that resolved to a tab are shown, and their tab contents are made
                // visible before being filled.
                if (string.IsNullOrEmpty(findPath) == false)
                {
                    GameObject obj = sysViewBaseExtention.FindObject(this, m_ObjPanel, findPath);
                    if (obj != null)
                    {
                        SetVisibleUI(obj, true);
                        InitializeUI(obj, i);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills one tab from the held mission at the given index: category, description, reward,
    /// progress, target, and the stamp or challenge marker. It returns early on a null root, an
    /// index at or past the held count, or a null mission.
    /// </summary>
    protected void InitializeUI(GameObject root, int index)
    {
        if (root == null)
        {
            return;
        }

        //リストの数を超えた場合は処理しない
        int haveMissionCount = appUserParam.current.GetHaveMissionNum();
        if (index >= haveMissionCount)
        {
            return;
        }

        //ミッションの取得
        appMissionParam.MissionData data = appUserParam.current.GetHaveMissionData(index);
        if (data == null)
        {
            return;
        }

        //ミッションの値を取得
        float nowmission = appUserParam.current.GetHaveMissionValue(index);
        // Progress is capped at the target, so a value of 12 against a target of 10 shows 10 / 10.
        if (nowmission > data.TargetValue)
        {
            nowmission = data.TargetValue;
        }

        bool missionClear = appUserParam.current.GetHaveMissionIsClear(index);

        bool missionGain = appUserParam.current.GetHaveMissionIsGainReward(index);

        // 検索パス.
        string findPath = string.Empty;

        // 発見したオブジェクト.
        GameObject findObject = null;


        //カテゴリー
        findPath = @"BG/Label";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            UILabel label = findObject.GetComponent<UILabel>();
            if (label != null)
            {
                // Shows the category enum name as written, not a localized message.
                label.text = data.Category.ToString();
            }
        }

        //ミッションテキスト
        findPath = @"BG/Subject/Label";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            UILabel label = findObject.GetComponent<UILabel>();
            if (label != null)
            {
                label.text = data.GetDesc();
            }
        }

        //報酬合計
        findPath = @"BG/Price/Label";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            UILabel label = findObject.GetComponent<UILabel>();
            if (label != null)
            {
                // Reward text needs both the panel's UI messages and the reward item found by
                // GainId.
                appMessageParam.MessageArray mesArray = appMessageParam.GetMessageArray(appMessageParam.Category.UI, "Panel_DailyMission");

                appItemParam.ItemData itemData =  appItemParam.GetItemData(data.GainId);

                if (mesArray != null && itemData != null)
                {
                    string addMessage = string.Empty;
                    
                    // Material, boost and Sp rewards use the item's own name. Any other reward
                    // uses the common candy label.
                    if (itemData.isMaterial || itemData.isBoost || itemData.isSp)
                    {
                        addMessage = itemData.GetName();
                    }
                    else
                    {
                        addMessage = sysViewBaseExtention.GetUIMessageFromMessageParam(this, "Common", "Label", "candy");
                    }
                    // Builds the info02 message, a colon, a line break, then the name and count. A
                    // GainValue of 3 ends the text with ×3.
                    label.text = mesArray.GetString(@"Label", @"info02") + " : " + "\n" +
                                 addMessage + "×" + data.GainValue;
                }
                else
                {
                    // Shown when either the message array or the reward item is missing.
                    label.text = "?????";
                }
            }
        }

        //現在の達成数
        findPath = @"BG/Mission/now";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            UILabel label = findObject.GetComponent<UILabel>();
            if (label != null)
            {
                // The cast truncates, so a progress of 9.7 shows as 9.
                label.text = ((int)nowmission).ToString();
            }
        }

        //目標数値
        findPath = @"BG/Mission/max";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            UILabel label = findObject.GetComponent<UILabel>();
            if (label != null)
            {
                label.text = ((int)data.TargetValue).ToString();
            }
        }

        //スタンプ表記
        findPath = @"BG/Stamp/Sprite";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            //受け取っていて、ミッションが完了状態だったらねこスタンプを有効にする
            if (m_IsDailyFirstShow == false && missionGain == true && missionClear == true)
            {
                if (findObject.activeSelf != true)
                {
                    findObject.SetActive(true);
                }
            }
            else
            {
                if (findObject.activeSelf != false)
                {
                    findObject.SetActive(false);
                }
            }
        }

        //チャレンジャー表記
        findPath = @"BG/Challenge";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            //未達成、または報酬を受け取っていない場合
            if (m_IsDailyFirstShow == false && (missionClear == false || missionGain == false))
            {
                if (findObject.activeSelf != true)
                {
                    findObject.SetActive(true);
                }
            }
            else
            {
                if (findObject.activeSelf != false)
                {
                    findObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// UIの表示非表示.
    /// </summary>
    protected void SetVisibleUI(GameObject root, bool visible)
    {
        // Toggles the tab's content groups to the requested visibility, changing each only when
        // its state differs.
        if (root == null)
        {
            return;
        }
        // 検索パス.
        string findPath = string.Empty;

        // 発見したオブジェクト.
        GameObject findObject = null;

        findPath = @"BG/Label";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            if (findObject.activeSelf != visible)
            {
                findObject.SetActive(visible);
            }
        }

        findPath = @"BG/Subject";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            if (findObject.activeSelf != visible)
            {
                findObject.SetActive(visible);
            }
        }

        findPath = @"BG/Price";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            if (findObject.activeSelf != visible)
            {
                findObject.SetActive(visible);
            }
        }

        findPath = @"BG/Mission";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            if (findObject.activeSelf != visible)
            {
                findObject.SetActive(visible);
            }
        }

        // Challenge and Stamp are forced off in daily mode whatever visible asks for. In normal
        // mode they follow visible, and InitializeUI then decides which one actually shows.
        findPath = @"BG/Challenge";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            //デイリー画面は消す
            if (m_IsDailyFirstShow == true)
            {
                if (findObject.activeSelf != false)
                {
                    findObject.SetActive(false);
                }

            }
            else if (findObject.activeSelf != visible)
            {
                findObject.SetActive(visible);
            }
        }

        findPath = @"BG/Stamp";
        findObject = sysViewBaseExtention.FindObject(this, root, findPath);
        if (findObject != null)
        {
            if (m_IsDailyFirstShow == true)
            {
                if (findObject.activeSelf != false)
                {
                    findObject.SetActive(false);
                }
            }
            else if (findObject.activeSelf != visible)
            {
                findObject.SetActive(visible);
            }
        }

    }
    /// <summary>
    /// オープン開始.
    /// </summary>
    protected override void StateOpen_Begin( sysStateMachine state )
    {
    }

    /// <summary>
    /// オープン中.
    /// </summary>
    protected override void StateOpen_Main( sysStateMachine state )
    {
        // アニメーション.
        float normal = state.time / IN_ANM_TIME;
		
		// 規定フレーム以上で抜ける.
		if( normal >= 1.0f )
		{
			normal = 1.0f;
		
			// 状態遷移.
			state.RequestState( "main" );
		}		
	}

	/// <summary>
	/// オープン完了.
	/// </summary>
	protected override void StateOpen_End( sysStateMachine state )
	{
        // Marks the open phase finished and shows the panel if it is hidden.
        m_OpenEnd = true;

        if (m_ObjPanel != null && m_ObjPanel.activeSelf == false)
        {
            m_ObjPanel.SetActive(true);
        }

        //デイリー画面ではない場合
        if (m_IsDailyFirstShow == false)
        {
            if(HomeManager.Instance != null)
            {
                // When the home manager asks for this dialog tutorial, m_IsNextTips is set first
                // so the deactivation that follows keeps the home buttons unchanged.
                if (HomeManager.Instance.ShouldStart_DialogTutorial8 == true)
                {
                    m_IsNextTips = true;
                    // Clears this flag before the tips view is pushed.
                    DebugOption.Instance.DialogTutorial_8 = false;
                    viewController.Push("tips", new appTipsView("tips", 25));
                    // Returns right after the push, so nothing after it runs in this step.
                    return;
                }
            }
        }
    }

    /// <summary>
    /// クローズ開始.
    /// </summary>
    protected override void StateClose_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// クローズ中.
	/// </summary>
	protected override void StateClose_Main( sysStateMachine state )
	{
        // アニメーション.
        float normal = state.time / OUT_ANM_TIME;
		
		// 規定フレーム以上で抜ける.
		if( normal >= 1.0f )
		{
			// Reached once state.time is at least OUT_ANM_TIME, and the view returns to the idle
			// state.
			normal = 1.0f;

			// 状態遷移.
			state.RequestState( "idle" );
		}
	}

	/// <summary>
	/// クローズ完了時処理.
	/// </summary>
	protected override void StateClose_End( sysStateMachine state )
	{
        // Hides the panel, then marks the close phase complete.
        if (m_ObjPanel != null && m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(false);
        }

        m_CloseEnd = true;

    }
}
