/*
 * Runs the my-room menu screen. It loads a panel prefab, binds its buttons to touch events, and
 * each button handler plays the OK sound effect and pushes the matching sub-view through the view
 * controller. The state machine loads the panel and leaves it inactive, then opening activates it,
 * replays its UI-open tweens and starts bgm13 unless it is already playing, and closing
 * deactivates it again. A hammer button shows how many items can currently be created; it is
 * refreshed after the panel is built and whenever the view becomes active.
 */
using UnityEngine;
using System;

/// <summary>
/// マイルーム.
/// </summary>
public class appMyRoomMainView : sysViewBase
{
	#region 宣言部.
	// タッチイベント.
	enum TouchEvent
	{
		/// <summary>
		/// Indices for the touch event table; the button message strings in Panel_Initialize are
		/// spelled the same as these members, and MAX sets the table size.
		/// </summary>
		RETURN = 0,
		DRESSUP,
		BLENDING,
		ITEMLIST,
		FORMLIST,
		PLAYER,
		MAX,
	}
	#endregion

	#region クラス関係.
	#endregion

	#region private関連.
	// private変数.
	GameObject m_ObjPanel = null;
	Vector2 m_WindowPos = Vector2.zero;
	#endregion

	/// <summary>
	/// コンストラクタ.
	/// </summary>
	public appMyRoomMainView(string id) : base(id)
	{

	}

