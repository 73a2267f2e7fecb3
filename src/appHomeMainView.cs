/*
 * Runs the home menu screen. Connect checks the device against a one-entry blacklist and moves to
 * load. Load instantiates the HomeMenu prefab under MainAnchor, and Panel_Initialize wires its
 * buttons, badges and free-run lock before hiding it. Open shows the panel and replays its
 * group-100 tweens, close hides it, and Release destroys it. Each touch handler plays the OK sound
 * and, except for mission, ClosePushes another view under a fixed id. Update and OnActiveEnable
 * refresh the sale and hammer badges from appUserParam.current, and both do nothing until
 * m_ObjPanel exists.
 */
using System;
using UnityEngine;

public class appHomeMainView : appViewBase
{
	// 処理項目.
	private enum TouchEvent
	{
		ISLAND,		// アイランド.
		FREERUN,	// フリーラン.
		MYROOM,		// マイルーム.
		SHOP,		// ショップ.
		MISSION,	// ミッション.
		SYSTEM,		// システム.
		WORKSHOP,	// ワークショップ.

		MAX
	};
	// オブジェクト.
	private GameObject m_ObjPanel = null;
	private GameObject m_ObjHammer = null;
	private GameObject m_ObjSale = null;

	/// <summary>
	/// Set once a tutorial tips dialog has been pushed. Nothing shown resets it, so OnActiveEnable
	/// pushes at most one such dialog per instance.
	/// </summary>
	private bool m_TransDialogOpened = false;

	// コンストラクタ.
	public appHomeMainView(string id) : base(id) {}
	// 初期化.
	public override void Initialize(sysViewController controller)
	{
		base.Initialize(controller);
		// Sizes the touch table to TouchEvent.MAX, seven slots, one for each handler registered
		// below.
		touchEvent.Initialize((int)TouchEvent.MAX);

		// イベント.
		touchEvent.SetProcess(0, TouchEvent.ISLAND, OnTouchIsland);
		touchEvent.SetProcess(0, TouchEvent.FREERUN, OnTouchFreeRun);
		touchEvent.SetProcess(0, TouchEvent.MYROOM, OnTouchMyRoom);
		touchEvent.SetProcess(0, TouchEvent.SHOP, OnTouchShop);
		touchEvent.SetProcess(0, TouchEvent.MISSION, OnTouchMission);
		touchEvent.SetProcess(0, TouchEvent.SYSTEM, OnTouchSystem);
		touchEvent.SetProcess(0, TouchEvent.WORKSHOP, OnTouchWorkshop);

	}
	// 破棄.
	public override void Release()
	{
		if(m_ObjPanel != null)
		{
			// Clearing the reference as well as destroying the panel makes UpdateHammerButton and
			// UpdateSale return early if they are called afterwards.
			UnityEngine.Object.Destroy(m_ObjPanel);
			m_ObjPanel = null;
		}
		base.Release();
	}
	// 更新.
	public override void Update()
	{
		base.Update();
		// Runs every frame, so the sale node follows the shop sale time limit while the view is
		// up.
		UpdateSale();
	}
	// 背景更新.
	public override void UpdateBackground()
	{
		base.UpdateBackground();
	}
	public override void OnActiveEnable()
	{
		base.OnActiveEnable();

		// Refreshes the craftable-item badge each time the view becomes active, not only when the
		// panel was first built.
		UpdateHammerButton();

		// Tutorial 29 is checked before tutorial 9. Whichever matches first sets
		// m_TransDialogOpened, so the other is skipped.
		if ( HomeManager.Instance != null && HomeManager.Instance.ShouldStart_DialogTutorial29 && !m_TransDialogOpened )
		{
			m_TransDialogOpened = true;
			// Clears the debug flag for this tutorial as its tips view is pushed.
			DebugOption.Instance.DialogTutorial_29 = false;
			m_ViewController.Push( "tips", new appTipsView( "tips", 32 ) );
		}
		else if ( HomeManager.Instance != null && HomeManager.Instance.ShouldStart_DialogTutorial9 && !m_TransDialogOpened )
		{
			m_TransDialogOpened = true;
			DebugOption.Instance.DialogTutorial_9 = false;
			m_ViewController.Push("tips", new appTipsView("tips", 26));
		}
		
		// Starts bgm14 only when it isn't already playing, so reactivating the view doesn't
		// restart the track.
		if(!AudioController.IsPlaying("bgm14"))
		{
			AudioController.PlayMusic("bgm14");
		}

		if ( HomeManager.Instance != null )
		{
			HomeManager.Instance.SetHomeUIButtons( true, true, true, true );
		}

	}
	public override void OnActiveDisable()
	{
		base.OnActiveDisable();

		if ( HomeManager.Instance != null )
		{
			// Disabling passes the same four true arguments as OnActiveEnable.
			HomeManager.Instance.SetHomeUIButtons( true, true, true, true );
		}
	}
	// ビュー項目.

