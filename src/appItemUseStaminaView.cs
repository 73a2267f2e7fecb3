/*
 * Recovers the user's stamina by spending an Sp item. The constructor scans the Sp item list and
 * keeps a stamina-type item. When the state machine reaches the main state, StateMain_Begin
 * enables input and sends a stamina recovery request with that item's id. On success, the handler
 * copies the returned stamina info and item list into the current user data. Every outcome,
 * including having no such item, ends by popping the view controller. The four home UI buttons are
 * disabled while this view is active and re-enabled when it is deactivated.
 */
using UnityEngine;

public class appItemUseStaminaView : appViewBase 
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
    /// Sp item sent in the recovery request. It stays null when no Sp item has the STAMINA boost
    /// type, and then StateMain_Begin pops the view without sending anything.
    /// </summary>
    private appItemParam.ItemData m_ItemData = null;

    //--------------------------------------------------------------------------------
    // 関数(基本的なデータハンドラ、継承して使用).
    //--------------------------------------------------------------------------------
    /// <summary>
    /// コンストラクタ.
    /// </summary>
    /// <param name="id">ID.</param>
    public appItemUseStaminaView(string id) : base(id)
    {
        // Spアイテムから回復アイテムを持ってくる
        int spItemNum = appItemParam.GetItemSpNum();
        for (int i = 0; i < spItemNum; i++)
        {
            appItemParam.ItemData itemData = appItemParam.GetItemSpData(i);
            // Null entries are skipped, and the scan goes on to the next index.
            if (itemData != null)
            {
                // Spアイテムから回復アイテムを持ってくる
                if (itemData.GetSpBoostType() == appItemParam.ItemData.SpBoostType.STAMINA)
                {
                    // The loop never breaks, so with several stamina items the one at the highest
                    // index wins. For example, matches at indices 1 and 4 leave index 4 here.
                    m_ItemData = itemData;
                }
            }
        }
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
        // Maps the RETURN touch slot to the inherited OnTouchReturn handler. MAX sizes the event
        // table to exactly one entry.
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
            // Disables all four home buttons while this view is active.
            HomeManager.Instance.SetHomeUIButtons(false, false, false, false);
        }
    }

    /// <summary>
    /// スタック解除時処理.
    /// </summary>
    public override void OnActiveDisable()
    {
        base.OnActiveDisable();
        if (HomeManager.Instance != null)
        {
            // Re-enables all four home buttons when the view is deactivated.
            HomeManager.Instance.SetHomeUIButtons(true, true, true, true);
        }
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
    /// 通信監視.
    /// </summary>
    protected override void StateConnect_Begin( sysStateMachine state )
	{
	}

	/// <summary>
	/// 実行監視.
	/// </summary>
	protected override void StateConnect_Main( sysStateMachine state )
	{
		// 次へ.
		m_State.RequestState( "load" );
	}

	/// <summary>
	/// 通信完了.
	/// </summary>
	protected override void StateConnect_End( sysStateMachine state )
	{
	}

	/// <summary>
	/// ロード更新.
	/// </summary>
	protected override void StateLoad_Begin( sysStateMachine state )
	{
    }

    /// <summary>
    /// ロード完了時処理.
    /// </summary>
    protected override void StateLoad_End( sysStateMachine state )
	{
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
			// Reached once state.time is at least IN_ANM_TIME. The open phase then requests the
			// main state, where the recovery request is sent.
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
        // Marks the open phase finished, then shows the panel only if one exists and is currently
        // hidden.
        m_OpenEnd = true;

        if (m_ObjPanel != null && m_ObjPanel.activeSelf == false)
        {
            m_ObjPanel.SetActive(true);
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
        if (m_ObjPanel != null && m_ObjPanel.activeSelf)
        {
            m_ObjPanel.SetActive(false);
        }

        // Set after the panel is hidden, marking the close phase complete.
        m_CloseEnd = true;

    }

    /// <summary>
    /// 表示中開始.
    /// </summary>
    protected override void StateMain_Begin( sysStateMachine state )
	{
		// 入力を可能に.
		OnInputEnable();
        // With no stamina item there is nothing to request, so the view closes right after input
        // was enabled.
        if (m_ItemData == null)
        {
             viewController.Pop();
             return;
        }

        // The request carries only the chosen item's id.
        appNetElm_StaminaRecovery api = new appNetElm_StaminaRecovery(m_ItemData.GetId());

        // A failed request just closes the view and leaves the user data unchanged.
        api.OnError = (appNetworkElement elm) =>
        {
            viewController.Pop();
            return;
        };

        api.OnSuccess = (appNetworkElement elm) =>
        {
            appNetElm_StaminaRecovery.Response res = api.GetResponse<appNetElm_StaminaRecovery.Response>();

            // A null response skips the user data update but still closes the view.
            if (res != null)
            {
                //スタミナ情報
                appUserParam.current.UpdateStaminaInfo(res.stamina_info);

                // Updates the item list from the same response, right after the stamina info.
                appUserParam.current.UpdateItemList(res.item_list);

            }

            viewController.Pop();
            return;
        };

        // Queues the request and returns at once. The view stays open until one of the two
        // callbacks pops it.
        appNetwork.instance.RequestAdd(api);
    }

		/// <summary>
		/// 表示中更新.
		/// </summary>
		protected override void StateMain_Main( sysStateMachine state )
	{
	}
	
	/// <summary>
	/// 表示中完了.
	/// </summary>
	protected override void StateMain_End( sysStateMachine state )
	{
		// 入力を不可に.
		OnInputDisable();
	}
}