	/// <summary>
	/// 初期化.
	/// </summary>
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);

		// タッチイベント用意.
		{
			// The table is sized by MAX, so a new button needs a member before MAX as well as its
			// own SetProcess call here.
			touchEvent.Initialize((int)TouchEvent.MAX);

			// 戻る.
			touchEvent.SetProcess((int)SettingTouchEvent.TOUCH_TYPE_CLICK, TouchEvent.RETURN, OnTouchReturn);

			// 着替え.
			touchEvent.SetProcess((int)SettingTouchEvent.TOUCH_TYPE_CLICK, TouchEvent.DRESSUP, OnTouchDressUp);

			// 合成.
			touchEvent.SetProcess((int)SettingTouchEvent.TOUCH_TYPE_CLICK, TouchEvent.BLENDING, OnTouchBlending);

			// アイテムリスト.
			touchEvent.SetProcess((int)SettingTouchEvent.TOUCH_TYPE_CLICK, TouchEvent.ITEMLIST, OnTouchItemList);

			// フォーム.
			touchEvent.SetProcess((int)SettingTouchEvent.TOUCH_TYPE_CLICK, TouchEvent.FORMLIST, OnTouchFormList);

			// プレイヤー.
			touchEvent.SetProcess((int)SettingTouchEvent.TOUCH_TYPE_CLICK, TouchEvent.PLAYER, OnTouchPlayer);
		}
	}

	/// <summary>
	/// 解放.
	/// </summary>
	public override void Release()
	{
		// The panel exists only once the load state has finished, so it can still be null here.
		if (m_ObjPanel != null)
		{
			GameObject.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}
		base.Release();
	}

	/// <summary>
	/// 更新.
	/// </summary>
	public override void Update()
	{
		base.Update();
	}

	/// <summary>
	/// モデル等を含めた背景の更新.
	/// </summary>
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}

	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		// Refreshes the hammer count every time the view becomes active, not only when the panel
		// is first built.
		UpdateHammerButton();

	}

	public override void OnActiveDisable()
	{
		base.OnActiveDisable();
	}

	#region イベント処理関係.
	/// <summary>
	/// 着替えボタン.
	/// </summary>
	private bool OnTouchDressUp(sysEventController.Message msg)
	{
		// SE.
		AudioController.Play(GameDefines.SE_OK);

		// 着替え画面に遷移.
		viewController.ClosePush("myRoomDressUp", new appMyRoomDressUpView("myRoomDressUp"));

		return false;
	}

	/// <summary>
	/// 合成ボタン.
	/// </summary>
	private bool OnTouchBlending(sysEventController.Message msg)
	{
		// SE.
		AudioController.Play(GameDefines.SE_OK);

		// ワークショップ画面に遷移.
		viewController.ClosePush("workshopMain", new appWorkshopMainView("workshopMain"));

		return false;
	}

	/// <summary>
	/// アイテムリストボタン.
	/// </summary>
	private bool OnTouchItemList(sysEventController.Message msg)
	{
		// SE.
		AudioController.Play(GameDefines.SE_OK);

		// アイテムリスト画面に遷移.
		viewController.ClosePush("myRoomItemList", new appMyRoomItemListView("myRoomItemList"));

		return false;
	}

	/// <summary>
	/// フォームリストボタン.
	/// </summary>
	private bool OnTouchFormList(sysEventController.Message msg)
	{
		// SE.
		AudioController.Play(GameDefines.SE_OK);

		// フォームリスト画面に遷移.
		viewController.ClosePush("myRoomFormList", new appMyRoomFormListView("myRoomFormList"));

		return false;
	}

	/// <summary>
	/// プレイレコードボタン.
	/// </summary>
	private bool OnTouchPlayer(sysEventController.Message msg)
	{
		// SE.
		AudioController.Play(GameDefines.SE_OK);

		// プレイヤー情報画面に遷移.
		viewController.ClosePush("myRoomPlayer", new appMyRoomPlayerView("myRoomPlayer"));

		return false;
	}

	#endregion

	#region ステートマシンのイベント.
	/// <summary>
	/// ステート遷移時のコールバック.
	/// </summary>
	protected override void StateChange(sysStateMachine state)
	{
	}

	// ロード
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// The asset is requested under the key myroomHome, and StateLoad_End reads it back with
		// the same key.
		loader.RequestResource("myroomHome", "Prefabs/UI/Panel_ChopperRoomMenu.prefab", typeof(GameObject));
	}

	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo getInfo = loader.GetRequestInfo("myroomHome");
		if (getInfo != null)
		{
			UnityEngine.Object getObj = getInfo.asset;
			if (getObj != null)
			{
				// The request info is removed once its asset is non-null, even when instantiation
				// returns null.
				m_ObjPanel = OP13Util.InstantiateUIObject(getObj);
				if (m_ObjPanel != null)
				{
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();
					Panel_Initialize();
				}
				loader.RemoveRequestInfo(getInfo);
			}
		}
	}

	/// <summary>
	/// Binds each button path to a message string; the hammer button reuses the BLENDING message,
	/// so it opens the workshop just as the factory button does.
	/// </summary>
	void Panel_Initialize()
	{
		// 戻る.
		this.SetViewButtonMessage(m_ObjPanel, "RETURN", "Anchor_TopLeft/ButtonBack");

		// 着替えボタン
		this.SetViewButtonMessage(m_ObjPanel, "DRESSUP", "Anchor_Center/ButtonCenter/Closet/Button");

		// 合成ボタン
		this.SetViewButtonMessage(m_ObjPanel, "BLENDING", "Anchor_Center/ButtonCenter/UsoppFactory/Button");

		// ハンマーボタン
		this.SetViewButtonMessage(m_ObjPanel, "BLENDING", "Anchor_Center/ButtonCenter/Button_hammer/Button");

		// アイテムリストボタン
		this.SetViewButtonMessage(m_ObjPanel, "ITEMLIST", "Anchor_Center/ButtonCenter/ButtonRight/Item/Button");
		// フォームリストボタン
		this.SetViewButtonMessage(m_ObjPanel, "FORMLIST", "Anchor_Center/ButtonCenter/ButtonRight/Status/Button");
		// プレイヤー情報ボタン
		this.SetViewButtonMessage(m_ObjPanel, "PLAYER", "Anchor_Center/ButtonCenter/ButtonRight/Record/Button");

		UpdateHammerButton();

		// The panel stays hidden until StateOpen_Begin activates it.
		m_ObjPanel.SetActive(false);
	}

	void UpdateHammerButton()
	{
		if (m_ObjPanel == null)
		{
			return;
		}

		// Total count of creatable items; zero or less hides the whole hammer object, otherwise
		// the count is written to its label, e.g. 3 shows the button with the label 3.
		int waitNum = appUserParam.current.GetCreatableItemNumAll();

		GameObject objBtn = this.FindObject(m_ObjPanel, "Anchor_Center/ButtonCenter/Button_hammer");
		if (objBtn != null)
		{
			if (waitNum <= 0)
			{
				objBtn.SetActive(false);
			}
			else
			{
				objBtn.SetActive(true);
				this.FindAndSetMessageToLabel(objBtn, "bacth/Label", waitNum.ToString());
			}
		}
	}

	// オープン
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);

			// トゥイーン.
			{
				// Only tweens in the UI-open group are rewound and replayed, so each opening
				// starts the animation from its first frame.
				UITweener[] ts = m_ObjPanel.GetComponentsInChildren<UITweener>();
				if (ts != null)
				{
					foreach(UITweener t in ts)
					{
						// トゥイーングループが一致したら.
						if (t.tweenGroup == (int)SettingTweenType.TWEEN_TYPE_UI_OPEN)
						{
							// 再生.
							t.ResetToBeginning();
							t.PlayForward();
						}
					}
				}
			}
		}

		// Checking first keeps the music from restarting when bgm13 is already playing.
		if (!AudioController.IsPlaying("bgm13"))
		{
			AudioController.PlayMusic("bgm13");
		}
	}

	protected override void StateOpen_Main(sysStateMachine state)
	{
		// 規定時間を過ぎたら状態遷移.
		float rate = state.time / IN_ANM_TIME;
		// rate is the elapsed time as a fraction of IN_ANM_TIME; once it reaches 1 it is clamped
		// and the main state is requested.
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			state.RequestState("main");
		}
		rate = (float)Math.Sin((float)rate * 90f * Mathf.Deg2Rad);

		m_WindowPos.x = -960f + rate * 960f;
		m_WindowPos.y =  256f - rate * 256f;

	}

	protected override void StateOpen_End(sysStateMachine state)
	{
		// Inherited flag marking that opening has finished; closing sets m_CloseEnd the same way.
		m_OpenEnd = true;
	}

	// クローズ
	protected override void StateClose_Begin(sysStateMachine state)
	{
	}

	protected override void StateClose_Main(sysStateMachine state)
	{
		// 規定時間を過ぎたら状態遷移.
		float rate = state.time / OUT_ANM_TIME;
		if (rate >= 1.0f)
		{
			rate = 1.0f;
			// Closing measures its time against OUT_ANM_TIME in the same way and ends in the idle
			// state.
			state.RequestState("idle");
		}
		rate = (float)Math.Sin((float)rate * 90f * Mathf.Deg2Rad);

		m_WindowPos.x = 0f - rate * 960f;
		m_WindowPos.y = rate * 256f;

	}

	protected override void StateClose_End(sysStateMachine state)
	{
		if (m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}
	#endregion
}