	// タッチ
	private bool OnTouchIsland(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_ViewController.ClosePush("homeStageSelect", new appHomeStageSelectView("homeStageSelect"));
		return	false;
	}
	// タッチ
	private bool OnTouchFreeRun(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_ViewController.ClosePush("homeFreeRun", new appFreeMainView("homeFreeRun"));
		return false;
	}
	// タッチ
	private bool OnTouchMyRoom(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_ViewController.ClosePush("homeMyRoom", new appMyRoomMainView("homeMyRoom"));
		return false;
	}
	// タッチ
	private bool OnTouchShop(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_ViewController.ClosePush("shopMain", new appShopMainView("shopMain"));
		return false;
	}
	// タッチ
	private bool OnTouchMission(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		return false;
	}
	// タッチ
	private bool OnTouchSystem(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_ViewController.ClosePush("systemSetting", new appSystemSettingView("systemSetting"));
		return false;
	}
	// タッチ
	private bool OnTouchWorkshop(sysEventController.Message msg)
	{
		AudioController.Play(GameDefines.SE_OK);
		m_ViewController.ClosePush("workshopMain", new appWorkshopMainView("workshopMain"));
		return false;
	}

	// ステートコールバック.
	protected override void StateChange(sysStateMachine state)
	{
		
	}
	// コネクト開始
	protected override void StateConnect_Begin(sysStateMachine state)
	{
        // The blacklist check runs only while the device isn't already flagged. After
        // EnableExceptDevice, later connects skip it.
        if (!OP13PlayerPrefs.Instance.IsExceptDevice)
        {
			string[] blackList = new string[] { "cydia" };
            if (Utilitys.IsExceptionalDevice(blackList))
            {
                OP13PlayerPrefs.Instance.EnableExceptDevice();
            }
        }

		// Load is requested here in Begin, because the overridden StateConnect_Main is empty and
		// would never advance the state.
		state.RequestState("load");
	}
	// コネクト中
	protected override void StateConnect_Main(sysStateMachine state)
	{
	}
	// コネクト終了
	protected override void StateConnect_End(sysStateMachine state)
	{
	}
	// ロード開始
	protected override void StateLoad_Begin(sysStateMachine state)
	{
		// Registers the panel prefab under the key HomeMenu, which StateLoad_End reads back.
		loader.RequestResource("HomeMenu", "Prefabs/UI/Panel_HomeMenu.prefab", typeof(GameObject));
	}
	// ロード終了
	protected override void StateLoad_End(sysStateMachine state)
	{
		sysLoader.RequestInfo info = loader.GetRequestInfo("HomeMenu");
		// If the request or its asset is missing, no panel is built and m_ObjPanel stays null,
		// which the later panel helpers check.
		if(info != null)
		{
			UnityEngine.Object	asset = info.asset as UnityEngine.Object;
			if(asset != null)
			{
				m_ObjPanel = OP13Util.InstantiateUIObject(asset);
				if(m_ObjPanel != null)
				{
					// Parents the panel under the object tagged MainAnchor and resets its local
					// scale after instantiation.
					m_ObjPanel.transform.SetParentWithTag("MainAnchor");
					m_ObjPanel.transform.ResetLocalScale();

					Panel_Initialize();
				}
				loader.RemoveRequestInfo(info);
			}
		}
	}
	// パネル初期化.
	private void Panel_Initialize()
	{
		// ボタン.
		this.SetViewButtonMessage(m_ObjPanel, "ISLAND", "Anchor_Center/IslandMode/Button");
		// These message strings are the TouchEvent names whose handlers Initialize registered.
		this.SetViewButtonMessage(m_ObjPanel, "FREERUN", "Anchor_Center/FreeRunMode/Button");
		this.SetViewButtonMessage(m_ObjPanel, "MYROOM", "Anchor_Center/ChopperRoom/Button");
		this.SetViewButtonMessage(m_ObjPanel, "SHOP", "Anchor_Center/Shop/Button");
		this.SetViewButtonMessage(m_ObjPanel, "SYSTEM", "Anchor_Center/System/Button");
		this.SetViewButtonMessage(m_ObjPanel, "WORKSHOP", "Anchor_Center/Button_hammer/Button");

		UpdateHammerButton();
		UpdateSale();
		
		// 解放情報.
		string	area_id = appUserParam.current.IslandLastAreaId;
		// Free run unlocks only when the last island area id parses as an int of at least 200000.
		// For example, "200000" hides the Lock overlay, while "150000", "abc" or an empty id lock
		// free run, and the last two also log a warning.
		if( string.IsNullOrEmpty(area_id))
		{
			Debug.LogWarning("エリアIDが設定されていません。");
			// 一応チェック.
			FreeRunLock();
		}
		else
		{
			int	areaid = 0;
			if( int.TryParse(area_id, out areaid) == false)
			{
				Debug.LogWarning("エリアIDが不正です。["+area_id+"]");
				// 一応チェック.
				FreeRunLock();
			}
			else
			{
				// フリーランの解放条件判定.
				if(areaid < 200000)
				{
					FreeRunLock();
				}
				else
				{
					GameObject	nobj = this.FindObject(m_ObjPanel, "Anchor_Center/Lock");
					if(nobj != null)
					{
						nobj.SetActive(false);
					}
				}
			}
		}

		// チャレンジランキング判定.
		if (appUserParam.current.CheckRankingStatus() == false)
		{
			// Ranking is hidden whenever CheckRankingStatus is false, in addition to FreeRunLock
			// hiding it when free run is locked.
			GameObject	rankingObj = this.FindObject(m_ObjPanel, "Anchor_Center/Ranking");
			if(rankingObj != null)
			{
				rankingObj.SetActive(false);
			}
		}

		// The panel stays hidden after setup until StateOpen_Begin activates it.
		m_ObjPanel.SetActive(false);
	}
	// フリーランをロックします.
	private void FreeRunLock()
	{
		// チャレンジランキングを無効化.
		GameObject	objRanking = this.FindObject( m_ObjPanel, "Anchor_Center/Ranking" );
		if( objRanking != null )
		{
			objRanking.SetActive( false );
		}
		// フリーランボタンを無効化.
		GameObject	objFreeButton = this.FindObject(m_ObjPanel, "Anchor_Center/FreeRunMode");
		// Without the FreeRunMode node the method stops here, so ranking is already hidden but the
		// labels stay unchanged.
		if(objFreeButton == null)
		{
			return;
		}
		// Passing true includes inactive children, so buttons that are currently hidden are
		// disabled too. SetState with true applies the disabled look immediately.
		UIButton[]	buttons = objFreeButton.transform.GetComponentsInChildren<UIButton>(true);
		foreach(UIButton button in buttons)
		{
			button.isEnabled = false;
			button.SetState(UIButtonColor.State.Disabled, true);
			button.UpdateColor(true);
		}

		// ボタンフォントを変更
		GameObject objLabel = this.FindObject( m_ObjPanel, "Anchor_Center/FreeRunMode/Button/Label" );
		if ( objLabel != null )
		{
			UILabel label = objLabel.GetComponent<UILabel>();
			if ( label != null )
			{
				// Both labels are set to gray directly, in addition to the disabled button state
				// set above.
				label.color = Color.gray;
			}
		}

		GameObject objLabel02 = this.FindObject( m_ObjPanel, "Anchor_Center/FreeRunMode/Button/Label02" );
		if ( objLabel02 != null )
		{
			UILabel label = objLabel02.GetComponent<UILabel>();
			if ( label != null )
			{
				label.color = Color.gray;
			}
		}
	}
	// パネル状態を更新します.
	private void UpdateHammerButton()
	{
		// Returns until the panel exists. The hammer node is looked up once and cached in
		// m_ObjHammer.
		if(m_ObjPanel == null)
		{
			return;
		}

		int	count = appUserParam.current.GetCreatableItemNumAll();	// 作成可能なアイテムの数を取得.

		if(m_ObjHammer == null)
		{
			m_ObjHammer = this.FindObject(m_ObjPanel, "Anchor_Center/Button_hammer");
		}
		if(m_ObjHammer != null)
		{
			// A count of zero or less hides the hammer. A count of 3 shows it with "3" in its
			// badge label.
			if(count <= 0)
			{
				m_ObjHammer.SetActive(false);
			}
			else
			{
				m_ObjHammer.SetActive(true);
				this.FindAndSetMessageToLabel(m_ObjHammer, "bacth/Label", count.ToString());
			}
		}
	}
	// セール.
	private void UpdateSale()
	{
		if (m_ObjPanel == null)
		{
			return;
		}

		if (m_ObjSale == null)
		{
			m_ObjSale = this.FindObject(m_ObjPanel, "Anchor_Center/Sale");
		}
		if (m_ObjSale != null)
		{
			// The sale node is shown while the time limit is positive and hidden at zero or below.
			// SetActive is called only when the active state actually changes.
			if (0 < appUserParam.current.GetShopSaleTimeLimit() )
			{
				if (m_ObjSale.activeSelf == false)
				{
					m_ObjSale.SetActive(true);
				}
			}
			else
			{
				if (m_ObjSale.activeSelf == true)
				{
					m_ObjSale.SetActive(false);
				}
			}
		}
	}
	// 遷移開始
	protected override void StateOpen_Begin(sysStateMachine state)
	{
		if(m_ObjPanel != null)
		{
			m_ObjPanel.SetActive(true);
			// TweenにForwardを再生させる.
			UITweener[]	tweens = m_ObjPanel.GetComponentsInChildren<UITweener>();
			if(tweens != null)
			{
				foreach(UITweener tween in tweens)
				{
					// Only tweens in group 100 are reset and played forward; all others are left
					// as they are.
					if(tween.tweenGroup != 100)
					{
						continue;
					}
					tween.ResetToBeginning();	// Reset時点での値に戻してからにする.
					tween.PlayForward();
				}
			}
		}
	}
	// 遷移中
	protected override void StateOpen_Main(sysStateMachine state)
	{
		float t = state.time / sysViewBase.IN_ANM_TIME;
		// Once state.time reaches IN_ANM_TIME, the ratio clamps to 1 and main is requested, so the
		// open state lasts one animation length.
		if(t >= 1.0f)
		{
			t = 1.0f;
			state.RequestState("main");
		}
		t = Mathf.Sin(t * 90.0f * Mathf.Deg2Rad);	// 簡易なイーズ.
	}
	// 遷移終了
	protected override void StateOpen_End(sysStateMachine state)
	{
		m_OpenEnd = true;
	}
	// クローズ
	protected override void StateClose_Begin(sysStateMachine state)
	{
        
	}
	protected override void StateClose_Main(sysStateMachine state)
	{
		// Close has no animation. The first Main tick requests idle, and leaving close then runs
		// StateClose_End.
		state.RequestState("idle");
	}
	// クローズ終了
	protected override void StateClose_End(sysStateMachine state)
	{
		if(m_ObjPanel != null)
		{
			// Hides the panel without destroying it; Release destroys it later.
			m_ObjPanel.SetActive(false);
		}
		m_CloseEnd = true;
	}
}
